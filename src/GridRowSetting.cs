/*
 * Holds one grid row's pixel height, default 22, and raises PropertyChanged when the stored height
 * changes; a containing BindingList passes this on as a ListChanged event.
 */
using System.ComponentModel;

namespace GARVAVAN.Controls
{
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class GridRowSetting : INotifyPropertyChanged
    {
        private int _height = 22;

        [Category("行")]
        [DisplayName("行高")]
        [Description("行高(像素)。")]
        [DefaultValue(22)]
        public int Height
        {
            get { return _height; }
            set
            {
                // Negative heights become zero, so Height is never below 0, and setting -1 over an
                // existing 0 raises nothing.
                if (value < 0) { value = 0; }
                if (_height != value)
                {
                    _height = value;
                    OnPropertyChanged(nameof(Height));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public override string ToString()
        {
            return "行高 " + _height;
        }
    }
}

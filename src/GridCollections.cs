/*
 * Bindable lists of column and row settings, which raise ListChanged when their contents change.
 */
using System.ComponentModel;

namespace GARVAVAN.Controls
{
    public class GridColumnSettingCollection : BindingList<GridColumnSetting>
    {
    }

    public class GridRowSettingCollection : BindingList<GridRowSetting>
    {
    }
}

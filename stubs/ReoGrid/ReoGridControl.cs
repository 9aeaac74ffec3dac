// Stand-in for the ReoGrid spreadsheet component: a control holding one in-memory Worksheet,
// loading CSV files into it and painting it plainly (no editing UI, scrolling or sheet tabs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using unvell.ReoGrid.IO;

namespace unvell.ReoGrid
{
    public class ReoGridControl : Control
    {
        private WorkbookSettings _settings = WorkbookSettings.View_ShowHorScroll | WorkbookSettings.View_ShowVerScroll;

        public ReoGridControl()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint |
                     ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            BackColor = System.Drawing.SystemColors.Window;
            CurrentWorksheet = new Worksheet(this);
        }

        public Worksheet CurrentWorksheet { get; }

        public bool SheetTabVisible { get; set; } = true;

        public bool SheetTabNewButtonVisible { get; set; } = true;

        public void SetSettings(WorkbookSettings settings, bool value)
        {
            _settings = value ? _settings | settings : _settings & ~settings;
        }

        public bool HasSettings(WorkbookSettings settings) => (_settings & settings) == settings;

        /// <summary>Loads a file, its format taken from the extension.</summary>
        public void Load(string path)
        {
            // Only .csv is accepted in this stub, and other extensions throw
            // NotSupportedException; ReoGrid itself also loads Excel workbooks and its own format.
            if (!string.Equals(Path.GetExtension(path), ".csv", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("Unsupported file format: " + path);
            Load(path, FileFormat.CSV);
        }

        public void Load(string path, FileFormat fileFormat)
        {
            using (var stream = File.OpenRead(path))
                Load(stream, fileFormat);
        }

        public void Load(Stream stream, FileFormat fileFormat)
        {
            if (fileFormat != FileFormat.CSV)
                throw new NotSupportedException("Unsupported file format: " + fileFormat);
            using (var reader = new StreamReader(stream, Encoding.UTF8, true))
                CurrentWorksheet.Load(ReadCsv(reader));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // This stub paints only the sheet. It draws no scroll bars or sheet tabs, whatever the
            // settings or SheetTabVisible say, unlike ReoGrid, which shows them when enabled.
            CurrentWorksheet.Draw(e.Graphics, Font, ForeColor, ClientSize);
        }

        /// <summary>Reads CSV records: fields split by commas, quoted fields may hold commas,
        /// line breaks and doubled quotes.</summary>
        private static List<List<string>> ReadCsv(TextReader reader)
        {
            var records = new List<List<string>>();
            var record = new List<string>();
            var field = new StringBuilder();
            bool quoted = false, pending = false;
            int ch;
            while ((ch = reader.Read()) >= 0)
            {
                char c = (char)ch;
                if (quoted)
                {
                    if (c != '"') field.Append(c);
                    else if (reader.Peek() == '"') field.Append((char)reader.Read());
                    else quoted = false;
                }
                else if (c == '"') quoted = pending = true;
                else if (c == ',')
                {
                    record.Add(field.ToString());
                    field.Clear();
                    pending = true;
                }
                else if (c == '\r' || c == '\n')
                {
                    if (c == '\r' && reader.Peek() == '\n') reader.Read();
                    record.Add(field.ToString());
                    field.Clear();
                    records.Add(record);
                    record = new List<string>();
                    pending = false;
                }
                else
                {
                    field.Append(c);
                    pending = true;
                }
            }
            // The last record may end without a line break.
            if (pending)
            {
                record.Add(field.ToString());
                records.Add(record);
            }
            return records;
        }
    }
}

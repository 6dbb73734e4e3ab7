// Stand-in for Hydro.Inp, the maker's INP-file library, which cannot be had here. It holds only
// the members that Hydro.MapView calls: the coordinate row and the row splitter.
using System;
using System.Drawing;
using System.Linq;

namespace Hydro.Inp
{
    public class Coor
    {
        public Coor(string id, PointF position)
        {
            ID = id;
            Position = position;
        }

        public string ID { get; set; }
        public PointF Position { get; set; }
    }

    /// <summary>
    /// The columns of one INP row. The text before the first ";" is split on tabs and spaces into
    /// columns 0, 1, …; the text after it is split into columns -1, -2, … in order: on tabs with
    /// empty columns kept, so a blank field between two tabs keeps the later ones in place, or on
    /// spaces when it has no tab. A row of pieces that are already split (the old layout) has
    /// columns 0, 1, … only. A missing column reads as null, or as the default asked for.
    /// </summary>
    public class Parts
    {
        private static readonly char[] Blanks = { '\t', ' ' };
        private readonly string[] _columns;
        private readonly string[] _comment;

        public Parts(string line)
        {
            int index = line.IndexOf(';');
            string data = index < 0 ? line : line.Substring(0, index);
            _columns = data.Split(Blanks, StringSplitOptions.RemoveEmptyEntries);
            if (index < 0)
            {
                _comment = new string[0];
                return;
            }
            string comment = line.Substring(index + 1).Trim(Blanks);
            if (comment.Length == 0)
                _comment = new string[0];
            else if (comment.Contains('\t'))
                _comment = comment.Split('\t').Select(s => s.Trim()).ToArray();
            else
                _comment = comment.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public Parts(string[] columns)
        {
            _columns = columns;
            _comment = new string[0];
        }

        public int Length
        {
            get { return _columns.Length; }
        }

        public string this[int index]
        {
            get
            {
                if (index >= 0)
                    return index < _columns.Length ? _columns[index] : null;
                return -index <= _comment.Length ? _comment[-index - 1] : null;
            }
        }

        public string ToString(int index, string defaultValue = null)
        {
            var value = this[index];
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }

        public float ToFloat(int index, float defaultValue = 0)
        {
            return float.TryParse(this[index], out float value) ? value : defaultValue;
        }

        public int ToInt(int index, int defaultValue = 0)
        {
            return int.TryParse(this[index], out int value) ? value : defaultValue;
        }

        public bool ToBool(int index, bool defaultValue = false)
        {
            return bool.TryParse(this[index], out bool value) ? value : defaultValue;
        }
    }
}

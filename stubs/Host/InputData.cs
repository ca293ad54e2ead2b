// The designer's stand-in: the input data it hands to a running step. An .xml file is XML data (an ICustomData
// that answers "XML Data" with the file's text); a .csv file is a recordset (TIAPI.StrongTypes.IRecordset):
// the first line names the columns, each further line is a record; values are strings, split at commas,
// a value in double quotes may hold commas and doubled quotes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using TIAPI.StrongTypes;

namespace Host
{
    public class XmlInputData : ICustomData
    {
        private readonly string _xml;

        public XmlInputData(string xml)
        {
            _xml = xml;
        }

        /// <summary>Only "XML Data" is answered; any other call gives null.</summary>
        public object[] DispatchCall(string callName, object[] inParams)
        {
            return callName == "XML Data" ? new object[] { _xml } : null;
        }
    }

    public class CsvRecordset : IRecordset
    {
        private readonly List<string[]> _rows = new List<string[]>();
        private readonly List<IColumn> _columns = new List<IColumn>();
        private int _current = -1;

        public CsvRecordset(string file)
        {
            string[] lines = File.ReadAllLines(file).Where(l => l.Length > 0).ToArray();
            string[] names = Split(lines[0]);
            for (int i = 0; i < names.Length; i++)
            {
                _columns.Add(new Column(this, names[i], i));
            }
            foreach (string line in lines.Skip(1))
            {
                _rows.Add(Split(line));
            }
        }

        public static string[] ReadColumnNames(string file)
        {
            return Split(File.ReadLines(file).First());
        }

        public IList<IColumn> Columns
        {
            get { return _columns; }
        }

        public int RowCount
        {
            get { return _rows.Count; }
        }

        /// <summary>Throws EndOfRecordsetException when there is no record.</summary>
        public void MoveFirst()
        {
            _current = 0;
            if (_current >= _rows.Count) throw new EndOfRecordsetException();
        }

        /// <summary>Throws EndOfRecordsetException when moving past the last record.</summary>
        public void MoveNext()
        {
            _current++;
            if (_current >= _rows.Count) throw new EndOfRecordsetException();
        }

        /// <summary>The value of a column of the current record; a record shorter than the header gives "" for the rest.</summary>
        private string Value(int index)
        {
            if (_current < 0 || _current >= _rows.Count) return null;
            string[] row = _rows[_current];
            return index < row.Length ? row[index] : "";
        }

        private static string[] Split(string line)
        {
            var values = new List<string>();
            var value = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (quoted && c == '"' && i + 1 < line.Length && line[i + 1] == '"') { value.Append('"'); i++; }
                else if (c == '"') quoted = !quoted;
                else if (c == ',' && !quoted) { values.Add(value.ToString()); value.Clear(); }
                else value.Append(c);
            }
            values.Add(value.ToString());
            return values.ToArray();
        }

        private class Column : IColumn
        {
            private readonly CsvRecordset _recordset;
            private readonly int _index;

            public Column(CsvRecordset recordset, string name, int index)
            {
                _recordset = recordset;
                Name = name;
                _index = index;
            }

            public string Name { get; private set; }

            public ColumnType DataType
            {
                get { return ColumnType.DTIME_TEXT; }
            }

            public object Value
            {
                get { return _recordset.Value(_index); }
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// Reads delimited text (CSV, tab-separated) one row at a time: fields are split at the
    /// delimiter; a field in double quotes may hold the delimiter, line breaks and doubled quotes
    /// (as DelimitedTextWriter writes them).
    /// </summary>
    public partial class DelimitedTextReader : IDisposable
    {
        private readonly TextReader _reader;
        private readonly char _delimiter;

        public DelimitedTextReader(Stream stream, char delimiter)
        {
            _reader = new StreamReader(stream, Encoding.UTF8, true);
            _delimiter = delimiter;
        }

        /// <summary>The fields of the next row; null at the end of the text.</summary>
        /// <exception cref="FormatException">A quoted field is not closed.</exception>
        public string[] GetDelimitedStrings()
        {
            if (_reader.Peek() < 0)
            {
                return null;
            }
            var fields = new List<string>();
            var field = new StringBuilder();
            bool quoted = false;
            while (true)
            {
                int next = _reader.Read();
                if (next < 0)
                {
                    if (quoted)
                    {
                        throw new FormatException("A quoted field is not closed.");
                    }
                    break;
                }
                char c = (char)next;
                if (quoted)
                {
                    if (c == '"')
                    {
                        if (_reader.Peek() == '"')
                        {
                            _reader.Read();
                            field.Append('"');
                        }
                        else
                        {
                            quoted = false;
                        }
                    }
                    else
                    {
                        field.Append(c);
                    }
                }
                else if (c == '"' && field.Length == 0)
                {
                    quoted = true;
                }
                else if (c == _delimiter)
                {
                    fields.Add(field.ToString());
                    field.Clear();
                }
                else if (c == '\r' || c == '\n')
                {
                    if (c == '\r' && _reader.Peek() == '\n')
                    {
                        _reader.Read();
                    }
                    break;
                }
                else
                {
                    field.Append(c);
                }
            }
            fields.Add(field.ToString());
            return fields.ToArray();
        }

        public void Dispose()
        {
            _reader.Dispose();
        }
    }
}

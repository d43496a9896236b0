/*
 * Writes rows of delimited text to a file or stream, with a comma as the separator unless one is
 * given. Each field is written as its ToString text. A field that contains the separator or a
 * double quote is wrapped in quotes, and any quotes inside it are doubled.
 */
using System;
using System.IO;
using System.Text;

namespace Obtanix.Settings
{
    public class DelimitedTextWriter : StreamWriter
    {
        private char _separator;

        public DelimitedTextWriter(string filename)
            : this(filename, ',', false)
        {
        }

        public DelimitedTextWriter(string filename, bool append)
            : this(filename, ',', append)
        {
        }

        public DelimitedTextWriter(string filename, Encoding enc, bool append)
            : this(filename, enc, ',', append)
        {
        }

        public DelimitedTextWriter(string filename, char separator, bool append) : base(filename, append)
        {
            _separator = separator;
        }

        public DelimitedTextWriter(string filename, Encoding enc, char separator, bool append) : base(filename, append, enc)
        {
            _separator = separator;
        }

        public DelimitedTextWriter(Stream stream)
            : this(stream, ',')
        {
        }

        public DelimitedTextWriter(Stream stream, char separator) : base(stream)
        {
            _separator = separator;
        }

        public DelimitedTextWriter(Stream stream, Encoding enc, char separator) : base(stream, enc)
        {
            _separator = separator;
        }

        public char Separator
        {
            get => _separator;
            set => _separator = value;
        }

        public void WriteFields(object[] content)
        {
            // For example, with a comma as the separator, {1, null, "a,b", "say \"hi\""} is
            // written as 1,,"a,b","say ""hi""". Null fields become empty text.
            for (int i = 0; i < content.Length; i++)
            {
                var field = content[i]?.ToString() ?? String.Empty;

                if (field.IndexOfAny(new[] { Separator, '\"' }) >= 0)
                    field = '"' + field.Replace("\"", "\"\"") + '"';

                Write(field);

                if (i < content.Length - 1)
                    Write(_separator);
            }
            // An empty array writes only the line terminator.
            Write(NewLine);
        }
    }
}

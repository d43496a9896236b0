using System.Collections.Generic;
using System.IO;

namespace Obtanix.ObjectFile.Coff
{
    /// <summary>
    /// Reads the global and static variables of a TI COFF file (.out, .obj) and hands them to a
    /// listener: from DWARF debug sections where the compiler wrote them, otherwise from the COFF
    /// symbolic debug entries of the symbol table. Initial values come from .cinit records and
    /// initialized sections.
    /// </summary>
    public class CoffFileParser
    {
        private readonly IObjectFileParserListener _listener;
        private FileStream _stream;

        public CoffFileParser(string path, IObjectFileParserListener listener)
        {
            _listener = listener;
            _stream = File.OpenRead(path);
        }

        public void Parse()
        {
            byte[] data = new byte[_stream.Length];
            _stream.Position = 0;
            int read = 0;
            while (read < data.Length)
            {
                int count = _stream.Read(data, read, data.Length - read);
                if (count == 0)
                {
                    throw new EndOfStreamException();
                }
                read += count;
            }

            CoffFile file = new CoffFile(data);
            List<ObjectVariable> variables = file.Contents(".debug_info") != null
                ? new DwarfReader(file.Contents, file.LittleEndian, 8 * file.UnitBytes).ReadVariables()
                : new CoffSymbolReader(file).ReadVariables();
            new VariableEmitter(_listener, file.ReadMemory, file.LittleEndian).Emit(variables);
        }

        public void Close()
        {
            if (_stream != null)
            {
                _stream.Close();
                _stream = null;
            }
        }
    }
}

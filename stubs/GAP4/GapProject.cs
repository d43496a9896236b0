// Stand-in for a GAP4 project (part of the GAP4 application stand-in): the blocks, their input
// and output fields and the input values, read from a plain text project file of the stand-in's
// own, one item a line:
//   block <Module.Block> <type>
//   input <field> [<value>]      value: a constant or a full field name, '!' before it = inverted
//   output <field>
// Field lines belong to the block above them; '#' starts a comment line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GAP4
{
    internal class GapProject
    {
        public readonly List<GapBlock> Blocks = new List<GapBlock>();

        public static GapProject Load(string fileName)
        {
            var project = new GapProject();
            GapBlock block = null;
            foreach (var line in File.ReadAllLines(fileName).Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")))
            {
                var words = line.Split(new[] { ' ', '\t' }, 3, StringSplitOptions.RemoveEmptyEntries);
                switch (words[0])
                {
                    case "block":
                        block = new GapBlock { Name = words[1], Type = words[2] };
                        project.Blocks.Add(block);
                        break;
                    case "input":
                    case "output":
                        block.Fields.Add(new GapField { Block = block, FullName = block.Name + "." + words[1], IsInput = words[0] == "input", Value = words.Length > 2 ? words[2] : "" });
                        break;
                    default:
                        throw new InvalidDataException($"{fileName}: unknown item '{line}'.");
                }
            }
            return project;
        }

        public GapBlock FindBlock(string blockName)
        {
            return Blocks.FirstOrDefault(block => string.Equals(block.Name, blockName, StringComparison.OrdinalIgnoreCase));
        }

        public GapField FindField(string fullFieldName)
        {
            return Blocks.SelectMany(block => block.Fields).FirstOrDefault(field => string.Equals(field.FullName, fullFieldName, StringComparison.OrdinalIgnoreCase));
        }
    }

    internal class GapBlock
    {
        public string Name;
        public string Type;
        public readonly List<GapField> Fields = new List<GapField>();
    }

    internal class GapField
    {
        public GapBlock Block;
        public string FullName;
        public bool IsInput;
        public string Value;
    }
}

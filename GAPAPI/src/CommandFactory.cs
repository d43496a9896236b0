using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;

namespace GAPAPI
{
    /// <summary>
    /// Reads one line of the GAP API pipe (see CommandBase) back into its command object.
    /// </summary>
    public class CommandFactory
    {
        private static readonly Type[] CommandTypes = typeof(CommandBase).Assembly.GetTypes()
            .Where(type => type.IsSubclassOf(typeof(CommandBase)) && !type.IsAbstract).ToArray();

        /// <summary>
        /// Throws a FormatException for a line that names no known command.
        /// </summary>
        public CommandBase CreateCommand(string line)
        {
            var separator = line.IndexOf(' ');
            var name = separator < 0 ? line : line.Substring(0, separator);
            var type = CommandTypes.FirstOrDefault(commandType => commandType.Name == name);
            if (type == null || separator < 0)
            {
                throw new FormatException($"Unknown GAP API command '{name}'.");
            }

            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(line.Substring(separator + 1))))
            {
                return (CommandBase)new DataContractJsonSerializer(type).ReadObject(stream);
            }
        }
    }
}

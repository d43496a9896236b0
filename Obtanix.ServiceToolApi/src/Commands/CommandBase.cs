using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Obtanix.ServiceToolApi.Commands
{
    public enum ResultCode
    {
        Success,
        Failure,
        NotSupported
    }

    /// <summary>
    /// A command of the ToolKit API. The same object travels both ways: the client sends it with
    /// its arguments and an Id of its choice, ToolKit sends it back with Result (ErrorMessage on
    /// failure) and the command's values. On the pipe it is one UTF-8 line: the command's name, a
    /// space and its public fields as JSON, for example
    /// AddToNewContainer {"ErrorMessage":null,"Id":4,"Result":0,"ParameterNames":["Engine.Speed","Engine.Temperature"]}
    /// A field left out keeps its default; a command without arguments may be sent by its name alone.
    /// </summary>
    public abstract class CommandBase
    {
        private static readonly Type[] CommandTypes = typeof(CommandBase).Assembly.GetTypes()
            .Where(type => type.IsSubclassOf(typeof(CommandBase)) && !type.IsAbstract).ToArray();

        /// <summary>
        /// A reply carries the Id of its request.
        /// </summary>
        public int Id;
        public ResultCode Result;
        public string ErrorMessage;

        /// <summary>
        /// The command's name on the pipe.
        /// </summary>
        public virtual string CommandIdentifier => GetType().Name;

        public void Send(TextWriter writer)
        {
            string line;
            using (var stream = new MemoryStream())
            {
                new DataContractJsonSerializer(GetType()).WriteObject(stream, this);
                line = CommandIdentifier + " " + Encoding.UTF8.GetString(stream.ToArray());
            }

            // A line is written and flushed as a whole, also when several threads send.
            lock (writer)
            {
                writer.WriteLine(line);
                writer.Flush();
            }
        }

        /// <summary>
        /// A line that names no command is read as an UnknownCommand with its Id.
        /// </summary>
        public static CommandBase Read(string line)
        {
            var separator = line.IndexOf(' ');
            var name = separator < 0 ? line : line.Substring(0, separator);
            var type = CommandTypes.FirstOrDefault(commandType => commandType.Name == name) ?? typeof(UnknownCommand);

            var json = separator < 0 ? "{}" : line.Substring(separator + 1);
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                var command = (CommandBase)new DataContractJsonSerializer(type).ReadObject(stream);
                if (command is UnknownCommand unknown)
                {
                    unknown.Name = name;
                }

                return command;
            }
        }
    }

    /// <summary>
    /// A command ToolKit does not know, answered NotSupported under the name and Id it came with.
    /// </summary>
    public sealed class UnknownCommand : CommandBase
    {
        internal string Name;

        public override string CommandIdentifier => Name;
    }
}

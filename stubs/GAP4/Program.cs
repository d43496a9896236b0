// Stand-in for the GAP4 application (a host program, not rebuilt): started as "GAP4 <project file>",
// it hosts the real GAPAPIService on pipe GAPAPI-<pid> and answers the GAP API commands from the
// project it loaded (see GapProject). A command it cannot serve is refused with its ResultCode:
// INVALID_STATE without a loaded project, NOT_FOUND for an unknown block or field, BAD_ARGUMENT for
// the value of an output field. Going to a block or field and showing GAP are written to the
// console, as there is no window.
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using GAPAPI;

namespace GAP4
{
    internal static class Program
    {
        private static readonly ManualResetEventSlim CloseRequested = new ManualResetEventSlim();
        private static string _projectFileName;
        private static GapProject _project;
        private static volatile bool _isLoadingProject;

        private static void Main(string[] args)
        {
            // Under Mono the instances of a pipe name share one listening socket, closed with the last of them, so
            // a client that connects while the service goes from one connection to the next is dropped (on Windows
            // it waits for the next instance). One more instance, never connected, keeps the socket open.
            var pipeHolder = Environment.OSVersion.Platform == PlatformID.Win32NT ? null : new NamedPipeServerStream($"GAPAPI-{Process.GetCurrentProcess().Id}",
                PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            using (pipeHolder)
            using (var service = new GAPAPIService())
            {
                service.CommandReceived += OnCommandReceived;
                _isLoadingProject = args.Length > 0;
                _projectFileName = args.Length > 0 ? Path.GetFullPath(args[0]) : "";
                service.Start();
                if (args.Length > 0)
                {
                    _project = GapProject.Load(_projectFileName);
                    _isLoadingProject = false;
                    Console.WriteLine($"Loaded {_projectFileName}: {_project.Blocks.Count} blocks");
                }
                CloseRequested.Wait();
            }
        }

        private static void OnCommandReceived(GAPAPIService service, CommandBase command)
        {
            command.Result = new Result { ResultCode = Serve(command) };
            service.Reply(command);
            if (command is CloseCommand)
            {
                CloseRequested.Set();
            }
        }

        private static ResultCode Serve(CommandBase command)
        {
            switch (command)
            {
                case InitializeCommand initialize:
                    return initialize.ApiVersion <= GAPAPIService.CurrentApiVersion ? ResultCode.SUCCESS : ResultCode.NOT_SUPPORTED;
                case GetProjectFileNameCommand getProjectFileName:
                    getProjectFileName.Value = _projectFileName;
                    return ResultCode.SUCCESS;
                case GetIsLoadingProjectCommand getIsLoadingProject:
                    getIsLoadingProject.Value = _isLoadingProject;
                    return ResultCode.SUCCESS;
                case ShowGapCommand _:
                    Console.WriteLine("GAP brought to the front");
                    return ResultCode.SUCCESS;
                case CloseCommand _:
                    return ResultCode.SUCCESS;
            }

            var project = _isLoadingProject ? null : _project;
            if (project == null)
            {
                return ResultCode.INVALID_STATE;
            }

            switch (command)
            {
                case GoToBlockCommand goToBlock:
                    return Select(project.FindBlock(goToBlock.BlockName)?.Name, false);
                case GoToFieldCommand goToField:
                    return Select(project.FindField(goToField.FullFieldName)?.FullName, goToField.OpenFieldEditor);
                case GetBlockInputFieldsCommand getBlockInputFields:
                {
                    var block = project.FindBlock(getBlockInputFields.BlockName);
                    if (block == null)
                    {
                        return ResultCode.NOT_FOUND;
                    }
                    getBlockInputFields.Value = block.Fields.Where(field => field.IsInput).Select(field => field.FullName).ToArray();
                    return ResultCode.SUCCESS;
                }
                case GetBlockNameCommand getBlockName:
                    getBlockName.Value = project.FindField(getBlockName.FullFieldName)?.Block.Name ?? "";
                    return ResultCode.SUCCESS;
                case GetInputValueCommand getInputValue:
                {
                    var field = project.FindField(getInputValue.FullInputFieldName);
                    if (field == null)
                    {
                        return ResultCode.NOT_FOUND;
                    }
                    if (!field.IsInput)
                    {
                        return ResultCode.BAD_ARGUMENT;
                    }
                    getInputValue.HasInvertBubble = field.Value.StartsWith(API.INVERT_SEPARATOR);
                    getInputValue.Value = getInputValue.HasInvertBubble ? field.Value.Substring(API.INVERT_SEPARATOR.Length) : field.Value;
                    return ResultCode.SUCCESS;
                }
                case GetBlockPropertiesCommand getBlockProperties:
                {
                    var block = project.FindBlock(getBlockProperties.BlockName);
                    if (block == null)
                    {
                        return ResultCode.NOT_FOUND;
                    }
                    var moduleAndBlock = block.Name.Split(new[] { '.' }, 2);
                    getBlockProperties.Value = new BlockProperties
                    {
                        Name = block.Name,
                        Type = block.Type,
                        Module = moduleAndBlock[0],
                        BlockName = moduleAndBlock.Last()
                    };
                    return ResultCode.SUCCESS;
                }
                default:
                    return ResultCode.NOT_SUPPORTED;
            }
        }

        private static ResultCode Select(string name, bool openFieldEditor)
        {
            if (name == null)
            {
                return ResultCode.NOT_FOUND;
            }
            Console.WriteLine(openFieldEditor ? $"Selected {name}, field editor open" : $"Selected {name}");
            return ResultCode.SUCCESS;
        }
    }
}

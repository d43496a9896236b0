using System;
using System.ComponentModel;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Interfaces
{
    /// <summary>
    /// The help file of the open tool: whether there is one and of which kind, and showing a
    /// topic of it. PropertyChanged tells when IsToolHelpAvailable changes.
    /// </summary>
    public interface IToolHelpProvider : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised when the tool's help file was changed outside the ToolKit.
        /// </summary>
        event Action ToolHelpFileChanged;

        bool IsToolHelpAvailable { get; }

        bool IsToolHelpCompiledHtml { get; }

        bool IsToolHelpPdf { get; }

        /// <summary>
        /// Opens the help file at the topic the descriptor links to.
        /// </summary>
        void ShowHelpTopic(HelpInformationDescriptor helpInformation);
    }
}

/*
 * Builds a pickable tree from a settings file's visible parameters, and writes the ticked ones
 * into a new partial settings file that opens in its own editor. The constructor fills the tree
 * and the load-message defaults, and the view binds to the tree and the message properties. Each
 * tree node change asks WPF to recheck command states, which can call
 * CanCreatePartialSettingsFile. CreatePartialSettingsFile then gathers the ticked parameter nodes,
 * copies notes and message options, and passes the new file to the editor factory.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Obtanix.DataAccess;
using Obtanix.Settings;
using Obtanix.ToolDesigner.ParameterTree;
using Obtanix.ToolDesigner.ParameterTree.DelimitedNameTree;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.Settings
{
    internal class PartialSettingsCreationViewModel : INotifyPropertyChanged
    {
        private string _notes;
        private bool _showMessageOnLoad;
        private bool _showWarningIcon;
        private string _messageText;

        private DelimitedNameTree _settingsParametersTree;
        /// <summary>
        /// Not set by the constructor: SetUserInteraction must supply it before
        /// CreatePartialSettingsFile runs with nothing ticked, since that path reports through it.
        /// </summary>
        private IUserInteraction _userInteraction;
        private readonly SettingsFile _settingsFile;
        private readonly SettingsEditorFactory _settingsEditorFactory;
        private readonly ToolDocument _toolDocument;

        private const string InitialPartialSettingsFileLoadMessage = "Please be aware that the settings being loaded are a subset of the application’s settings.";

        public PartialSettingsCreationViewModel(SettingsFile settingsFile, SettingsEditorFactory settingsEditorFactory, ToolDocument toolDocument)
        {
            _settingsFile = settingsFile;
            _settingsEditorFactory = settingsEditorFactory;
            _toolDocument = toolDocument;
            // A saved file gives its file name without folder or extension, so a path ending in
            // Rig.set gives "Rig Settings"; a blank path falls back to the SID specification.
            SettingsName = string.IsNullOrWhiteSpace(_settingsFile.FilePath)
                ? _settingsFile.SidSpecification + " Settings"
                : Path.GetFileNameWithoutExtension(_settingsFile.FilePath) + " Settings";

            InitializePartialSettingsFileLoadMessagePropertiesPanel();
            PopulateTree();
        }

        public string SettingsName { get; private set; }

        public string Notes
        {
            get
            {
                return this._notes;
            }
            set
            {
                this._notes = value;
                this.SignalPropertyChanged("Notes");
            }
        }

        public DelimitedNameTree Parameters
        {
            get
            {
                return this._settingsParametersTree;
            }
        }

        public bool ShowMessageOnLoad
        {
            get
            {
                return this._showMessageOnLoad;
            }
            set
            {
                this._showMessageOnLoad = value;
                this.SignalPropertyChanged("ShowMessageOnLoad");
            }
        }

        public bool ShowWarningIcon
        {
            get
            {
                return this._showWarningIcon;
            }
            set
            {
                this._showWarningIcon = value;
                this.SignalPropertyChanged("ShowWarningIcon");
            }
        }

        public string MessageText
        {
            get
            {
                return this._messageText;
            }
            set
            {
                this._messageText = value;
                this.SignalPropertyChanged("MessageText");
            }
        }

        public void SetUserInteraction(IUserInteraction userInteraction)
        {
            this._userInteraction = userInteraction;
        }

        public bool CreatePartialSettingsFile()
        {
            // Only ticked parameter nodes count, so a ticked folder with no ticked parameter
            // beneath it still leaves this list empty.
            IList<IParameter> partialSettings = GetPartialSettings();
            if (partialSettings.Count == 0)
            {
                this._userInteraction.DisplayError("Error", "There are no settings selected to save.");
                return false;
            }

            var partialSettingsFile = new SettingsFile(this._settingsFile, partialSettings);
            partialSettingsFile.Notes = this.Notes;

            // With the message switched off, the text is cleared to null and the warning flag is
            // not set, so text typed earlier is not saved.
            if (this.ShowMessageOnLoad)
            {
                partialSettingsFile.LoadMessage = this.MessageText;
                partialSettingsFile.ShowLoadMessageAsWarning = this.ShowWarningIcon;
            }
            else
            {
                partialSettingsFile.LoadMessage = null;
            }

            // The factory gets the document so that the new editor opens against the same tool.
            this._settingsEditorFactory.BuildSettingsEditorFromPartial(partialSettingsFile, this._toolDocument);

            return true;
        }

        public bool CanCreatePartialSettingsFile()
        {
            // Only the descendants of each root are tested, never the root itself; one checked
            // node anywhere below any root is enough.
            return this._settingsParametersTree.Any((TreeNode node) =>
            {
                return IsChildNodeChecked(node);
            });
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private bool IsChildNodeChecked(TreeNode parentNode)
        {
            // Depth-first: it stops at the first checked ICheckableTreeNode, whether it is a
            // direct child or deeper down.
            foreach (TreeNode child in parentNode.Nodes)
            {
                if (child is ICheckableTreeNode checkableTreeNode && checkableTreeNode.IsChecked)
                {
                    return true;
                }
                else if (this.IsChildNodeChecked(child))
                {
                    return true;
                }
            }

            return false;
        }

        private void PopulateTree()
        {
            // Folder nodes come from the checkable folder factory, so branches show tick boxes as
            // well as leaves.
            this._settingsParametersTree = new DelimitedNameTree(new CheckableFolderTreeNodeFactory(), this._settingsFile.ApplicationDescription);
            // Any node property change, such as a tick, leads to TreeNodePropertyChanged, which
            // makes the enable state of commands be recomputed.
            this._settingsParametersTree.TreeNodePropertyChanged += TreeNodePropertyChanged;

            if (this._settingsFile == null)
            {
                return;
            }

            foreach (IParameter parameter in this._settingsFile)
            {
                // Hidden parameters get no node, so they can never end up in a partial file.
                if (!parameter.IsHidden)
                {
                    // The parameter name is split by the tree into folder levels, and the leaf
                    // node keeps the parameter itself.
                    this._settingsParametersTree.AddNode(parameter.Name, new CheckableParameterTreeNodeFactory(parameter));
                }
            }
        }

        private void TreeNodePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Asks WPF to call every command's CanExecute again, so the create command follows the
            // current ticks.
            CommandManager.InvalidateRequerySuggested();
        }

        private IList<IParameter> GetPartialSettings()
        {
            var parameters = new List<IParameter>();
            // Each root is handled through its children, so a parameter node placed directly at
            // root level is never collected.
            foreach (var rootNode in this._settingsParametersTree)
            {
                GetSelectedParameters(rootNode, parameters);
            }

            return parameters;
        }

        /// <summary>
        /// Adds every ticked parameter node found below the given node to the list; the result is
        /// always true.
        /// </summary>
        private bool GetSelectedParameters(TreeNode node, List<IParameter> partialSettings)
        {
            partialSettings.AddRange(node.Nodes
                .Where((TreeNode child) =>
                {
                    // The recursion sits in the filter, and its true result keeps every child, so
                    // each branch is walked before the parameter check.
                    return this.GetSelectedParameters(child, partialSettings);
                })
                .Where((TreeNode child) =>
                {
                    // Folder nodes fail this test even when ticked, so only parameter nodes give
                    // entries.
                    return child is CheckableParameterTreeNode checkableTreeNode && checkableTreeNode.IsChecked;
                })
                .Select((TreeNode child) =>
                {
                    return ((CheckableParameterTreeNode)child).Parameter;
                }));

            return true;
        }

        private void SignalPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void InitializePartialSettingsFileLoadMessagePropertiesPanel()
        {
            // The message panel opens switched on with the warning icon shown.
            this.ShowMessageOnLoad = true;
            // The default message of the options, as the user last set it.
            this.MessageText = WpfApplicationProperties.Singleton.DefaultLoadSettingsMessage ?? InitialPartialSettingsFileLoadMessage;
            this.ShowWarningIcon = true;
        }
    }
}

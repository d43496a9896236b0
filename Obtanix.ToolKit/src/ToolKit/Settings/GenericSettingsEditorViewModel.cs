/*
 * Drives the generic editor for a settings file: a tree of the file's visible parameters, and a
 * panel showing the controls for the selected tree node. The constructor builds the panel, fills
 * the tree from the file, and announces the title. When a tree node becomes selected, the tree's
 * callback sets SelectedTreeNode, which swaps the panel's descriptors and refreshes the count
 * text. Number-format changes, search and export all act on the tree or file loaded at
 * construction.
 */
namespace Obtanix.ToolKit.Settings
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using Obtanix.DataAccess;
    using Obtanix.DataAccess.Formatters;
    using Obtanix.Settings;
    using Obtanix.ToolDesigner.ParameterTree;
    using Obtanix.ToolKit.Search;

    public class GenericSettingsEditorViewModel : BaseSettingsEditorViewModel, IGenericSettingsEditorViewModel
    {
        /// <summary>
        /// Format for SettingsCount. For example, a node with 12 control descriptors shows "12
        /// settings".
        /// </summary>
        private const string SettingsCountText = "{0} settings";

        private GenericSettingsTree _settingsParametersTree;
        private GenericSettingsTreeNode _selectedParameter;
        private readonly IServiceProvider _serviceProvider;

        public GenericSettingsEditorViewModel(
            IUserInteraction userInteraction,
            SettingsFile settingsFile,
            SettingsEditorTitleFactory titleFactory,
            Action onClose,
            ISynchronizeInvoke synchronizingObject,
            IServiceProvider serviceProvider) : base(userInteraction, settingsFile, titleFactory, onClose, synchronizingObject, serviceProvider)
        {
            _serviceProvider = serviceProvider;
            // The panel is created before OpenFile because selecting a tree node later writes
            // descriptors into it.
            SettingsEditorPanelViewModel = new SettingsEditorPanelViewModel(_serviceProvider, settingsFile, userInteraction);

            OpenFile();

            SignalPropertyChanged(nameof(EditorTitle));
        }

        public override void Dispose()
        {
            base.Dispose();
            // The tree is created in the constructor, so it exists here unless construction
            // failed.
            _settingsParametersTree.Dispose();
        }

        public GenericSettingsTree SettingsParametersTree
        {
            get => _settingsParametersTree;

            private set
            {
                _settingsParametersTree = value;
                SignalPropertyChanged(nameof(SettingsParametersTree));
            }
        }

        public GenericSettingsTreeNode SelectedTreeNode
        {
            get => _selectedParameter;

            set
            {
                // The value must not be null, because its ControlDescriptors are read at once.
                // Change notifications go out only after the panel holds the new descriptors.
                _selectedParameter = value;
                // The wait indicator wraps only the descriptor swap, which builds the controls for
                // every setting under the node.
                UserInteraction.Wait();
                SettingsEditorPanelViewModel.SetDescriptors(_selectedParameter.ControlDescriptors);
                UserInteraction.StopWaiting();
                WriteConstraintChanged(string.Empty);
                SignalPropertyChanged(nameof(SelectedTreeNode));
                SignalPropertyChanged(nameof(SettingsCount));
            }
        }

        public SettingsEditorPanelViewModel SettingsEditorPanelViewModel { get; }

        public bool ShowTitle => false;

        public bool ShowRightSeparator => false;

        public string SettingsCount
        {
            get
            {
                if (SelectedTreeNode != null)
                {
                    // Returns null when nothing is selected, so nothing is shown until the first
                    // selection.
                    return string.Format(SettingsCountText, SelectedTreeNode.ControlDescriptors.Count);
                }

                return null;
            }
        }

        /// <summary>
        /// Applies the newly chosen format to the whole tree, not only to the selected node.
        /// </summary>
        public void ShowPrecisionDialog()
        {
            var result = UserInteraction.EditPreferredNumberFormat();

            _settingsParametersTree.SetNumberFormat(result);
        }

        public void Search()
        {
            var searchWindowService = (ISearchWindowService)_serviceProvider.GetService(typeof(ISearchWindowService));
            searchWindowService.DisplaySearchView(_settingsParametersTree, SettingsFile);
        }

        /// <summary>
        /// Answers IWriteConstraintChangeService with this view model itself, so controls that ask
        /// for that service report to this editor. Every other type goes to the injected provider.
        /// </summary>
        public override object GetService(Type serviceType)
        {
            if (serviceType == typeof(IWriteConstraintChangeService))
            {
                return this;
            }

            return _serviceProvider.GetService(serviceType);
        }

        public override void Export(SettingsFile settingsFile, IExportFormatter formatter)
        {
            // The preferred number format is passed as text, so exported numbers follow the user's
            // current precision choice.
            settingsFile.Export(formatter, UserInteraction.PreferredNumberFormat.ToString());
        }

        private void OpenFile()
        {
            NotesText = SettingsFile.Notes;

            PopulateTree();
        }

        private void PopulateTree()
        {
            // The factory is given false for useFullPathName, so controls in this editor are
            // labelled with the last sub-name only. The callback ties tree selection back to
            // SelectedTreeNode.
            SettingsParametersTree = new GenericSettingsTree(
                SettingsFile.ApplicationDescription,
                SelectedNamespaceChanged,
                new GenericSettingsEditorControlDescriptorFactory(_serviceProvider, SettingsFile, UserInteraction, false));

            foreach (var parameter in SettingsFile.SortedSettings)
            {
                // Hidden settings never enter the tree, so they cannot be shown, searched or
                // counted.
                if (!parameter.IsHidden)
                {
                    _ = new CheckableParameterTreeNodeFactory(parameter);
                    SettingsParametersTree.AddParameter(parameter);
                }
            }
        }

        /// <summary>
        /// The callback also fires for nodes that stop being selected. Those calls are ignored, so
        /// the previous selection stays until a new node is selected.
        /// </summary>
        private void SelectedNamespaceChanged(TreeNode selectionChangedTreeNode)
        {
            if (selectionChangedTreeNode.IsSelected)
            {
                SelectedTreeNode = (GenericSettingsTreeNode)selectionChangedTreeNode;
            }
        }
    }
}

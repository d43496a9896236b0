using System;
using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;


namespace Obtanix.ToolKit.Settings
{
    /// <summary>
    /// Represents the view-model for the settings editor panel.
    /// </summary>
    public class SettingsEditorPanelViewModel : IDisposable
    {
        #region Data Members
        private readonly ISettingsFile _settingsFile;
        /// <summary>
        /// Descriptor of parameter group to be used for creation of the parameter group view-model.
        /// </summary>
        private ParameterGroupDescriptor _paramerterGroupDescriptor = new ParameterGroupDescriptor();
        #endregion Data Members

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the SettingsEditorPanelViewModel class.
        /// </summary>
        /// <param name="serviceProvider">The controller's service provider.</param>
        /// <param name="settingsFile">The open settings file whose contents to display.</param>
        /// <param name="userInteraction">The user interaction.</param>
        public SettingsEditorPanelViewModel(IServiceProvider serviceProvider, ISettingsFile settingsFile, IUserInteraction userInteraction)
        {
            ServiceProvider = serviceProvider;
            _settingsFile = settingsFile;
            UserInteraction = userInteraction;
            // The registry connects the group view-model to the settings file's parameters. It is
            // notified only after the view-model exists.
            ParameterDocumentUserRegistry registry = new ParameterDocumentUserRegistry();
            // This replaces the field initializer's instance, so the group starts with no title
            // and no separator. The view-model created next holds this same descriptor.
            _paramerterGroupDescriptor = new ParameterGroupDescriptor
            {
                ShowRightSeparator = false,
                Title = null
            };
            // The polling group is always null here because the panel edits a settings file, not a
            // live device.
            ParameterGroupViewModel = new ParameterGroupViewModel(_paramerterGroupDescriptor, registry, () => NullParameterPollingGroupProvider.Singleton, serviceProvider);
            // This call comes after the group view-model is created so that the view-model
            // receives the notification that parameters are available.
            registry.ParametersAvailable(settingsFile);
        }
        #endregion Constructors

        #region IDisposable Members
        /// <summary>
        /// Releases resources used by this instance.
        /// </summary>
        public void Dispose()
        {
            // Disposing the group view-model releases its child view-models; the settings file
            // stays with the caller.
            ParameterGroupViewModel.Dispose();
        }
        #endregion IDisposable Members

        #region Properties
        /// <summary>
        /// Gets the parameter groupd view-model.
        /// </summary>
        public ParameterGroupViewModel ParameterGroupViewModel { get; }

        /// <summary>
        /// Gets the controller's service provider.
        /// </summary>
        public IServiceProvider ServiceProvider { get; }

        /// <summary>
        /// Gets the user interaction.
        /// </summary>
        public IUserInteraction UserInteraction { get; }

        /// <summary>
        /// Gets the localized title.
        /// </summary>
        public string Title => null;

        /// <summary>
        /// Gets the highlighted title text.
        /// </summary>
        public string HighlightedTitleText => null;

        /// <summary>
        /// Gets a value indicating whether to show right separator.
        /// </summary>
        public bool ShowRightSeparator => false;

        /// <summary>
        /// Gets or sets the parameter group's position in its page.
        /// </summary>
        public double Top { get => 0; set { } }

        /// <summary>
        /// Gets or sets the left of the editor panel.
        /// </summary>
        public double Left { get => 0; set { } }

        /// <summary>
        /// Gets or sets the width of the editor panel.
        /// </summary>
        public double Width { get => double.NaN; set { } }


        /// <summary>
        /// Gets or sets the height of the editor panel.
        /// </summary>
        public double Height { get => double.NaN; set { } }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Sets the descriptors.
        /// </summary>
        /// <param name="descriptors">The descriptors.</param>
        public void SetDescriptors(IEnumerable<IControlDescriptor> descriptors)
        {
            // Existing children are cleared first, so repeated calls replace the descriptor set
            // rather than adding to it.
            _paramerterGroupDescriptor.RemoveAllChildren();
            foreach (IControlDescriptor descriptor in descriptors)
            {
                // Every descriptor must derive from Node, otherwise the cast throws
                // InvalidCastException after some children have already been added.
                _paramerterGroupDescriptor.AddChild((Node)descriptor);
            }
        }
        #endregion Methods
    }
}

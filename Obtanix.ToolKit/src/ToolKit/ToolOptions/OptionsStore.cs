using Obtanix.ToolKit.ToolOptions.Services;

namespace Obtanix.ToolKit.ToolOptions
{
    /// <summary>
    /// Base of the options stores: the file service they load and save through, whether the
    /// options changed since they were last loaded or saved, and where they came from.
    /// </summary>
    public abstract class OptionsStore
    {
        protected OptionsStore()
        {
            FileService = new JsonFileService();
        }

        protected JsonFileService FileService { get; }

        /// <summary>
        /// Set by the options themselves when one of their values changes (see
        /// <see cref="IToolOptions.NotifyChanges"/>), cleared by a load or a save.
        /// </summary>
        public bool HasChanges { get; protected internal set; }

        public OptionsInitalizationStatus OptionsInitializationStatus { get; set; }

        public void ResetOptionsHasChanges()
        {
            HasChanges = false;
        }
    }
}

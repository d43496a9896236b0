using Obtanix.ToolKit;

namespace Obtanix.ToolKitWpf
{
    /// <summary>
    /// The application's way to GAP: shows the field behind a parameter in the GAP program
    /// installed on this computer. Registered only where the licence allows it.
    /// </summary>
    public class GapApiService : IGapApiService
    {
        private readonly GapApi.GapApi _gapApi = new GapApi.GapApi();

        /// <summary>
        /// True while GAP is installed where it is launched from.
        /// </summary>
        public bool IsAvailable => _gapApi.IsGapInstalled;

        /// <summary>
        /// Starts GAP (or reaches the running one) and goes to the field; failures are told through
        /// the user interaction.
        /// </summary>
        public async void GoToField(string fullFieldName, IUserInteraction userInteraction)
        {
            await _gapApi.GoToFieldAsync(fullFieldName, userInteraction);
        }
    }
}

using System;
using System.Windows.Forms;

namespace Obtanix.ToolKitWpf.Licensing
{
    /// <summary>
    /// Interface class for the license data controller.
    /// </summary>
    public interface ILicense : IDisposable
    {
        /// <summary>
        /// Check if the license data is authorized.
        /// </summary>
        /// <returns> True, if the license data is authorized. </returns>
        bool IsAuthorized();

        /// <summary>
        /// Opens (in a dialog) the dongle authorization.
        /// </summary>
        /// <param name="owner"> The parent, that owns the dialog. </param>
        /// <returns> True, if the license manger is authorized. </returns>
        bool Authorize(IWin32Window owner);

        /// <summary>
        /// Check if an Option is included within the License.
        /// </summary>
        /// <param name="optionNumber"> The requested Option. </param>
        /// <returns> True, if the requested option was licensed. </returns>
        bool IsOptionAvailable(int optionNumber);

        /// <summary>
        /// Transfers a license to another computer.
        /// </summary>
        /// <param name="directoryName"> The directory name only is expected. </param>
        void TransferLicIn(string directoryName);

        /// <summary>
        /// Transfers a license to another computer.
        /// </summary>
        /// <param name="directoryName"> The directory name only is expected. </param>
        void TransferLicOut(string directoryName);

        /// <summary>
        /// Transfers a license to another computer.
        /// </summary>
        /// <param name="directoryName"> The directory name only is expected. </param>
        void RegisterLicTransfer(string directoryName);
    }
}

// Stand-in for the licence server the licence authorization library asks: it authorizes nothing. Every
// key is refused, no licence verifies, and no licence can be moved, so the application's licence check
// stays in force.
namespace Obtanix.LicenseAuthorization
{
    public class LicenseAuthority
    {
        public const string RefusedMessage = "The license authority refused the request.";

        /// <summary>
        /// Authorizes the licence the key unlocks for the site; refused.
        /// </summary>
        public void Authorize(string licenseKey, SiteCode siteCode)
        {
            throw new LicenseAuthorizationException(RefusedMessage);
        }

        /// <summary>
        /// Whether a licence authorized on this machine is still valid; none is.
        /// </summary>
        public bool Verify()
        {
            return false;
        }

        /// <summary>
        /// Moves a licence in or out through the hand-off folder; refused.
        /// </summary>
        public void Transfer(string directoryName)
        {
            throw new LicenseAuthorizationException(RefusedMessage);
        }
    }
}

// Stand-in for the licence authorization library's site code: the code a user sends to obtain a
// licence key for one drive, derived here from the drive's identity and whether a trial licence is
// asked for.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Obtanix.LicenseAuthorization
{
    public class SiteCode
    {
        private readonly string _code;

        public SiteCode(HardwareIdentifier hardwareIdentifier, bool isTrialLicense)
        {
            if (hardwareIdentifier == null)
            {
                throw new ArgumentNullException(nameof(hardwareIdentifier));
            }

            HardwareIdentifier = hardwareIdentifier;
            IsTrialLicense = isTrialLicense;
            using (var sha = SHA256.Create())
            {
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(hardwareIdentifier.Identity + (isTrialLicense ? "|T" : "|F")));
                var hex = string.Concat(hash.Take(10).Select(b => b.ToString("X2")));
                _code = string.Join("-", Enumerable.Range(0, 4).Select(group => hex.Substring(group * 5, 5)));
            }
        }

        public HardwareIdentifier HardwareIdentifier { get; }

        public bool IsTrialLicense { get; }

        /// <summary>
        /// The code as shown to the user, four groups of five characters, e.g. "1A2B3-C4D5E-...".
        /// </summary>
        public override string ToString()
        {
            return _code;
        }
    }
}

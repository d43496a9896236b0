// Stand-in for the licence authorization library's error: a licence key, verification or
// transfer the licence authority refused.
using System;

namespace Obtanix.LicenseAuthorization
{
    public class LicenseAuthorizationException : Exception
    {
        public LicenseAuthorizationException(string message)
            : base(message)
        {
        }
    }
}

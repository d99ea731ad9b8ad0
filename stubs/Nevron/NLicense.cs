// Stand-in for the Nevron licence API (NLicense, NLicenseManager): holds the licence the program sets.
// It checks nothing and unlocks nothing; no Nevron component is used by the program beyond these calls.
namespace Nevron
{
    public class NLicense
    {
        public NLicense(string licenseKey)
        {
            LicenseKey = licenseKey;
        }

        public string LicenseKey { get; private set; }
    }

    public class NLicenseManager
    {
        private static readonly NLicenseManager _instance = new NLicenseManager();

        public static NLicenseManager Instance { get { return _instance; } }

        public NLicense License { get; private set; }

        /// <summary>
        /// Once true, a later SetLicense is ignored.
        /// </summary>
        public bool LockLicense { get; set; }

        public void SetLicense(NLicense license)
        {
            if (!LockLicense)
                License = license;
        }
    }
}

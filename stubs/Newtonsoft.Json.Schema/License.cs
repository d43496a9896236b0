// Stand-in for Newtonsoft.Json.Schema.License: the licence call is a no-op that grants nothing
// (the stand-in has no licensed features to unlock).
namespace Newtonsoft.Json.Schema
{
    public static class License
    {
        public static void RegisterLicense(string license)
        {
        }
    }
}

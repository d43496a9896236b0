namespace Obtanix.Update
{
    /// <summary>What is known of an update before it is loaded.</summary>
    public class ImmutableUpdateInfo
    {
        public ImmutableUpdateInfo(string platformId)
        {
            PlatformId = platformId;
        }

        /// <summary>The platform (hardware item number) the update is for; empty when any will do.</summary>
        public string PlatformId { get; }
    }
}

using System;

namespace Obtanix.DataAccess
{
    public partial class DeviceName
    {
        /// <summary>
        /// The name shown to the user was changed (the new name is passed), so what shows it can
        /// refresh.
        /// </summary>
        [field: NonSerialized]
        public event Action<string> Renamed;

        private void OnRenamed()
        {
            Renamed?.Invoke(LocalizedName);
        }
    }
}

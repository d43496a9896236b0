using System;
using Newtonsoft.Json;

namespace Obtanix.ToolKit.Tool.Trending.Calculations
{
    /// <summary>
    /// An input of a calculated plot of a data log: the data log source it reads from, and the
    /// time constant its values are smoothed with; the expression builder marks the cell being
    /// edited.
    /// </summary>
    public partial class ParameterVariable
    {
        /// <summary>
        /// The name of the data log source the parameter is read from.
        /// </summary>
        [JsonProperty(PropertyName = "DataLogSourceName")]
        public string DataLogSourceName { get; set; }

        /// <summary>
        /// The time constant, in seconds, of the first-order filter the values pass through; 0
        /// leaves them as they are.
        /// </summary>
        [JsonProperty(PropertyName = "Tau")]
        public double Tau { get; set; }

        /// <summary>
        /// True while the user edits the name.
        /// </summary>
        public bool IsRenaming { get; set; }

        /// <summary>
        /// True while the user edits the time constant.
        /// </summary>
        public bool IsChangingTau { get; set; }
    }
}

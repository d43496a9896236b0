using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.ToolOptions
{
    /// <summary>
    /// Stores information about a <see cref="DataLogSource"/> which is mapped to a plot
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class PlotDataLogSourceMap
    {
        /// <summary>
        /// Non parameter constructor for serialization
        /// </summary>
        [JsonConstructor]
        internal PlotDataLogSourceMap()
        {
        }

        /// <summary>
        /// The source name is copied at construction, so it stays in the serialized data even
        /// though the source object itself is not written.
        /// </summary>
        internal PlotDataLogSourceMap(Plot plot, DataLogSource dataLogSource)
        {
            this.Plot = plot;
            this.DataLogSource = dataLogSource;
            // Throws when dataLogSource is null, since its name is read right away.
            this.SourceName = dataLogSource.SourceName;
        }

        /// <summary>
        /// Gets the Plot
        /// </summary>
        [JsonProperty(PropertyName = "Plot")]
        public Plot Plot { get; private set; }

        /// <summary>
        /// Gets the Source Name of the Plot
        /// </summary>
        [JsonProperty(PropertyName = "SourceName")]
        public string SourceName { get; private set; }

        /// <summary>
        /// Gets the Data Log Source mapped to the plot
        /// </summary>
        public DataLogSource DataLogSource { get; internal set; }
    }
}

/*
 * Holds one grid row's height as a GridCellSize, which Newtonsoft.Json stores under Height and
 * ISerializable stores through GetObjectData and the matching constructor. A new row starts with a
 * default GridCellSize.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Obtanix.Localize;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool
{
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class GridRowDescriptor : ISerializable
    {
        [JsonProperty(PropertyName = "Height")]
        private GridCellSize _height = new GridCellSize();

        /// <inheritdoc />
        [JsonConstructor]
        public GridRowDescriptor() { }

        /// <inheritdoc />
        public GridRowDescriptor(GridCellSize height)
        {
            _height = height;
        }

        /// <inheritdoc />
        public GridRowDescriptor(SerializationInfo info, StreamingContext context)
        {
            // Reads the key that GetObjectData writes; both use nameof(_height), so renaming the
            // field changes the stored key.
            _height = info.Get<GridCellSize>(nameof(_height));
        }

        /// <inheritdoc />
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue(nameof(_height), _height);
        }

        public GridCellSize Height
        {
            get { return _height; }
            set { _height = value; }
        }
    }
}

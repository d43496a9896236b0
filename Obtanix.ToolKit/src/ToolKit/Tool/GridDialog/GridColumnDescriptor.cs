/*
 * Describes one grid column by its GridCellSize width, serialized under Width in JSON and under
 * _width in binary form.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Obtanix.DataSerialization;

namespace Obtanix.ToolKit.Tool
{
    using Obtanix.Utility;

    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class GridColumnDescriptor : ISerializable
    {
        [JsonProperty(PropertyName = "Width")]
        private GridCellSize _width = new GridCellSize();

        public GridColumnDescriptor()
        {

        }

        public GridColumnDescriptor(GridCellSize width)
        {
            _width = width;
        }

        public GridColumnDescriptor(SerializationInfo info, StreamingContext context)
        {
            _width = info.Get<GridCellSize>("_width");
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_width", _width);
        }

        public GridCellSize Width
        {
            get { return _width; }

            set { _width = value; }
        }
    }
}

/*
 * Models a plotted point whose X and Y values each come from a DoubleValueSourceDescriptor; the
 * point adds both descriptors as child nodes and passes them to a graph renderer in Specify. A
 * point can be built from two numbers, copied from another point, filled by JSON through the two
 * opted-in descriptor fields, or read through ISerializable. When a document context reports a
 * version below 63, the stored values are read as DataValueSerializationConverter objects and
 * become descriptors only when the context raises DeserializationFinished. Otherwise the
 * descriptors are read directly. GetObjectData always writes the descriptor form.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using Obtanix.DataAccess.Serialization;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;
using Newtonsoft.Json;
using Obtanix.ToolKit.Tool.Serialization;

namespace Obtanix.ToolKit.Tool.PlottingData
{
    /// <summary>
    /// DataPoint is a data model class defines a point in Cartesian coordinate system. 
    /// It has two coordinates, namely, the X and Y coordinates.
    /// </summary>
    [Serializable, JsonObject(MemberSerialization.OptIn)]
    public class DataPoint : Node, ISerializable, INotifyPropertyChanged
    {
        /// <summary>
        /// These hold values read from documents older than version 63 until
        /// DeserializationFinished converts them, and they stay null on every other path.
        /// </summary>
        private DataValueSerializationConverter _xValueSerializationConverter;
        private DataValueSerializationConverter _yValueSerializationConverter;

        [JsonProperty(PropertyName = "XDescriptor")]
        private DoubleValueSourceDescriptor _xDescriptor;
        [JsonProperty(PropertyName = "YDescriptor")]
        private DoubleValueSourceDescriptor _yDescriptor;

        public DataPoint(double x, double y)
        {
            _xDescriptor = new DoubleValueSourceDescriptor(x);
            _yDescriptor = new DoubleValueSourceDescriptor(y);

            AddChild(_xDescriptor);
            AddChild(_yDescriptor);
        }

        /// <summary>
        /// Builds new descriptor instances from the source point's descriptors, so the copy does
        /// not share descriptor objects with the original.
        /// </summary>
        public DataPoint(DataPoint dataPoint)
        {
            _xDescriptor = new DoubleValueSourceDescriptor(dataPoint._xDescriptor);
            _yDescriptor = new DoubleValueSourceDescriptor(dataPoint._yDescriptor);

            AddChild(_xDescriptor);
            AddChild(_yDescriptor);
        }

        /// <summary>
        /// Leaves both descriptors null and adds no children, and Json.NET fills the fields through
        /// their JsonProperty names.
        /// </summary>
        [JsonConstructor]
        public DataPoint()
        { 
        }

        internal DataPoint(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            if (context.Context is DocumentSerializationContext documentSerializationContext
                && documentSerializationContext.Version < 63)
            {
                _xValueSerializationConverter = info.Get<DataValueSerializationConverter>("_xDataValue");
                _yValueSerializationConverter = info.Get<DataValueSerializationConverter>("_yDataValue");

                // Conversion waits until the whole document has finished deserializing, and the
                // handler is where this path adds the descriptors as children.
                documentSerializationContext.DeserializationFinished += DeserializationFinished;
            }
            else
            {
                _xDescriptor = info.Get<DoubleValueSourceDescriptor>("_xDescriptor");
                _yDescriptor = info.Get<DoubleValueSourceDescriptor>("_yDescriptor");
            }
        }

        private void DeserializationFinished(DocumentSerializationContext context)
        {
            // A non-null constant becomes a fixed-value descriptor, and otherwise the descriptor
            // refers to a tool parameter by name.
            if (_xValueSerializationConverter.ConstantValue != null)
            {
                _xDescriptor = new DoubleValueSourceDescriptor((double)_xValueSerializationConverter.ConstantValue);
            }
            else
            {
                _xDescriptor = new DoubleValueSourceDescriptor(_xValueSerializationConverter.ToolParameterName);
            }

            if (_yValueSerializationConverter.ConstantValue != null)
            {
                _yDescriptor = new DoubleValueSourceDescriptor((double)_yValueSerializationConverter.ConstantValue);
            }
            else
            {
                _yDescriptor = new DoubleValueSourceDescriptor(_yValueSerializationConverter.ToolParameterName);
            }

            AddChild(_xDescriptor);
            AddChild(_yDescriptor);
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            // These keys match the ones read by the version 63 and later branch of the
            // deserialization constructor.
            info.AddValue("_xDescriptor", _xDescriptor);
            info.AddValue("_yDescriptor", _yDescriptor);
        }

        /// <summary>
        /// X-coordinate descriptor of the DataPoint.
        /// </summary>
        public DoubleValueSourceDescriptor XDescriptor
        {
            get
            {
                return _xDescriptor;
            }
        }

        /// <summary>
        /// Y-coordinate descriptor of the DataPoint.
        /// </summary>
        public DoubleValueSourceDescriptor YDescriptor
        {
            get
            {
                return _yDescriptor;
            }
        }

        public override void Specify(IGraphRenderer formatter)
        {
            formatter.RenderDataPoint(_xDescriptor, _yDescriptor);
        }
    }
}

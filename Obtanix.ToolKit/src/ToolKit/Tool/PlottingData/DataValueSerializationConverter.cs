using System;
using System.Runtime.Serialization;
using Obtanix.DataAccess;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool.PlottingData
{
    /// <summary>
    /// The value of a coordinate of a data point as files before version 63 stored it: a
    /// constant, or else the name of the tool parameter it follows. Read only while loading such
    /// a file; the point turns it into a value source.
    /// </summary>
    [Serializable]
    public class DataValueSerializationConverter : ISerializable
    {
        public DataValueSerializationConverter(double? constantValue, ToolParameterName toolParameterName)
        {
            ConstantValue = constantValue;
            ToolParameterName = toolParameterName;
        }

        protected DataValueSerializationConverter(SerializationInfo info, StreamingContext context)
        {
            if (info.Exists("_constantValue"))
            {
                ConstantValue = info.Get<double?>("_constantValue");
            }
            if (info.Exists("_toolParameterName"))
            {
                ToolParameterName = info.Get<ToolParameterName>("_toolParameterName");
            }
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_constantValue", ConstantValue);
            info.AddValue("_toolParameterName", ToolParameterName);
        }

        /// <summary>
        /// The constant value; null when the value follows a parameter.
        /// </summary>
        public double? ConstantValue { get; }

        public ToolParameterName ToolParameterName { get; }
    }
}

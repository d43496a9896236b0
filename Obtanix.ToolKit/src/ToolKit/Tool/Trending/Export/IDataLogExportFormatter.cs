using System;
using System.Collections.Generic;
using System.IO;
using Obtanix.ToolKit.Tool.Trending.DataLogging;

namespace Obtanix.ToolKit.Tool.Trending.Export
{
    /// <summary>
    /// Writes an exported data log in one file format: the header, one row of samples at a time,
    /// then the end.
    /// </summary>
    public interface IDataLogExportFormatter : IDisposable
    {
        void WriteHeader(Stream stream, ExportDescriptor exportDescriptor);

        void WritePlotData(ExportDescriptor exportDescriptor, Dictionary<DataLogParameterDescriptor, ParameterValueSample> parameterValueSamples);

        void FinishWriting();
    }
}

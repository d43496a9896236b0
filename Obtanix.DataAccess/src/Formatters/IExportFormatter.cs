using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess.Formatters
{
    /// <summary>
    /// Writes a settings export (HTML, text, ...): a header, then each setting, then Close. Values
    /// arrive already formatted.
    /// </summary>
    public partial interface IExportFormatter
    {
        /// <summary>headerTable holds one label/value pair per row.</summary>
        void RenderHeader(string mainHeading, string[,] headerTable, string additionalText);

        void RenderBasicParameter(ParameterName name, string value, string units);

        void RenderArrayParameter(ParameterName name, string[] values, string units);

        void RenderLogicManagerParameter(ParameterName name, string logicValue, string delayOnText, string delayOnValue,
            string delayOffText, string delayOffValue, string delayUnits);

        void RenderLookupTable2DParameter(ParameterName indexName, string[] indexValues, string indexUnits,
            ParameterName outputName, string[] outputValues, string outputUnits);

        void RenderLookupTable3DParameter(ParameterName vertIndexName, string[] vertIndexValues, string vertIndexUnits,
            ParameterName horzIndexName, string[] horzIndexValues, string horzIndexUnits,
            ParameterName outputName, string[] outputValues, string outputUnits);

        void Close();
    }
}

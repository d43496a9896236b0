using System.IO;
using System.Xml;
using Obtanix.ToolKit.ToolSpecification;

namespace Obtanix.Automation
{
    /// <summary>
    /// The tool utilities of the automation framework: a tool
    /// specification from a tool file, and the localization of a tool.
    /// </summary>
    public static partial class Tasks
    {
        /// <summary>
        /// This method generates a ToolSpecification from the given obtanix tool file (wstool).
        /// </summary>
        /// <param name="toolPath">The full path for the tool file to deserialize</param>
        /// <returns>a tool specification document</returns>
        public static XmlDocument CreateToolSpecification(string toolPath)
        {
            // The file is opened read-only and stays open until generation finishes, because the
            // generator reads from this stream.
            using (FileStream input = new FileStream(toolPath, FileMode.Open, FileAccess.Read))
            {
                // Schema version 0 is passed; the other overload lets the caller choose the
                // version.
                ToolSpecificationGenerator generator = new ToolSpecificationGenerator(input, toolPath, 0);
                generator.Generate(new Obtanix.ToolKit.LegacyUISerialization.LegacyUIDeserializer(), ServiceProvider.Singleton);
                return generator.ToolSpecification;
            }
        }

        /// <summary>
        /// This method generates a ToolSpecification from the given obtanix tool file (wstool).
        /// </summary>
        /// <param name="toolPath">The full path for the tool file to deserialize</param>
        /// <param name="schemaVersion">Schema version to get the objectid from.</param>
        /// <returns>a tool specification document</returns>
        public static XmlDocument CreateToolSpecification(string toolPath, int schemaVersion)
        {
            using (FileStream input = new FileStream(toolPath, FileMode.Open, FileAccess.Read))
            {
                ToolSpecificationGenerator generator = new ToolSpecificationGenerator(input, toolPath, schemaVersion);
                generator.Generate(new Obtanix.ToolKit.LegacyUISerialization.LegacyUIDeserializer(), ServiceProvider.Singleton);
                return generator.ToolSpecification;
            }
        }

        /// <summary>
        /// This function localizes the supplied tool
        /// </summary>
        /// <param name="sourceToolFilePath"> The path of the tool to localize. </param>
        /// <param name="localizationAddInName"> The name of the localization AddIn (dll) to used to localize the tool.  The default file extension is '.dll'. The default location for addins is 'C:\ProgramData\Obtanix\AddIns'.  A specify path can be defined as part of this file name. </param>
        public static void LocalizeTool(string sourceToolFilePath, string localizationAddInName)
        {
            // An empty add-in path is passed when the caller supplies no path.
            Localization.LocalizeTool(sourceToolFilePath, localizationAddInName, "", ServiceProvider.Singleton);
        }

        /// <summary>
        /// This function localizes the supplied tool
        /// </summary>
        /// <param name="sourceToolFilePath"> The path of the tool to localize. </param>
        /// <param name="localizationAddInName"> The name of the localization AddIn (dll) to used to localize the tool.  The default file extension is '.dll'. The default location for addins is 'C:\ProgramData\Obtanix\AddIns'.  A specify path can be defined as part of this file name. </param>
        /// <param name="localizationAddInsPath"> A path to where localization AddIns can be found.</param>
        public static void LocalizeTool(string sourceToolFilePath, string localizationAddInName, string localizationAddInsPath)
        {
            Localization.LocalizeTool(sourceToolFilePath, localizationAddInName, localizationAddInsPath, ServiceProvider.Singleton);
        }

        /// <summary>
        /// This function localizes the supplied tool, then writes that tool to a specified path
        /// </summary>
        /// <param name="sourceToolFilePath"> The path of the tool to localize. </param>
        /// <param name="localizationAddInName"> The name of the localization AddIn (dll) to used to localize the tool.  The default file extension is '.dll'. The default location for addins is 'C:\ProgramData\Obtanix\AddIns'.  A specify path can be defined as part of this file name. </param>
        /// <param name="outputToolFilePath"> The path that the localized tool will be saved to. </param>
        public static void CreateLocalizedTool(string sourceToolFilePath, string localizationAddInName, string outputToolFilePath)
        {
            Localization.CreateLocalizedTool(sourceToolFilePath, localizationAddInName, outputToolFilePath, "", ServiceProvider.Singleton);
        }

        /// <summary>
        /// This function localizes the supplied tool, then writes that tool to a specified path
        /// </summary>
        /// <param name="sourceToolFilePath"> The path of the tool to localize. </param>
        /// <param name="localizationAddInName"> The name of the localization AddIn (dll) to used to localize the tool.  The default file extension is '.dll'. The default location for addins is 'C:\ProgramData\Obtanix\AddIns'.  A specify path can be defined as part of this file name. </param>
        /// <param name="outputToolFilePath"> The path that the localized tool will be saved to. </param>
        /// <param name="localizationAddInsPath"> A path to where localization AddIns can be found.</param>
        public static void CreateLocalizedTool(string sourceToolFilePath, string localizationAddInName, string outputToolFilePath, string localizationAddInsPath)
        {
            Localization.CreateLocalizedTool(sourceToolFilePath, localizationAddInName, outputToolFilePath, localizationAddInsPath, ServiceProvider.Singleton);
        }
    }
}

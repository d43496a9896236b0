using System;
using System.IO;

namespace Obtanix.ToolKit.ToolSpecification
{
    /// <summary>
    /// This class is responsible for listing the available version or for retrieving the path of the appropriate schemas
    /// </summary>
    public class XmlSchemaFileService
    {
        private const string SchemasPath = @"ToolSpecification\Schemas\";
        private const string SchemaBaseFileName = "ToolSpecSchema";
        private const string SchemaFileExtension = ".xsd";

        /// <summary>
        /// Retrieves the path of the requested schema
        /// </summary>
        /// <param name="schemaVersion">The version to be retrieved</param>
        /// <returns>Path to the schema</returns>
        public string GetSchemaFilePath(int schemaVersion)
        {
            // The version is zero-padded to two digits, so version 3 resolves to
            // "ToolSpecification\Schemas\ToolSpecSchema03.xsd".
            string schemaFileName = String.Format("{0}{1}{2:00}{3}", SchemasPath, SchemaBaseFileName, schemaVersion, SchemaFileExtension);
            string schemaFilePath = Path.Combine(GetToolKitProgramFilesFolder, schemaFileName.Replace('\\', Path.DirectorySeparatorChar));

            // A missing schema file fails here, before any document is built or validated.
            if (!File.Exists(schemaFilePath))
            {
                throw new Exception("Schema " + schemaFileName + " not found.");
            }
            return schemaFilePath;
        }

        /// <summary>
        /// Retrieves the latest schema version found in the schemas folder of the program files folder.
        /// </summary>
        /// <returns>The integer value of the latest tool specification version.</returns>
        public int GetLatestSchemaVersion()
        {
            // Starts at 1 so an empty schemas folder reports version 1 instead of 0.
            int schemaVersion = 1;
            string[] schemaFiles = Directory.GetFiles(Path.Combine(GetToolKitProgramFilesFolder, SchemasPath.Replace('\\', Path.DirectorySeparatorChar)), "*" + SchemaFileExtension);

            foreach (string schemaFile in schemaFiles)
            {
                string schemaFileName = Path.GetFileName(schemaFile);
                // Any .xsd whose name is not the base name plus a number throws, which aborts the
                // whole scan.
                int version = GetSchemaVersion(schemaFileName);

                if (version > schemaVersion)
                {
                    schemaVersion = version;
                }
            }
            return schemaVersion;
        }

        /// <summary>
        /// Retrieve the version of the schema from its file name
        /// </summary>
        /// <param name="schemaFileName">file name</param>
        /// <returns>version</returns>
        private int GetSchemaVersion(string schemaFileName)
        {
            // Removing the base name and extension leaves the digits, e.g. "ToolSpecSchema03.xsd"
            // gives "03", parsed as 3.
            string number = schemaFileName.Replace(SchemaBaseFileName, "").Replace(SchemaFileExtension, "");
            try
            {
                return Int32.Parse(number);
            }
            catch (Exception)
            {
                throw new Exception("Unable to determine schema version for file " + schemaFileName + ".");
            }
        }

        private string GetToolKitProgramFilesFolder
		{
            get
            {
                // The folder the ToolKit is installed in, where its schemas are shipped.
                return Path.GetDirectoryName(new Uri(System.Reflection.Assembly.GetExecutingAssembly().CodeBase).LocalPath);
			}
		}
    }
}

/*
 * Picks a settings-group label by checking which setting names the source contains, then gives the
 * target SID file name, the source specification and that label to ConversionManager, which
 * converts the parameters. Constructing the converter also registers FindAssembly on
 * AssemblyResolve, so one named assembly can be loaded from the common application data folder
 * when the runtime cannot find it.
 */
using System;
using System.IO;
using System.Reflection;
using Obtanix.SettingsConversion;
using Obtanix.SidAnalyzer;



namespace Obtanix
{

    public class DVP54188082Version45Converter : ISettingsConverter
    {   
        private readonly string _sourceSidSpecification;
        private readonly ISettingsAccess2 _settingsAccess;
        private IUserMessages _userMessages;
        /// <summary>
        /// Stays "No Groups" when none of the three checked setting names is present.
        /// </summary>
        private string _settingsGroup = "No Groups";

        public DVP54188082Version45Converter(string sourceSidSpecification, ISettingsAccess2 settingsAccess)
        {
            _sourceSidSpecification = sourceSidSpecification;
            _settingsAccess = settingsAccess;
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(FindAssembly);
        }
        //--------------------------------------------------------------------------
        public static Assembly FindAssembly(object sender, ResolveEventArgs args)
        {
            // AssemblyName parses the full display name, so "9927-2265R, Version=...,
            // Culture=neutral" reduces to "9927-2265R" for the comparison below.
            string sAssemblyName = new AssemblyName(args.Name).Name;

            string path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                @"\Obtanix\ToolKit\SettingsConversion\9927-2265R.dll"; 

            // Returning null tells the runtime that this handler did not resolve the request, both
            // for other assembly names and when the file is missing.
            if (!File.Exists(path) ||
                !string.Equals(sAssemblyName, Path.GetFileNameWithoutExtension(path), StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            return Assembly.LoadFrom(path);
        }
        //--------------------------------------------------------------------------
        public void Convert(IUserMessages userMessages)
        {
            _userMessages = userMessages;

            //Determines if the settings is a Customer DVP or Customer Valve and sets the stored value
            if (_settingsAccess.SourceSettingNames.Contains("_LATControlParms._Par1DivLXTFast_Q23"))
            {
                // The checks run in order and the first match wins, so a source containing both
                // the first and second checked names gets "Software update settings".
                _settingsGroup = "Software update settings";
            }
            else if (_settingsAccess.SourceSettingNames.Contains("_AnalogInputParams._Mode"))
            {
                _settingsGroup = "Customer DVP Settings";
            }
            else if (_settingsAccess.SourceSettingNames.Contains("_ValveTypeId._IdModuleVersion"))
            {
                _settingsGroup = "DVP Valve Settings";
            }

            ConverterData converterData = new ConverterData(@"DVP 5418-8082-.sid", _sourceSidSpecification, _settingsGroup);
            ConversionManager convMgr = new ConversionManager(converterData, _settingsAccess, _userMessages);
            convMgr.ConvertParameters();
        }
    }
}

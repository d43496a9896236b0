using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.Settings;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKitWpf.Settings.Resolution;

namespace Obtanix.ToolKitWpf.Settings
{
    /// <summary>
    /// The differences a conversion of a settings file left for the user to resolve: the settings
    /// whose names match in neither file (mapped onto one another, or given their default values,
    /// in the name differences panel) and the settings whose values differ. A value resolved here
    /// is written into the converted file.
    /// </summary>
    public class SettingsResolutionViewModel : ISettingsResolutionService, IDisposable
    {
        private readonly ConversionResult _conversionResult;
        private readonly SettingsFile _defaultSettings;
        private readonly IServiceProvider _serviceProvider;
        private readonly IUserInteraction _userInteraction;

        public SettingsResolutionViewModel(ConversionResult conversionResult, ISidDocument targetSidDocument, IServiceProvider serviceProvider, IUserInteraction userInteraction)
        {
            _conversionResult = conversionResult;
            _serviceProvider = serviceProvider;
            _userInteraction = userInteraction;
            // The default values of the target application, for the settings the user gives up.
            _defaultSettings = new SettingsFile(targetSidDocument);
            NameDifferencesPanelViewModel = new NameDifferencesPanelViewModel(conversionResult, _defaultSettings, this);
            ValueDifferences = conversionResult.SettingsFileDifference.ValueDifferences.Cast<IValueDifference>().ToList();
        }

        public NameDifferencesPanelViewModel NameDifferencesPanelViewModel { get; }

        /// <summary>
        /// The settings whose values differ between the original and the converted file.
        /// </summary>
        public IList<IValueDifference> ValueDifferences { get; }

        public IValueDifference SelectedValueDifference { get; set; }

        public bool CanViewSelectedDifferences()
        {
            return SelectedValueDifference is CompositeValueDifference;
        }

        /// <summary>
        /// Shows both values of the selected composite setting side by side.
        /// </summary>
        public void ViewSelectedDifferences()
        {
            ViewDifferences((CompositeValueDifference)SelectedValueDifference);
        }

        public void SetValueInTargetSettings(IParameter sourceParameter, ParameterName targetParameterName)
        {
            var target = _conversionResult.SettingsFile.GetIParameter(targetParameterName);
            switch (sourceParameter)
            {
                case LookupTableParameter sourceTable when target is LookupTableParameter targetTable:
                    for (int index = 0; index < Math.Min(sourceTable.IndexArrays.Length, targetTable.IndexArrays.Length); index++)
                    {
                        CopyElements(sourceTable.IndexArrays[index], targetTable.IndexArrays[index]);
                    }
                    CopyElements(sourceTable.OutputArray, targetTable.OutputArray);
                    break;
                case IArrayParameter sourceArray when target is IArrayParameter targetArray:
                    CopyElements(sourceArray, targetArray);
                    break;
                case IBasicParameter sourceBasic when target is IBasicParameter targetBasic:
                    targetBasic.WriteValue(sourceBasic.TextValue, null, null);
                    break;
                case ILogicManagerParameter sourceLogicManager when target is ILogicManagerParameter targetLogicManager:
                    targetLogicManager.WriteValue(sourceLogicManager.Value, null, null);
                    break;
                case StructureParameter sourceStructure when target is StructureParameter targetStructure:
                    targetStructure.WriteValue(sourceStructure.TextValue, null, null);
                    break;
            }
        }

        public void ViewDifferences(CompositeValueDifference compositeValueDifference)
        {
            var settingsManagerService = (ISettingsManagerService)_serviceProvider.GetService(typeof(ISettingsManagerService));
            settingsManagerService.ShowCompositeDifferences(compositeValueDifference,
                _conversionResult.OriginalSettingsFile, Path.GetFileNameWithoutExtension(_conversionResult.SettingsFileDifference.ReferenceFileName),
                _conversionResult.SettingsFile, Path.GetFileNameWithoutExtension(_conversionResult.SettingsFileDifference.OtherFileName),
                _userInteraction);
        }

        public void Dispose()
        {
            NameDifferencesPanelViewModel.Dispose();
            _defaultSettings.Dispose();
        }

        /// <summary>
        /// The valued elements of the source array from the first on, as far as the target array
        /// reaches.
        /// </summary>
        private static void CopyElements(IArrayParameter source, IArrayParameter target)
        {
            var values = new List<TextValue>();
            for (uint index = 0; index < Math.Min(source.Size, target.Size); index++)
            {
                var value = source.GetElementValue(index);
                if (value == null)
                {
                    break;
                }
                values.Add(value);
            }

            if (values.Count > 0)
            {
                target.WriteValues(0, values.ToArray(), null, null);
            }
        }
    }
}

using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.ToolKit;
using Obtanix.Sid;
using Obtanix.Settings;
using Obtanix.ToolKitWpf.Settings.Resolution;
using Obtanix.ToolKitWpf.ViewModels;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKitWpf.Settings
{
  /// <summary>
  /// Viewmodel for NameDifferencesPanelView.
  /// </summary>
  public class NameDifferencesPanelViewModel
  {
#region Member Variables
    /// <summary>
    /// Instance of conversion results object passed in.
    /// </summary>
    private readonly ConversionResult _conversionResult;

    /// <summary>
    // Instance of model that is used to search for default values. 
    /// </summary>
    private readonly ISettingsResolutionService _resolutionService;

    /// <summary>
    // Instance of settings file used to look up missing setting's default values.
    /// </summary>
    private readonly SettingsFile _defaultSettings;

    /// <summary>
    /// Settings file difference object containing list of unmapped parameters.
    /// </summary>
    private readonly SettingsFileDifference _settingsFileDifference;

    /// <summary>
    /// Used by save settings operations to save settings files.
    /// </summary>
    private readonly SettingsFile _file1;

    /// <summary>
    /// Used by save settings operations to save settings files.
    /// </summary>
    private readonly SettingsFile _file2;

    /// <summary>
    /// Interface to allow prompting user and showing save file UI.
    /// </summary>
    private readonly IUserInteraction _userInteraction;

    /// <summary>
    /// Allows this class to get a reference to the FileManagementService that is handling settings.
    /// This gives us access to the method we need that updates the mru menu
    /// </summary>
    private readonly IServiceProvider _serviceProvider;

    /// <summary>
    /// Keep track if the user has clicked the add all unmapped settings button.
    /// This tells this class if it needs to remove settings after unmapping a setting.
    /// </summary>
    private bool _unmappedSettingsAddedByUser;
    #endregion Member Variables

#region Events
    /// <summary>
    /// Event to let caller know an error occurred while saving name differences.
    /// </summary>
    public event Action<string> ErrorWhileSavingSettings;
#endregion Events

#region Constructors
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="settingsFileDifference">Used to show settings with missing matches.</param>
    /// <param name="file1">File path passed to settings file conversion tool.</param>
    /// <param name="file2">File path passed to setting file conversion tool.</param>
    /// <param name="serviceProvider">Used to get a reference to the FileManagementService</param>
    /// <param name="userInteraction">Used to display save file dialog.</param>
    public NameDifferencesPanelViewModel(SettingsFileDifference settingsFileDifference, SettingsFile file1, SettingsFile file2, IServiceProvider serviceProvider, IUserInteraction userInteraction)
    {
      _settingsFileDifference = settingsFileDifference;
      _file1 = file1;
      _file2 = file2;
      _userInteraction = userInteraction;
      _serviceProvider = serviceProvider;

      // Mappings start empty; each one is added by MapSettings.
      SettingNameMappings = new ObservableCollection<SettingsMap>();
      File1DifferenceMessage = "Settings from " + Path.GetFileNameWithoutExtension(settingsFileDifference.ReferenceFileName) + " not in " + Path.GetFileNameWithoutExtension(settingsFileDifference.OtherFileName);
      File2DifferenceMessage = "Settings from " + Path.GetFileNameWithoutExtension(settingsFileDifference.OtherFileName) + " not in " + Path.GetFileNameWithoutExtension(settingsFileDifference.ReferenceFileName);

      // The source column lists the settings only in the reference file, and the target column
      // those only in the other file.
      UnresolvedSourceSettings = new ObservableCollection<BaseNameDifference>(settingsFileDifference.UnmatchedOtherSettings);
      UnresolvedTargetSettings = new ObservableCollection<BaseNameDifference>(settingsFileDifference.UnmatchedReferenceSettings);
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="conversionResult">Used to show settings with missing matches.</param>
    /// <param name="defaultSettings">Settings file used to look up default values.</param>
    /// <param name="resolutionService">Service used to set values in the target settings.</param>
    public NameDifferencesPanelViewModel(ConversionResult conversionResult, SettingsFile defaultSettings, ISettingsResolutionService resolutionService)
      : this(conversionResult.SettingsFileDifference, conversionResult.OriginalSettingsFile, conversionResult.SettingsFile, null, null)
    {
      // This constructor passes null for the service provider and user interaction, so the save
      // commands need the first constructor.
      _resolutionService = resolutionService;
      _defaultSettings = defaultSettings;
      File1DifferenceMessage = "Unresolved settings in: " + Path.GetFileNameWithoutExtension(conversionResult.SettingsFileDifference.OtherFileName);
      File2DifferenceMessage = "Unresolved settings in: " + Path.GetFileNameWithoutExtension(conversionResult.SettingsFileDifference.ReferenceFileName);
      _conversionResult = conversionResult;
      // Removals from the target file undo any mapping that points at the removed setting; Dispose
      // detaches this handler.
      _conversionResult.SettingsFile.SettingRemoved += _targetSettings_SettingRemoved;
      SupportsMapping = true;
    }
#endregion Constructors

#region Public Methods
    /// <summary>
    /// Detach event handler to allow garbage collection of viewmodel, conversion receipt, and settings files.
    /// </summary>
    public void Dispose()
    {
      // Only the conversion constructor subscribes, so there is nothing to detach otherwise.
      if (_conversionResult != null)
      {
        _conversionResult.SettingsFile.SettingRemoved -= _targetSettings_SettingRemoved;
      }
    }
#endregion Public Methods

#region Public properties   
    /// <summary>
    /// Gets a value indicating if name matching is supported.
    /// </summary>
    public bool SupportsMapping { get; }

    /// <summary>
    /// Gets the message describing which settings are included in column one of the data grid is.
    /// </summary>
    public string File1DifferenceMessage { get; }

    /// <summary>
    /// Gets the message describing which settings are included in column two of the data grid.
    /// </summary>
    public string File2DifferenceMessage { get; }

    /// <summary>
    /// Gets the list of settings that do not have a match.
    /// </summary>
    public ObservableCollection<BaseNameDifference> UnresolvedSourceSettings { get; }

    /// <summary>
    /// Gets the list of settings that do not have a match.
    /// </summary>
    public ObservableCollection<BaseNameDifference> UnresolvedTargetSettings { get; }

    /// <summary>
    /// Gets or sets the selected setting from the source setting column.
    /// </summary>
    public BaseNameDifference SelectedSourceDifference { get; set; }

    /// <summary>
    /// Gets or sets the selected setting from the target setting column.
    /// </summary>
    public BaseNameDifference SelectedTargetDifference { get; set; }

    /// <summary>
    /// Gets the existing name mappings.
    /// </summary>
    public ObservableCollection<SettingsMap> SettingNameMappings { get; }

    /// <summary>
    /// Gets or sets the selected setting from the existing mappings column.
    /// </summary>
    public SettingsMap SelectedSettingNameMapping { get; set; }

    /// <summary>
    /// Gets a value indicating if the target partial setting allows creation of partial settings.
    /// </summary>
    public bool IsPartialAllowed
    {
      // False when there is no conversion result.
      get { return _conversionResult?.TargetSidDocument.AllowPartialSettingsCreation == PartialSettingsAllowed.PartialAllowed; }
    }
#endregion Public properties

#region Command handlers

    /// <summary>
    /// Determines if it can add all unmapped settings.
    /// </summary>
    /// <returns>True if it can, false if not.</returns>
    public bool CanAddAllUnmappedSettings()
    {
      // Needs the conversion constructor; with the plain difference constructor adding is never
      // offered.
      return _conversionResult != null && _conversionResult.CanCompleteConversion; 
    }

    /// <summary>
    /// Added all the unmapped settings to the target settings file. 
    /// </summary>
    public void AddAllUnmappedSettings()
    {
      _conversionResult.AddAllUnmappedSettings();
      // Remembered so that a later unmap keeps the added settings instead of removing them from a
      // partial target.
      _unmappedSettingsAddedByUser = true;
    }

    /// <summary>
    /// Determines if name mapping is allowed.
    /// </summary>
    /// <returns>True if it can, false if not.</returns>
    public bool CanMapSettings()
    {
      // Hidden settings cannot be paired, and the target decides whether the source type fits.
      return SelectedSourceDifference != null 
        && SelectedTargetDifference != null 
        && !SelectedSourceDifference.IsHidden
        && !SelectedTargetDifference.IsHidden
        && SelectedTargetDifference.CanMap(SelectedSourceDifference);
    }

    /// <summary>
    /// Maps settings.
    /// </summary>
    public void MapSettings()
    {
      // Both sides leave their unresolved lists before the difference is told, so each setting
      // sits in only one column.
      SettingsMap map = new SettingsMap(SelectedSourceDifference, SelectedTargetDifference);
      SettingNameMappings.Add(map);
      UnresolvedSourceSettings.Remove(SelectedSourceDifference);
      UnresolvedTargetSettings.Remove(SelectedTargetDifference);
      _conversionResult.SettingsFileDifference.ResolveNameDifference(map);

      //Target setting without any data 
      if (_conversionResult.SettingsFile.GetIParameter(map.TargetParameterDescriptor.Name) == null)
      {
        // A target with no parameter yet gets the value copied in by the map itself.
        map.MapValue(_conversionResult.SettingsFile, _conversionResult.TargetSidDocument); 
        return;
      }
      // An existing target parameter is overwritten with the original file's value through the
      // resolution service.
      _resolutionService.SetValueInTargetSettings(_conversionResult.OriginalSettingsFile.GetIParameter(map.OriginalParameterDescriptor.Name), map.TargetParameterDescriptor.Name);
    }

    /// <summary>
    /// Determines if name mapping can be undone.
    /// </summary>
    /// <returns>True if it can, false if not.</returns>
    public bool CanUnmapSettings()
    {
      return SelectedSettingNameMapping != null;
    }

    /// <summary>
    /// Removes a mapping that has been created.
    /// </summary>
    public void UnmapSettings()
    {
      // Both sides go back to their unresolved lists before the mapping is dropped from the grid.
      UnresolvedSourceSettings.Add(SelectedSettingNameMapping.SourceSettingNameDifference);
      UnresolvedTargetSettings.Add(SelectedSettingNameMapping.TargetSettingNameDifference);
      _conversionResult.SettingsFileDifference.UnresolveNameDifference(SelectedSettingNameMapping);

      // The name is read first because the selected mapping is removed from the collection next.
      ParameterName selectedTargetSetting = SelectedSettingNameMapping.TargetParameterDescriptor.Name;
      SettingNameMappings.Remove(SelectedSettingNameMapping);

      //If this is the target file remove from the target file
      //Remove setting from target settings file if the user hasn't clicked 'Add all unmapped settings'.
      if (_conversionResult.SettingsFile.IsPartial && !_unmappedSettingsAddedByUser)
      {
        IParameter baseParameter = null; 

        var setting = _conversionResult.SettingsFile.GetIParameter(selectedTargetSetting) as IBasicParameter;
        // A derived setting's base is removed too, but only when this setting is its sole derived
        // one, so other derived settings keep their base.
        if (setting != null && setting.IsDerived)
        {
          IBasicParameter sFBaseParameter = SettingsFile.GetBaseParameter(_conversionResult.SettingsFile, setting);
          IParameter[] derivedOfBase = _conversionResult.SettingsFile.GetDerivedParameters(sFBaseParameter);
          if (derivedOfBase != null && derivedOfBase.Length == 1)
          {
            baseParameter = sFBaseParameter; 
          }
        }

        // Removing the setting raises SettingRemoved; the mapping is already gone, so the handler
        // finds nothing and does not recurse.
        _conversionResult.SettingsFile.RemoveSetting(selectedTargetSetting);
        if(baseParameter != null)
        {
          _conversionResult.SettingsFile.RemoveSetting(baseParameter.Name);
        }
      }
      else
      {
        //This is the OriginalSettingsFile, do not remove. Find the default value and set in OriginalSettingsFile
        _resolutionService.SetValueInTargetSettings(_defaultSettings.GetIParameter(selectedTargetSetting), selectedTargetSetting);
      }
    }

    /// <summary>
    /// Gets a reference to the FileManagementService that is handling settings.
    /// </summary>
    private FileManagementService FileManagementService
    {
      // Throws a null reference when no service provider was given.
      get { return (FileManagementService)_serviceProvider.GetService(typeof(FileManagementService)); }
    }

    /// <summary>
    /// Determines if the user can save file 1's unmapped name differences to a new partial settings file.
    /// </summary>
    /// <returns>True if it can, false if not.</returns>
    public bool CanSaveFile1NameDifferences()
    {
      // Requires at least one unmatched setting and a file that does not forbid partial settings.
      return _settingsFileDifference.UnmatchedOtherSettings.Count > 0 && _file1.PartialSettingsCreationAllowed != PartialSettingsAllowed.PartialNotAllowed;
    }

    /// <summary>
    /// Saves file 1's unmapped name differences to a new partial settings file. 
    /// </summary>
    public void SaveFile1NameDifferences()
    {
      try
      {
        _userInteraction.Wait();
        // An empty or cancelled file name ends the wait and saves nothing.
        var fileToSave = _userInteraction.PromptForSaveSettingsFileName(null);
        if (string.IsNullOrEmpty(fileToSave))
        {
          _userInteraction.StopWaiting();
          return;
        }

        // The new partial file is built on file 2 and holds its settings that file 1 lacks.
        SettingsFile file = new SettingsFile(_file2, _settingsFileDifference.UnmatchedOtherSettings.Select(nameDifference => _file2.GetIParameter(nameDifference.Descriptor.Name)).ToList());
        file.FilePath = fileToSave;
        // The wait ends and the recent-files menu updates only on success; the error callback only
        // reports, leaving the wait to the caller's handler.
        file.Save(() =>
          {
            _userInteraction.StopWaiting();
            FileManagementService.UpdateSettingsMruMenu(fileToSave);
          },
          error => ErrorWhileSavingSettings?.Invoke(error));
      }
      catch (Exception ex)
      {
        var errorMsg = "Error occurred while saving partial settings file from differences: " + ex.Message;
        Trace.WriteLine(errorMsg);
        ErrorWhileSavingSettings?.Invoke(errorMsg);
        _userInteraction.StopWaiting();
      }
    }

    /// <summary>
    /// Determines if the user can save file 2's unmapped name differences to a new partial settings file.
    /// </summary>
    /// <returns>True if it can, false if not.</returns>
    public bool CanSaveFile2NameDifferences()
    {
      // Same rule as for file 1, applied to the reference side.
      return _settingsFileDifference.UnmatchedReferenceSettings.Count > 0 && _file2.PartialSettingsCreationAllowed != PartialSettingsAllowed.PartialNotAllowed;
    }

    /// <summary>
    /// Saves file 2's unmapped name differences to a new partial settings file. 
    /// </summary>
    public void SaveFile2NameDifferences()
    {
      try
      {
        _userInteraction.Wait();
        var fileToSave = _userInteraction.PromptForSaveSettingsFileName(null);
        if (string.IsNullOrEmpty(fileToSave))
        {
          _userInteraction.StopWaiting();
          return;
        }

        // Mirrors file 1's save: built on file 1 with its settings that file 2 lacks.
        SettingsFile file = new SettingsFile(_file1, _settingsFileDifference.UnmatchedReferenceSettings.Select(nameDifference => _file1.GetIParameter(nameDifference.Descriptor.Name)).ToList());
        file.FilePath = fileToSave;
        file.Save(() =>
          {
            _userInteraction.StopWaiting();
            FileManagementService.UpdateSettingsMruMenu(fileToSave);
          },
          error => ErrorWhileSavingSettings?.Invoke(error));
      }
      catch (Exception ex)
      {
        var errorMsg = "Error occurred while saving partial settings file from differences: " + ex.Message;
        Trace.WriteLine(errorMsg);
        ErrorWhileSavingSettings?.Invoke(errorMsg);
        _userInteraction.StopWaiting();
      }
    }
    #endregion Command handlers

#region Events/Event Handlers

    /// <summary>
    /// If a setting was removed remove the mapping forcing a new conversion process.
    /// </summary>
    /// <param name="parameter">Removed setting.</param>
    private void _targetSettings_SettingRemoved(IParameter parameter)
    {
      // Only mappings whose target has the removed name are undone; selection is changed because
      // UnmapSettings works on the selected mapping.
      var map = SettingNameMappings.FirstOrDefault(mapping => mapping.TargetSettingNameDifference.Name.Equals(parameter.Name));
      if (map != null)
      {
        SelectedSettingNameMapping = map; 
        UnmapSettings();
      }
    }

    #endregion Event handlers
  }
}

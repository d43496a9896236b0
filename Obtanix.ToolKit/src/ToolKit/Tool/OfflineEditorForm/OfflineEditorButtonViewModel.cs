/*
 * Presents a button that opens the offline settings editor for a descriptor, and passes the
 * descriptor's text, colours, font size and animation through for display. The base class reports
 * parameter availability through ParametersAvailable and ParametersUnavailable, which store or
 * clear the current parameter document and ask the UI to refresh. CanExecute depends on that
 * stored document, so the button is usable only while parameters are available and the descriptor
 * has at least one page. Execute then hands the descriptor and the document to the settings
 * manager service.
 */
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;

using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Fonts;
using Obtanix.ToolKit.ImageRepresentations;
using Obtanix.ToolKit.Settings;

namespace Obtanix.ToolKit.Tool.OfflineEditorForm
{
  public class OfflineEditorButtonViewModel : ParameterDocumentUserViewModel
  {
    private OfflineEditorButtonDescriptor _descriptor;
    private IParameterDocument _parameterDocument;
    private readonly IUserInteraction _userInteraction;

    public OfflineEditorButtonViewModel(OfflineEditorButtonDescriptor descriptor, ParameterDocumentUserRegistry registry,
      ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IServiceProvider serviceProvider, IUserInteraction userInteraction)
      : base (descriptor, registry, pollingGroupProvider, serviceProvider)
    {
      _descriptor = descriptor;
      Initialize();
      _userInteraction = userInteraction;
    }

    public LocalizedString ButtonText
    {
      get { return _descriptor.ButtonText; }
    }

    /// <summary>
    /// Gives the search matches only when the highlighted property is ButtonText; any other
    /// highlight, or none, yields null, so the view marks nothing.
    /// </summary>
    public MatchCollection HighlightedButtonText
    {
      get
      {
        if (_descriptor.HighlightedProperty != null && _descriptor.HighlightedProperty.PropertyName == "ButtonText")
          return _descriptor.HighlightedProperty.MatchingTextValues;
        else
          return null;
      }
    }

    public SerializableColor TextColor
    {
      get { return _descriptor.TextColor; }
    }

    public SerializableColor ButtonColor
    {
      get { return _descriptor.ButtonColor; }
    }

    public SerializableFontSize FontSize
    {
      get { return _descriptor.FontSize; }
    }

    public Animation Animation
    {
      get { return _descriptor.Animation; }
    }

    protected override HelpInformationDescriptorViewModel CreateHelpInformationViewModel()
    {
      // The description is passed as a delegate, so it is read from the descriptor's current help
      // information each time the delegate is invoked, not captured once here.
      return new HelpInformationDescriptorViewModel(_descriptor.HelpInformation, ServiceProvider, () => _descriptor.HelpInformation.Description);
    }

    public bool CanExecute()
    {
      return (_parameterDocument != null) && (_descriptor.PageContainers.PageCount > 0);
    }

    public void Execute(object parameter)
    {
      // The cast assumes the service is registered; a null result would throw at the call below.
      var settingsManagerService = (ISettingsManagerService)GetService(typeof(ISettingsManagerService));
      settingsManagerService.ActivateOfflineSettingsEditor(_descriptor, _parameterDocument, null);
    }

    protected override void DescriptorPropertyChanged(PropertyChangedEventArgs e)
    {
      base.DescriptorPropertyChanged(e);

      // HighlightedButtonText is computed from this descriptor property, so bindings are told to
      // re-read it whenever the highlight changes.
      if (e.PropertyName == "HighlightedProperty")
      {
        SignalPropertyChanged("HighlightedButtonText");
      }
    }

    /// <notcovered>
    /// Cannot test because components not controllable in the test
    /// system have no XCP.
    /// </notcovered>
    public override void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroupProvider pollingGroup)
    {
      _parameterDocument = paramDocument;
      // The null-conditional call tolerates a missing user interaction; the refresh lets the view
      // query CanExecute again against the new document.
      _userInteraction?.RequestUIUpdate();
    }

    /// <notcovered>
    /// Cannot test because components not controllable in the test
    /// system have no XCP.
    /// </notcovered>
    public override void ParametersUnavailable(IParameterPollingGroupProvider pollingGroup)
    {
      _parameterDocument = null;
      _userInteraction?.RequestUIUpdate();
    }

    /// <notcovered>
    /// Cannot test because components not controllable in the test
    /// system have no XCP.
    /// </notcovered>
    public override void SecurityLevelChanged(IParameterPollingGroupProvider pollingGroup)
    {
    }
  }
}

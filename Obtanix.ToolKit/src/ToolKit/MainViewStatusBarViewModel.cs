/*
 * Feeds the main window's status bar: the communications status text, the current write
 * constraint, and a data-logging indicator with its image resource key. While designing, it also
 * shows the name of the current online view. The constructor subscribes to the localization
 * provider, the network provider, the application state service and the pages view model, all
 * fetched from the service provider. It turns their changes into PropertyChanged notifications or
 * state updates. Several properties read straight through to the application state service instead
 * of keeping a copy. The tool document is held, with its view-change event attached, only between
 * IsDesigningChanged calls with true and false.
 */
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.ToolKit.Communications;
using Obtanix.ToolKit.Navigation;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.Trending.DataLogging;
using System;

namespace Obtanix.ToolKit
{
  public class MainViewStatusBarViewModel : INotifyPropertyChanged, IWriteConstraintChangeService
  {
    /// <summary>
    /// Resource keys for the data-logging image; the normal key is also the starting value.
    /// </summary>
    const string DataLoggingResourceKey    = "DataLoggingXAML";
    const string DataLoggingErrorResourceKey = "DataLoggingErrorXAML";
    private readonly IServiceProvider _serviceProvider;
    private CommunicationsStatusTextViewModel _commStatusTextViewModel = new CommunicationsStatusTextViewModel();
    private string _dataLoggingImageResourceKey = DataLoggingResourceKey;
    private string _writeConstraintText;
    private bool _dataLogging;
    private ToolDocument _toolDocument;


    public MainViewStatusBarViewModel(IServiceProvider serviceProvider)
    {
      _serviceProvider = serviceProvider;
      LocalizationProvider.CurrentCultureChanged += CurrentCultureChanged;
      LocalizationProvider.LocalizationAddInChanged += LocalizationAddInChanged;
      // A new network is passed on to the communications text view model.
      NetworkProvider.NetworkChanged += NetworkChanged;
      ApplicationStateService.PropertyChanged += ApplicationStateServicePropertyChanged;
      PagesViewModel.PropertyChanged += PagesViewModelChanged;
    }

    /// <summary>
    /// Resolved from the service provider on every access rather than cached.
    /// </summary>
    private INetworkProvider NetworkProvider
    {
      get { return (INetworkProvider)_serviceProvider.GetService(typeof(INetworkProvider)); }
    }

    private IApplicationStateService ApplicationStateService
    {
      get { return (IApplicationStateService)_serviceProvider.GetService(typeof(IApplicationStateService)); }
    }

    private PagesViewModel PagesViewModel
    {
      get { return (PagesViewModel)_serviceProvider.GetService(typeof(PagesViewModel)); }
    }

    public CommunicationsStatusTextViewModel CommStatusTextViewModel
    {
      get { return _commStatusTextViewModel; }
    }
    /// <summary>
    /// Forwarded to the communications text view model; RestoreCommunicationsUpdateListening below
    /// is its counterpart.
    /// </summary>
    public void SetCommunicationsTextAndIgnoreUpdates(string statusText)
    {
      _commStatusTextViewModel.SetTextAndIgnoreUpdates(statusText);
    }
    public void RestoreCommunicationsUpdateListening()
    {
      _commStatusTextViewModel.RestoreUpdateListening();
    }

    private void NetworkChanged(INetwork network)
    {
      _commStatusTextViewModel.Network = network;
    }
    /// <summary>
    /// Implements IWriteConstraintChangeService; the text is cleared again when the page, the
    /// designing state or the connection state changes.
    /// </summary>
    public void WriteConstraintChanged(string displayableWriteConstraint)
    {
      this.WriteConstraintText = displayableWriteConstraint;
    }

    public string WriteConstraintText
    {
      get { return _writeConstraintText; }
      set
      {
        _writeConstraintText = value;
        SignalPropertyChanged();
      }
    }

    public bool DataLogging
    {
      get { return _dataLogging; }
      private set
      {
        _dataLogging = value;
        SignalPropertyChanged();
      }
    }

    public string DataLoggingImageResourceKey
    {
      get { return _dataLoggingImageResourceKey; }
      private set
      {
        _dataLoggingImageResourceKey = value;
        SignalPropertyChanged();
      }
    }

    private void ApplicationStateServicePropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Property names are matched as plain strings, so renaming a property on the service
      // silently stops its branch from firing.
      if (e.PropertyName.Equals("DataLoggingState"))
      {
        DataLoggingChanged();
      }
      if (e.PropertyName.Equals("CanConfigureCommunications"))
      {
        SignalPropertyChanged("CanConfigureCommunications");
      }
      if (e.PropertyName.Equals("ConfiguringCommunications"))
      {
        SignalPropertyChanged("ConfiguringCommunications");
      }
      // Entering or leaving design mode, or a connection change, re-raises IsDesigning and clears
      // the write constraint text.
      if (e.PropertyName.Equals("Designing") || e.PropertyName.Equals("IsConnected"))
      {
        SignalPropertyChanged("IsDesigning");
        WriteConstraintText = string.Empty;
      }
    }

    private void PagesViewModelChanged(object sender, PropertyChangedEventArgs e)
    {
      // Switching pages clears the write constraint text.
      if (e.PropertyName.Equals("CurrentPage"))
      {
        WriteConstraintText = string.Empty;
      }
    }


    public bool ConfiguringCommunications
    {
      get { return ApplicationStateService.ConfiguringCommunications; }
      set
      {
        ApplicationStateService.ConfiguringCommunications = value;
        SignalPropertyChanged();
      }
    }

    public bool CanConfigureCommunications
    {
      get { return ApplicationStateService.CanConfigureCommunications; }
    }

    public bool IsDesigning
    {
      get { return ApplicationStateService.Designing; }
    }

    public string DesigningView
    {
      get
      {
        // Empty when not designing, or when the document has no current online view.
        if (_toolDocument != null && _toolDocument.CurrentOnlineView != null)
        {
          return _toolDocument.CurrentOnlineView.Name.ToString();
        }
        return string.Empty;
      }
    }

    public void IsDesigningChanged(bool isDesigning)
    {
      if (isDesigning)
      {
        // The document is taken from IToolDocumentProvider once, when designing starts, and kept
        // until designing ends.
        _toolDocument = ((IToolDocumentProvider)_serviceProvider.GetService(typeof(IToolDocumentProvider))).ToolDocument;
        _toolDocument.CurrentOnlineViewChanged += CurrentOnlineViewChanged;
      }
      else
      {
        // Unsubscribes before dropping the reference, so the old document no longer calls back
        // into this object.
        if (_toolDocument != null)
        {
          _toolDocument.CurrentOnlineViewChanged -= CurrentOnlineViewChanged;
          _toolDocument = null;
        }
        _toolDocument = null;
      }
      // Both notifications are raised on either path, so bindings re-read the flag and the view
      // name together.
      SignalPropertyChanged("IsDesigning");
      SignalPropertyChanged("DesigningView");
    }

    private void CurrentOnlineViewChanged(BaseView view)
    {
      SignalPropertyChanged("DesigningView");
    }

    private void DataLoggingChanged()
    {
      // InMemory and NotLogging hide the indicator but leave the image key as it was; ToFile and
      // Error show it with the normal or the error image. Any other state changes nothing.
      switch (ApplicationStateService.DataLoggingState)
      {
        case DataLogBase.LoggingState.InMemory:
        case DataLogBase.LoggingState.NotLogging:
          DataLogging = false;
          break;
        case DataLogBase.LoggingState.ToFile:
          DataLoggingImageResourceKey = DataLoggingResourceKey;
          DataLogging = true;
          break;
        case DataLogBase.LoggingState.Error:
          DataLoggingImageResourceKey = DataLoggingErrorResourceKey;
          DataLogging = true;
          break;
        default:
          break;
      }
    }

    /// <summary>
    /// A culture change or a localization add-in change only re-raises DesigningView, so bindings
    /// read the view name again.
    /// </summary>
    private void CurrentCultureChanged(CultureInfo obj)
    {
      SignalPropertyChanged("DesigningView");
    }

    private void LocalizationAddInChanged(bool changed)
    {
      SignalPropertyChanged("DesigningView");
    }

    public event PropertyChangedEventHandler PropertyChanged;

    private void SignalPropertyChanged([CallerMemberName] string propertyName = null)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }
  }
}

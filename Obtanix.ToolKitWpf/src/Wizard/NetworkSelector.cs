/*
 * Shows the network selection panel and reports the network the user picks. SelectNetwork uses a
 * serial networks provider when a SharedSerialClient is registered and a null provider otherwise,
 * builds the network collection and view model, and subscribes to Next. Next stays in step with
 * the view model's CanConnect through its PropertyChanged event. Pressing Next unsubscribes,
 * disables the button and passes SelectedNetwork to the finished callback. Dispose disposes every
 * created network and the view model.
 */
using System;
using Obtanix.DataAccess;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Communications;
using Obtanix.ToolKitWpf.Connection;
using Obtanix.ToolKitWpf.Utility;
using Obtanix.Servlink.Serial;

namespace Obtanix.ToolKitWpf.Wizard
{
    public class NetworkSelector : IDisposable
    {
        private readonly IWizardUI _wizardUI;
        private readonly bool _loadingApplication;
        private readonly IServiceProvider _serviceProvider;
        private NetworkSelectionView _networkSelectionView;
        private Obtanix.ToolKit.Communications.NetworkSelectionViewModel _networkSelectionViewModel;
        private Obtanix.ToolKit.Communications.NetworkCollection _networks;
        private readonly Action<INetwork> _finished;
        private readonly Action<string> _failed;

        /// <summary>
        /// The constructor only stores the callbacks and dependencies; no panel appears until
        /// SelectNetwork is called.
        /// </summary>
        public NetworkSelector(INetwork network, bool loadingApplication, IWizardUI wizardUI, bool provideParameters, IServiceProvider serviceProvider, Action <INetwork> finished, Action<string> failed)
        {
            _wizardUI = wizardUI;
            _loadingApplication = loadingApplication;
            _serviceProvider = serviceProvider;
            _finished = finished;
            _failed = failed;
        }

        public void Dispose()
        {
            _wizardUI.NextButtonClicked -= NextButtonClicked;

            // The networks are created by SelectNetwork and owned here, so each one is disposed
            // and the collection dropped.
            if (_networks != null)
            {
                foreach (INetwork n in _networks)
                {
                    ((IDisposable)n).Dispose();
                }
                _networks = null;
            }

            
            if (_networkSelectionViewModel != null)
            {
                _networkSelectionViewModel.Dispose();
                _networkSelectionViewModel = null;
            }
        }

        /// <summary>
        /// Unsubscribing first means a second Next press cannot report the selection again.
        /// </summary>
        private void NextButtonClicked()
        {
            _wizardUI.NextButtonEnabled = false;
            _wizardUI.NextButtonClicked -= NextButtonClicked;
            _finished?.Invoke(_networkSelectionViewModel.SelectedNetwork);
        }

        public void SelectNetwork()
        {
            INetworksProvider networksProvider = new NullNetworksProvider();

            // GetService returns null when no client is registered, which leaves the null provider
            // in use.
            SharedSerialClient sercomClient = (SharedSerialClient)_serviceProvider.GetService(typeof(SharedSerialClient));

            if (null != sercomClient)
            {
                networksProvider = new SerialNetworksProvider(sercomClient);
            }

            _networks = NetworkCollection.CreateNetworks(networksProvider, _serviceProvider);

            _networkSelectionView = new NetworkSelectionView();

            _networkSelectionViewModel = new NetworkSelectionViewModel(
                _networks,
                _loadingApplication,
                (INetworkPropertiesStore)_serviceProvider.GetService(typeof(INetworkPropertiesStore)),
                _serviceProvider,
                networksProvider, _wizardUI.UserInteraction);
            _networkSelectionViewModel.PropertyChanged += _networkSelectionViewModel_PropertyChanged;

            _networkSelectionView.DataContext = _networkSelectionViewModel; 

            _wizardUI.NextButtonClicked += NextButtonClicked;
            _wizardUI.SwitchPanel(_networkSelectionView,  "Network Selection", "Select the network to connect with.");
            // Next starts from CanConnect and is updated on every later property change.
            _wizardUI.NextButtonEnabled = _networkSelectionViewModel.CanConnect;
            _wizardUI.CancelButtonEnabled = true;
            _wizardUI.ShowReadyState();
        }

        /// <summary>
        /// Re-reads CanConnect for any property name, so a change to any property re-evaluates
        /// Next.
        /// </summary>
        private void _networkSelectionViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            _wizardUI.NextButtonEnabled = _networkSelectionViewModel.CanConnect;
        }
    }
}

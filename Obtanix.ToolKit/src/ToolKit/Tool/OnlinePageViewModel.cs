/*
 * Keeps a page's parameter polling tied to whichever network the injected network provider
 * currently reports. Each network change moves the device-creation subscription to the new network
 * and deletes the polling group provider. Each device created on the current network gets
 * document-availability and disposal handlers, which its disposal removes again.
 */
using System;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Navigation;

namespace Obtanix.ToolKit.Tool
{
  public class OnlinePageViewModel : PageViewModel
  {
    public OnlinePageViewModel(PagesViewModel pagesViewModel, IServiceProvider serviceProvider, IUserInteraction userInteraction)
      : base(pagesViewModel, serviceProvider, userInteraction)
    {
      // The service provider must supply an INetworkProvider here, and the field is assigned
      // before the registry below is built from it.
      NetworkProvider = (INetworkProvider)serviceProvider.GetService(typeof(INetworkProvider));
      NetworkProvider.NetworkChanged += NetworkChanged;

      Initialize(new ParameterDocumentUserRegistry(NetworkProvider));
    }

    public override void Dispose()
    {
      base.Dispose();

      NetworkProvider.NetworkChanged -= NetworkChanged;
      // Sending a still-attached network through NetworkChanged(null) detaches its DeviceCreated
      // handler and deletes the polling group provider, as a switch to no network would.
      if (_network != null)
      {
        NetworkChanged(null);
      }
    }

    protected override IParameterPollingGroupProvider CreatePollingGroupProvider()
    {
      // With no network attached, a shared null-object provider is returned instead of null.
      if (_network == null)
      {
        return NullParameterPollingGroupProvider.Singleton;
      }
      
      return _network.CreatePollingGroupProvider();
    }

    private void NetworkChanged(INetwork network)
    {
      // The old network's handler comes off first, so devices created on a replaced network no
      // longer reach this page.
      if (_network != null)
      {
        _network.DeviceCreated -= DeviceCreated;
      }
      
      _network = network;

      // This discards the provider built for the previous network, so any provider created
      // afterwards comes from the new network or is the null provider.
      DeletePollingGroupProvider();

      if (_network != null)
      {
        _network.DeviceCreated += DeviceCreated;
      }
    }

    private void DeviceCreated(Device device)
    {
      device.Disposed += DeviceDisposed;
      device.ParameterDocumentUnavailable += ParameterDocumentUnavailable;
      device.ParameterDocumentAvailable += ParameterDocumentAvailable;
    }

    private void DeviceDisposed(Device device)
    {
      // Reverses each subscription made in DeviceCreated, so a disposed device keeps no references
      // to this page.
      device.Disposed -= DeviceDisposed;
      device.ParameterDocumentUnavailable -= ParameterDocumentUnavailable;
      device.ParameterDocumentAvailable -= ParameterDocumentAvailable;
    }

    private INetwork _network;
    public INetworkProvider NetworkProvider;
  }
}

/*
 * A navigation button's view model that exposes the descriptor's text, colours, font size and
 * animation, and decides whether and where the button navigates. The constructor resolves the
 * shared PagesViewModel from the service provider and subscribes to its availability event, and
 * Dispose removes that subscription. CanExecute and Execute both branch on the descriptor's
 * navigation action. Page looks up a target page Guid keyed by the current view, while Next and
 * Previous delegate to the pages view model.
 */
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;
using Obtanix.Localize;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Fonts;
using Obtanix.ToolKit.ImageRepresentations;
using Obtanix.ToolKit.Navigation;

namespace Obtanix.ToolKit.Tool
{
	public class NavigationButtonViewModel : ComponentViewModelBase
	{
		private readonly NavigationButtonDescriptor _descriptor;

		private readonly PagesViewModel _pagesViewModel;

		private readonly IUserInteraction _userInteraction;

		public LocalizedString ButtonText => _descriptor.ButtonText;

		/// <summary>
		/// Returns the match collection only when the highlighted property is ButtonText. Any other
		/// highlighted property, or none at all, yields null.
		/// </summary>
		public MatchCollection HighlightedButtonText
		{
			get
			{
				if (_descriptor.HighlightedProperty != null && _descriptor.HighlightedProperty.PropertyName == "ButtonText")
				{
					return _descriptor.HighlightedProperty.MatchingTextValues;
				}
				return null;
			}
		}

		public SerializableColor TextColor => _descriptor.TextColor;

		public SerializableColor ButtonColor => _descriptor.ButtonColor;

		public SerializableFontSize FontSize => _descriptor.FontSize;

		public Animation Animation => _descriptor.Animation;

		public NavigationButtonViewModel(NavigationButtonDescriptor descriptor, IServiceProvider serviceProvider, IUserInteraction userInteraction)
			: base(descriptor, serviceProvider)
		{
			_descriptor = descriptor;
			_userInteraction = userInteraction;
			// The cast assumes the provider has a PagesViewModel registered. The handler attached
			// here is detached in Dispose, so a disposed button no longer reacts to page changes.
			_pagesViewModel = (PagesViewModel)serviceProvider.GetService(typeof(PagesViewModel));
			_pagesViewModel.PageAvailabilityChanged += PageAvailabilityChanged;
		}

		public override void Dispose()
		{
			_pagesViewModel.PageAvailabilityChanged -= PageAvailabilityChanged;
			base.Dispose();
		}

		protected override HelpInformationDescriptorViewModel CreateHelpInformationViewModel()
		{
			return new HelpInformationDescriptorViewModel(_descriptor.HelpInformation, base.ServiceProvider, () => _descriptor.HelpInformation.Description);
		}

		public bool CanExecute()
		{
			if (_descriptor.NavigationAction == PageNavigationAction.Page)
			{
				// A Page button is enabled only when the current view is non-null and maps to a
				// non-empty Guid whose page is available. A view mapped to Guid.Empty, or not
				// mapped at all, gives false.
				if (_pagesViewModel.CurrentView != null && _descriptor.ViewToPageGuidMappings.ContainsKey(_pagesViewModel.CurrentView) && _descriptor.ViewToPageGuidMappings[_pagesViewModel.CurrentView] != Guid.Empty)
				{
					return _pagesViewModel.IsPageAvailable(_descriptor.ViewToPageGuidMappings[_pagesViewModel.CurrentView]);
				}
				return false;
			}
			if (_descriptor.NavigationAction == PageNavigationAction.Next)
			{
				return _pagesViewModel.CanGotoNextPage();
			}
			if (_descriptor.NavigationAction == PageNavigationAction.Previous)
			{
				return _pagesViewModel.CanGotoPreviousPage();
			}
			// Any other navigation action leaves the button disabled.
			return false;
		}

		public void Execute(object parameter)
		{
			if (_descriptor.NavigationAction == PageNavigationAction.Page)
			{
				if (_descriptor.ViewToPageGuidMappings.ContainsKey(_pagesViewModel.CurrentView) && _descriptor.ViewToPageGuidMappings[_pagesViewModel.CurrentView] != Guid.Empty)
				{
					_pagesViewModel.CurrentPage = _pagesViewModel.GetPage(_descriptor.ViewToPageGuidMappings[_pagesViewModel.CurrentView]);
				}
			}
			else if (_descriptor.NavigationAction == PageNavigationAction.Next)
			{
				_pagesViewModel.GotoNextPage();
			}
			else if (_descriptor.NavigationAction == PageNavigationAction.Previous)
			{
				_pagesViewModel.GotoPreviousPage();
			}
		}

		private void PageAvailabilityChanged()
		{
			// A change in page availability only requests a UI update, and nothing happens when no
			// user interaction was supplied.
			_userInteraction?.RequestUIUpdate();
		}

		protected override void DescriptorPropertyChanged(PropertyChangedEventArgs e)
		{
			base.DescriptorPropertyChanged(e);
			// HighlightedButtonText is derived from HighlightedProperty, so a change to the
			// descriptor's property is re-signalled under the derived name.
			if (e.PropertyName == "HighlightedProperty")
			{
				SignalPropertyChanged("HighlightedButtonText");
			}
		}
	}
}

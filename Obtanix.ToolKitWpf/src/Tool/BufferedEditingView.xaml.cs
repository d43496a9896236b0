using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Data;

namespace Obtanix.ToolKitWpf.Tool
{
	/// <summary>
	/// Interaction logic for BufferedEditingView.xaml
	/// </summary>
	public partial class BufferedEditingView : CanvasContainerView
	{
		#region data fields
		private BufferedEditingViewAutomationPeer _automationPeer;
		#endregion data fields

		#region ctor
		public BufferedEditingView()
		{
			InitializeComponent();
		}

		public BufferedEditingView( WpfPresentationFactoryBase presentationFactory, IServiceProvider serviceProvider, IUserInteraction userInteraction )
			: base( presentationFactory, serviceProvider, userInteraction )
		{
			InitializeComponent();
		}

		/// <summary>
		/// The panel's own parts go first: they share the panel's view model, which the base
		/// would otherwise dispose with them, before the controls that still use its registry.
		/// </summary>
		public override void Dispose()
		{
			_automationPeer = null;
			BindingOperations.ClearAllBindings(_chrome);
			Children.Remove(_chrome);
			base.Dispose();
		}
		#endregion ctor

		#region public properties
		/// <summary>
		/// Visibility.Visible for true, Collapsed otherwise.
		/// </summary>
		public static IValueConverter VisibleWhenTrue { get; } = new BooleanToVisibleConverter();

		/// <summary>
		/// The controls of the panel; its own title and buttons are no child the designer selects.
		/// </summary>
		public override IEnumerable<FrameworkElement> ChildElements
		{
			get { return base.ChildElements.Where(element => element != _chrome); }
		}
		#endregion public properties

		#region private event handlers
		private BufferedEditingViewModel ViewModel => DataContext as BufferedEditingViewModel;

		private void ApplyButtonClick(object sender, RoutedEventArgs e)
		{
			var viewModel = ViewModel;
			if (viewModel != null && viewModel.CanApply())
			{
				viewModel.Apply();
			}
		}

		private void CancelButtonClick(object sender, RoutedEventArgs e)
		{
			var viewModel = ViewModel;
			if (viewModel != null && viewModel.CanCancel())
			{
				viewModel.Cancel();
			}
		}

		/// <summary>
		/// Help with text opens the popup; help that is only a link opens the link.
		/// </summary>
		private void HelpButtonClick(object sender, RoutedEventArgs e)
		{
			var viewModel = ViewModel;
			var help = viewModel?.HelpInformationDescriptorViewModel;
			if (help == null)
			{
				return;
			}
			if (help.UsesOnlyHelpLink)
			{
				if (help.CanExecuteLink())
				{
					help.ExecuteLink();
				}
				return;
			}
			viewModel.IsHelpPopupOpen = !viewModel.IsHelpPopupOpen;
		}

		private void HelpLinkClick(object sender, RoutedEventArgs e)
		{
			var help = ViewModel?.HelpInformationDescriptorViewModel;
			if (help != null && help.CanExecuteLink())
			{
				help.ExecuteLink();
			}
		}
		#endregion private event handlers

		#region overrides
		/// <summary>
		/// The peer is created once and reused until Dispose clears it.
		/// </summary>
		protected override AutomationPeer OnCreateAutomationPeer()
		{
			if (_automationPeer == null)
			{
				_automationPeer = new BufferedEditingViewAutomationPeer(this);
			}
			return _automationPeer;
		}
		#endregion overrides

		private sealed class BooleanToVisibleConverter : IValueConverter
		{
			public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
			{
				return value is bool visible && visible ? Visibility.Visible : Visibility.Collapsed;
			}

			public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
			{
				return value is Visibility visibility && visibility == Visibility.Visible;
			}
		}
	}
}

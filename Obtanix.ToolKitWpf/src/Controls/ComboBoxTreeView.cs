using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;
using Obtanix.ToolKit;
using Timer = System.Timers.Timer;

namespace Obtanix.ToolKitWpf.Controls
{
	/// <summary>
	/// Represents a drop-down list in which the method of choosing an item is
	/// hierarchical as opposed to a standard ComboBox in which items are
	/// chosen from a flat structure.
	/// </summary>
	[ContentProperty("Text")]
	public class ComboBoxTreeView : ComboBox
	{
		/// <summary>
		/// Initializes the static members of the ComboBoxTreeView class.
		/// </summary>
		static ComboBoxTreeView()
		{
			// SelectedItem is declared with new, hiding Selector.SelectedItem; it binds two-way by
			// default so the tree's choice flows back to the view model.
			SelectedItemProperty =
				 DependencyProperty.Register(
					  "SelectedItem",
					  typeof(object),
					  typeof(ComboBoxTreeView),
					  new FrameworkPropertyMetadata(
							null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
							OnSelectedItemChanged));

			SelectedHierarchyProperty =
				 DependencyProperty.Register(
					  "SelectedHierarchy",
					  typeof(IEnumerable<Guid>),
					  typeof(ComboBoxTreeView),
					  new PropertyMetadata(
							null,
							OnSelectedHierarchyChanged));

			DefaultStyleKeyProperty.OverrideMetadata(
				 typeof(ComboBoxTreeView),
				 new FrameworkPropertyMetadata(
					  typeof(ComboBoxTreeView)));
		}

		private const int SearchTimeout = 500;

		private ExtendedTreeView _treeView;
		private ContentPresenter _contentPresenter;
		private Timer _searchTimer;
		private string _searchCriteria = string.Empty;
		/// <summary>
		/// Default constructor.
		/// </summary>
		public ComboBoxTreeView()
		{
			_searchTimer = new Timer();
			// After 500 ms with no typing, the characters collected so far are used as one search
			// prefix.
			_searchTimer.Interval = SearchTimeout;
			_searchTimer.Elapsed += SearchTimerElapsed;
			// Fires only once per burst of typing; OnPreviewTextInput restarts it on every key.
			_searchTimer.AutoReset = false;
		}

		/// <summary>
		/// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate" />. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// The template must supply PART_TreeView as an ExtendedTreeView; the cast throws if it
			// is missing or of another type.
			_treeView = (ExtendedTreeView)GetTemplateChild("PART_TreeView");
			_treeView.OnHierarchyMouseUp += OnTreeViewHierarchyMouseUp;
			_treeView.IsVisibleChanged += OnTreeViewIsVisibleChanged;

			 _contentPresenter = (ContentPresenter)GetTemplateChild("PART_ContentPresenter");
			// The header cannot be drawn until the content presenter exists, so any selection made
			// before the template was applied is shown now.
			SetHeaderText();
		}


		#region SelectedItem

		/// <summary>
		/// Gets/sets the selected item.
		/// </summary>
		public object SelectedItem
		{
			get
			{
				return GetValue(SelectedItemProperty);
			}

			set
			{
				SetValue(SelectedItemProperty, value);
			}
		}

		public static readonly DependencyProperty SelectedItemProperty;

		private static void OnSelectedItemChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			if (sender is ComboBoxTreeView obj)
			{
				// Runs before the handlers are moved, so a TreeViewItem is first swapped for its
				// data context, which re-enters this method.
				obj.UpdateSelectedItem();

				if (e.OldValue is ITreeItemViewModel oldVM)
				{
					// Unsubscribes from the old item so a deselected item can no longer rewrite
					// the header.
					oldVM.PropertyChanged -= obj.TreeItemPropertyChanged;
				}

				if (e.NewValue is ITreeItemViewModel newVM)
				{
					newVM.PropertyChanged += obj.TreeItemPropertyChanged;
				};

			}
		}

		private void TreeItemPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// if the selected tree item display has changed, update the header text
			SetHeaderText();
		}

		#endregion // SelectedItem

		#region SelectedHierarchy

		/// <summary>
		/// Gets/sets the selected hierarchy.
		/// </summary>
		public IEnumerable<Guid> SelectedHierarchy
		{
			get
			{
				return (IEnumerable<Guid>)GetValue(SelectedHierarchyProperty);
			}

			set
			{
				SetValue(SelectedHierarchyProperty, value);
			}
		}

		public static readonly DependencyProperty SelectedHierarchyProperty;

		private static void OnSelectedHierarchyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			ComboBoxTreeView obj = sender as ComboBoxTreeView;
			obj.UpdateSelectedHierarchy();
		}

		#endregion // SelectedHierarchy

		protected override void OnDropDownClosed(EventArgs e)
		{
			base.OnDropDownClosed(e);

			// Whatever is highlighted in the tree when the drop-down closes becomes the selection,
			// even if the user closed it without clicking.
			SelectedItem = _treeView.SelectedItem;
			SetHeaderText();
		}

		protected override void OnDropDownOpened(EventArgs e)
		{
			base.OnDropDownOpened(e);

			SetHeaderText();
		}

		protected override void OnMouseWheel(MouseWheelEventArgs e)
		{
			// Do not allow scrolling when the combobox is focused
		}

		protected override void OnPreviewTextInput(TextCompositionEventArgs e)
		{
			base.OnPreviewTextInput(e);

			// Each keystroke restarts the 500 ms window, so quickly typed characters build up one
			// prefix.
			_searchTimer.Stop();

			if (!string.IsNullOrEmpty(e.Text))
			{
				_searchCriteria += e.Text;
				_searchTimer.Start();
			}
		}

		private void OnTreeViewHierarchyMouseUp(object sender, MouseEventArgs e)
		{
			SelectedItem = _treeView.SelectedItem;
			IsDropDownOpen = false;
		}

		private void OnTreeViewIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (_treeView.Visibility == Visibility.Visible)
			{
				// Get the tree to be scrolled close to the selected item, and have it be in focus
				Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
				{
					TreeViewItem item = _treeView.ItemContainerGenerator.ContainerFromItem(SelectedItem) as TreeViewItem;
					if (item != null)
					{
						item.BringIntoView();
					}
				}));

				_treeView.Focus();
			}
		}

		private void SearchTimerElapsed(object sender, ElapsedEventArgs e)
		{
			// Elapsed runs on a thread-pool thread, so the tree is only touched through the
			// Dispatcher.
			_searchTimer.Stop();

			Dispatcher.BeginInvoke(
				 new Action(() =>
				 {
					 // Only top-level items of ItemsSource are searched, with a case-insensitive
					 // prefix match on SelectedValuePath in the current culture.
					 if (this.ItemsSource?.OfType<ITreeItemViewModel>().FirstOrDefault(vm => CultureInfo.CurrentCulture.CompareInfo.IsPrefix(vm.SelectedValuePath, _searchCriteria, CompareOptions.IgnoreCase)) is ITreeItemViewModel first)
					 {
						 TreeViewItem item = _treeView.ItemContainerGenerator.ContainerFromItem(first) as TreeViewItem;
						 if (item != null)
						 {
							 item.BringIntoView();
							 item.Focus();
						 }
					 }

					 // The prefix is cleared only after the search, so typing resumed after the
					 // timeout starts a new search.
					 _searchCriteria = string.Empty;
				 }));
		}

		/// <summary>
		/// Update the title above the combobox to show _SelectedItem
		/// </summary>
		private void UpdateSelectedItem()
		{
			// XAML could have changed it to a TreeViewItem in which case
			// we need to use the underlying data context
			if (SelectedItem is TreeViewItem tvi)
			{
				SelectedItem = tvi.DataContext;
			}
			else if (SelectedItem is ITreeItemViewModel vm)
			{
				// Stores the item's path as a list of Guids, which calls UpdateSelectedHierarchy
				// and walks the tree back to this item.
				SelectedHierarchy = vm.Hierarchy.Select(h => h.Guid).ToList();
			}

			SetHeaderText();
		}

		private void UpdateSelectedHierarchy()
		{
			// Setting the itemssource doesn't appear to actually create tree items until the tree is opened
			// That is where the istreeitemselected is checked and set, so we can't iterate the ItemsSource right now

			if (this.ItemsSource != null
				&&
				 SelectedHierarchy != null)
			{
				IEnumerable<ITreeItemViewModel> items = this.ItemsSource.OfType<ITreeItemViewModel>();
				ITreeItemViewModel foundItem = SelectItem(items, SelectedHierarchy);
				SelectedItem = foundItem;
			}
		}

		private ITreeItemViewModel SelectItem(IEnumerable<ITreeItemViewModel> items, IEnumerable<Guid> selectedHierarchy)
		{
			if (items == null
				 ||
				 selectedHierarchy == null
				 ||
				 !items.Any()
				 ||
				 !selectedHierarchy.Any())
			{
				return null;
			}

			// Iterate through the hierarchy finding children.
			List<Guid> hierarchy = selectedHierarchy.ToList();
			IEnumerable<ITreeItemViewModel> children = items;
			ITreeItemViewModel foundValue = null;

			// Each level's child containers come from the parent's generator; while a parent is
			// not generated, the outer generator stays in use.
			ItemContainerGenerator generator = _treeView.ItemContainerGenerator;

			for (int i = 0; i < hierarchy.Count; ++i)
			{
				ITreeItemViewModel viewModel = children.FirstOrDefault(child => child.Guid == hierarchy[i]);

				if (viewModel == null)
				{
					// An unknown Guid ends the walk, so the deepest item matched so far is
					// selected.
					break;
				}

				TreeViewItem item = generator.ContainerFromItem(viewModel) as TreeViewItem;
				if (item != null)
				{
					item.BringIntoView();
					generator = item.ItemContainerGenerator;
				}

				foundValue = viewModel;
				children = foundValue.GetChildren();

				if (children == null)
				{
					break;
				}

				// Ancestors are expanded but the final item is not, so only its own children stay
				// collapsed.
				if (i != hierarchy.Count - 1)
				{
					foundValue.IsExpanded = true;
				}
			}

			if (foundValue != null)
			{
				foundValue.IsSelected = true;
			}

			return foundValue;
		}

		private void SetHeaderText()
		{
			if (_contentPresenter == null)
			{
				return;
			}

			string headerText = null;

			if (SelectedItem is ITreeItemViewModel vm)
			{
				headerText = vm.DisplayValuePath;
			}

			if (!(_contentPresenter.Content is TextBlock tb))
			{
				_contentPresenter.Content = tb = new TextBlock();
			}

			// A single space stands in for no selection, so the header text block keeps its
			// height.
			tb.Text = headerText ?? ' '.ToString();

			// ComboBox.Text is kept equal to the header, which matters because Text is this
			// control's content property.
			Text = tb.Text;

			// Clears any template so the TextBlock is shown as it is instead of being templated.
			_contentPresenter.ContentTemplate = null;
		}

		protected override AutomationPeer OnCreateAutomationPeer()
		{
			if (_contentPresenter == null)
			{
				return base.OnCreateAutomationPeer();
			}

			// The presenter's content is expected to be the TextBlock that SetHeaderText creates;
			// the cast throws if other content was put there.
			return new ComboBoxTreeViewAutomationPeer(this, (TextBlock)_contentPresenter.Content, _treeView);
		}

		/// <summary>
		/// Automation peer derived only so that the ComboBoxTreeView has class name of "ComboBoxTreeView" instead of "ComboBox"
		/// </summary>
		public class ComboBoxTreeViewAutomationPeer : ComboBoxAutomationPeer
		{
			private readonly TextBlock _contentTextBlock;
			private readonly TreeView _treeView;

			public ComboBoxTreeViewAutomationPeer(ComboBox owner, TextBlock content, TreeView treeView)
				 : base(owner)
			{
				_contentTextBlock = content;
				_treeView = treeView;
			}

			protected override string GetClassNameCore()
			{
				return "ComboBoxTreeView";
			}

			protected override List<AutomationPeer> GetChildrenCore()
			{
				List<AutomationPeer> children = base.GetChildrenCore();

				if (children == null)
				{
					children = new List<AutomationPeer>();
				}

				if (_contentTextBlock != null)
				{
					AutomationPeer textBlockPeer = UIElementAutomationPeer.CreatePeerForElement(_contentTextBlock);
					if (textBlockPeer != null)
					{
						// The header text peer comes first and the tree peer last, so automation
						// clients read the selection before the items.
						children.Insert(0, textBlockPeer);
					}
				}

				if (_treeView != null)
				{
					AutomationPeer treeViewPeer = UIElementAutomationPeer.CreatePeerForElement(_treeView);
					if (treeViewPeer != null)
					{
						children.Add(treeViewPeer);
					}
				}

				return children;
			}
		}
	}
}

using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKitWpf.Dialogs;
using Button = System.Windows.Controls.Button;
using MenuItem = System.Windows.Controls.MenuItem;

namespace Obtanix.ToolKitWpf.Controls
{
	/// <summary>
	/// Interaction logic for ThemedColorPicker.xaml
	/// </summary>
	public partial class ThemedColorPicker : IDisposable, ISystemColorSelector
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the ColorPicker class.
		/// </summary>
		public ThemedColorPicker()
		{
			// Bindings in the XAML (CurrentColor, RecentColors) resolve against the control
			// itself, so the data context is set before the component is initialized.
			DataContext = this;

			InitializeComponent();

			// Replaces the shared default list from the property metadata with a fresh
			// per-instance collection, read from the saved settings and padded to ten entries.
			RecentColors = InitialRecentColors();
			SystemColor = SerializableColor.Transparent;

			// Every palette button's style routes SelectColorCommand here, so this one binding
			// handles theme, shade, standard and recent colors alike.
			CommandBindings.Add(new CommandBinding(SelectColorCommand, SelectColorCommandExecute));
		}

		#endregion //Constructors

		#region Methods

		/// <summary>
		/// Adds a randomly selected color to the recent colors when the picker is disposed.
		/// </summary>
		public void Dispose()
		{
			// A random color is only added to the recent list when the picker goes away, so
			// clicking Random repeatedly does not fill the list with discarded colors.
			if (_isRandomColorSelected)
			{
				UpdateRecentColorList(SelectedColor);
			}
		}

		#endregion //Methods

		#region Properties

		/// <summary>
		/// Retrieves whether the currently selected color is the system color.
		/// </summary>
		public bool IsSystemColorSelected
		{
			get { return _isSystemColorSelected; }
		}

		public SerializableColor SystemColor
		{
			get { return (SerializableColor)GetValue(SystemColorProperty); }
			set { SetValue(SystemColorProperty, value); }
		}

		/// <summary>
		/// The currently selected color.
		/// </summary>
		public Color SelectedColor
		{
			get { return (Color)GetValue(SelectedColorProperty); }
			set { SetValue(SelectedColorProperty, value); }
		}

		/// <summary>
		/// An internal property to keep the colors listed in the picker in sync,
		/// and is only distinct from SelectedColor since that value needs
		/// to persist as the mouse hovers over other colors.
		/// </summary>
		public Color CurrentColor
		{
			get { return (Color)GetValue(CurrentColorProperty); }
			set { SetValue(CurrentColorProperty, value); }
		}

		/// <summary>
		/// Holds the recently selected colors, which cannot
		/// currently be changed by the user (read-only).
		/// </summary>
		public ObservableCollection<string> RecentColors
		{
			get { return (ObservableCollection<string>)GetValue(RecentColorsProperty); }
			private set { SetValue(RecentColorsProperty, value); }
		}

		#endregion //Properties

		#region Events

		/// <summary>
		/// A color was selected.  This will always have
		/// an associated value.
		/// </summary>
		public event Action<Color> ColorSelected;

		/// <summary>
		/// No color was selected - the user either canceled
		/// out of the window or clicked somewhere else in
		/// the application.
		/// </summary>
		public event Action ColorSelectionCanceled;

		#endregion //Events

		#region Event Handlers

		/// <summary>
		/// When a color is selected.  It could be transparent
		/// or an actual color.
		/// </summary>
		private void SelectColorCommandExecute(object sender, ExecutedRoutedEventArgs e)
		{
			// CommandParameter is a color string such as "#FF4472C4" (or a recent-color string),
			// parsed here into a Color.
			SelectedColor = (Color)ColorConverter.ConvertFromString(e.Parameter.ToString());
			SignalColorSelected(false);
		}

		/// <summary>
		/// When the mouse rolls over a color, update it to 'current'.
		/// </summary>
		private void Button_MouseEnter(object sender, MouseEventArgs e)
		{
			if (!(sender is Button colorButton))
			{
				return;
			}

			// Hover only previews the color in the swatch; SelectedColor is left unchanged so
			// Button_MouseLeave can restore it.
			CurrentColor = (Color)ColorConverter.ConvertFromString(colorButton.CommandParameter.ToString());
		}

		/// <summary>
		/// When the mouse is no longer over a color, revert to the selected color.
		/// </summary>
		private void Button_MouseLeave(object sender, MouseEventArgs e)
		{
			CurrentColor = SelectedColor;
		}

		/// <summary>
		/// When the user clicks "more colors...", opens the Colors Dialog.
		/// </summary>
		private void MoreColorsClicked(object sender, RoutedEventArgs e)
		{
			AdvancedColorPickerDialog colorsDialog = new AdvancedColorPickerDialog();
			colorsDialog.Owner = GetParentWindow();
			colorsDialog.SetStartingColor(SelectedColor);

			// The dialog sees the recent colors and shares CurrentColor through the two-way
			// binding below, so its preview tracks this picker's swatch.
			colorsDialog.DataContext = this; // so that the dialog can know about the recent colors

			System.Windows.Data.Binding binding = new System.Windows.Data.Binding(CurrentColorProperty.Name)
			{
				Mode = System.Windows.Data.BindingMode.TwoWay
			};
			System.Windows.Data.BindingOperations.SetBinding(colorsDialog, AdvancedColorPickerDialog.CurrentColorProperty, binding);

			if (colorsDialog.ShowDialog() == true)
			{
				// A confirmed dialog choice replaces any pending random color, so Dispose will not
				// add the random one as well.
				_isRandomColorSelected = false;
				SelectedColor = colorsDialog.SelectedColor;

				UpdateRecentColorList(SelectedColor);

				SignalColorSelected(false);
			}
			else
			{
				ColorSelectionCanceled?.Invoke();
			}
		}

		private void Transparent_MouseEnter(object sender, MouseEventArgs e)
		{
			MenuItem item = sender as MenuItem;
			CurrentColor = (Color)ColorConverter.ConvertFromString(item.CommandParameter.ToString());
		}

		private void Transparent_Clicked(object sender, RoutedEventArgs e)
		{
			_isRandomColorSelected = false;
			SelectedColor = (Color)ColorConverter.ConvertFromString(((MenuItem)e.Source).CommandParameter.ToString());
			SignalColorSelected(false);
		}

		private void Random_Clicked(object sender, RoutedEventArgs e)
		{
			// The empty ratio list, the value 50 and the default color are passed to
			// SerializableColor.GetRandomColor exactly as shown.
			SerializableColor newColor = SerializableColor.GetRandomColor(new System.Collections.Generic.List<ColorRatio>(), 50, new SerializableColor());
			CurrentColor = Color.FromArgb(newColor.A, newColor.R, newColor.G, newColor.B);
			SelectedColor = CurrentColor;
			_isRandomColorSelected = true;
			SignalColorSelected(false);
		}

		private void SystemColor_MouseEnter(object sender, MouseEventArgs e)
		{
			CurrentColor = Color.FromArgb(SystemColor.A, SystemColor.R, SystemColor.G, SystemColor.B);
		}

		private void SystemColor_Clicked(object sender, RoutedEventArgs e)
		{
			_isRandomColorSelected = false;
			SelectedColor = Color.FromArgb(SystemColor.A, SystemColor.R, SystemColor.G, SystemColor.B);
			// Only this path passes true, which makes IsSystemColorSelected report the theme color
			// until the next selection.
			SignalColorSelected(true);
		}

		private void _closeButton_Click(object sender, RoutedEventArgs e)
		{
			ColorSelectionCanceled?.Invoke();
		}

		#endregion //Event Handlers

		#region Implementation

		/// <summary>
		/// Populates the previously saved recent colors.
		/// </summary>
		private static ObservableCollection<string> InitialRecentColors()
		{
			ObservableCollection<string> tempColors = new ObservableCollection<string>();

			// Saved entries are taken in order, with no duplicate check and no length limit; only
			// the padding below is applied.
			string[] colors = WpfApplicationProperties.Singleton.RecentColors;
			for (int i = 0; i < colors.Length; i++)
			{
				tempColors.Add(colors[i]);
			}

			// Pads with transparent entries up to ten, and the recent-button style collapses
			// those, so unused slots take no space.
			while (tempColors.Count < RecentColorCount)
			{
				tempColors.Add(Colors.Transparent.ToString());
			}

			return tempColors;
		}

		/// <summary>
		/// Updates the recent colors list and saves it.
		/// </summary>
		/// <param name="color">The new color to add to the top of the recent list.</param>
		private void UpdateRecentColorList(Color color)
		{
			// Alpha 0 is "No Color", which is never recorded as a recent color.
			if (color.A == 0)
			{
				// no color being applied
				return;
			}

			ObservableCollection<string> tempColors = new ObservableCollection<string>();

			string[] colors = WpfApplicationProperties.Singleton.RecentColors;
			for (int i = 0; i < colors.Length; i++)
			{
				// Parses each saved entry and drops any that equal the new color, so a color
				// picked again moves to the front instead of appearing twice.
				if (!color.Equals(ColorConverter.ConvertFromString(colors[i])))
				{
					tempColors.Add(colors[i]);
				}
			}
			tempColors.Insert(0, color.ToString());

			// The list is made exactly RecentColorCount long: padded with transparent entries when
			// short, trimmed from the end when long.
			while (tempColors.Count < RecentColorCount)
			{
				tempColors.Add(Colors.Transparent.ToString());
			}

			while (tempColors.Count > RecentColorCount)
			{
				tempColors.RemoveAt(RecentColorCount);
			}

			// Sized from the current RecentColors, which has held exactly ten entries since
			// construction, matching tempColors.
			string[] newColors = new string[RecentColors.Count];
			tempColors.CopyTo(newColors, 0);
			WpfApplicationProperties.Singleton.RecentColors = newColors;
			// Swaps in the new collection rather than editing the old one, so the ItemsControl
			// rebinds to the new list.
			RecentColors = tempColors;
		}

		/// <summary>
		/// Signal to the parents that a selection was made.
		/// </summary>
		private void SignalColorSelected(bool isSystemColorSelcted)
		{
			// The flag is set before the event fires, so handlers that read IsSystemColorSelected
			// see the choice just made.
			_isSystemColorSelected = isSystemColorSelcted;
			ColorSelected?.Invoke(SelectedColor);
		}

		private Window GetParentWindow()
		{
			// Falls back to the main window when the picker is not yet inside a window, so the
			// dialog still has an owner.
			return Window.GetWindow(this) ?? Application.Current.MainWindow;
		}

		#endregion //Implementation

		#region Data

		/// <summary>
		/// Defines a command so that we can tie pressing a color button to call SelectedColorCommand
		/// </summary>
		public static RoutedUICommand SelectColorCommand = new RoutedUICommand("SelectColorCommand", "SelectColorCommand", typeof(ThemedColorPicker));

		/// <summary>
		/// The system color, which by default tracks the theme.
		/// </summary>
		public static DependencyProperty SystemColorProperty = DependencyProperty.Register("SystemColor", typeof(SerializableColor), typeof(ThemedColorPicker),
			new PropertyMetadata(null));

		// the selected color
		public static DependencyProperty SelectedColorProperty = DependencyProperty.Register("SelectedColor", typeof(Color), typeof(ThemedColorPicker),
			new PropertyMetadata(Colors.Black));

		// a short-lived color which is on the screen from hovering - not saved
		public static DependencyProperty CurrentColorProperty = DependencyProperty.Register("CurrentColor", typeof(Color), typeof(ThemedColorPicker),
			new PropertyMetadata(Colors.Black));

		// the ten most recent colors
		public static DependencyProperty RecentColorsProperty = DependencyProperty.Register("RecentColors", typeof(ObservableCollection<string>), typeof(ThemedColorPicker),
			new PropertyMetadata(InitialRecentColors()));

		/// <summary>
		/// Also the index from which extra entries are removed when trimming the recent list.
		/// </summary>
		private const int RecentColorCount = 10; // defines how many recently selected colors to track

		private bool _isRandomColorSelected; // hidden from the API, just used for selection
		private bool _isSystemColorSelected;  // user for system colors which by default track the theme

		#endregion //Data
	}
}

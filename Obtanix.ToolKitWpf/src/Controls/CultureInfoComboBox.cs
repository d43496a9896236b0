using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace Obtanix.ToolKitWpf.Controls
{
    /// <summary>
    /// Combo box selection for UI cultures
    /// </summary>
    internal class CultureInfoComboBox : ComboBox
    {
        /// <summary>
        /// Setting this rebuilds the items as wrappers, so SelectedItem holds a wrapper and not a
        /// CultureInfo. Use SelectedCulture to read or set the culture.
        /// </summary>
        public CultureInfo[] Cultures
        {
            get => (CultureInfo[])GetValue(CulturesProperty);
            set => SetValue(CulturesProperty, value);
        }
        public static readonly DependencyProperty CulturesProperty =
            DependencyProperty.Register("Cultures", typeof(CultureInfo[]), typeof(CultureInfoComboBox),
                new PropertyMetadata(null, OnCulturesChanged));

        /// <summary>
        /// The entry matching SelectedCulture is selected again during the rebuild. This lets
        /// Cultures and SelectedCulture be set in either order.
        /// </summary>
        private static void OnCulturesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Instance is null if designing in Visual studio
            if (d is CultureInfoComboBox instance)
            {
                // clear out the entries
                instance.Items.Clear();

                // Add the cultures as wrapped items for display
                foreach (var cultureInfo in (CultureInfo[]) e.NewValue ?? new CultureInfo[0])
                {
                    var wrapper = new CultureInfoWrapper(cultureInfo);
                    instance.Items.Add(wrapper);
                    // if it's the selected culture, select it
                    if (cultureInfo.Equals(instance.SelectedCulture))
                        instance.SelectedItem = wrapper;
                }
            }
        }

        public CultureInfo SelectedCulture
        {
            get => (CultureInfo)GetValue(SelectedCultureProperty);
            set => SetValue(SelectedCultureProperty, value);
        }
        public static readonly DependencyProperty SelectedCultureProperty =
            DependencyProperty.Register("SelectedCulture", typeof(CultureInfo), typeof(CultureInfoComboBox),
                new PropertyMetadata(null, OnSelectedCultureChanged));

        /// <summary>
        /// If no entry matches the new culture, SelectedItem is left as it was.
        /// </summary>
        private static void OnSelectedCultureChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Instance is null if designing in Visual studio
            if (d is CultureInfoComboBox instance)
            {
                // select the appropriate culture entry;
                foreach (CultureInfoWrapper item in instance.Items)
                {
                    if (item.CultureInfo.Equals(e.NewValue))
                        instance.SelectedItem = item;
                }
            }
        }

        /// <summary>
        /// Assigning SelectedCulture calls back into OnSelectedCultureChanged, which selects the
        /// same wrapper. That raises no further selection change, so the round trip stops. A
        /// cleared selection leaves SelectedCulture unchanged.
        /// </summary>
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);

            // Set the selected item
            if (SelectedItem is CultureInfoWrapper item)
                SelectedCulture = item.CultureInfo;
        }

        /// <summary>
        /// Wrapper class used to provide string representation for the combo box
        /// </summary>
        private class CultureInfoWrapper
        {
            private readonly CultureInfo _cultureInfo;
            public CultureInfoWrapper(CultureInfo cultureInfo)
            {
                _cultureInfo = cultureInfo;
            }

            public CultureInfo CultureInfo => _cultureInfo;

            /// <summary>
            /// This is the text the combo box shows, e.g. "Deutsch (Deutschland)" for de-DE.
            /// </summary>
            public override string ToString()
            {
                return _cultureInfo.NativeName;
            }

            public override int GetHashCode()
            {
                return _cultureInfo.GetHashCode();
            }
        }
    }
}

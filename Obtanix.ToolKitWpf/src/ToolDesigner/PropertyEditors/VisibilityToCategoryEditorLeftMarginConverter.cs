/*
 * Turns a Visibility into a left margin for a category editor: 5 when collapsed, 20 otherwise,
 * with zero on the other sides. Only one-way use works, because ConvertBack returns null.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    /// <summary />
	public class VisibilityToCategoryEditorLeftMarginConverter : IValueConverter
    {
        #region Non-public variables

        /// <summary />
        private const int MinimumMargin = 5;

        /// <summary />
        private const int MaximumMargin = 20;
        #endregion


        #region Public methods

        /// <summary />
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Hidden does not count as collapsed, so it gets the larger margin.
            return new Thickness(((Visibility)value == Visibility.Collapsed) ? MinimumMargin : MaximumMargin, 0, 0, 0);
        }

        /// <summary />
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
        #endregion
    }
}

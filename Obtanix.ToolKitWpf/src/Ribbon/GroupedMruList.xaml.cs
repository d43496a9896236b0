using System.Windows;
using System.Windows.Controls;

namespace Obtanix.ToolKitWpf.Ribbon
{
    /// <summary>
    /// Interaction logic for GroupedMruList.xaml
    /// </summary>
    public partial class GroupedMruList : UserControl
    {
        #region Constructor

        /// <summary>
        /// The ItemsControl binds to the DataContext, so the group's items come from whatever
        /// collection is set as this control's DataContext, not from a dependency property.
        /// </summary>
        public GroupedMruList()
        {
            this.InitializeComponent();
        }

        #endregion

        /// <summary>
        /// Identifies a custom dependency property which stores the text to be displayed in the group header.
        /// </summary>
        public static readonly DependencyProperty HeaderTextProperty = DependencyProperty.Register("HeaderText", typeof(string), typeof(GroupedMruList));

        /// <summary>
        /// Gets or sets a reference to the text to be displayed in the group header.
        /// </summary>
        public string HeaderText
        {
            get { return (string)this.GetValue(HeaderTextProperty); }
            set { this.SetValue(HeaderTextProperty, value); }
        }

        /// <summary>
        /// Identifies a custom dependency property which stores a reference to the data template which will be used to define the user interface that will be used to 
        /// display the items in the items source.
        /// </summary>
        public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(GroupedMruList));

        /// <summary>
        /// Gets or sets a reference to the data template which will be used to define the user interface that will be used to display the items in the items source.
        /// </summary>
        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)this.GetValue(ItemTemplateProperty); }
            set { this.SetValue(ItemTemplateProperty, value); }
        }
    }
}

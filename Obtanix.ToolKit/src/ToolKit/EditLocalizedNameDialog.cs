/*
 * Lets the user edit a LocalizedString in place through a property grid inside a dialog that has
 * only a Close button.
 */
using System.Windows.Forms;
using Obtanix.Localize;
using Obtanix.ToolKit.Properties;

namespace Obtanix.ToolKit
{
    public partial class EditLocalizedNameDialog : Form
    {
        public EditLocalizedNameDialog(string caption, LocalizedString localizedString)
        {
            InitializeComponent();

            this.Text = caption;
            _propertyGrid.SelectedObject = localizedString;
        }

        public LocalizedString LocalizedName
        {
            get
            {
                // Returns the object given to the constructor, with any edits the grid made to it.
                return (LocalizedString)_propertyGrid.SelectedObject;
            }
        }
    }
}

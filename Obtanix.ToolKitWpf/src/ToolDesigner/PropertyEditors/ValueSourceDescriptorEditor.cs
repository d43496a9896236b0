/*
 * Code-behind for a user control whose constructor only loads its markup through
 * InitializeComponent; it holds no other logic.
 */
using System.Windows.Controls;
using Obtanix.DataAccess;

namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    /// <summary />
    public partial class ValueSourceDescriptorEditor : UserControl
    {
        #region Public methods
        /// <summary />
        public ValueSourceDescriptorEditor()
        {
            this.InitializeComponent();
        }
        #endregion
    }
}

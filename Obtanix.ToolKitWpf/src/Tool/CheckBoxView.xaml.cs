/*
 * A check box row view whose content comes from XAML, usable as a parameter group row.
 */
using Obtanix.DataAccess;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;
using System.Windows.Data;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using Obtanix.ToolKitWpf.Controls;
using Canvas = System.Windows.Controls.Canvas;

namespace Obtanix.ToolKitWpf.Tool
{
	/// <summary>
	/// Interaction logic for CheckBoxView.xaml
	/// </summary>
	public partial class CheckBoxView : UserControl, IParameterGroupRowView
	{

		#region data fields
		#endregion data fields

		#region ctor
		public CheckBoxView()
		{
			InitializeComponent();
		}
		#endregion ctor

		#region public methods
		/// <summary>
		/// ClearBinding also clears the local value. Width and Height therefore fall back to
		/// automatic sizing, and Canvas.Top and Canvas.Left become unset, unless a style supplies
		/// other values.
		/// </summary>
		public void ClearSizeLocationBindings()
		{
			BindingOperations.ClearBinding(this, WidthProperty);
			BindingOperations.ClearBinding(this, HeightProperty);
			BindingOperations.ClearBinding(this, Canvas.TopProperty);
			BindingOperations.ClearBinding(this, Canvas.LeftProperty);
		}

        
		#endregion public methods
	}
}

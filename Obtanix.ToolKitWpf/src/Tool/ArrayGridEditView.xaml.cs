/*
 * A window built on CustomWindow whose layout and content come from its XAML markup; the
 * code-behind adds no behaviour of its own beyond loading that markup.
 */
using System.Windows;
using Obtanix.ToolKit;

namespace Obtanix.ToolKitWpf.Tool
{
    ///-----------------------------------------------------------------------------------------
    /// <summary>Defines the <see cref="ArrayGridEditView" /></summary>
    ///-----------------------------------------------------------------------------------------
    public partial class ArrayGridEditView : CustomWindow
    {
        ///-----------------------------------------------------------------------------------------
        /// <summary>Initializes a new instance of the <see cref="ArrayGridEditView"/> class.</summary>
        ///-----------------------------------------------------------------------------------------
        public ArrayGridEditView()
        {
            // Builds the element tree declared in XAML; without this call the window would show
            // none of its declared content.
            InitializeComponent();
        }
    }
}

/*
 * A user control whose Dispose passes disposal on to its _animation member.
 */
namespace Obtanix.ToolKitWpf.Tool
{
    using System;
    using System.Windows.Controls;

    public partial class StaticImageView : UserControl, IDisposable
    {
        public StaticImageView()
        {
            this.InitializeComponent();
        }

        public void Dispose()
        {
            this._animation.Dispose();
        }
    }
}

/*
 * Runs the SID builder's main form, with visual styles, until the form closes.
 */
using System;
using System.Windows.Forms;

namespace Obtanix.SidBuilder
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new SidBuilderForm());
        }
    }
}

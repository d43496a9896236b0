using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Obtanix.Sid;
using Obtanix.SidBuilder.Specification;
using Obtanix.SidBuilder.Specification.Descriptors;
using FunctionDescriptor = Obtanix.SidBuilder.Specification.Descriptors.FunctionDescriptor;

namespace Obtanix.SidBuilder
{
    /// <summary>
    /// Edits one settings-load function in a property grid. The grid works on a copy, or on a new
    /// function named after the element when none is set yet, so Cancel leaves the document's
    /// function untouched. OK hands the edited copy back through Function; Clear closes with
    /// DialogResult.Abort, which the caller takes as "no function".
    /// </summary>
    internal class FunctionDialog : Form, ISite, IServiceProvider
    {
        private readonly ISidDocument _sidDocument;
        private readonly SidSpecDocument _sidSpecDocument;
        private readonly FunctionDescriptor _function;
        private readonly PropertyGrid _propertyGrid;

        public FunctionDialog(FunctionDescriptor function, ISidDocument sidDocument, SidSpecDocument sidSpecDocument,
                              string title, string nodeName)
        {
            _sidDocument = sidDocument;
            _sidSpecDocument = sidSpecDocument;
            if (function == null)
            {
                // With no function given, the grid edits a fresh descriptor with no invoke
                // parameter, invoke value 1 and no parameters.
                _function = new FunctionDescriptor(nodeName, null, 1, null);
            }
            else
            {
                // The parameter list and error messages are new collections, so adding or removing
                // entries in the grid leaves the original's collections alone. The items inside
                // them are still shared.
                _function = new FunctionDescriptor(nodeName, function.InvokeParameterDescriptor, function.InvokeValue,
                                                   new List<SpecItemDescriptor>(function.ParameterDescriptors))
                {
                    Name = function.Name,
                    ErrorMessages = new Dictionary<int, string>(function.ErrorMessages),
                    ConfirmationMessage = function.ConfirmationMessage
                };
            }

            Text = title;
            // The grid spans y 8 to 288 and the buttons start at 298. At the default 23-pixel
            // height they end at 321, inside the 330-pixel client area.
            ClientSize = new System.Drawing.Size(400, 330);
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            MinimizeBox = false;
            MaximizeBox = false;

            _propertyGrid = new PropertyGrid
            {
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                Location = new System.Drawing.Point(8, 8),
                Size = new System.Drawing.Size(384, 280),
                ToolbarVisible = false
            };
            _propertyGrid.Site = this;
            _propertyGrid.SelectedObject = _function;

            var okButton = new Button { Text = "&OK", DialogResult = DialogResult.OK, Location = new System.Drawing.Point(155, 298),
                                        Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
            var clearButton = new Button { Text = "C&lear", DialogResult = DialogResult.Abort, Location = new System.Drawing.Point(236, 298),
                                           Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
            var cancelButton = new Button { Text = "&Cancel", DialogResult = DialogResult.Cancel, Location = new System.Drawing.Point(317, 298),
                                            Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
            Controls.AddRange(new Control[] { _propertyGrid, okButton, clearButton, cancelButton });
            // Enter closes with OK and Esc with Cancel. Clear is reached only by click or its
            // Alt+L mnemonic.
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }

        /// <summary>
        /// The working copy is returned whatever the result, including after Cancel or Clear.
        /// </summary>
        public FunctionDescriptor Function
        {
            get { return _function; }
        }

        IComponent ISite.Component
        {
            get { return _propertyGrid; }
        }

        bool ISite.DesignMode
        {
            get { return false; }
        }

        IContainer ISite.Container
        {
            get { return Container; }
        }

        string ISite.Name
        {
            get { return Name; }
            set { Name = value; }
        }

        /// <summary>
        /// Only the two documents are served; every other type yields null.
        /// </summary>
        object IServiceProvider.GetService(Type serviceType)
        {
            if (serviceType == typeof(ISidDocument))
                return _sidDocument;
            if (serviceType == typeof(SidSpecDocument))
                return _sidSpecDocument;
            return null;
        }
    }
}

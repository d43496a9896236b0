using System.Windows.Forms;
using Obtanix.Sid.Descriptors;

namespace Obtanix.SidBuilder.Editors
{
    /// <summary>
    /// Panel for the plain integer choice of the data type editor. Size and sign come from the
    /// object file and are only shown; an enumerated or bit-field integer becomes a plain integer
    /// of the same size and sign.
    /// </summary>
    class IntegerPanel : UserControl, IDataTypeDescriptorPanel
    {
        private readonly IntegerDescriptor _descriptor;

        public IntegerPanel(IDataTypeDescriptor descriptor)
        {
            var integerDescriptor = descriptor as IntegerDescriptor;
            if (integerDescriptor != null && integerDescriptor.GetType() != typeof(IntegerDescriptor))
                integerDescriptor = new IntegerDescriptor(integerDescriptor.Size, integerDescriptor.IsSigned);
            _descriptor = integerDescriptor;

            var label = new Label
            {
                AutoSize = true,
                Location = new System.Drawing.Point(12, 11),
                Text = _descriptor == null
                    ? "This data type is not an integer."
                    : string.Format("Integer: {0} bits, {1}.", _descriptor.Size, _descriptor.IsSigned ? "signed" : "unsigned")
            };
            Controls.Add(label);
            Size = new System.Drawing.Size(315, 325);
        }

        public IDataTypeDescriptor Descriptor
        {
            get { return _descriptor; }
        }
    }
}

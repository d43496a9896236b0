using System.Linq;
using System.Windows.Forms;
using Obtanix.Sid.Descriptors;
using Obtanix.SidBuilder.Specification;
using BitFieldsDescriptor = Obtanix.SidBuilder.Specification.Descriptors.BitFieldsDescriptor;

namespace Obtanix.SidBuilder.Editors
{
    /// <summary>
    /// Panel that names each bit of an integer. The names start from the bit-field descriptor
    /// being edited, or from the defaults "BitField0", "BitField1", ... for any other integer.
    /// </summary>
    class BitFieldsPanel : UserControl, IDataTypeDescriptorPanel
    {
        private readonly BitFieldsDescriptor _original;
        private readonly int _size;
        private readonly bool _isSigned;
        private readonly DataGridView _fieldsGridView;

        public BitFieldsPanel(IDataTypeDescriptor descriptor, SidSpecDocument sidSpecDocument)
        {
            // This is null unless the descriptor is already a bit-field descriptor. In that case
            // the default names are shown.
            _original = descriptor as BitFieldsDescriptor;
            var integerDescriptor = descriptor as IntegerDescriptor;
            // A descriptor that is not an integer gives size 0 and unsigned.
            _size = integerDescriptor != null ? integerDescriptor.Size : 0;
            _isSigned = integerDescriptor != null && integerDescriptor.IsSigned;

            // Rows cannot be added or deleted, so the grid keeps one row per loaded name and
            // Descriptor never reads an empty new-row placeholder.
            _fieldsGridView = new DataGridView
            {
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                Location = new System.Drawing.Point(12, 33),
                Size = new System.Drawing.Size(290, 280),
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                RowHeadersVisible = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
            };
            _fieldsGridView.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Bit", ReadOnly = true, FillWeight = 20 });
            _fieldsGridView.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Name", FillWeight = 80 });

            // Row i holds the name of bit i. The Bit column is read-only, and only column 1 is
            // read back.
            string[] names = _original != null ? _original.BitFieldNames : new BitFieldsDescriptor(_size, _isSigned).BitFieldNames;
            for (int i = 0; i < names.Length; i++)
                _fieldsGridView.Rows.Add(i, names[i]);

            Controls.Add(new Label { AutoSize = true, Location = new System.Drawing.Point(12, 11), Text = "Name the bit fields:" });
            Controls.Add(_fieldsGridView);
            Size = new System.Drawing.Size(315, 325);
        }

        /// <summary>
        /// The descriptor being edited while its names are unchanged, otherwise a new bit-field
        /// descriptor holding the names shown.
        /// </summary>
        public IDataTypeDescriptor Descriptor
        {
            get
            {
                string[] names = _fieldsGridView.Rows.Cast<DataGridViewRow>()
                    .Select(row => (string)row.Cells[1].Value ?? string.Empty).ToArray();
                // Unchanged names return the same instance, so a caller comparing references sees
                // no change. A cleared cell reads as null and has already become an empty string.
                if (_original != null && names.SequenceEqual(_original.BitFieldNames))
                    return _original;
                return new BitFieldsDescriptor(_size, _isSigned, names);
            }
        }
    }
}

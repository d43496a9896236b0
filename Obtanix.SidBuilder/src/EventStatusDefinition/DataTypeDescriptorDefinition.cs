/*
 * Dialog that lets the user pick one of four data types and builds a matching IDataTypeDescriptor.
 * The constructor fills the combo and seeds the reusable sub-editors from an existing descriptor.
 * Choosing a type swaps that type's sub-editor into the display panel. The OK click reads the
 * sub-editor's values into a new descriptor, which callers read from SelectedDataTypeDescriptor
 * after the dialog closes.
 */
using System.Windows.Forms;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors            ;
using Obtanix.Utility;

namespace Obtanix.SidBuilder.EventStatusDefinition
{
   public partial class DataTypeDescriptorDefinition : Form
   {
      /// <summary>
      /// These strings are both the combo items and the keys every branch compares against.
      /// </summary>
      private const string Integer   = "Integer";
      private const string Boolean   = "Boolean";
      private const string String    = "String";
      private const string BitVector = "BitVector";

      private IDataTypeDescriptor        _dataTypeDescriptor;
      /// <summary>
      /// Each sub-editor is created once and reused, so values entered in one survive switching to
      /// another type and back while the dialog is open.
      /// </summary>
      private IntegerDefinition          _integerDefinition   = new IntegerDefinition();
      private BooleanDefinition          _booleanDefinition   = new BooleanDefinition();
      private BitVectorDefinition        _bitVectorDefinition = new BitVectorDefinition();

      public DataTypeDescriptorDefinition(IDataTypeDescriptor dataTypeDescriptor)
      {
         InitializeComponent();
         _cbDataType.Items.Add(Integer);
         _cbDataType.Items.Add(Boolean);
         _cbDataType.Items.Add(String);
         _cbDataType.Items.Add(BitVector);
         DefineCurrentDefinition(dataTypeDescriptor);
      }

      public IDataTypeDescriptor SelectedDataTypeDescriptor
      {
         get { return _dataTypeDescriptor; }
      }

      private void DefineCurrentDefinition(IDataTypeDescriptor dataTypeDescriptor)
      {
         if (dataTypeDescriptor != null)
         {
            _dataTypeDescriptor = dataTypeDescriptor;
            // Matching is by exact runtime type, so a subclass of any of these descriptors matches
            // no branch and leaves the combo empty. Setting Text to an item string selects that
            // item, which raises SelectedIndexChanged and shows the sub-editor; it is the same
            // instance that is filled next, so the order of these lines does not matter.
            if (dataTypeDescriptor.GetType().Equals(typeof(IntegerDescriptor)))
            {
               _cbDataType.Text = Integer;
               _integerDefinition.IntegerSize = ((IntegerDescriptor)dataTypeDescriptor).Size;
               _integerDefinition.IsSigned    = ((IntegerDescriptor)dataTypeDescriptor).IsSigned;
            }
            else if (dataTypeDescriptor.GetType().Equals(typeof(BooleanDescriptor)))
            {
               _cbDataType.Text = Boolean;
               _booleanDefinition.BooleanSize = ((BooleanDescriptor)dataTypeDescriptor).Size;
            }
            else if (dataTypeDescriptor.GetType().Equals(typeof(StringDescriptor)))
            {
               _cbDataType.Text = String;
            }
            else if (dataTypeDescriptor.GetType().Equals(typeof(BitVectorDescriptor)))
            {
               BitVectorDescriptor bitVectorDescriptor = dataTypeDescriptor as BitVectorDescriptor;
               _cbDataType.Text = BitVector;
               _bitVectorDefinition.InitializeBitVectorList(bitVectorDescriptor.Size, bitVectorDescriptor.IsSigned, bitVectorDescriptor.BitNames);
            }
         }
      }

      private void PresentDefinition()
      {
         // With no selected item, any typed text is cleared and nothing is shown.
         if (_cbDataType.SelectedItem == null)
         {
            _cbDataType.Text = string.Empty;
            return;
         }
         // String has no sub-editor, so choosing it leaves the panel empty.
         _displayPanel.Controls.Clear();
         if (_cbDataType.Text.Equals(Integer))
         {
            _displayPanel.Controls.Add(_integerDefinition);
         }
         else if (_cbDataType.Text.Equals(Boolean))
         {
            _displayPanel.Controls.Add(_booleanDefinition);
         }
         else if (_cbDataType.Text.Equals(BitVector))
         {
            _displayPanel.Controls.Add(_bitVectorDefinition);
         }
      }

      private void _cbDataType_SelectedIndexChanged(object sender, System.EventArgs e)
      {
         PresentDefinition();
      }

      private void _sbOK_Click(object sender, System.EventArgs e)
      {
         // The form closes through the button's DialogResult after this handler runs. If the combo
         // text matches no type, the descriptor keeps the value passed to the constructor. String
         // always gets the same fixed encoding and size arguments, so the settings of a string
         // descriptor passed in are not carried over.
         if (_cbDataType.Text.Equals(Integer))
         {
            _dataTypeDescriptor = new IntegerDescriptor(_integerDefinition.IntegerSize, _integerDefinition.IsSigned);
         }
         else if (_cbDataType.Text.Equals(Boolean))
         {
            _dataTypeDescriptor = new BooleanDescriptor(_booleanDefinition.BooleanSize);
         }
         else if (_cbDataType.Text.Equals(String))
         {
            _dataTypeDescriptor = StringDescriptor.CreateWithNullInMaxSize(EncodingMap.GetEncoding("UTF-8"), 128);
         }
         else if (_cbDataType.Text.Equals(BitVector))
         {
            _dataTypeDescriptor = new BitVectorDescriptor(_bitVectorDefinition.BitVectorSize, _bitVectorDefinition.IsSigned, _bitVectorDefinition.BitNameList);
         }
      }
   }
}

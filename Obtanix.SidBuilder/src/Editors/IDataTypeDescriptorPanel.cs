using Obtanix.Sid.Descriptors;


namespace Obtanix.SidBuilder.Editors
{
  	/// <summary>
	///	Interface for the Description User Control
	/// </summary>
      internal interface IDataTypeDescriptorPanel
      {
        /// <summary>
        /// Implementers expose the descriptor they edit; this interface gives no way to replace it.
        /// </summary>
        IDataTypeDescriptor Descriptor {get;}
        
      }
}

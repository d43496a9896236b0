/*
 * View models that show a structure parameter's fields and mark which ones differ from another
 * document. StructurePanelViewModel looks up each field of the structure's descriptor in a
 * parameter document and wraps each field it finds as a StructureFieldViewModel, which holds the
 * text value captured at that moment. HighlightDifferences then compares those captured values
 * against a second document, field by field.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKitWpf.Settings
{
    public class StructurePanelViewModel
    {
        private readonly StructureParameter _structureParameter;
        public StructurePanelViewModel(StructureParameter structureParameter, IParameterDocument parameterDocument)
        {
            _structureParameter = structureParameter;
            this.Fields = new List<StructureFieldViewModel>();
            // Fields follow descriptor order. A field absent from the document is skipped, so
            // Fields can hold fewer entries than the descriptor lists.
            foreach (ParameterDescriptor parameterDescriptor in _structureParameter.Descriptor.FieldParameterDescriptors)
            {
                var parameter = parameterDocument.Parameter(parameterDescriptor.Name);
                if (parameter != null)
                {
                    // The cast requires every found field parameter to be a basic or array
                    // parameter; any other type throws InvalidCastException.
                    this.Fields.Add(new StructureFieldViewModel(parameterDescriptor, ((IBasicOrArrayParameter)parameter).TextValue));
                }
            }
        }

        public StructureParameterDescriptor Descriptor 
        {
            get
            {
                return _structureParameter.Descriptor;
            }
        }

        public List<StructureFieldViewModel> Fields { get; }

        public void HighlightDifferences(IParameterDocument parameterDocument)
        {
            foreach (StructureFieldViewModel field in this.Fields)
            {
                field.HighlightDifferences(parameterDocument);
            }
        }
    }

    public class StructureFieldViewModel : INotifyPropertyChanged
    {
        private readonly ParameterDescriptor _parameterDescriptor;
        /// <summary>
        /// Captured once at construction. Value and the highlighting both use this snapshot, not
        /// the document's current value.
        /// </summary>
        private readonly TextValue _textValue;
        public StructureFieldViewModel(ParameterDescriptor parameterDescriptor, TextValue value)
        {
            _parameterDescriptor = parameterDescriptor;
            _textValue = value;
        }

        public string Name
        {
            get
            {
                return _parameterDescriptor.Name.DisplayName;
            }
        }

        public string Value
        {
            get
            {
                return _textValue.ToString();
            }
        }

        public bool IsHighlighted { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public void HighlightDifferences(IParameterDocument parameterDocument)
        {
            // Highlighted when the other document lacks the field or its text value is not Equal to
            // the value captured at construction.
            var otherParameter = parameterDocument.Parameter(_parameterDescriptor.Name);
            this.IsHighlighted = otherParameter == null || !((IBasicOrArrayParameter)otherParameter).TextValue.Equals(_textValue);
            // Raised on every call, even when IsHighlighted keeps its previous value.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsHighlighted"));
        }
    }


}

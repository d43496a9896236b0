/*
 * Presents one structure parameter from a named file as a difference entry, backed by a structure
 * panel view model built over the parameter and its document. A registry owned by each instance is
 * told the document's parameters are available, and Dispose releases that registry.
 */
using System;
using Obtanix.DataAccess;

namespace Obtanix.ToolKitWpf.Settings
{
    public class StructureDifferenceViewModel : ParameterDifferenceViewModel, IDisposable
    {
        private readonly StructureParameter _parameter;
        private readonly ParameterDocumentUserRegistry _parameterDocumentUserRegistry;

        public StructureDifferenceViewModel(StructureParameter parameter, string fileName, IParameterDocument parameterDocument) : base(fileName)
        {
            _parameter = parameter;
            _parameterDocumentUserRegistry = new ParameterDocumentUserRegistry();
            ViewModel = new StructurePanelViewModel(parameter, parameterDocument);
            _parameterDocumentUserRegistry.ParametersAvailable(parameterDocument);
        }

        public void Dispose()
        {
            _parameterDocumentUserRegistry?.Dispose();
        }

        public StructurePanelViewModel ViewModel { get; }

        public override bool IsHorizontalOrientation => true;

        /// <summary>
        /// Highlighting is delegated entirely to the panel view model, passing the other document
        /// through unchanged.
        /// </summary>
        public override void HighlightDifferences(IParameterDocument parameterDocument)
        {
            ViewModel.HighlightDifferences(parameterDocument);
        }
    }
}

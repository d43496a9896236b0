/*
 * Pairs a device name with one SID specification string and the document loaded for it. Only the
 * name and specification go to JSON, so a map read back has its specification but no document
 * until one is assigned. Assigning a document through SidDocument keeps the last non-null
 * specification, then notifies listeners. VisibleParameters flattens the document's descriptor
 * tables into one filtered list, and Dispose drops the listeners and the document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Obtanix.Sid;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// One SID specification a tool device may run, with the SID document loaded for it (none
    /// while the SID file is not at hand). Setting the document raises SidAssigned, and
    /// SpecificationChanged when its specification differs from the one before.
    /// </summary>
    [Serializable, JsonObject(MemberSerialization.OptIn)]
    public partial class SidDescriptionToSidDocumentMap : IDisposable
    {
        /// <summary>
        /// Kept across a null or specification-less document, so the map still names what it
        /// expects after the document is cleared.
        /// </summary>
        [JsonProperty(PropertyName = "Specification")]
        private string _specification;

        /// <summary>
        /// Left out of binary serialization here, and out of JSON because opt-in mode only writes
        /// members marked with JsonProperty.
        /// </summary>
        [NonSerialized]
        private ISidDocument _sidDocument;

        /// <summary>
        /// Used by JSON when reading a saved map; it sets no document and raises no event.
        /// </summary>
        [JsonConstructor]
        protected SidDescriptionToSidDocumentMap()
        {
        }

        public SidDescriptionToSidDocumentMap(DeviceName deviceName, ISidDocument sidDocument)
        {
            DeviceName = deviceName;
            // Goes through the setter so the specification is captured; no handler can be attached
            // yet, so the events reach nobody.
            SidDocument = sidDocument;
        }

        [field: NonSerialized]
        public event Action SidAssigned;

        [field: NonSerialized]
        public event Action<SidDescriptionToSidDocumentMap> SpecificationChanged;

        [JsonProperty(PropertyName = "DeviceName")]
        public DeviceName DeviceName { get; private set; }

        public string Specification => _specification;

        public ISidDocument SidDocument
        {
            get { return _sidDocument; }
            set
            {
                _sidDocument = value;
                string specification = value?.Specification;
                // Worked case: with "A" stored, a document with "B" gives changed true, while
                // assigning null leaves "A" and gives false. On a fresh map the stored value
                // starts null, so the first document with a specification counts as a change.
                bool changed = specification != null && specification != _specification;
                if (specification != null)
                {
                    _specification = specification;
                }
                // SidAssigned fires on every assignment, null included; SpecificationChanged fires
                // after the stored specification has been updated, so its handlers read the new
                // value.
                SidAssigned?.Invoke();
                if (changed)
                {
                    SpecificationChanged?.Invoke(this);
                }
            }
        }

        /// <summary>The document's parameters a tool may show (not hidden); none without a document.</summary>
        public IList<IParameterDescriptor> VisibleParameters
        {
            get
            {
                if (_sidDocument == null)
                {
                    return new List<IParameterDescriptor>();
                }
                // Tables are concatenated in this order and filtered afterwards, so hidden
                // descriptors from every table are dropped the same way.
                return Descriptors(_sidDocument.ParameterDescriptors)
                    .Concat(Descriptors(_sidDocument.LookupTableDescriptors))
                    .Concat(Descriptors(_sidDocument.LogicManagerDescriptors))
                    .Concat(Descriptors(_sidDocument.EventStatusDescriptors))
                    .Concat(Descriptors(_sidDocument.FunctionDescriptors))
                    .Concat(_sidDocument.StructureParameterDescriptors == null ? Enumerable.Empty<IParameterDescriptor>() : _sidDocument.StructureParameterDescriptors.Values)
                    .Where(descriptor => !descriptor.IsHidden)
                    .ToList();
            }
        }

        public void Dispose()
        {
            // Clearing the events releases the subscribers; the specification stays, so ToString
            // still gives it after disposal.
            SidAssigned = null;
            SpecificationChanged = null;
            _sidDocument = null;
        }

        public override string ToString()
        {
            return _specification ?? string.Empty;
        }

        /// <summary>
        /// Takes the non-generic dictionaries the document exposes; a null table yields nothing,
        /// and values that are not IParameterDescriptor are skipped.
        /// </summary>
        private static IEnumerable<IParameterDescriptor> Descriptors(System.Collections.IDictionary descriptors)
        {
            return descriptors == null ? Enumerable.Empty<IParameterDescriptor>() : descriptors.Values.OfType<IParameterDescriptor>();
        }
    }
}

/*
 * Keeps the tool's device maps in the order they were added and raises Changed when one is added
 * or a held one is removed. Descriptor lookups take a tool parameter name, pick the device by its
 * device name, go to that device's default map and its SID document, and look the parameter up in
 * the document's descriptor tables. A missing device, map, document, table or entry gives null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// The devices of a tool, by name, and the descriptors their default SID documents give for
    /// tool parameter names (a null device name means the first device).
    /// </summary>
    [Serializable]
    public partial class ToolDeviceToSidSpecificationsMaps : ISearchableParameterDocument, IEnumerable<ToolDeviceToSidSpecificationsMap>
    {
        /// <summary>
        /// Order matters: the first map is the one a null or unnamed device resolves to.
        /// </summary>
        private readonly List<ToolDeviceToSidSpecificationsMap> _maps = new List<ToolDeviceToSidSpecificationsMap>();

        /// <summary>
        /// Excluded from binary serialization, so listeners are not saved with the maps.
        /// </summary>
        [field: NonSerialized]
        public event Action Changed;

        public int Count => _maps.Count;

        /// <summary>The map of the device, or null.</summary>
        public ToolDeviceToSidSpecificationsMap this[DeviceName deviceName]
        {
            get
            {
                // A device name whose default name is empty also means the first device; with no
                // maps the result is null.
                if (deviceName == null || string.IsNullOrEmpty(deviceName.DefaultName))
                {
                    return _maps.FirstOrDefault();
                }
                // Devices are matched with DeviceName.Equals; if names repeat, the first equal one
                // wins.
                return _maps.FirstOrDefault(map => deviceName.Equals(map.Name));
            }
        }

        public virtual void Add(ToolDeviceToSidSpecificationsMap map)
        {
            // A map added twice is held twice, and Remove takes out one copy per call.
            _maps.Add(map);
            Changed?.Invoke();
        }

        public virtual bool Remove(ToolDeviceToSidSpecificationsMap map)
        {
            // Changed fires only when the list really held the map.
            bool removed = _maps.Remove(map);
            if (removed)
            {
                Changed?.Invoke();
            }
            return removed;
        }

        public IEnumerator<ToolDeviceToSidSpecificationsMap> GetEnumerator()
        {
            return _maps.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IParameterDescriptor Descriptor(ToolParameterName toolParameterName)
        {
            var sid = SidDocumentOf(toolParameterName);
            if (sid == null)
            {
                return null;
            }
            var name = toolParameterName.ParameterName;
            StructureParameterDescriptor structure = null;
            // Structure descriptors sit in a typed dictionary and are read with TryGetValue; they
            // are used only when no other table has the name.
            sid.StructureParameterDescriptors?.TryGetValue(name, out structure);
            // Tables are tried in this order and the first entry found wins, so a name present in
            // both the parameter and array tables resolves to the parameter descriptor.
            return (IParameterDescriptor)(Find(sid.ParameterDescriptors, name) ?? Find(sid.ArrayDescriptors, name)
                ?? Find(sid.LookupTableDescriptors, name) ?? Find(sid.LogicManagerDescriptors, name)
                ?? Find(sid.EventStatusDescriptors, name) ?? Find(sid.FunctionDescriptors, name)) ?? structure;
        }

        public ParameterDescriptor ParameterDescriptor(ToolParameterName toolParameterName)
        {
            // An entry of another type in the table gives null through the as cast.
            return Find(SidDocumentOf(toolParameterName)?.ParameterDescriptors, toolParameterName.ParameterName) as ParameterDescriptor;
        }

        public ParameterDescriptor ArrayDescriptor(ToolParameterName toolParameterName)
        {
            return Find(SidDocumentOf(toolParameterName)?.ArrayDescriptors, toolParameterName.ParameterName) as ParameterDescriptor;
        }

        public LookupTableDescriptor LookupTableDescriptor(ToolParameterName toolParameterName)
        {
            return Find(SidDocumentOf(toolParameterName)?.LookupTableDescriptors, toolParameterName.ParameterName) as LookupTableDescriptor;
        }

        public EventStatusDescriptor EventStatusDescriptor(ToolParameterName toolParameterName)
        {
            return Find(SidDocumentOf(toolParameterName)?.EventStatusDescriptors, toolParameterName.ParameterName) as EventStatusDescriptor;
        }

        public IFunctionDescriptor FunctionDescriptor(ToolParameterName toolParameterName)
        {
            return Find(SidDocumentOf(toolParameterName)?.FunctionDescriptors, toolParameterName.ParameterName) as IFunctionDescriptor;
        }

        public LogicManagerDescriptor LogicManagerDescriptor(ToolParameterName toolParameterName)
        {
            return Find(SidDocumentOf(toolParameterName)?.LogicManagerDescriptors, toolParameterName.ParameterName) as LogicManagerDescriptor;
        }

        private ISidDocument SidDocumentOf(ToolParameterName toolParameterName)
        {
            // Only the device's default map is consulted, never its other specifications.
            return toolParameterName == null ? null : this[toolParameterName.DeviceName]?.DefaultSidDescriptionToSidDocumentMap?.SidDocument;
        }

        /// <summary>
        /// The tables are the document's non-generic dictionaries keyed by parameter name; the
        /// result stays untyped for each caller's own cast.
        /// </summary>
        private static object Find(IDictionary descriptors, ParameterName name)
        {
            return descriptors == null || name == null ? null : descriptors[name];
        }
    }
}

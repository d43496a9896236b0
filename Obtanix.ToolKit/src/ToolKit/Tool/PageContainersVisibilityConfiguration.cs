/*
 * Holds, for one tool parameter, the visibility maps of several page containers keyed by container
 * Guid, as a node in the tool graph. PageContainerVisibilityMappings is the persisted set.
 * WorkingPageContainerVisibilityMappings serves valued lookups: MakeWorkingMapsCompatible rebuilds
 * it against a live device descriptor, and ResetWorkingMaps points it back at the persisted set.
 * Adds, replaces and removes create undo operations and then raise property and subgraph change
 * notifications. When the specification changes, the maps are converted to the new descriptor, or
 * the node reports the problem and later detaches itself from all its parents.
 */
#region using

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using Newtonsoft.Json;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Serialization;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKit.Tool.UndoRedo;

#endregion

namespace Obtanix.ToolKit.Tool
{
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class PageContainersVisibilityConfiguration : Node, ISpecificationChangeListener
    {
        /// <summary>
        /// Format arguments for both messages: {0} is the parameter name, {1} is "s " when more
        /// than one container is configured and empty otherwise, and {2} is the comma-joined
        /// container display names.
        /// </summary>
        private const string SpecificationChangedParameterMissingMessage = "The parameter {0} no longer exists. " +
                                                                           "Page/folder visibility configurations were removed for page/folder {1}{2}.";

        private const string SpecificationChangedDataTypeMismatchMessage = "The parameter {0} is not a valid data type. " +
                                                                           "Page/folder visibility configurations were removed for page/folder {1} {2}.";

        [JsonProperty(PropertyName = "ToolParameterName")]
        private ToolParameterName _toolParameterName;

        [JsonProperty(PropertyName = "ParameterDescriptor")]
        private ParameterDescriptor _parameterDescriptor;

        [JsonProperty(PropertyName = "UpdatePriority")]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        private Priority _updatePriority = Priority.VisibilityControl;

        /// <summary>
        /// Constructs a new parameter page visibility configuration.
        /// </summary>
        /// <param name="parameterDescriptor">The specification to use for hiding pages.</param>
        /// <param name="toolParameterName">The parameter name to use for hiding pages.</param>
        /// <param name="pageContainer">The page container that should be initially configured.</param>
        public PageContainersVisibilityConfiguration(ParameterDescriptor parameterDescriptor, 
                                                     ToolParameterName toolParameterName, 
                                                     IPageContainer pageContainer)
        {
            _parameterDescriptor = parameterDescriptor;
            _toolParameterName = toolParameterName;
            // The dictionary must exist before AddOrReplacePageContainerVisibilityMap runs. The
            // working set is a new dictionary holding the same map objects.
            PageContainerVisibilityMappings = new Dictionary<Guid, PageContainerVisibilityMap>();
            AddOrReplacePageContainerVisibilityMap(pageContainer, new PageContainerVisibilityMap(_parameterDescriptor));
            WorkingPageContainerVisibilityMappings =
                new Dictionary<Guid, PageContainerVisibilityMap>(PageContainerVisibilityMappings);
        }

        [JsonConstructor]
        public PageContainersVisibilityConfiguration()
        {
        }

        /// <summary>
        /// The working set carries no JsonProperty, so after JSON loading it is rebuilt here as a
        /// copy of the persisted mappings.
        /// </summary>
        [OnDeserialized]
        private void OnJsonDeserialized(StreamingContext context)
        {
            if (WorkingPageContainerVisibilityMappings == null)
            {
                WorkingPageContainerVisibilityMappings =
                    new Dictionary<Guid, PageContainerVisibilityMap>(PageContainerVisibilityMappings);
            }
        }

        #region Serialization / De-Serialization

        public PageContainersVisibilityConfiguration(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            _toolParameterName = info.Get<ToolParameterName>("_toolParameterName");
            _parameterDescriptor = info.Get<ParameterDescriptor>("_parameterDescriptor");
            UpdateContinuously = info.GetBoolean("UpdateContinuously");
            // Older binary data may lack the priority, so the field keeps its default.
            if (info.CanGetValue("_updatePriority", typeof(Priority)))
            {
                _updatePriority = info.Get<Priority>("_updatePriority");
            }

            // "PageVisibilityMappings" is the stored key name and must stay in step with
            // GetObjectData; it differs from the property name.
            PageContainerVisibilityMappings = info.Get<Dictionary<Guid, PageContainerVisibilityMap>>("PageVisibilityMappings");
            WorkingPageContainerVisibilityMappings = new Dictionary<Guid, PageContainerVisibilityMap>(PageContainerVisibilityMappings);
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_toolParameterName", _toolParameterName);
            info.AddValue("_parameterDescriptor", _parameterDescriptor);
            info.AddValue("UpdateContinuously", UpdateContinuously);
            info.AddValue("PageVisibilityMappings", PageContainerVisibilityMappings);
            info.AddValue("_updatePriority", _updatePriority);
        }

        #endregion

        public ToolParameterName ToolParameterName => _toolParameterName;

        public ParameterDescriptor ParameterDescriptor => _parameterDescriptor;

        [JsonProperty(PropertyName = "PageContainerVisibilityMappings")]
        public Dictionary<Guid, PageContainerVisibilityMap> PageContainerVisibilityMappings { get; private set; }

        /// <summary>
        /// Never serialized; it is always derived from the persisted mappings.
        /// </summary>
        public Dictionary<Guid, PageContainerVisibilityMap> WorkingPageContainerVisibilityMappings { get; private set; }

        [JsonProperty(PropertyName = "UpdateContinuously")]
        public bool UpdateContinuously { get; set; }

        public Priority UpdatePriority
        {
            get => _updatePriority;
            set => _updatePriority = value;
        }

        /// <summary>
        /// The keys come from the persisted set, not the working one.
        /// </summary>
        public IEnumerable<Guid> Guids => PageContainerVisibilityMappings.Keys;

        public override string ToString()
        {
            return _toolParameterName.ToString();
        }

        /// <summary>
        /// Reads each persisted map's "&lt;Value Unavailable&gt;" flag, which gives the visibility
        /// to use while the parameter has no value.
        /// </summary>
        public Dictionary<Guid, bool> GetUnvaluedPageVisibilities()
        {
            var pageUnvaluedVisibilities = new Dictionary<Guid, bool>();

            foreach (var pageContainerVisibilityMappingEntry in PageContainerVisibilityMappings)
            {
                pageUnvaluedVisibilities.Add(pageContainerVisibilityMappingEntry.Key, 
                                                pageContainerVisibilityMappingEntry.Value.ValueUnavailableValue);
            }

            return pageUnvaluedVisibilities;
        }

        /// <summary>
        /// Uses the working set, so it reflects any device-specific conversion. Example: a working
        /// map {A:false, &lt;Else&gt;:true} with value "B" yields true for that container. A
        /// boolean map given unknown value text throws.
        /// </summary>
        public Dictionary<Guid, bool> GetValuedPageVisibilities(string value)
        {
            var pageVisibilities = new Dictionary<Guid, bool>();

            foreach (var pageContainerVisibilityMappingEntry in WorkingPageContainerVisibilityMappings)
            {
                pageVisibilities.Add(pageContainerVisibilityMappingEntry.Key,
                                     pageContainerVisibilityMappingEntry.Value.GetVisibleValue(value));
            }

            return pageVisibilities;
        }

        /// <summary>
        /// Starts from defaults for the current descriptor and then writes every stored entry
        /// through the indexer, so stored keys that the descriptor lacks are added too. Editing the
        /// copy leaves the stored map alone. An unknown Guid throws KeyNotFoundException.
        /// </summary>
        public PageContainerVisibilityMap GetPageConatinerVisibilityMapCopy(Guid guid)
        {
            var pageConatinerVisibilityMapCopy = new PageContainerVisibilityMap(_parameterDescriptor);
            foreach (var keyValuePair in PageContainerVisibilityMappings[guid].ValueMap)
            {
                pageConatinerVisibilityMapCopy.ValueMap[keyValuePair.Key] = keyValuePair.Value;
            }

            return pageConatinerVisibilityMapCopy;
        }

        public void RemovePageContainerVisibilityMap(IPageContainer pageContainer)
        {
            // The undo record captures the current map before it is removed; a container that is
            // not configured throws KeyNotFoundException here.
            PageContainerVisibilityChangeOperation.CreateRemoveOperation(this, 
                                                        pageContainer, 
                                                        PageContainerVisibilityMappings[pageContainer.Guid]);

            // Only the persisted dictionary changes; the working set changes through
            // ResetWorkingMaps or MakeWorkingMapsCompatible.
            PageContainerVisibilityMappings.Remove(pageContainer.Guid);

            SignalPropertyChanged("PageContainerVisibilityMappings");
            BeginNotifySubGraphChanged(this, NodeChangeType.PropertyChanged);
        }

        public void AddOrReplacePageContainerVisibilityMap(IPageContainer pageContainer, PageContainerVisibilityMap pageVisibilityMap)
        {
            if (PageContainerVisibilityMappings.ContainsKey(pageContainer.Guid))
            {
                // A replace records both the new map and the map it displaces.
                PageContainerVisibilityChangeOperation.CreateReplaceOperation(this,
                                                                              pageContainer,
                                                                              pageVisibilityMap,
                                                                              PageContainerVisibilityMappings[pageContainer.Guid]);

                PageContainerVisibilityMappings[pageContainer.Guid] = pageVisibilityMap;
            }
            else
            {
                PageContainerVisibilityChangeOperation.CreateAddOperation(this, pageContainer, pageVisibilityMap);

                PageContainerVisibilityMappings.Add(pageContainer.Guid, pageVisibilityMap);
            }

            SignalPropertyChanged("PageContainerVisibilityMappings");
            BeginNotifySubGraphChanged(this, NodeChangeType.PropertyChanged);
        }

        public bool ConfiguresPage(Guid guid)
        {
            return PageContainerVisibilityMappings.ContainsKey(guid);
        }

        public void ResetWorkingMaps()
        {
            // Assigns the same dictionary reference, so later edits to the persisted mappings also
            // appear in working lookups.
            WorkingPageContainerVisibilityMappings = PageContainerVisibilityMappings;
        }

        public void SpecificationChanged(ToolDeviceToSidSpecificationsMaps toolDeviceToSidSpecificationsMaps, 
                                         IUserMessages specificationChangedReport)
        {
            // A null descriptor means the parameter no longer exists, and it falls through to the
            // removal branch.
            var newSidSpecification = toolDeviceToSidSpecificationsMaps.ParameterDescriptor(_toolParameterName);

            if (newSidSpecification?.Equals(_parameterDescriptor) == true)
            {
                return;
            }

            _parameterDescriptor = newSidSpecification;

            // Check if this page configuration can survive the specification change and if so, convert maps & remap
            // otherwise, remove them
            if (_parameterDescriptor != null && IsParameterCompatible(_parameterDescriptor))
            {
                // Both dictionaries end up holding the converted maps, and values that vanished
                // are reported per container.
                PageContainerVisibilityMappings = ConvertMaps(PageContainerVisibilityMappings, 
                                                              _parameterDescriptor, 
                                                              specificationChangedReport);
                ResetWorkingMaps();
            }
            else
            {
                string message = _parameterDescriptor == null ?
                    SpecificationChangedParameterMissingMessage : SpecificationChangedDataTypeMismatchMessage;

                IPageContainerProvider pageContainerProvider =
                    (IPageContainerProvider)GetService(typeof(IPageContainerProvider));
                // On this path specificationChangedReport is dereferenced directly, so it must not
                // be null. A container the provider cannot find contributes an empty name to the
                // joined list.
                specificationChangedReport.AddMessage(string.Format(message, _toolParameterName,
                    PageContainerVisibilityMappings.Keys.Count > 1 ? "s " : string.Empty,
                    string.Join(", ", PageContainerVisibilityMappings.Keys.Select(key => pageContainerProvider.GetPageContainer(key)?.DisplayName))));

                // The removal runs later on the posted synchronization context, not inside this
                // call. The loop ends only if each RemoveChild call takes this node out of
                // Parents.
                SynchronizationContextProvider.Singleton.Context.Post(state =>
                {
                    Trace.WriteLine(string.Format("During reassociation {0} was not found or was not a compatible " +
                                                  "type for page hiding. Page/folder hiding for this parameter " +
                                                  "was removed.", _toolParameterName));
                    while (Parents.Count > 0)
                    {
                        Parents[0].RemoveChild(this);
                    }
                }, null);
            }
        }

        /// <summary>
        /// Rebuilds only the working set against the live device descriptor and passes a null
        /// report, so no messages are produced. When the descriptor is incompatible, it returns
        /// false and leaves the working set unchanged.
        /// </summary>
        public bool MakeWorkingMapsCompatible(ParameterDescriptor parameterDescriptor)
        {
            if (IsParameterCompatible(parameterDescriptor))
            {
                WorkingPageContainerVisibilityMappings = ConvertMaps(PageContainerVisibilityMappings,
                                                                     parameterDescriptor,
                                                                     null);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Keeps every Guid key and builds each converted map with the Guid as the page passed for
        /// reporting.
        /// </summary>
        private Dictionary<Guid, PageContainerVisibilityMap> ConvertMaps(
            Dictionary<Guid, PageContainerVisibilityMap> originalMaps,
            ParameterDescriptor descriptor,
            IUserMessages specificationChangedReport)
        {
            return originalMaps.Select(guidMapEntry => new KeyValuePair<Guid, PageContainerVisibilityMap>(guidMapEntry.Key, 
                                                                                                          new PageContainerVisibilityMap(descriptor, 
                                                                                                                                         guidMapEntry.Value, 
                                                                                                                                         specificationChangedReport, 
                                                                                                                                         guidMapEntry.Key)))
                                        .ToDictionary(guidMapEntry => guidMapEntry.Key,
                                                      guidMapEntry => guidMapEntry.Value);
        }

        /// <summary>
        /// Accepts the same two data types that the PageContainerVisibilityMap constructor accepts,
        /// which keeps that constructor from throwing. The parameter must be non-null.
        /// </summary>
        private bool IsParameterCompatible(ParameterDescriptor parameterDescriptor)
        {
            if (!(parameterDescriptor.DataTypeDescriptor is BooleanDescriptor) &&
                !(parameterDescriptor.DataTypeDescriptor is EnumeratedIntegerDescriptor))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Renders the persisted mappings, resolving container names through GetPageContainerName.
        /// </summary>
        public override void Specify(IGraphRenderer formatter)
        {
            formatter.RenderPagesVisibilityConfiguration(_toolParameterName,
                                                         UpdateContinuously,
                                                         UpdatePriority,
                                                         PageContainerVisibilityMappings,
                                                         GetPageContainerName);
        }

        /// <summary>
        /// Searches the children of each parent for a page container with this Guid and returns the
        /// first match's name, or null when no parent holds it.
        /// </summary>
        private LocalizedString GetPageContainerName(Guid guid)
        {
            foreach (IToolGraphNode parent in Parents)
            {
                IPageContainer pageContainer = parent.Children.FirstOrDefault(
                    child => child is IPageContainer pageContainerChild && pageContainerChild.Guid.Equals(guid)) as IPageContainer;

                if (pageContainer != null)
                {
                    return pageContainer.Name;
                }
            }
            return null;
        }
    }
}

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json;
using Obtanix.Sid;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// A device of a tool and the SID specifications it may run. The first map is the default
    /// one; a session of the device is compatible when its SID specification is one of them.
    /// </summary>
    [Serializable, JsonObject(MemberSerialization.OptIn)]
    public partial class ToolDeviceToSidSpecificationsMap : INotifyPropertyChanged
    {
        [JsonProperty(PropertyName = "Name")]
        private DeviceName _name;

        [JsonProperty(PropertyName = "SidDescriptionToSidDocumentMaps")]
        private readonly List<SidDescriptionToSidDocumentMap> _maps = new List<SidDescriptionToSidDocumentMap>();

        [JsonConstructor]
        protected ToolDeviceToSidSpecificationsMap()
        {
        }

        public ToolDeviceToSidSpecificationsMap(DeviceName name, ISidDocument sidDocument)
        {
            _name = name;
            _maps.Add(new SidDescriptionToSidDocumentMap(name, sidDocument));
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public DeviceName Name
        {
            get { return _name; }
            set
            {
                _name = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Name)));
            }
        }

        public List<SidDescriptionToSidDocumentMap> SidDescriptionToSidDocumentMaps => _maps;

        /// <summary>
        /// The first map; a map made the default moves to the front.
        /// </summary>
        public SidDescriptionToSidDocumentMap DefaultSidDescriptionToSidDocumentMap
        {
            get { return _maps.FirstOrDefault(); }
            set
            {
                if (value == null || ReferenceEquals(value, _maps.FirstOrDefault()))
                {
                    return;
                }
                _maps.Remove(value);
                _maps.Insert(0, value);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DefaultSidDescriptionToSidDocumentMap)));
            }
        }

        public IEnumerable<string> SidSpecifications => _maps.Select(map => map.Specification).Where(s => s != null);

        /// <summary>
        /// The parameters of the default SID specification that a tool shows.
        /// </summary>
        public IList<IParameterDescriptor> VisibleParameters => DefaultSidDescriptionToSidDocumentMap.VisibleParameters;

        public bool IsCompatibleWith(ISidDocument sidDocument)
        {
            return sidDocument != null && SidSpecifications.Contains(sidDocument.Specification);
        }

        public override string ToString()
        {
            return _name == null ? string.Empty : _name.ToString();
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// A device parameter: name, type, access, range, initial value and how to reach it.
    /// A derived parameter is either a bit field (one named bit of a BitFields parameter, named
    /// "Base-Field") or computed (an expression of another parameter).
    /// </summary>
    [Serializable]
    public class ParameterDescriptor : IParameterDescriptor
    {
        public ParameterDescriptor(string name, CommunicationProperties communicationProperties, uint? address,
            AccessType access, bool isHidden, IDataTypeDescriptor dataTypeDescriptor,
            RangeLimitDescriptor minimum = null, RangeLimitDescriptor maximum = null, TextValue initialValue = null)
            : this(new ParameterName(name), communicationProperties, address, access, isHidden, dataTypeDescriptor, minimum, maximum, initialValue)
        {
        }

        public ParameterDescriptor(ParameterName name, CommunicationProperties communicationProperties, uint? address,
            AccessType access, bool isHidden, IDataTypeDescriptor dataTypeDescriptor,
            RangeLimitDescriptor minimum = null, RangeLimitDescriptor maximum = null, TextValue initialValue = null)
        {
            Name = name;
            CommunicationProperties = communicationProperties;
            Address = address;
            Access = access;
            _isHidden = isHidden;
            DataTypeDescriptor = dataTypeDescriptor;
            Minimum = minimum;
            Maximum = maximum;
            InitialValue = initialValue;
        }

        public ParameterDescriptor(ParameterDescriptor other)
        {
            Name = other.Name;
            CommunicationProperties = other.CommunicationProperties;
            Address = other.Address;
            Access = other.Access;
            _isHidden = other._isHidden;
            DataTypeDescriptor = other.DataTypeDescriptor;
            Minimum = other.Minimum;
            Maximum = other.Maximum;
            InitialValue = other.InitialValue;
            Units = other.Units;
            Description = other.Description;
            ReadSecurityLevel = other.ReadSecurityLevel;
            WriteSecurityLevel = other.WriteSecurityLevel;
            NonVolatileGroupId = other.NonVolatileGroupId;
            IsSetting = other.IsSetting;
            ExpressionDescriptor = other.ExpressionDescriptor;
            BitFieldBaseParameterName = other.BitFieldBaseParameterName;
        }

        private readonly bool _isHidden;

        public ParameterName Name { get; }

        public CommunicationProperties CommunicationProperties { get; set; }

        /// <summary>Memory address, known for parameters read from an object file.</summary>
        public uint? Address { get; }

        public AccessType Access { get; }

        public IDataTypeDescriptor DataTypeDescriptor { get; }

        public RangeLimitDescriptor Minimum { get; set; }

        public RangeLimitDescriptor Maximum { get; set; }

        public TextValue InitialValue { get; set; }

        public string Units { get; set; }

        public string Description { get; set; }

        public int ReadSecurityLevel { get; set; }

        public int WriteSecurityLevel { get; set; }

        public uint NonVolatileGroupId { get; set; }

        /// <summary>Stored in settings files (the SID gives it a non-volatile group).</summary>
        public bool IsSetting { get; set; }

        public bool IsHidden => _isHidden || Access == AccessType.HiddenRead || Access == AccessType.HiddenWrite || Access == AccessType.DeviceOnlyHiddenWrite;

        public bool IsReadOnly => Access == AccessType.ReadOnly || Access == AccessType.HiddenRead;

        public bool SupportsTextSearch => DataTypeDescriptor != null && DataTypeDescriptor.SupportsTextSearch;

        /// <summary>Set for a computed parameter: its value is this expression of another parameter.</summary>
        public ExpressionDescriptor ExpressionDescriptor { get; set; }

        public bool IsComputed => ExpressionDescriptor != null && ExpressionDescriptor.ParameterName != null;

        public ParameterName ComputedBaseParameterName => IsComputed ? ExpressionDescriptor.ParameterName : null;

        /// <summary>Set for a bit field: the BitFields parameter the bit is read from.</summary>
        public ParameterName BitFieldBaseParameterName { get; set; }

        public bool IsBitField => BitFieldBaseParameterName != null;

        public bool IsDerived => IsBitField || IsComputed;

        /// <summary>Settings may start from the initial value.</summary>
        public bool AllowSettingsCreationFromDefaultValues => InitialValue != null;

        /// <summary>
        /// This parameter as a setting: itself when it is one, else a copy of the same kind (a
        /// structure field stays one) flagged as a setting.
        /// </summary>
        public ParameterDescriptor ToSettingDescriptor
        {
            get
            {
                if (IsSetting) return this;
                var setting = (ParameterDescriptor)MemberwiseClone();
                setting.IsSetting = true;
                return setting;
            }
        }

        /// <summary>True when the value is valid for the type and inside the constant range limits.</summary>
        public bool CanParse(TextValue value)
        {
            return DataTypeDescriptor != null && DataTypeDescriptor.CanParse(value) && !IsOutOfRange(value);
        }

        /// <summary>True when a constant range limit excludes the value.</summary>
        public bool IsOutOfRange(TextValue value)
        {
            return Outside(value, Minimum, -1) || Outside(value, Maximum, 1);
        }

        private bool Outside(TextValue value, RangeLimitDescriptor limit, int side)
        {
            if (limit == null || !limit.IsConstant || DataTypeDescriptor == null) return false;
            int c = DataTypeDescriptor.Compare(value, limit.ConstantValue) * side;
            return limit.Inclusive ? c > 0 : c >= 0;
        }

        public override string ToString() => Name.DisplayName;
    }

    /// <summary>A field of a structure parameter.</summary>
    [Serializable]
    public class StructureFieldParameterDescriptor : ParameterDescriptor
    {
        public StructureFieldParameterDescriptor(ParameterName name, ParameterName baseParameterName, AccessType access,
            IDataTypeDescriptor dataTypeDescriptor, RangeLimitDescriptor minimum, RangeLimitDescriptor maximum, TextValue initialValue)
            : base(name, null, null, access, false, dataTypeDescriptor, minimum, maximum, initialValue)
        {
            BaseParameterName = baseParameterName;
        }

        /// <summary>The structure parameter that holds this field.</summary>
        public ParameterName BaseParameterName { get; }

        /// <summary>Fields are set through their structure.</summary>
        public new bool IsDerived => true;
    }

    /// <summary>A parameter made of fields of several types, read and written as one.</summary>
    [Serializable]
    public class StructureParameterDescriptor : IParameterDescriptor
    {
        public StructureParameterDescriptor(ParameterName name, CommunicationProperties communication, AccessType access,
            StructureFieldParameterDescriptor[] fields, TextValue initialValue)
        {
            Name = name;
            Communication = communication;
            Access = access;
            FieldParameterDescriptors = fields ?? new StructureFieldParameterDescriptor[0];
            DataType = new StructureDescriptor(FieldParameterDescriptors.Select(f => f.DataTypeDescriptor).ToArray());
            InitialValue = initialValue;
        }

        public ParameterName Name { get; }

        public CommunicationProperties Communication { get; }

        public AccessType Access { get; }

        public StructureFieldParameterDescriptor[] FieldParameterDescriptors { get; }

        public StructureDescriptor DataType { get; }

        public TextValue InitialValue { get; set; }

        public bool IsSetting { get; set; }

        public bool IsHidden => Access == AccessType.HiddenRead || Access == AccessType.HiddenWrite || Access == AccessType.DeviceOnlyHiddenWrite;

        public bool SupportsTextSearch => false;

        public override string ToString() => Name.DisplayName;
    }

    /// <summary>
    /// A table that maps one or two input parameters, through index arrays, to an output array.
    /// </summary>
    [Serializable]
    public class LookupTableDescriptor : IParameterDescriptor
    {
        public LookupTableDescriptor(ParameterDescriptor outputArrayDescriptor, ParameterDescriptor[] indexArrayDescriptors, ParameterName[] inputParameterNames)
        {
            OutputArrayDescriptor = outputArrayDescriptor;
            IndexArrayDescriptors = indexArrayDescriptors ?? new ParameterDescriptor[0];
            InputParameterNames = inputParameterNames ?? new ParameterName[0];
        }

        /// <summary>The name of the output array.</summary>
        public ParameterName Name => OutputArrayDescriptor.Name;

        public ParameterDescriptor OutputArrayDescriptor { get; }

        public ParameterDescriptor[] IndexArrayDescriptors { get; }

        public ParameterName[] InputParameterNames { get; }

        public int IndexCount => IndexArrayDescriptors.Length;

        /// <summary>Index values are range bounds rather than points.</summary>
        public bool IsRangeIndexing { get; set; }

        /// <summary>The index arrays followed by the output array.</summary>
        public IEnumerable<ParameterDescriptor> LookupTableArrayDescriptors => IndexArrayDescriptors.Concat(new[] { OutputArrayDescriptor });

        public bool IsSetting => LookupTableArrayDescriptors.Any(a => a.IsSetting);

        public bool IsHidden => OutputArrayDescriptor.IsHidden;

        public bool AllowSettingsCreationFromDefaultValues => LookupTableArrayDescriptors.All(a => a.InitialValue != null);

        public bool SupportsTextSearch => false;

        public override string ToString() => Name.DisplayName;
    }

    /// <summary>A logic-manager block: inputs combined by operators with on and off delays.</summary>
    [Serializable]
    public class LogicManagerDescriptor : IParameterDescriptor
    {
        public LogicManagerDescriptor(ParameterName name, CommunicationProperties communicationProperties,
            EnumerationDescriptor[] inputEnumerations, string delayOnText, string delayOffText, string delayUnits, TextValue initialValue)
        {
            Name = name;
            CommunicationProperties = communicationProperties;
            InputEnumerations = inputEnumerations ?? new EnumerationDescriptor[0];
            DelayOnText = delayOnText;
            DelayOffText = delayOffText;
            DelayUnits = delayUnits;
            InitialValue = initialValue;
        }

        public ParameterName Name { get; }

        public string Description { get; set; }

        public CommunicationProperties CommunicationProperties { get; }

        public EnumerationDescriptor[] InputEnumerations { get; }

        public string DelayOnText { get; }

        public string DelayOffText { get; }

        public string DelayUnits { get; }

        public TextValue InitialValue { get; }

        public int ReadSecurityLevel { get; set; }

        public int WriteSecurityLevel { get; set; }

        public bool IsHidden { get; set; }

        public bool AllowSettingsCreationFromDefaultValues => InitialValue != null;

        public bool SupportsTextSearch => false;

        public override string ToString() => Name.DisplayName;
    }

    /// <summary>A named set of parameters, e.g. the settings of one function of the device.</summary>
    [Serializable]
    public class GroupDescriptor
    {
        public enum GroupType
        {
            Simple,
            Settings,
        }

        public GroupDescriptor(string name, GroupType type, IList<ParameterName> parameterNames)
        {
            Name = name;
            Type = type;
            ParameterNames = parameterNames ?? new List<ParameterName>();
        }

        public string Name { get; set; }

        public GroupType Type { get; set; }

        public IList<ParameterName> ParameterNames { get; }

        public bool IncludesParameter(ParameterName name) => ParameterNames.Contains(name);

        /// <summary>Reads a Group element (Name, Type, Parameter children) into <paramref name="groups"/>, keyed by name.</summary>
        public static void Parse(System.Xml.XmlNode groupNode, System.Collections.IDictionary groups)
        {
            var typeText = groupNode.Attributes?["Type"]?.Value;
            var type = typeText == null ? GroupType.Simple : (GroupType)Enum.Parse(typeof(GroupType), typeText);
            var names = groupNode.ChildNodes.OfType<System.Xml.XmlElement>().Where(e => e.Name == "Parameter")
                .Select(e => new ParameterName(e.InnerText)).ToList();
            var group = new GroupDescriptor(groupNode.Attributes?["Name"]?.Value, type, names);
            groups[group.Name] = group;
        }

        public override string ToString() => Name;
    }

    /// <summary>A permission that a function needs before it may be invoked (kept for tool files that name the type).</summary>
    [Serializable]
    public class PermissiveDescriptor
    {
    }
}

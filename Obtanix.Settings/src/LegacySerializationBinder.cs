using Obtanix.DataAccess;
using Obtanix.DataAccess.Serialization;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ArrayParameterValueCache = Obtanix.DataAccess.SettingArrayValueCache;
using BasicParameterValueCache = Obtanix.DataAccess.SettingValueCache;
using MultiParameterArrayParameterValueCache = Obtanix.DataAccess.SettingArrayValueCache;

namespace Obtanix.Settings
{
    /// <summary>
    /// Maps type names found in older serialized settings to current types, falling back to the
    /// base binder for the other types that older settings files hold, and refusing all else.
    /// </summary>
    internal class LegacySerializationBinder : LegacySerializationBinderBase
    {
        public LegacySerializationBinder() : base()
        {
        }

        public override Type BindToType(string assemblyName, string typeName)
        {
            // Only this assembly version maps the array descriptor types to ParameterDescriptor.
            if (assemblyName.StartsWith("Sid, Version=1.0.45.0"))
            {
                if (typeName.Equals("Obtanix.Sid.Descriptors.IArrayDescriptor"))
                    return typeof(ParameterDescriptor);
                if (typeName.Equals("Obtanix.Sid.Descriptors.ArrayDescriptor"))
                    return typeof(ParameterDescriptor);
                if (typeName.Equals("Obtanix.Sid.Descriptors.MultiParameterArrayDescriptor"))
                    return typeof(ParameterDescriptor);
            }

            // The access type depends on the assembly name that wrote it.
            if (typeName.Equals("Obtanix.Sid.Descriptors.ParameterDescriptor+AccessType") || typeName.Equals("Obtanix.Sid.AccessType"))
                return AccessTypeFunctions.GetAccessType(assemblyName);

            if (typeName.Equals("Obtanix.DataAccess.BitParameter"))
                return typeof(BitFieldParameter);
            if (typeName.Equals("Obtanix.Sid.Descriptors.BitDescriptor"))
                return typeof(BitFieldBooleanDescriptor);

            // All scalar parameter types share one converter; the order of these checks matters
            // only where a name could match more than one rule.
            if (typeName.Equals("Obtanix.Settings.Parameter.Integer8Parameter") ||
                typeName.Equals("Obtanix.Settings.Parameter.Integer16Parameter") ||
                typeName.Equals("Obtanix.Settings.Parameter.Integer32Parameter") ||
                typeName.Equals("Obtanix.Settings.Parameter.UInteger8Parameter") ||
                typeName.Equals("Obtanix.Settings.Parameter.UInteger16Parameter") ||
                typeName.Equals("Obtanix.Settings.Parameter.UInteger32Parameter") ||
                typeName.Equals("Obtanix.Settings.Parameter.BooleanParameter") ||
                typeName.Equals("Obtanix.Settings.Parameter.EnumeratedIntegerParameter") ||
                typeName.Equals("Obtanix.Settings.Parameter.Fixed16x16Parameter") ||
                typeName.Equals("Obtanix.Settings.Parameter.Float32Parameter") ||
                typeName.Equals("Obtanix.Settings.Parameter.StringParameter"))
            {
                return typeof(ParameterClassConverter);
            }

            if (typeName.Equals("Obtanix.Settings.Parameter.Float32Parameter+FloatValue"))
                return typeof(ParameterClassConverter.FloatValue);

            if (typeName.Equals("Obtanix.Settings.Parameter.Integer8ArrayParameter") ||
                typeName.Equals("Obtanix.Settings.Parameter.Integer16ArrayParameter") ||
                typeName.Equals("Obtanix.Settings.Parameter.Integer32ArrayParameter") ||
                typeName.Equals("Obtanix.Settings.Parameter.UInteger8ArrayParameter") ||
                typeName.Equals("Obtanix.Settings.Parameter.UInteger16ArrayParameter") ||
                typeName.Equals("Obtanix.Settings.Parameter.UInteger32ArrayParameter") ||
                typeName.Equals("Obtanix.Settings.Parameter.Float32ArrayParameter"))
            {
                return typeof(ArrayParameterClassConverter);
            }

            if (typeName.Equals("Obtanix.Settings.Parameter.MultiParameterArrayParameter"))
                return typeof(MultiParameterArrayParameterClassConverter);

            if (typeName.Equals("Obtanix.Settings.Parameter.LookupTableParameter"))
                return typeof(LookupTableParameter);

            if (typeName.Equals("Obtanix.Settings.Parameter.LogicManagerParameter"))
                return typeof(LogicManagerParameterClassConverter);

            // Cache and header types are remapped only when the assembly name starts with
            // "Settings"; otherwise they go to the base binder.
            if (assemblyName.StartsWith("Settings"))
            {
                if (typeName.Equals("Obtanix.Settings.SettingsHeader"))
                    return typeof(SettingsHeader);
                if (typeName.Equals("Obtanix.Settings.ArrayParameterValueCache"))
                    return typeof(ArrayParameterValueCache);
                if (typeName.Equals("Obtanix.Settings.BasicParameterValueCache"))
                    return typeof(BasicParameterValueCache);
                if (typeName.Equals("Obtanix.Settings.LogicManagerParameterValueCache"))
                    return typeof(LogicManagerParameterValueCache);
                if (typeName.Equals("Obtanix.Settings.MultiParameterArrayParameterValueCache"))
                    return typeof(MultiParameterArrayParameterValueCache);
                if (typeName.Equals("Obtanix.Settings.StructureParameterValueCache"))
                    return typeof(StructureParameterValueCache);
            }

            // Any other type is found by name, and only when legacy files hold it.
            var type = base.BindToType(assemblyName, typeName);
            if (type == null || !IsLegacyFileType(type))
                throw new SerializationException("Type not allowed in a settings file: " + typeName + ", " + assemblyName);
            return type;
        }

        // Legacy files hold the Sid, DataAccess and Settings types, primitives, strings and the collections of them.
        private static bool IsLegacyFileType(Type type)
        {
            if (type.IsArray)
                return IsLegacyFileType(type.GetElementType());
            if (type.IsGenericType && !type.GetGenericArguments().All(IsLegacyFileType))
                return false;
            var definition = type.IsGenericType ? type.GetGenericTypeDefinition() : type;
            return definition.Assembly == typeof(ParameterDescriptor).Assembly || definition.Assembly == typeof(BasicParameter).Assembly
                || definition.Assembly == typeof(SettingsHeader).Assembly || definition.IsPrimitive || definition == typeof(string)
                || definition == typeof(decimal) || definition == typeof(DateTime) || definition == typeof(TimeSpan) || definition == typeof(Guid)
                || definition == typeof(Nullable<>) || definition == typeof(Hashtable) || definition == typeof(ArrayList)
                || definition == typeof(List<>) || definition == typeof(Dictionary<,>) || definition == typeof(KeyValuePair<,>)
                || definition == EqualityComparer<int>.Default.GetType().GetGenericTypeDefinition();
        }
    }
}

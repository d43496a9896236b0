using System;
using System.Runtime.Serialization;

namespace Obtanix.Utility
{
    /// <summary>
    /// Typed and tolerant reads from a <see cref="SerializationInfo"/>, for ISerializable
    /// constructors that must read files written by older versions.
    /// </summary>
    public static class SerializationInfoExtensions
    {
        /// <summary>Reads the named value as <typeparamref name="T"/>.</summary>
        /// <exception cref="SerializationException">No value has that name.</exception>
        public static T Get<T>(this SerializationInfo info, string name)
        {
            return (T)info.GetValue(name, typeof(T));
        }

        /// <summary>True when a value of that name is present.</summary>
        public static bool Exists(this SerializationInfo info, string name)
        {
            var e = info.GetEnumerator();
            while (e.MoveNext())
            {
                if (e.Name == name)
                    return true;
            }
            return false;
        }

        /// <summary>True when a value of that name is present and converts to <paramref name="type"/>.</summary>
        public static bool CanGetValue(this SerializationInfo info, string name, Type type)
        {
            if (!info.Exists(name))
                return false;
            try
            {
                info.GetValue(name, type);
                return true;
            }
            catch (Exception ex) when (ex is InvalidCastException || ex is SerializationException || ex is FormatException || ex is OverflowException)
            {
                return false;
            }
        }

        /// <summary>True when a value of that name is present.</summary>
        public static bool CanGetValue(this SerializationInfo info, string name)
        {
            return info.Exists(name);
        }

        /// <summary>Reads the named value when it is present and of a compatible type.</summary>
        public static bool TryGet<T>(this SerializationInfo info, string name, out T value)
        {
            if (info.CanGetValue(name, typeof(T)))
            {
                value = (T)info.GetValue(name, typeof(T));
                return true;
            }
            value = default(T);
            return false;
        }
    }
}

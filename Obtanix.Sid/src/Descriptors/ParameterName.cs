using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// A hierarchical parameter name such as "Motor.Speed": a list of sub-names.
    /// In the escaped form the sub-names are joined with '.', and a '.' inside a sub-name is
    /// written twice ("ctrl..c._Gain" is the two sub-names "ctrl.c" and "_Gain").
    /// Names compare by their sub-names, so they can key a Hashtable. Json.NET writes a name by
    /// its sub-names, as the binary formatter does (its properties are computed).
    /// </summary>
    [Serializable]
    [Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.Fields)]
    public class ParameterName : IEquatable<ParameterName>, IComparable<ParameterName>, IComparable, ICloneable
    {
        public static readonly ParameterName NullParameterName = new ParameterName(new string[0]);

        private List<string> _subNames;

        /// <summary>An empty name.</summary>
        public ParameterName()
        {
            _subNames = new List<string>();
        }

        /// <summary>Parses an escaped name.</summary>
        public ParameterName(string escapedName)
        {
            _subNames = Parse(escapedName ?? string.Empty);
        }

        public ParameterName(string[] subNames)
        {
            _subNames = new List<string>(subNames ?? new string[0]);
        }

        /// <summary>The name <paramref name="parent"/> with one more sub-name.</summary>
        public ParameterName(ParameterName parent, string subName)
        {
            _subNames = new List<string>(parent == null ? Enumerable.Empty<string>() : parent._subNames);
            _subNames.Add(subName);
        }

        private static List<string> Parse(string escapedName)
        {
            var result = new List<string>();
            if (escapedName.Length == 0)
                return result;
            var current = new StringBuilder();
            for (int i = 0; i < escapedName.Length; i++)
            {
                char c = escapedName[i];
                if (c == '.')
                {
                    if (i + 1 < escapedName.Length && escapedName[i + 1] == '.')
                    {
                        current.Append('.');
                        i++;
                        continue;
                    }
                    result.Add(current.ToString());
                    current.Clear();
                    continue;
                }
                current.Append(c);
            }
            result.Add(current.ToString());
            return result;
        }

        /// <summary>Escapes a single sub-name for use in an escaped name.</summary>
        public static string Escape(string subName)
        {
            return (subName ?? string.Empty).Replace(".", "..");
        }

        public string[] AsArray => _subNames.ToArray();

        public int Count => _subNames.Count;

        public string LastSubName => _subNames.Count == 0 ? string.Empty : _subNames[_subNames.Count - 1];

        /// <summary>The name as a person reads it: sub-names joined with '.', not escaped.</summary>
        public string DisplayName => string.Join(".", _subNames);

        /// <summary>The name as written to files: the form the string constructor reads back.</summary>
        public string EscapedName => string.Join(".", _subNames.Select(Escape));

        /// <summary>The name without its last sub-name; null for a name of one sub-name.</summary>
        public ParameterName Parent => _subNames.Count < 2 ? null : new ParameterName(_subNames.Take(_subNames.Count - 1).ToArray());

        /// <summary>Appends a sub-name to this name.</summary>
        public void AddSubordinate(string subName)
        {
            _subNames.Add(subName);
        }

        public ParameterName Clone()
        {
            return new ParameterName(_subNames.ToArray());
        }

        object ICloneable.Clone() => Clone();

        public bool Equals(ParameterName other)
        {
            if (ReferenceEquals(other, null)) return false;
            return _subNames.SequenceEqual(other._subNames, StringComparer.Ordinal);
        }

        public override bool Equals(object obj) => Equals(obj as ParameterName);

        public override int GetHashCode()
        {
            int hash = 19;
            foreach (var s in _subNames)
                hash = hash * 31 + StringComparer.Ordinal.GetHashCode(s);
            return hash;
        }

        public int CompareTo(ParameterName other)
        {
            if (ReferenceEquals(other, null)) return 1;
            return string.CompareOrdinal(EscapedName, other.EscapedName);
        }

        public int CompareTo(object obj) => CompareTo(obj as ParameterName);

        public static bool operator ==(ParameterName a, ParameterName b) => ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);

        public static bool operator !=(ParameterName a, ParameterName b) => !(a == b);

        public override string ToString() => DisplayName;
    }
}

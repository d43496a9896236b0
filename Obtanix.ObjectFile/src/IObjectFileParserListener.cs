using System.Collections.Specialized;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ObjectFile
{
    /// <summary>
    /// Receives the variables found in an object file. Names of structure members are joined to
    /// the variable name with '.', array elements of structures carry their index ("a[2].b"), and
    /// a static variable is named after its source file ("ctrl..c.Gain": the file name is one
    /// sub-name, its dot doubled). Initial values are decimal strings, null where the object file
    /// holds none.
    /// </summary>
    public interface IObjectFileParserListener
    {
        void OnDataItem(string name, uint address, IDataType type, string initialValue);

        /// <summary>
        /// An array of basic items. <paramref name="dimensionSizes"/> are in declaration order;
        /// <paramref name="initialValues"/> (null when unknown) holds one value per element,
        /// ordered with the first index varying fastest: element [x][y] of sizes {X, Y} is at
        /// y * X + x.
        /// </summary>
        void OnArray(string name, uint address, IDataType type, int[] dimensionSizes, string[] initialValues);

        void OnPotentialString(string name, uint address, IDataType type, string[] characterInitialValues, int size);

        /// <summary>
        /// An enumeration type: element name (string) to value (int). Called before the first
        /// <see cref="OnEnumeration"/> that names it.
        /// </summary>
        void OnEnumerationDefinition(string name, ListDictionary enumerations);

        /// <summary>
        /// A variable of enumeration type <paramref name="enumName"/>; <paramref name="type"/> is
        /// the integer that holds it. <paramref name="initialValue"/> is the name of the element
        /// that has the value (the decimal value where no element has it).
        /// </summary>
        void OnEnumeration(string name, string enumName, IDataType type, uint address, string initialValue);

        /// <summary>
        /// A one-dimensional array of structures of basic members: a possible event status
        /// "occurred events" array, whose records are the structure members.
        /// </summary>
        void OnEventsStatusDefinition(EventStatusDescriptor eventStatusDescriptor, uint address);
    }
}

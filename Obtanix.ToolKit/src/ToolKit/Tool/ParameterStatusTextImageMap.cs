/*
 * Maps a single ParameterStatus value to a user-facing message and to a tree-view image index,
 * using two fixed static dictionaries. Both dictionaries cover the same seven status values, and
 * the lookups use the indexer, so any other value, such as two flags combined, throws
 * KeyNotFoundException. Callers are expected to reduce a status to one flag first, as
 * DataPointViewModel.Status does.
 */
using System.Collections.Generic;
using Obtanix.DataAccess;

namespace Obtanix.ToolKit.Tool
{
    public class ParameterStatusTextImageMap
    {
        public enum Images
        {
            // Image Indices (if changed, then update the associated resource file for the tree view for each component
            NoImage             =    -1,
            Error               =    0,
            Restricted          =    1,
            CheckedError        =    2,
            CheckedRestricted   =    3,
            Disconnected        =    4
        }
        private static readonly Dictionary<ParameterStatus, string> ErrorTextParamStatusMapping = new Dictionary<ParameterStatus, string>()
        {
            { ParameterStatus.None,                 string.Empty },
            { ParameterStatus.Disconnected,         string.Empty },
            { ParameterStatus.MissingParameter,     "This parameter could not be found." },
            { ParameterStatus.ReadRestricted,       "The current security level does not allow read access to this value." },
            { ParameterStatus.WriteRestricted,      "The current security level does not allow write access to this value." },
            { ParameterStatus.ValueUnavailable,     "Value Unavailable"},
            { ParameterStatus.NotCompatible,        "The parameter is not compatible with this component." }
        };
        private static readonly Dictionary<ParameterStatus, Images> ImageIndexMapping = new Dictionary<ParameterStatus, Images>
        {
            {ParameterStatus.None, Images.NoImage},
            {ParameterStatus.Disconnected, Images.Disconnected},
            {ParameterStatus.MissingParameter, Images.Error},
            {ParameterStatus.ReadRestricted, Images.Restricted},
            {ParameterStatus.WriteRestricted, Images.Restricted},
            {ParameterStatus.ValueUnavailable, Images.Error},
            {ParameterStatus.NotCompatible, Images.Error}
        };
        public static string GetText(ParameterStatus parameterStatus)
        {
            return ErrorTextParamStatusMapping[parameterStatus];
        }

        public static int GetImageIndex(ParameterStatus parameterStatus)
        {
            return (int) ImageIndexMapping[parameterStatus];
        }
    }
}

/*
 * Base for an entry in a settings comparison that pairs a parameter descriptor with the name of
 * another file. Subclasses supply the value to show and decide whether another entry's value can
 * be copied into a settings file, and how. Export passes the name and the other file's name to the
 * HTML formatter.
 */
using Obtanix.DataAccess;
using Obtanix.DataExporter;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Settings
{
    public abstract class BaseNameDifference
    {
        private readonly string _otherFileName;

        private const string HiddenParamString = "<Hidden Parameter>";

        /// <summary>
        /// Shared placeholder shown by subclasses instead of a hidden parameter's value.
        /// </summary>
        protected TextValue HiddenParamValue = new TextValue("?");

        public abstract TextValue DisplayValue { get; }

        public IParameterDescriptor Descriptor { get; }

        public BaseNameDifference(IParameterDescriptor descriptor, string otherFileName)
        {
            _otherFileName = otherFileName;
            Descriptor = descriptor;
        }
        /// <summary>
        /// Hidden parameters report a fixed placeholder name in place of the descriptor's name, so
        /// Export never renders their real name.
        /// </summary>
        public ParameterName Name => Descriptor.IsHidden
            ? new ParameterName(HiddenParamString)
            : Descriptor.Name;

        public abstract bool CanMap(BaseNameDifference other);

        public bool IsHidden => Descriptor.IsHidden;

        public abstract IParameter MapValue(BaseNameDifference valueHolder, SettingsFile settingsFile, ISidDocument sidDocument);

        public void Export(HtmlSettingsFileDifferenceFormatter formatter)
        {
            formatter.RenderNameDifference(Name, _otherFileName);
        }
    }
}

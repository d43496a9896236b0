/*
 * Comparison entry for logic manager parameters. It displays "<LogicsManager>", or "?" when the
 * parameter is hidden, and keeps the real logic manager value for mapping. Another entry can be
 * mapped into a settings file only if it is also a logic manager entry that carries a value.
 */
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Settings.SettingsComparison
{
    public class LogicManagerParameterNameDifference : BaseNameDifference
    {
        private readonly LogicManagerDescriptor _descriptor;
        private TextValue LogicManagerValue = new TextValue("<LogicsManager>");

        public LogicManagerParameterNameDifference(LogicManagerDescriptor descriptor, LogicManagerValue value, string otherFileName): base(descriptor, otherFileName)
        {
            _descriptor = descriptor;
            DisplayValue = descriptor.IsHidden ? HiddenParamValue : LogicManagerValue;
            Value = value;
        }

        public LogicManagerParameterNameDifference(LogicManagerParameter parameter, string otherFileName) : base(parameter.Descriptor, otherFileName)
        {
            _descriptor = parameter.Descriptor;
            if (parameter.IsHidden)
            {
                DisplayValue = HiddenParamValue;
            }
            else
            {
                DisplayValue = LogicManagerValue;
            }

            // The cast yields null when the parameter's value is not a LogicManagerValue, and
            // CanMap then rejects this entry as a source.
            Value = parameter.Value as LogicManagerValue;
        }

        public LogicManagerValue Value { get; }

        public override TextValue DisplayValue { get; }

        public override bool CanMap(BaseNameDifference other)
        {
            // No parse check is made here, unlike the basic and table entries; a non-null value of
            // the same kind is enough.
            return other is LogicManagerParameterNameDifference otherLogicManager
                && otherLogicManager.Value!=null;
        }

        public override IParameter MapValue(BaseNameDifference valueHolder, SettingsFile settingsFile, ISidDocument sidDocument)
        {
            if (valueHolder is LogicManagerParameterNameDifference otherLogicManager)
            {
                // The value object is handed to AddSetting as is, under this entry's descriptor,
                // with no text conversion.
                return settingsFile.AddSetting(_descriptor, otherLogicManager.Value);
            }
            else
            {
                // Entries of other kinds yield null.
                return null;
            }
        }
    }
}

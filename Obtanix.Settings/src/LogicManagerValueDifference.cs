/*
 * Describes how a logics-manager parameter differs between an original and a target settings file.
 * The summary values are a fixed placeholder. Export builds original/target pairs for the function
 * text, the delay-on and delay-off labels and the two delays. It then passes these pairs, with the
 * original's delay units, to the formatter.
 */
using System.Globalization;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Formatters;
using Obtanix.DataExporter;

namespace Obtanix.Settings
{
    public class LogicManagerValueDifference : IValueDifference
    {
        const string LogicManagerString = "<LogicsManager>";

        private readonly ILogicManagerParameter _targetParameter;
        private readonly ILogicManagerParameter _originalParameter;

        public LogicManagerValueDifference(ILogicManagerParameter targetParameter, ILogicManagerParameter originalParameter)
        {
            _targetParameter = targetParameter;
            _originalParameter = originalParameter;
        }

        public string Name
        {
            get { return _targetParameter.Name.ToString(); }
        }

        public string Value1
        {
            get { return LogicManagerString; }
        }

        public string Value2
        {
            get { return LogicManagerString; }
        }

        public void Export(SettingsFileDifferenceFormatter formatter, CultureInfo cultureInfo)
        {
            // Both values are cast to LogicManagerValue to reach the delay formatting; a value of
            // any other type throws InvalidCastException here.
            var target = (LogicManagerValue)_targetParameter.Value;
            var original = (LogicManagerValue)_originalParameter.Value;

            // Each CompositeValueFormatter takes the original text first and the target text
            // second, and every pair below keeps that order.
            var functionText = new CompositeValueFormatter(_originalParameter.Value.ToString(), _targetParameter.Value.ToString());

            var delayOnText = new CompositeValueFormatter(_originalParameter.Descriptor.DelayOnText, _targetParameter.Descriptor.DelayOnText);
            // Delays are formatted with the formatter's number format and the given culture, so
            // both sides render the same way.
            var delayOnDelay = new CompositeValueFormatter(original.DelayOnAsString(formatter.NumberFormat, cultureInfo), target.DelayOnAsString(formatter.NumberFormat, cultureInfo));

            var delayOffText = new CompositeValueFormatter(_originalParameter.Descriptor.DelayOffText, _targetParameter.Descriptor.DelayOffText);
            var delayOffDelay = new CompositeValueFormatter(original.DelayOffAsString(formatter.NumberFormat, cultureInfo), target.DelayOffAsString(formatter.NumberFormat, cultureInfo));

            // The parameter name and the delay units passed here are taken from the original
            // parameter.
            formatter.RenderLogicManagerParameterValueDifference(_originalParameter.Name, functionText, delayOnText, delayOnDelay, delayOffText, delayOffDelay, _originalParameter.Descriptor.DelayUnits);
        }
    }
}

/*
 * Copies a source parameter's value into a named target setting, or shows a composite value
 * difference to the user.
 */
using Obtanix.DataAccess;
using Obtanix.Settings;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKitWpf.Settings.Resolution
{
    public interface ISettingsResolutionService
    {
        void SetValueInTargetSettings(IParameter sourceParameter, ParameterName targetParameterName);

        void ViewDifferences(CompositeValueDifference compositeValueDifference);
    }
}

namespace Obtanix.DataAccess
{
    /// <summary>Something that shows or logs parameters of one tool device and is told when they come and go.</summary>
    public partial interface IParameterDocumentUser
    {
        DeviceName DeviceName { get; set; }

        void ParametersAvailable(IParameterDocument parameterDocument, IParameterPollingGroupProvider pollingGroupProvider);

        void ParametersUnavailable(IParameterPollingGroupProvider pollingGroupProvider);

        void SecurityLevelChanged(IParameterPollingGroupProvider pollingGroupProvider);
    }
}

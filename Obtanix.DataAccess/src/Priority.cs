namespace Obtanix.DataAccess
{
    /// <summary>
    /// How often a polling group reads its parameters, in milliseconds; the same number orders
    /// requests waiting in a protocol's send queue (lower goes first). Default is 250 ms
    /// ("Default = 250 ms, Low = 1 second"). Names that are offered together in a list
    /// (HIGH_Prio and LOW_Prio) have rates of their own; other names in use share a rate.
    /// </summary>
    public enum Priority
    {
        Continuous = 50,
        HIGH_Prio = 100,
        HighMedium = 125,
        EditParameter = 125,
        ParameterExecuteAnyStatus = 125,
        Default = 250,
        Normal = 250,
        OneFourth = 250,
        User = 250,
        MonitorParameter = 250,
        Medium = 500,
        VisibilityControl = 500,
        Low = 1000,
        Service = 1000,
        BackgroundHumanInLoop = 1000,
        LOW_Prio = 2000,
        Idle = 5000
    }
}

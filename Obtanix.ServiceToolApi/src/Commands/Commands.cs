namespace Obtanix.ServiceToolApi.Commands
{
    // The commands ToolKit answers. Fields above "reply" are the arguments; ToolKit fills in
    // Result and the reply fields.

    /// <summary>
    /// Asks whether ToolKit speaks the API version the client was written for.
    /// </summary>
    public class Initialize : CommandBase
    {
        public int RequestedApiVersion;
        // reply
        public bool IsApiVersionSupported;
    }

    /// <summary>
    /// Asks whether the open quick tool is connected to the device at that address.
    /// </summary>
    public class IsConnectedToTcpIp : CommandBase
    {
        public string IpAddress;
        // reply
        public bool IsConnected;
    }

    /// <summary>
    /// Opens a quick tool connected to the Servlink device at the address; the reply comes once the
    /// quick tool has opened or failed to. The login (user name and password), the fingerprint of
    /// the device's host key and a folder of SID files are optional.
    /// </summary>
    public class ConnectToTcpIp : CommandBase
    {
        public string IpAddress;
        public string UserName;
        public string Password;
        public string Fingerprint;
        public string SidFilePath;
    }

    /// <summary>
    /// The names of the pages that hold parameters (empty, or a data grid), under the page named
    /// Parent or at the top.
    /// </summary>
    public class GetContainerNames : CommandBase
    {
        public string Parent;
        // reply
        public string[] Names;
    }

    /// <summary>
    /// The names of the pages that hold a trend chart, under the page named Parent or at the top.
    /// </summary>
    public class GetTrendChartNames : CommandBase
    {
        public string Parent;
        // reply
        public string[] ChartNames;
    }

    /// <summary>
    /// Adds the device's parameters to the page named ContainerName, or to the first page that
    /// takes them (a new one if none does).
    /// </summary>
    public class AddToContainer : CommandBase
    {
        public string[] ParameterNames;
        public string ContainerName;
    }

    public class AddToNewContainer : CommandBase
    {
        public string[] ParameterNames;
    }

    /// <summary>
    /// Plots the device's parameters on the trend chart page named TrendChartName, or on the first
    /// that takes them (a new one if none does).
    /// </summary>
    public class AddToTrendChart : CommandBase
    {
        public string[] ParameterNames;
        public string TrendChartName;
    }

    public class AddToNewTrendChart : CommandBase
    {
        public string[] ParameterNames;
    }

    /// <summary>
    /// Brings ToolKit's window to the front.
    /// </summary>
    public class ShowServiceTool : CommandBase
    {
    }

    /// <summary>
    /// Reads the connected device's settings into a new settings file, shown in the settings editor.
    /// </summary>
    public class ReadSettings : CommandBase
    {
    }

    /// <summary>
    /// Starts the wizard that loads a settings file into the device.
    /// </summary>
    public class LoadSettings : CommandBase
    {
    }
}

namespace Obtanix.Sid
{
    /// <summary>How a parameter may be read and written (the names SID files use).</summary>
    public enum AccessType
    {
        ReadOnly = 0,
        ReadWrite = 1,
        DeviceOnlyWrite = 2,
        HiddenWrite = 3,
        HiddenRead = 4,
        DeviceOnlyHiddenWrite = 5,
        ProgramOnlyWrite = 6,

        /// <summary>The names the tool validation rules use.</summary>
        READ_ONLY = ReadOnly,
        READ_WRITE = ReadWrite,
    }

    /// <summary>
    /// How the device stores values in non-volatile memory (the names SID files use). Names set
    /// to another are synonyms that SID Builder's panels, functions and validation use for one
    /// protocol.
    /// </summary>
    public enum NonVolatileProtocolType
    {
        None,
        NoNonVolatile,
        /// <summary>SaveValues and PrepareValues through ToolCmdNonVolatileRequest.</summary>
        NonVolatileGroup,
        NonVolatile = NonVolatileGroup,
        NonVolatileGroup1 = NonVolatileGroup,
        NonVolatileGroup2,
        /// <summary>SaveValues through UpdateRequest.</summary>
        LegacyNonVolatile1,
        NonVolatile1Group = LegacyNonVolatile1,
        LegacyNonVolatileGroup1 = LegacyNonVolatile1,
        /// <summary>SaveValues through WRITE_OK or ParameterBlockSaveRequest.</summary>
        LegacyNonVolatile2,
        NonVolatile2Group = LegacyNonVolatile2,
        LegacyNonVolatileGroup2 = LegacyNonVolatile2,
        LegacyNonVolatile3,
        NonVolatile3Group = LegacyNonVolatile3,
        LegacyNonVolatileGroup3 = LegacyNonVolatile3,
        ServlinkSaveValues,
        IntegratedInToolCommunication,
        AutoReportStatus,
        Version2,
    }

    /// <summary>Whether a settings file may hold only some of the settings of a SID.</summary>
    public enum PartialSettingsAllowed
    {
        /// <summary>The SID does not say; the user is asked.</summary>
        Default,
        NotAllowed,
        Allow,
        /// <summary>Missing settings are added with their initial values.</summary>
        AllowWithSettings,
        /// <summary>A converted file is completed at once and not edited.</summary>
        Compress,
        /// <summary>A settings file of any size may be created (what an object file's document offers).</summary>
        AnySizedFile,

        /// <summary>The names the settings windows and automation give the same answers.</summary>
        Yes = Allow,
        PartialAllowed = Allow,
        PartialNotAllowed = NotAllowed,
    }

    /// <summary>
    /// A parameter, table, function or event list of a SID. Json.NET writes one by its fields, as
    /// the binary formatter does (most of its properties are get-only or computed).
    /// </summary>
    [Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.Fields)]
    public interface IParameterDescriptor
    {
        Descriptors.ParameterName Name { get; }

        bool SupportsTextSearch { get; }

        bool IsHidden { get; }
    }

    /// <summary>Collects errors, warnings and information for the user.</summary>
    public interface IUserMessages
    {
        void AddError(string message);

        void AddWarning(string message);

        void AddInformation(string message);

        void ClearMessages();

        bool ContainsMessages { get; }

        int ErrorCount { get; }

        int WarningCount { get; }
    }

    /// <summary>Reads a SID from a device into a file.</summary>
    public interface ISidReader
    {
    }

    /// <summary>Hands out SID documents, e.g. from a SID folder or a sealed tool.</summary>
    public interface ISidDocumentProvider : System.IDisposable
    {
        ISidDocument GetSidDocument(ApplicationIdentifier identifier);

        System.Collections.Generic.List<ISidDocument> GetFirstCompatibleSidDocuments(string[] specifications);

        SidFileProperties[] GetSidFileProperties();

        ISidDocument OpenSidDocument(string sidFilePath);
    }
}

namespace GAPAPI
{
    // The commands that GAPAPIClient sends. Fields above "reply" are the arguments; the GAP
    // application fills in Result and the reply fields.

    /// <summary>
    /// First command on a connection: the GAP application refuses an API version newer than its
    /// own with NOT_SUPPORTED.
    /// </summary>
    public class InitializeCommand : CommandBase
    {
        public int ApiVersion;
    }

    public class GetProjectFileNameCommand : CommandBase
    {
        // reply
        public string Value;
    }

    public class GetIsLoadingProjectCommand : CommandBase
    {
        // reply
        public bool Value;
    }

    public class GoToFieldCommand : CommandBase
    {
        public string FullFieldName;
        public bool OpenFieldEditor;
    }

    public class GoToBlockCommand : CommandBase
    {
        public string BlockName;
    }

    public class GetBlockInputFieldsCommand : CommandBase
    {
        public string BlockName;
        // reply: the full names of the block's input fields, in order
        public string[] Value;
    }

    /// <summary>
    /// Asks which block a full field name belongs to; the reply is empty when it names no field
    /// of a block.
    /// </summary>
    public class GetBlockNameCommand : CommandBase
    {
        public string FullFieldName;
        // reply
        public string Value;
    }

    public class GetInputValueCommand : CommandBase
    {
        public string FullInputFieldName;
        // reply
        public string Value;
        public bool HasInvertBubble;
    }

    public class GetBlockPropertiesCommand : CommandBase
    {
        public string BlockName;
        // reply
        public BlockProperties Value;
    }

    public class ShowGapCommand : CommandBase
    {
    }

    /// <summary>
    /// The GAP application replies before it closes.
    /// </summary>
    public class CloseCommand : CommandBase
    {
    }
}

/*
 * A validation result that carries its own main group name and group name, which override the base
 * class's GroupName and MainGroupName. The group name is either passed in directly or joined from
 * segments with " | ". The second constructor also forwards custom data to the base class.
 */
using Obtanix.ToolKit.Search;

namespace Obtanix.ToolKitCore.ToolValidation
{
    public class CustomGroupValidationResult : ValidationResult
    {
        private const char GroupNameDelimiter = '|';

        private string _mainGroupName;
        private string _groupName;

        public CustomGroupValidationResult(System.Type ruleType, ToolGraphNodeSearchInfo nodeSearchInfo, string message, string imageResourceKey, string mainGroupName, string groupName)
            : base(ruleType, nodeSearchInfo, message, imageResourceKey)
        {
            _mainGroupName = mainGroupName;
            _groupName = groupName;
        }

        public CustomGroupValidationResult(System.Type ruleType, ToolGraphNodeSearchInfo nodeSearchInfo, string message, string imageResourceKey, string mainGroupName, string[] delimitedGroupName, object customData)
            : base(ruleType, nodeSearchInfo, message, imageResourceKey, customData)
        {
            _mainGroupName = mainGroupName;
            _groupName = GetGroupName(delimitedGroupName);
        }

        /// <summary>
        /// Each segment is appended followed by " | ", and then the trailing separator is trimmed
        /// off. For example, ["Page1", "Speed"] becomes "Page1 | Speed | ", and the trims reduce it
        /// to "Page1 | Speed". An empty array yields an empty string.
        /// </summary>
        private string GetGroupName(string[] delimitedGroupName)
        {
            string groupName = string.Empty;

            foreach (string delimitedGroupSegment in delimitedGroupName)
            {
                groupName += delimitedGroupSegment + " | ";                
            }

            // The first TrimEnd removes the trailing space so that the '|' is last.
            // TrimEnd(GroupNameDelimiter) removes it, and the final TrimEnd removes the space that
            // is then left over.
            return groupName.TrimEnd().TrimEnd(GroupNameDelimiter).TrimEnd();
        }

        public override string GroupName
        {
            get { return _groupName; }
        }

        public override string MainGroupName
        {
            get { return _mainGroupName; }
        }
    }
}

/*
 * Holds a replaceable IUserInteraction and remembers the one passed to the constructor, so
 * SetUserInteractionToDefault can restore it after callers have swapped in another.
 */
namespace Obtanix.ToolKit
{
    public class UserInteractionProvider
    {
        private IUserInteraction _defaultUserInteraction;

        public UserInteractionProvider(IUserInteraction userInteraction)
        {
            _defaultUserInteraction = userInteraction;
            UserInteraction = userInteraction;
        }

        public IUserInteraction UserInteraction { get; set; }

        public void SetUserInteractionToDefault()
        {
            UserInteraction = _defaultUserInteraction;
        }
    }
}

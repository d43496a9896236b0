using System;
using System.Linq;

namespace Obtanix.Automation
{
    /// <summary>
    /// The type of the event arguments passed to progress event handlers.
    /// </summary>
    public struct Progress
    {

        /// <summary>
        /// Copies all three fields from another Progress value.
        /// </summary>
        public Progress(Progress other)
        {
            this.Message = other.Message;
            this.Count = other.Count;
            this.TotalCount = other.TotalCount;
        }

        /// <summary>
        /// A message indicating what is being accomplished
        /// </summary>
        public string Message;

        /// <summary>
        /// The current progress count
        /// </summary>
        public int Count;

        /// <summary>
        /// The total progress count
        /// </summary>
        public int TotalCount;

        /// <summary>
        /// Provides the message associated with this progress.
        /// </summary>
        /// <returns>Progress message.</returns>
        public override string ToString()
        {
            // Only the message is shown, so the counts are not part of the text.
            return Message;
        }
    }


    /// <summary>
    /// A class which receives progress events and passes them to an event handler.
    /// </summary>
    public class ProgressAdapter
    {
        /// <summary>
        /// The class object that in encapsulating the progress event.
        /// </summary>
        public event ProgressUpdatedAction ProgressUpdated;

        /// <summary>
        /// Provides the delegate that receives the progress events.
        /// </summary>
        internal Action<Progress> ProgressAction
        {
            get
            {
                // Nothing is raised if no handler is subscribed when progress
                // is reported.
                return (progress) => ProgressUpdated?.Invoke(progress.Message, progress.Count, progress.TotalCount);
            }
        }
    }
}

/*
 * Collects message strings for a view and passes service lookups on to that view. DisplayMessages
 * becomes true once any message is added.
 */
using System;
using System.Collections.Generic;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit
{
    public class UserMessagesViewModel : IUserMessages, IServiceProvider
    {
        public UserMessagesViewModel(BaseView view)
        {
            Messages = new List<string>();
            View = view;
        }

        public BaseView View { get; }

        public object GetService(Type serviceType)
        {
            // Throws if the view given to the constructor was null.
            return View.GetService(serviceType);
        }

        public IList<string> Messages { get; private set; }

        public bool DisplayMessages { get { return Messages.Count > 0; } }

        public void AddMessage(string message)
        {
            Messages.Add(message);
        }
    }
}

/*
 * Abstracts the window a wizard drives: it switches panels with titles, controls the Next and
 * Cancel buttons, reports their clicks as events, shows busy, ready and error states and provides
 * user interaction.
 */
using System;
using Obtanix.ToolKit;

namespace Obtanix.ToolKitWpf.Wizard
{
    public interface IWizardUI
    {
        bool NextButtonEnabled { get; set; }

        string NextButtonText { get; set; }

        bool CancelButtonEnabled { get; set; }

        bool CancelButtonVisible { get; set; }

        void SwitchPanel(object panel, string title, string subtitle);

        object CurrentPanel { get; }

        event Action NextButtonClicked;

        event Action CancelButtonClicked;

        void ShowBusyState();

        void ShowReadyState();

        void NextButtonPerformClick();

        void ShowError(string errorText);

        IUserInteraction UserInteraction { get; }
    }
}

/*
 * Builds the group selection panel in code from the device's SID and reports the end of the step
 * through the finished action. SelectGroups either finishes at once or shows the choices. The
 * Checked and Unchecked handlers keep _selectedGroups in step with the controls. Next unhooks
 * itself and calls the finished action, after which the caller reads SelectedGroups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKitWpf.Wizard
{
    /// <summary>
    /// A wizard step that lets the user pick the settings groups of the device's SID to save.
    /// With no group picked (or a SID without settings groups) all settings are saved; a SID that
    /// allows no combination of groups takes one. Next ends the step (SelectedGroups).
    /// </summary>
    public class SettingsSelector
    {
        private readonly IWizardUI _wizardUI;
        private readonly IParameterDocument _parameterDocument;
        private readonly Action _selectionFinished;
        private readonly List<GroupDescriptor> _selectedGroups = new List<GroupDescriptor>();

        public SettingsSelector(IWizardUI wizardUI, IParameterDocument parameterDocument, Action selectionFinished)
        {
            _wizardUI = wizardUI;
            _parameterDocument = parameterDocument;
            _selectionFinished = selectionFinished;
        }

        /// <summary>The groups picked; empty for all settings.</summary>
        public ICollection<GroupDescriptor> SelectedGroups => _selectedGroups;

        public void SelectGroups()
        {
            var sidDocument = _parameterDocument.SidDocument;
            // Only descriptors of the settings type are offered, sorted by name; a SID without
            // group support or without descriptors gives an empty list.
            var groups = sidDocument.SupportsGroups && sidDocument.GroupDescriptors != null
                ? sidDocument.GroupDescriptors.Values.OfType<GroupDescriptor>().Where(group => group.Type == GroupDescriptor.GroupType.Settings).OrderBy(group => group.Name).ToList()
                : new List<GroupDescriptor>();
            if (groups.Count == 0)
            {
                // With no groups, the step ends without showing a panel or hooking Next, and
                // SelectedGroups stays empty.
                _selectionFinished();
                return;
            }

            var panel = new StackPanel { Margin = new Thickness(8) };
            panel.Children.Add(new TextBlock
            {
                Text = "Select the settings groups to save. With none selected, all settings are saved.",
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 0, 0, 8)
            });
            foreach (var group in groups)
            {
                // Check boxes allow any number of groups. Radio buttons share one GroupName, so
                // checking one unchecks the one before, and its Unchecked handler removes that
                // group from the list.
                ToggleButton choice = sidDocument.AllowSettingsGroupCombinations
                    ? (ToggleButton)new CheckBox()
                    : new RadioButton { GroupName = "SettingsGroups" };
                choice.Content = group.Name;
                choice.Margin = new Thickness(0, 2, 0, 2);
                // The Contains check keeps a group from being added twice.
                choice.Checked += (sender, e) => { if (!_selectedGroups.Contains(group)) _selectedGroups.Add(group); };
                choice.Unchecked += (sender, e) => _selectedGroups.Remove(group);
                panel.Children.Add(choice);
            }

            _wizardUI.NextButtonClicked += NextButtonClicked;
            // Next is enabled from the start because choosing no group, which means all settings,
            // is a valid answer.
            _wizardUI.NextButtonEnabled = true;
            _wizardUI.SwitchPanel(new ScrollViewer { Content = panel, VerticalScrollBarVisibility = ScrollBarVisibility.Auto },
                "Settings Groups", "Select the settings to save.");
        }

        private void NextButtonClicked()
        {
            // The handler is unhooked first, so a later click of Next reaches only the wizard that
            // owns this step.
            _wizardUI.NextButtonClicked -= NextButtonClicked;
            _wizardUI.NextButtonEnabled = false;
            _selectionFinished();
        }
    }
}

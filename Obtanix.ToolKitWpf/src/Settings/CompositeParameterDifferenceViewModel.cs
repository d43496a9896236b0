/*
 * Pairs two parameters from two settings files for side-by-side comparison. It builds one
 * difference view model per side, and when the two parameters can be compared, each side
 * highlights its differences against the other side's file. The table, name and orientation
 * properties all forward to the two inner view models.
 */
using System;
using Obtanix.DataAccess;
using Obtanix.Settings;

namespace Obtanix.ToolKitWpf.Settings
{
    public class CompositeParameterDifferenceViewModel : IDisposable
    {
        private readonly ParameterDifferenceViewModel _parameter1ViewModel;
        private readonly ParameterDifferenceViewModel _parameter2ViewModel;

        /// <summary>
        /// Both sides are built before any comparison. Highlighting is cross-wired: side 1 is
        /// checked against file2 and side 2 against file1. When IsComparableTo returns false, both
        /// tables are shown without highlights.
        /// </summary>
        public CompositeParameterDifferenceViewModel(IParameter parameter1, SettingsFile file1, string file1Name, IParameter parameter2, SettingsFile file2, string file2Name)
        {
            _parameter1ViewModel = ParameterDifferenceViewModel.Build(parameter1, file1, file1Name);
            _parameter2ViewModel = ParameterDifferenceViewModel.Build(parameter2, file2, file2Name);

            if (parameter1.IsComparableTo(parameter2))
            {
                _parameter1ViewModel.HighlightDifferences(file2);
                _parameter2ViewModel.HighlightDifferences(file1);
            }
        }

        /// <summary>
        /// Each inner view model is disposed only if it implements IDisposable; otherwise nothing
        /// is released.
        /// </summary>
        public void Dispose()
        {
            if (_parameter1ViewModel is IDisposable)
                ((IDisposable)_parameter1ViewModel).Dispose();

            if (_parameter2ViewModel is IDisposable)
                ((IDisposable)_parameter2ViewModel).Dispose();
        }

        /// <summary>
        /// Takes the two parameters out of the value difference and hands them to the main
        /// constructor, so the same build and highlight steps run.
        /// </summary>
        public CompositeParameterDifferenceViewModel(CompositeValueDifference valueDifference, SettingsFile file1, string file1Name, SettingsFile file2, string file2Name)
            : this(valueDifference.Parameter1, file1, file1Name, valueDifference.Parameter2, file2, file2Name)
        { }

        /// <summary>
        /// Read from the first side only; the second side's orientation is never consulted.
        /// </summary>
        public bool IsHorizontalOrientation
        {
            get { return _parameter1ViewModel.IsHorizontalOrientation; }
        }

        public ParameterDifferenceViewModel Table1ViewModel
        {
            get { return _parameter1ViewModel; }
        }

        public ParameterDifferenceViewModel Table2ViewModel
        {
            get { return _parameter2ViewModel; }
        }

        public string Table1Name
        {
            get { return _parameter1ViewModel.TableTitle; }
        }

        public string Table2Name
        {
            get { return _parameter2ViewModel.TableTitle; }
        }
    }
}

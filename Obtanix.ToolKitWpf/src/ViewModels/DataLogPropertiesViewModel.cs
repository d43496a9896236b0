/*
 * Backs the data log properties view. It exposes the sources held by DataLogOptions, keeps the
 * selected source in step across the options, the parameter selector and the view, and turns
 * commands into calls on the options, the plot panel or the two callbacks supplied by the owner.
 * Parameters picked in the selector become plots for the selected source through AddPlots. Merging
 * and overlaying go through the callbacks, which Dispose clears, so the merge, add and retarget
 * actions become unavailable afterwards. The class also serves as the plot panel's service
 * provider, answering for the source collection and user interaction itself and deferring every
 * other type to the injected provider.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit;
using Obtanix.ToolKit.ToolOptions;
using Obtanix.ToolKit.Tool.Trending.BinaryDataLog;
using Obtanix.ToolKitWpf.Controls;
using Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors;

namespace Obtanix.ToolKitWpf.ViewModels;
public class DataLogPropertiesViewModel : IDisposable, INotifyPropertyChanged, IServiceProvider
{
	private readonly DataLogOptions _dataLogOptions;

	private readonly IServiceProvider _serviceProvider;

	private Func<DataLogSource, bool> _mergeDataLogFiles;

	private Action<object> _overlayDataLogSource;

	/// <summary>
	/// Re-entrancy guard: assigning the options' SelectedSource raises its PropertyChanged, whose
	/// handler calls the setter again, and the flag turns that nested call into a no-op instead of
	/// a loop.
	/// </summary>
	private bool _settingSelectedSource;

	private IUserInteraction _userInteraction;

	public event PropertyChangedEventHandler PropertyChanged;

	public DataLogPropertiesViewModel(DataLogOptions dataLogOptions, Func<DataLogSource, bool> mergeDataLogFiles, Action<object> overlayDataLogSource, ObservableCollection<PlotViewModelBase> plotViewModels, bool allowAddingUnlimitedPlots, IServiceProvider serviceProvider)
	{
		_dataLogOptions = dataLogOptions;
		_mergeDataLogFiles = mergeDataLogFiles;
		_overlayDataLogSource = overlayDataLogSource;
		_serviceProvider = serviceProvider;
		DataLogParameterSelectorViewModel = new DataLogParameterSelectorViewModel();
		// The selector starts on whatever source the options already have selected.
		DataLogParameterSelectorViewModel.DataLogSource = SelectedSource;
		DataLogParameterSelectorViewModel.SelectedParametersChanged += AddPlots;
		_dataLogOptions.PropertyChanged += DataLogOptions_PropertyChanged;
		// Passing this as the service provider lets the panel reach Sources and UserInteraction
		// through GetService.
		PlotPropertiesPanelViewModel = new PlotPropertiesPanelViewModel(_dataLogOptions, allowPlotRemoval: true, allowAddingUnlimitedPlots, plotViewModels, this);
		TimeSpanEditorViewModel = new TrendChartTimeSpanEditorViewModel(_dataLogOptions);
	}

	public void Dispose()
	{
		DataLogParameterSelectorViewModel.SelectedParametersChanged -= AddPlots;
		DataLogParameterSelectorViewModel.Dispose();
		PlotPropertiesPanelViewModel.Dispose();
		_dataLogOptions.PropertyChanged -= DataLogOptions_PropertyChanged;
		_mergeDataLogFiles = null;
		_overlayDataLogSource = null;
	}

	public IUserInteraction UserInteraction
	{
		get
		{
			return _userInteraction;
		}
		set
		{
			_userInteraction = value;
			// UserInteraction has to be set after construction, because both children receive it
			// only from here and ShowDataLogFileInfo uses it to open its dialog.
			DataLogParameterSelectorViewModel.UserInteraction = _userInteraction;
			PlotPropertiesPanelViewModel.SetUserInteraction(_userInteraction);
		}
	}

	public string WindowTitle
	{
		get
		{
			return _dataLogOptions.WindowTitle;
		}
		set
		{
			_dataLogOptions.WindowTitle = value;
			SignalPropertyChanged("WindowTitle");
		}
	}

	public TrendChartTimeSpanEditorViewModel TimeSpanEditorViewModel { get; }

	public ObservableCollection<DataLogSource> Sources
	{
		get
		{
			return _dataLogOptions.Sources;
		}
	}

	public DataLogSource SelectedSource
	{
		get
		{
			return _dataLogOptions.SelectedSource;
		}
		set
		{
			if (!_settingSelectedSource)
			{
				_settingSelectedSource = true;
				_dataLogOptions.SelectedSource = value;
				DataLogParameterSelectorViewModel.DataLogSource = value;
				SignalPropertyChanged("SelectedSource");
				_settingSelectedSource = false;
			}
		}
	}

	public DataLogParameterSelectorViewModel DataLogParameterSelectorViewModel { get; }

	public PlotPropertiesPanelViewModel PlotPropertiesPanelViewModel { get; }

	public bool DataLogFileInfoEnabled
	{
		get
		{
			if (SelectedSource != null)
			{
				return SelectedSource.IsBinary;
			}
			return false;
		}
	}

	public bool AllowClose()
	{
		return true;
	}

	public bool CanMergeDataLogFiles(object parameter)
	{
		if (_mergeDataLogFiles != null)
		{
			return parameter is DataLogSource;
		}
		return false;
	}

	public void MergeDataLogFiles(object parameter)
	{
		DataLogSource dataLogSource = parameter as DataLogSource;
		if (dataLogSource != null)
		{
			_mergeDataLogFiles?.Invoke(dataLogSource);
		}
	}

	public bool CanAddDataLogSource(object parameter)
	{
		if (_overlayDataLogSource != null)
		{
			// Overlaying needs at least one existing source; the parameter is not inspected.
			return _dataLogOptions.Sources.Count > 0;
		}
		return false;
	}

	public void AddDataLogSource(object parameter)
	{
		_overlayDataLogSource?.Invoke(parameter);
	}

	public bool CanDeleteDataLogSource(object parameter)
	{
		if (parameter is DataLogSource)
		{
			// At least one source must remain, so with a single source delete stays disabled.
			return _dataLogOptions.Sources.Count > 1;
		}
		return false;
	}

	public async void DeleteDataLogSource(object parameter)
	{
		if (!(parameter is DataLogSource logSource))
		{
			return;
		}
		// Plots fed by the source are removed first and awaited, then the source itself; selection
		// moves to the first remaining source, or null if none is left.
		await PlotPropertiesPanelViewModel.RemovePlotsAsync(_dataLogOptions.GetPlots(logSource));
		_dataLogOptions.RemoveDataLogSource(logSource);
		SelectedSource = Sources.ElementAtOrDefault(0);
	}

	public bool CanRetargetDataLogSource(object parameter)
	{
		if (parameter is System.Collections.IList {  } list)
		{
			return list.Count > 0;
		}
		return false;
	}

	public void RetargetDataLogSource(object parameter)
	{
		// The parameter must be a list whose elements are all strings, since each one is cast to
		// string.
		RetargetDataLogFiles((from string fileName in (System.Collections.IEnumerable)(System.Collections.IList)parameter
			select fileName).ToArray());
	}

	public bool CanRetargetDataLogFile(object parameter)
	{
		return parameter is string;
	}

	public void RetargetDataLogFile(object parameter)
	{
		RetargetDataLogFiles(new string[1] { (string)parameter });
	}

	private void RetargetDataLogFiles(string[] fileNames)
	{
		// Files leave the selected source only when the merge callback exists and returns true; a
		// null callback or a false result leaves them in place.
		if (_mergeDataLogFiles?.Invoke(SelectedSource) == true)
		{
			SelectedSource.RemoveFiles(fileNames);
		}
	}

	public bool CanDeleteDataLogFile(object parameter)
	{
		// The selected source must keep at least one file path.
		return SelectedSource.FilePaths.Count > 1;
	}

	public void DeleteDataLogFile(object parameter)
	{
		if (parameter is string)
		{
			SelectedSource.RemoveFiles(new string[1] { (string)parameter });
		}
	}

	public bool CanShowDataLogFileInfo(object parameter)
	{
		return DataLogFileInfoEnabled;
	}

	public void ShowDataLogFileInfo(object parameter)
	{
		foreach (var dataLogBuffer in SelectedSource.DataLog.DataLogBuffers)
		{
			// Matches the file by exact path string and shows only the first matching buffer; if
			// nothing matches, no dialog opens.
			if (dataLogBuffer is BinaryDataLogBuffer { FilePath: var filePath } binaryDataLog && filePath.Equals((string)parameter))
			{
				UserInteraction.ShowDialog(new DataLogSourceFileInfoViewModel(binaryDataLog));
				break;
			}
		}
	}

	private void AddPlots(IEnumerable<ParameterDescriptor> parameterDescriptors)
	{
		PlotPropertiesPanelViewModel?.AddPlotsAsync(parameterDescriptors, SelectedSource);
	}

	public void SignalPropertyChanged(string propertyName)
	{
		PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}

	private void DataLogOptions_PropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		if (e.PropertyName.Equals("SelectedSource"))
		{
			// When the selection changes elsewhere, running the setter updates the selector and
			// raises the event; if the change began in the setter, the guard makes this call do
			// nothing.
			SelectedSource = _dataLogOptions.SelectedSource;
		}
	}

	public object GetService(Type serviceType)
	{
		// The sources collection and the user interaction are answered here, ahead of the injected
		// provider, so the panel sees this view's own values.
		if (serviceType == typeof(ICollection<DataLogSource>))
		{
			return _dataLogOptions.Sources;
		}
		if (serviceType == typeof(IUserInteraction))
		{
			return UserInteraction;
		}
		return _serviceProvider.GetService(serviceType);
	}
}

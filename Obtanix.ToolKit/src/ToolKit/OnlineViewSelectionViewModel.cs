/*
 * Holds the online views offered for selection and the one the user picks. Only changes to
 * SelectedView raise PropertyChanged; Views is set by the constructor, and its setter notifies no
 * one.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit
{
	public class OnlineViewSelectionViewModel : INotifyPropertyChanged
	{
		private OnlineView _selectedView;

		/// <summary>
		/// SelectedView starts null until the view sets it.
		/// </summary>
		public OnlineViewSelectionViewModel(OnlineView[] views)
		{
			Views = views;
		}

		/// <summary> Attribute for SelectedView</summary>
		public OnlineView SelectedView
		{
			get { return _selectedView; }
			set
			{
				_selectedView = value;
				SignalPropertyChanged();
			}
		}
		/// <summary> Attribute for Views</summary>
		public OnlineView[] Views { get; set; }

		public event PropertyChangedEventHandler PropertyChanged;
		private void SignalPropertyChanged([CallerMemberName] string property = null)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(property));
			}
		}
	}
}

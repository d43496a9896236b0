/*
 * A Canvas that keeps one WPF element for each child of an IContainerViewModel. When DataContext
 * becomes a container view model, its ChildAdded and ChildRemoved events drive AddVisualChild and
 * RemoveVisualChild. These build elements through the presentation factory, or find and dispose
 * the element whose Tag is the removed descriptor. Once the canvas is loaded, every change to its
 * visual children is rebroadcast through VisualChildAdded and VisualChildRemoved. During that
 * rebroadcast _localAddRemove is set, so model events raised by subscribers are ignored and cannot
 * add or remove the element a second time. Dispose unhooks the model, clears bindings and disposes
 * every child element.
 */
using System;
using System.Windows.Automation.Peers;
using System.Windows.Data;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;
using System.Windows;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Controls;
using Canvas = System.Windows.Controls.Canvas;

namespace Obtanix.ToolKitWpf.Tool
{
	public class CanvasContainerView : Canvas, Obtanix.ToolKitWpf.ToolDesigner.Designers.IContainerView, IDisposable
	{
		#region data fields
		private readonly WpfPresentationFactoryBase _presentationFactory;
        private readonly IServiceProvider _serviceProvider;
        private readonly IUserInteraction _userInteraction;
		/// <summary>
		/// True only while OnVisualChildrenChanged raises its events. While it is set, both
		/// model-driven add and remove return without touching Children.
		/// </summary>
		private bool _localAddRemove = false;
		/// <summary>
		/// Replaced on each DataContext change. It is null when DataContext is not a container view
		/// model.
		/// </summary>
		private IContainerViewModel _containerViewModel = null;
		private bool _isDisposed = false;
		#endregion data fields

		#region events
        public event Action<FrameworkElement> VisualChildAdded;
        public event Action<FrameworkElement> VisualChildRemoved;
		#endregion events

		#region ctor
		/// <summary>
		/// Leaves the factory and services null and does not hook DataContextChanged, so this
		/// instance never follows a view model on its own.
		/// </summary>
		public CanvasContainerView( )
		{
		}
        public CanvasContainerView( WpfPresentationFactoryBase presentationFactory, IServiceProvider serviceProvider, IUserInteraction userInteraction )
		{
			_presentationFactory = presentationFactory;
            _serviceProvider = serviceProvider;
            _userInteraction = userInteraction;
            AllowDrop = true;

			DataContextChanged += OnDataContextChanged;
		}

		/// <summary>
		/// A second call returns at once. Children are not removed here, only unhooked and
		/// disposed, and the public events are emptied so no subscriber is held past disposal.
		/// </summary>
		public virtual void Dispose()
		{
			if(_isDisposed)
			{
				return;
			}

			_isDisposed = true;

			if(_containerViewModel != null)
			{
				_containerViewModel.ChildAdded -= AddVisualChild;
				_containerViewModel.ChildRemoved -= RemoveVisualChild;
			}

			BindingOperations.ClearAllBindings(this);
			// ToList takes a snapshot, so disposing elements cannot disturb the enumeration of
			// Children.
			foreach(var element in Children.OfType<FrameworkElement>().ToList( ))
			{
				var controlDescriptor = element.Tag as IControlDescriptor;
				if(controlDescriptor != null)
				{
					controlDescriptor.PropertyChanged -= ChildPropertyChanged;
				}
				DisposeElement(element);
			}
			VisualChildAdded = null;
			VisualChildRemoved = null;
		}
		#endregion ctor

		#region public properties
		/// <summary>
		/// Virtual so that derived panels can hide elements of their own from callers, as
		/// BufferedEditingView does with its chrome.
		/// </summary>
		public virtual IEnumerable<FrameworkElement> ChildElements
		{
			get
			{
				return Children.OfType<FrameworkElement>();
			}
		}

		protected IUserInteraction UserInteraction
		{
			get
			{
				return _userInteraction;
			}
		}

		#endregion public properties

		#region private event handlers
		private void OnDataContextChanged( object sender, DependencyPropertyChangedEventArgs e )
		{
			_containerViewModel = DataContext as IContainerViewModel;
			if(_containerViewModel != null)
			{
				_containerViewModel.ChildAdded += AddVisualChild;
				_containerViewModel.ChildRemoved += RemoveVisualChild;
			}
		}
		#endregion private event handlers
		#region public methods

		/// <summary>
		/// The descriptor is unhooked even when no child carries it as Tag; in that case nothing
		/// else happens. A failing Remove is only traced, and the element is disposed anyway.
		/// </summary>
		public void RemoveVisualChild( IControlDescriptor controlDescriptor )
		{
			if(_localAddRemove)
			{
				return;
			}
            controlDescriptor.PropertyChanged -= ChildPropertyChanged;
			FrameworkElement frameworkElement = null;
			foreach(FrameworkElement child in Children)
			{
				if(child != null && child.Tag == controlDescriptor)
				{
					frameworkElement = child;
					break;
				}
			}
			if(frameworkElement == null)
			{
				return;
			}
			try
			{
				Children.Remove(frameworkElement);
			}
			catch(Exception e)
			{
				Trace.WriteLine("Error while removing visual child: " + e.Message);
			}
			DisposeElement(frameworkElement);
		}

		/// <summary>
		/// Index 0 places the new element first in Children, so without a ZIndex it is drawn
		/// beneath the elements already present.
		/// </summary>
		public void AddVisualChild( IControlDescriptor controlDescriptor )
		{
			InsertVisualChild( controlDescriptor, 0 );
		}

		public void InsertVisualChild( IControlDescriptor controlDescriptor, int index )
		{
			if(_localAddRemove)
			{
				return;
			}
			controlDescriptor.PropertyChanged += ChildPropertyChanged;

			// Only IAutoSizeControlDescriptor can turn on auto size; every other descriptor is
			// built with false.
			var allowAutoSize = false;
			if (controlDescriptor is IAutoSizeControlDescriptor)
			{
				allowAutoSize = ((IAutoSizeControlDescriptor) controlDescriptor).AllowAutoSize;
			}
            
            // Needs _containerViewModel to be set, because the registry and polling group provider
            // are read from it.
            Children.Insert(index, _presentationFactory.BuildFrameworkElement(controlDescriptor, _containerViewModel.ParameterDocumentUserRegistry, _containerViewModel.PollingGroupProvider, _serviceProvider, UserInteraction, allowAutoSize));
			InvalidateMeasure();
		}
		
		protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
		{
			base.OnVisualChildrenChanged(visualAdded, visualRemoved);
			// Changes made before the canvas is loaded, such as during initial building, are not
			// rebroadcast.
			if (!IsLoaded)
			{
				return;
			}
			_localAddRemove = true;
			if(visualAdded != null)
			{
				// The cast assumes that every visual child of this canvas is a FrameworkElement.
				SignalVisualChildAdded((FrameworkElement)visualAdded);
			}
			if(visualRemoved != null)
			{
				SignalVisualChildRemoved((FrameworkElement)visualRemoved);
			}
			_localAddRemove = false;
		}

		private void SignalVisualChildAdded( FrameworkElement addedChild )
		{
			VisualChildAdded?.Invoke(addedChild);
		}

		private void SignalVisualChildRemoved( FrameworkElement removedChild )
		{
			VisualChildRemoved?.Invoke(removedChild);
		}
		#endregion public methods

		#region private event handlers
		private void ChildPropertyChanged( object sender, PropertyChangedEventArgs e )
		{
			// Only a moved child triggers a new measure pass; every other property change is
			// ignored.
			if(e.PropertyName == "Location")
			{
				InvalidateMeasure();
			}
		}
		#endregion private event handlers
		#region private methods
		/// <summary>
		/// Bindings are cleared first, so the element stops reading its data context before the
		/// factory disposes that context and the element disposes itself.
		/// </summary>
		private void DisposeElement( FrameworkElement element )
		{
			BindingOperations.ClearAllBindings(element);
			WpfPresentationFactoryBase.DisposeDataContext(element);
			var disposable = element as IDisposable;
			if(disposable != null)
			{
				disposable.Dispose();
			}
		}
		#endregion private methods

		#region data member

		#endregion data member
	}
}

/*
 * Wraps one DataPoint as a pair of DoubleValueSourceViewModel instances, X and Y, built from the
 * point's X and Y descriptors. It listens to both sources, turning their Status changes into a
 * Status change on itself and their Value changes into the ValueChanged event. Status and IsValued
 * are computed from the two sources on every read, with nothing cached. Registration is passed on
 * to the two sources, and Dispose unhooks and disposes them.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Tool.PlottingData;

namespace Obtanix.ToolKit.Tool
{
    public class DataPointViewModel : ParameterDocumentUserViewModel
    {
        private readonly DataPoint _dataPoint;
      
        public DataPointViewModel(DataPoint dataPoint, ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, System.IServiceProvider serviceProvider, IUserInteraction userInteraction)
            : base(dataPoint, registry, pollingGroupProvider, serviceProvider)
        {
           // Kept only so IsViewModelFor can match this view model to its data point.
           _dataPoint = dataPoint;

            X = new DoubleValueSourceViewModel(dataPoint.XDescriptor, registry, pollingGroupProvider, serviceProvider, userInteraction);
            // This handler is removed again in Dispose, so the sources do not keep calling back
            // into a disposed object.
            X.PropertyChanged += ValueSourceViewModel_PropertyChanged;

            Y = new DoubleValueSourceViewModel(dataPoint.YDescriptor, registry, pollingGroupProvider, serviceProvider, userInteraction);
            Y.PropertyChanged += ValueSourceViewModel_PropertyChanged;

            Initialize();
        }

        public override void Dispose()
        {
            base.Dispose();
            X.PropertyChanged -= ValueSourceViewModel_PropertyChanged;
            Y.PropertyChanged -= ValueSourceViewModel_PropertyChanged;

            X.Dispose();
            Y.Dispose();
        }

        public DoubleValueSourceViewModel X { get; }

        public DoubleValueSourceViewModel Y { get; }
        /// <summary>
        /// Combines both coordinates' flags and reports the single most severe one in a fixed
        /// order. For example, X ReadRestricted and Y MissingParameter give MissingParameter,
        /// because it is tested first. The result is None when neither source sets any of the six
        /// tested flags.
        /// </summary>
        public ParameterStatus Status
        {
            get
            {
                ParameterStatus mask = X.Status | Y.Status;
                if (mask.HasFlag(ParameterStatus.Disconnected))
                {
                    return ParameterStatus.Disconnected;
                }
                if (mask.HasFlag(ParameterStatus.MissingParameter))
                {
                    return ParameterStatus.MissingParameter;
                }
                if (mask.HasFlag(ParameterStatus.NotCompatible))
                {
                    return ParameterStatus.NotCompatible;
                }
                if (mask.HasFlag(ParameterStatus.ValueUnavailable))
                {
                    return ParameterStatus.ValueUnavailable;
                }
                if (mask.HasFlag(ParameterStatus.ReadRestricted))
                {
                    return ParameterStatus.ReadRestricted;
                }
                if (mask.HasFlag(ParameterStatus.WriteRestricted))
                {
                    return ParameterStatus.WriteRestricted;
                }
                return ParameterStatus.None;
            }
        }

        /// <summary>
        /// False as soon as either coordinate is NaN, so a point with only X known counts as
        /// unvalued.
        /// </summary>
        public bool IsValued => !Double.IsNaN(X.Value) && !Double.IsNaN(Y.Value);

        public event Action ValueChanged;

        /// <summary>
        /// The match uses the == operator on DataPoint, which means reference identity unless
        /// DataPoint overloads it.
        /// </summary>
        public bool IsViewModelFor(DataPoint dataPoint)
        {
            return _dataPoint == dataPoint;
        }

        /// <summary>
        /// Registers only the two value sources with the registry, not this object itself.
        /// </summary>
        public override void Register(ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
        {
            X.Register(registry, pollingGroupProvider);
            Y.Register(registry, pollingGroupProvider);
        }

        /// <summary>
        /// The data point takes no action of its own here; parameter values reach it only through X
        /// and Y.
        /// </summary>
        public override void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroupProvider pollingGroup)
        {
            
        }

        public override void ParametersUnavailable(IParameterPollingGroupProvider pollingGroup)
        {
            
        }

        public override void SecurityLevelChanged(IParameterPollingGroupProvider pollingGroup)
        {
            
        }

        /// <summary>
        /// The two checks are independent, so one notification can raise both the Status change and
        /// ValueChanged.
        /// </summary>
        private void ValueSourceViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals(nameof(DoubleValueSourceViewModel.Status)))
            {
                SignalPropertyChanged(nameof(Status));
            }

            if (e.PropertyName.Equals(nameof(DoubleValueSourceViewModel.Value)))
            {
                ValueChanged?.Invoke();
            }
        }
    }
}

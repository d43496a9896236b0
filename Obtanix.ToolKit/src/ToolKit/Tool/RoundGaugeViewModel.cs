/*
 * Presents a round gauge descriptor for display. The needle value comes from the bound parameter
 * times the descriptor's multiplier, while the minimum, the maximum and each reference line get
 * their own value-source view models. Every change that affects drawing passes through
 * SignalGaugeChanged, which raises PropertyChanged for the named property and then GaugeChanged.
 * The constructor subscribes to the two scale view models, to each reference line view model and
 * to the descriptor's reference-line collection. Dispose removes those subscriptions and disposes
 * the child view models before calling the base.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Gradients;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// View model of a round gauge: the parameter's value (times the gauge's multiplier) on a
    /// scale from the gauge's minimum to its maximum (each a constant or another parameter), with
    /// its reference lines, the value as text in the number format and the gauge's colours.
    /// </summary>
    public class RoundGaugeViewModel : SingleParameterComponentViewModel
    {
        private readonly RoundGaugePanelDescriptor _descriptor;
        private readonly IUserInteraction _userInteraction;
        /// <summary>
        /// Holds one view model per reference line of the descriptor.
        /// DescriptorReferenceLinesChanged keeps it in step, and each view model is subscribed to
        /// ScalePropertyChanged.
        /// </summary>
        private readonly ObservableCollection<ReferenceLineViewModel> _referenceLines = new ObservableCollection<ReferenceLineViewModel>();

        public RoundGaugeViewModel(RoundGaugePanelDescriptor descriptor, ParameterDocumentUserRegistry registry,
            ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IServiceProvider serviceProvider,
            IUserInteraction userInteraction)
            : base(descriptor, registry, pollingGroupProvider, serviceProvider, userInteraction)
        {
            _descriptor = descriptor;
            _userInteraction = userInteraction;
            MinimumValueViewModel = new DoubleValueSourceViewModel(descriptor.MinimumValue, registry, pollingGroupProvider, serviceProvider, userInteraction);
            MaximumValueViewModel = new DoubleValueSourceViewModel(descriptor.MaximumValue, registry, pollingGroupProvider, serviceProvider, userInteraction);
            MinimumValueViewModel.PropertyChanged += ScalePropertyChanged;
            MaximumValueViewModel.PropertyChanged += ScalePropertyChanged;
            // The view models for existing lines are built before the collection subscription is
            // made. Initialize runs last, after every child view model exists.
            foreach (var referenceLine in descriptor.ReferenceLines)
            {
                AddReferenceLine(referenceLine);
            }
            descriptor.ReferenceLines.CollectionChanged += DescriptorReferenceLinesChanged;
            Initialize();
        }

        /// <summary>
        /// Raised when anything the gauge is drawn from has changed.
        /// </summary>
        public event Action GaugeChanged;

        public LocalizedString Identifier => _descriptor.Identifier;

        public LocalizedString Units => _descriptor.Units;

        /// <summary>
        /// Null unless the descriptor's highlighted property is the identifier; in that case the
        /// view gets the search matches to mark.
        /// </summary>
        public MatchCollection HighlightedIdentifierText =>
            _descriptor.HighlightedProperty?.PropertyName == nameof(Identifier) ? _descriptor.HighlightedProperty.MatchingTextValues : null;

        public DoubleValueSourceViewModel MinimumValueViewModel { get; }

        public DoubleValueSourceViewModel MaximumValueViewModel { get; }

        public double MinimumValue => MinimumValueViewModel.Value;

        public double MaximumValue => MaximumValueViewModel.Value;

        /// <summary>
        /// True while the parameter has a value the needle points at.
        /// </summary>
        public bool IsValued => Parameter != null && Parameter.IsValued && !double.IsNaN(Value);

        /// <summary>
        /// The value the needle points at: the parameter's value times the multiplier; NaN while
        /// there is none.
        /// </summary>
        public double Value
        {
            get
            {
                var basicParameter = Parameter as IBasicParameter;
                // Returns NaN rather than throwing when the parameter is not an IBasicParameter,
                // has no value yet, has no text, or has text that is not numeric.
                if (basicParameter == null || !basicParameter.IsValued || basicParameter.TextValue == null || !basicParameter.TextValue.IsNumeric)
                {
                    return double.NaN;
                }
                // For a text value of 12.5 and a multiplier of 2, the needle points at 25.
                return basicParameter.TextValue.AsDouble() * _descriptor.Multiplier;
            }
        }

        public SerializableColor SweepColor => _descriptor.SweepColor;

        public SerializableColor NeedleColor => _descriptor.NeedleColor;

        public SerializableColor ForegroundColor => _descriptor.ForegroundColor;

        public SerializableGradient FaceFill => _descriptor.FaceFill;

        public bool ShowBorder => _descriptor.ShowBorder;

        public NumberFormat NumberFormat => _descriptor.NumberFormat;

        public IEnumerable<ReferenceLineViewModel> ReferenceLines => _referenceLines;

        /// <summary>
        /// The gauge never writes its parameter.
        /// </summary>
        public override bool ReadOnly => true;

        public void AddToTrend()
        {
            AddToTrend(Identifier, Units, _descriptor.Enumeration, _descriptor.NumberFormat);
        }

        public override void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }
            // Unsubscribing here stops later changes to the descriptor's lines from reaching this
            // view model.
            _descriptor.ReferenceLines.CollectionChanged -= DescriptorReferenceLinesChanged;
            foreach (var referenceLine in _referenceLines)
            {
                referenceLine.PropertyChanged -= ScalePropertyChanged;
                referenceLine.Dispose();
            }
            _referenceLines.Clear();
            MinimumValueViewModel.PropertyChanged -= ScalePropertyChanged;
            MaximumValueViewModel.PropertyChanged -= ScalePropertyChanged;
            MinimumValueViewModel.Dispose();
            MaximumValueViewModel.Dispose();
            base.Dispose();
        }

        protected override bool ParameterIsCompatible(IBasicOrArrayParameter parameter)
        {
            // Only parameters with a numeric data type can be bound, since Value needs a number.
            return parameter.Descriptor.DataTypeDescriptor is INumericDescriptor;
        }

        /// <summary>
        /// The value as text: its enumeration name, else the value times the multiplier in the
        /// number format.
        /// </summary>
        protected override string ValueAsString(IBasicOrArrayParameter parameter)
        {
            var basicParameter = parameter as IBasicParameter;
            if (basicParameter == null || !basicParameter.IsValued)
            {
                return null;
            }
            var enumeration = _descriptor.Enumeration;
            // An enumeration other than the null one takes precedence over the number. If the
            // parameter's text maps to an element, that element's text is shown and the multiplier
            // is not applied.
            if (enumeration != null && !Equals(enumeration, LocalizedEnumeration.NullLocalizedEnumeration)
                && enumeration.GetDisplayValue(basicParameter.TextValue?.AsString()) is LocalizedEnumeration.Element element)
            {
                return element.ToString();
            }
            double value = Value;
            // When the text is not numeric, Value is NaN and the parameter's own string in the
            // current culture is used. Otherwise the scaled value is formatted in the current
            // culture with the string the number format gives.
            return double.IsNaN(value) ? basicParameter.ValueAsString(null, CultureInfo.CurrentCulture)
                : value.ToString(_descriptor.NumberFormat.ToString(), CultureInfo.CurrentCulture);
        }

        protected override void SetValue(IBasicOrArrayParameter parameter)
        {
            base.SetValue(parameter);
            // The base handles the new parameter value; the gauge then signals Value so the needle
            // is redrawn.
            SignalGaugeChanged(nameof(Value));
        }

        protected override void ParameterUnassigned()
        {
            // Losing the parameter also signals Value, so the needle is redrawn.
            SignalGaugeChanged(nameof(Value));
        }

        protected override HelpInformationDescriptorViewModel CreateHelpInformationViewModel()
        {
            // The lambda fetches the help text each time it is needed. This way it follows a
            // switch between the SID description and the descriptor's own text.
            return _descriptor.HelpInformation == null
                ? null
                : new HelpInformationDescriptorViewModel(_descriptor.HelpInformation, ServiceProvider,
                    () => _descriptor.HelpInformation.UseSidDescription
                        ? _descriptor.HelpInformation.GetSidDescription(Parameter?.Descriptor?.Description)
                        : _descriptor.HelpInformation.Description);
        }

        protected override void DescriptorPropertyChanged(PropertyChangedEventArgs e)
        {
            base.DescriptorPropertyChanged(e);
            switch (e.PropertyName)
            {
                case nameof(RoundGaugePanelDescriptor.HighlightedProperty):
                    SignalPropertyChanged(nameof(HighlightedIdentifierText));
                    break;
                // A change to the multiplier or the number format affects both the text and the
                // needle. So the text is rebuilt from the current parameter and Value is
                // signalled.
                case nameof(RoundGaugePanelDescriptor.Multiplier):
                case nameof(RoundGaugePanelDescriptor.NumberFormat):
                    SetValue(ValueAsString(Parameter));
                    SignalGaugeChanged(nameof(Value));
                    break;
                default:
                    // Any other descriptor property is passed on under its own name.
                    SignalGaugeChanged(e.PropertyName);
                    break;
            }
        }

        private void AddReferenceLine(ReferenceLine.ReferenceLine referenceLine)
        {
            var viewModel = new ReferenceLineViewModel(referenceLine, Registry, PollingGroupProvider, ServiceProvider, _userInteraction);
            // This subscription lets a change to a line's value or colour redraw the gauge.
            viewModel.PropertyChanged += ScalePropertyChanged;
            _referenceLines.Add(viewModel);
        }

        private void DescriptorReferenceLinesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Reconciles the same way whatever the event's action. First, view models whose line
            // has left the descriptor are unsubscribed, disposed and removed; then each line
            // without a view model gets one. Each query is copied with ToList because the loop
            // changes the collection it reads.
            foreach (var referenceLine in _referenceLines.Where(viewModel => !_descriptor.ReferenceLines.Contains(viewModel.ReferenceLine)).ToList())
            {
                referenceLine.PropertyChanged -= ScalePropertyChanged;
                referenceLine.Dispose();
                _referenceLines.Remove(referenceLine);
            }
            foreach (var referenceLine in _descriptor.ReferenceLines.Where(line => _referenceLines.All(viewModel => viewModel.ReferenceLine != line)).ToList())
            {
                AddReferenceLine(referenceLine);
            }
            SignalGaugeChanged(nameof(ReferenceLines));
        }

        private void ScalePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Value and Color changes matter. The sender decides the name: the minimum or
            // maximum view model gives MinimumValue or MaximumValue, and any other sender gives
            // ReferenceLines.
            if (e.PropertyName == nameof(DoubleValueSourceViewModel.Value) || e.PropertyName == nameof(ReferenceLineViewModel.Color))
            {
                SignalGaugeChanged(sender == MinimumValueViewModel ? nameof(MinimumValue) : sender == MaximumValueViewModel ? nameof(MaximumValue) : nameof(ReferenceLines));
            }
        }

        private void SignalGaugeChanged(string propertyName)
        {
            // For every change, PropertyChanged is raised before GaugeChanged.
            SignalPropertyChanged(propertyName);
            GaugeChanged?.Invoke();
        }
    }
}

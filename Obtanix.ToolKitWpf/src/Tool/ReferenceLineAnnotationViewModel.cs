/*
 * Adapts a ReferenceLine to the shared line-annotation base: the line also serves as the base's
 * value source, while its color and label feed the abstract Color and Label members. Changes to
 * either of those raise property-changed for bindings and then invoke the refresh callback given
 * to the constructor. The constructor subscribes to the line before calling Initialize, and
 * Dispose removes that subscription after the base cleanup.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;
using Obtanix.DataAccess;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.ReferenceLine;

namespace Obtanix.ToolKitWpf.Tool
{
    internal class ReferenceLineAnnotationViewModel : BaseLineAnnotationViewModel 
    {
        #region Fields
        private readonly ReferenceLine _referenceLine;
        #endregion

        #region Constructors
        public ReferenceLineAnnotationViewModel(ReferenceLine referenceLine, BarChartDescriptor barChartDescriptor, Action refreshRequested,
            ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider,
            IServiceProvider serviceProvider, IUserInteraction userInteraction) : 
            base (referenceLine, barChartDescriptor, refreshRequested, registry, pollingGroupProvider, serviceProvider, userInteraction)
        {
            _referenceLine = referenceLine;
            _referenceLine.PropertyChanged += _referenceLine_PropertyChanged;

            // The base constructor does not call Initialize, so without this call a
            // parameter-sourced line would never register for its parameter value; any other
            // source instead clears the parameter and unregisters.
            Initialize();
        }

        public override void Dispose()
        {
            base.Dispose();

            _referenceLine.PropertyChanged -= _referenceLine_PropertyChanged;
        }
        #endregion

        #region Overrides
        public override Color Color
        {
            get 
            {
                // Read from the line on each get, so after a ReferenceLineColor change the
                // notification below yields the new color.
                return Color.FromArgb( _referenceLine.ReferenceLineColor.A, _referenceLine.ReferenceLineColor.R,
                    _referenceLine.ReferenceLineColor.G, _referenceLine.ReferenceLineColor.B );
            }
        }

        public override string Label
        {
            get { return _referenceLine.Label.ToString(); }
        }
        #endregion

        #region private methods
        /// <summary>
        /// Event handler called when a the Reference Line property is changed.
        /// </summary>
        /// <param name="sender">ReferenceLine</param>
        /// <param name="e">PropertyChangedEventArgs</param>
        private void _referenceLine_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            //if the property is for ReferenceLineColor, update the value and the refresh
            if (e.PropertyName == nameof(ReferenceLine.ReferenceLineColor))
            {
                // Both the binding notification and the refresh callback run, so the view and the
                // owner of the callback each learn of the change.
                SignalPropertyChanged(nameof(Color));
                SignalRefreshRequested();
                return;
            }

            if (e.PropertyName == nameof(ReferenceLine.Label))
            {
                SignalPropertyChanged(nameof(Label));
                SignalRefreshRequested();
            }
        }
        #endregion
        
    }
}

/*
 * Adds the UseSidDescription flag to the base help editor, which already handles the text and link
 * for Sid-kind help descriptors. The class keeps its own typed reference to a descriptor: the
 * first Sid descriptor among the merged values, the single property value, or the descriptor
 * passed in. When the property model is merged, the flag getter reads the flag across every
 * selected value and the setter writes it into each Sid descriptor. Otherwise both fall back to
 * the kept descriptor. Every change is announced through the base class's SignalPropertyChanged.
 */
namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    using System.ComponentModel;
    using System.Linq;
    using ActiproSoftware.Windows.Controls.Grids.PropertyData;
    using Obtanix.ToolKit.Tool;

    public class SidHelpInformationDescriptorEditorViewModel : HelpInformationDescriptorEditorViewModel
    {
        private readonly SidHelpInformationDescriptor _descriptor;

        public SidHelpInformationDescriptorEditorViewModel(IPropertyModel propertyModel) : base(propertyModel)
        {
            // With a merged model, this takes the first value that is a
            // SidHelpInformationDescriptor, or null when there is none. Otherwise the single value
            // must be a SidHelpInformationDescriptor, or the cast throws.
            _descriptor = propertyModel is MergedPropertyModel
                              ? 
                              (SidHelpInformationDescriptor)((MergedPropertyModel)propertyModel).Values.FirstOrDefault(value => value is SidHelpInformationDescriptor)
                              :
                              (SidHelpInformationDescriptor)propertyModel.Value;               
        }

        public SidHelpInformationDescriptorEditorViewModel(SidHelpInformationDescriptor descriptor) : base(descriptor)
        {
            _descriptor = descriptor;
        }

        /// <summary>
        /// Returns true for every instance, so this kind of help always offers the flag.
        /// </summary>
        public override bool ShowUseSidDescription
        {
            get
            {
                return true;
            }
        }

        public override bool UseSidDescription
        {
            get
            {
                if (PropertyModel != null)
                {
                    var mergedPropertyModel = PropertyModel as MergedPropertyModel;
                    
                    if (mergedPropertyModel != null)
                    {
                        // A mixed selection reads as false. For example, one Sid descriptor
                        // selected with one other descriptor gives false, whatever the Sid one
                        // holds.
                        if(!mergedPropertyModel.Values.All(descriptor => descriptor is SidHelpInformationDescriptor))
                        {
                            return false;
                        }

                        // Binds one property model to each descriptor's UseSidDescription through
                        // TypeDescriptor, merges them, and reads the merged Value. Any Value that
                        // is not a bool, null included, yields false.
                        return (new MergedPropertyModel(
                            mergedPropertyModel.Values
                                               .Select(descriptor => (IPropertyModel)new PropertyDescriptorPropertyModel(descriptor, TypeDescriptor.GetProperties(descriptor)["UseSidDescription"]))
                                               .ToList()).Value as bool?) ?? false;
                    }
                }

                // Reached when PropertyModel is null (a descriptor edited directly) or when the
                // model is not merged.
                return _descriptor.UseSidDescription;
            }
            set
            {
                if (PropertyModel != null)
                {
                    var mergedPropertyModel = PropertyModel as MergedPropertyModel;
                    
                    if (mergedPropertyModel != null)
                    {
                        // Values that are not Sid descriptors are skipped, so only the Sid
                        // descriptors in the selection change.
                        foreach (var descriptor in mergedPropertyModel.Values)
                        {
                            var sidHelpInformationDescriptor = descriptor as SidHelpInformationDescriptor;

                            if (sidHelpInformationDescriptor != null)
                            {
                                sidHelpInformationDescriptor.UseSidDescription = value;
                            }
                        }
                        
                        // Sends one notification after all the writes. The return keeps the
                        // single-descriptor path from also running.
                        SignalPropertyChanged("UseSidDescription");
                        return;
                    }
                }

                _descriptor.UseSidDescription = value;
                SignalPropertyChanged("UseSidDescription");
            }
        }
    }
}

/*
 * Adapts the shared value source editor to a property grid model whose value is a
 * DoubleValueSourceDescriptor, given either as one model or as a MergedPropertyModel over several
 * selected descriptors. Each member checks for a merged model on every access: with one descriptor
 * it reads and writes that descriptor directly, and with several it builds a temporary
 * MergedPropertyModel over each descriptor's property of the same name to read the combined value,
 * then writes a new value into every descriptor. Setters raise change notifications for the
 * property itself and for the dependent mapping properties. Mapping features are turned off while
 * several descriptors are edited at once.
 */
namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    using System.Linq;
    using ActiproSoftware.Windows.Controls.Grids.PropertyData;
    using Obtanix.ToolKit.Tool;
    using Obtanix.Sid.Descriptors;
    using Obtanix.DataAccess;

    /// <summary>The model for a value source descriptor property editor.</summary>
    public class PropertyModelValueSourceDescriptorEditorViewModel : ValueSourceDescriptorEditorViewModel
    {
        /// <summary>Creates a new instance of the PropertyModelValueSourceDescriptorEditorViewModel class.</summary>
        /// <param name="propertyModel">The property model.</param>
        public PropertyModelValueSourceDescriptorEditorViewModel(IPropertyModel propertyModel)
            : base( propertyModel is MergedPropertyModel ? (DoubleValueSourceDescriptor)((System.Collections.Generic.IList<object>)((CachedPropertyModelBase)((MergedPropertyModel)propertyModel)).Values)[ 0 ] : (DoubleValueSourceDescriptor)propertyModel.Value, 
                    new FilteredParameterDescriptorEditorViewModel( GetParameterNamePropertyModel( propertyModel ) ) )
        {
            // For a merged model the base receives the first descriptor; PropertyModel must be set
            // before InitializeSelectedIndex, since every overridden member here reads
            // PropertyModel.
            this.PropertyModel = propertyModel;
            this.InitializeSelectedIndex();
        }

        /// <summary>Gets the property model being edited.</summary>
        public override IPropertyModel PropertyModel { get; }

        /// <summary>Gets or sets the value source.</summary>
        public ValueSource? ValueSource
        {
            get
            {
                MergedPropertyModel pm = this.PropertyModel as MergedPropertyModel;

                if (pm != null)
                {
                    // Builds a throwaway merged model over each descriptor's Source property; its
                    // Value is converted with as, so a merged Value that is not a ValueSource,
                    // such as when the sources differ, gives null.
                    return new MergedPropertyModel( 
                        ( ( System.Collections.Generic.IList<object> )((CachedPropertyModelBase)pm).Values ).Select<object, IPropertyModel>( descriptor => new PropertyDescriptorPropertyModel( descriptor, System.ComponentModel.TypeDescriptor.GetProperties( descriptor )[ "Source" ] ) ).ToList() ).Value as ValueSource?;
                }

                return ( (DoubleValueSourceDescriptor)this.PropertyModel.Value ).Source;
            }

            set
            {
                MergedPropertyModel pm = this.PropertyModel as MergedPropertyModel;

                if (pm != null)
                {
                    // The value must be non-null, because casting a null ValueSource? to
                    // ValueSource throws InvalidOperationException; the new source is written into
                    // every selected descriptor.
                    foreach (var val in pm.Values)
                    {
                        ( (DoubleValueSourceDescriptor)val ).Source = (ValueSource)value;
                    }
                }
                else
                {
                    ( (DoubleValueSourceDescriptor)this.PropertyModel.Value ).Source = (ValueSource)value;
                }

                // UsesMappings and AddingMappingsAllowed read the same descriptor, so bound
                // controls are told to read them again as well.
                this.SignalPropertyChanged( "ValueSource" );
                this.SignalPropertyChanged( "UsesMappings" );
                this.SignalPropertyChanged( "AddingMappingsAllowed" );
            }
        }

        public double ConstantValue
        {
            get
            {
                MergedPropertyModel pm = this.PropertyModel as MergedPropertyModel;

                if (pm != null)
                {
                    // When the merged Value is not a double (the descriptors differ), the first
                    // descriptor's value is shown, as in the constructor.
                    object merged = new MergedPropertyModel( ( ( System.Collections.Generic.IList<object> )pm.Values ).Select<object, IPropertyModel>( descriptor => new PropertyDescriptorPropertyModel( descriptor, System.ComponentModel.TypeDescriptor.GetProperties( descriptor )[ "ConstantValue" ] ) ).ToList() ).Value;
                    return merged is double ? (double)merged : ( (DoubleValueSourceDescriptor)( (System.Collections.Generic.IList<object>)pm.Values )[ 0 ] ).ConstantValue;
                }

                return ( (DoubleValueSourceDescriptor)this.PropertyModel.Value ).ConstantValue;
            }

            set
            {
                MergedPropertyModel pm = this.PropertyModel as MergedPropertyModel;

                if (pm != null)
                {
                    foreach (var val in pm.Values)
                    {
                        ( (DoubleValueSourceDescriptor)val ).ConstantValue = value;
                    }
                }
                else
                {
                    ( (DoubleValueSourceDescriptor)this.PropertyModel.Value ).ConstantValue = value;
                }

                this.SignalPropertyChanged( "ConstantValue" );
            }
        }

        public ParameterName ParameterName
        {
            get
            {
                MergedPropertyModel pm = this.PropertyModel as MergedPropertyModel;

                if (pm != null)
                {
                    // The merged Value is cast straight to ParameterName, with no fallback to the
                    // first descriptor as ConstantValue has.
                    return (ParameterName)new MergedPropertyModel( (System.Collections.Generic.IList<IPropertyModel>)
                                                                    ( (System.Collections.Generic.IList<object>)pm.Values ).Select<object, IPropertyModel>( descriptor => new PropertyDescriptorPropertyModel( descriptor, 
                                                                    System.ComponentModel.TypeDescriptor.GetProperties( descriptor )[ "ParameterName" ] ) ).ToList() ).Value;
                }

                return ( (DoubleValueSourceDescriptor)this.PropertyModel.Value ).ParameterName;
            }

            set
            {
                MergedPropertyModel pm = this.PropertyModel as MergedPropertyModel;

                if (pm != null)
                {
                    foreach (var val in pm.Values)
                    {
                        ( (DoubleValueSourceDescriptor)val ).ParameterName = value;
                    }
                }
                else
                {
                    ( (DoubleValueSourceDescriptor)this.PropertyModel.Value ).ParameterName = value;
                }

                // This setter also announces ValueMappings, which the ValueSource setter does not.
                this.SignalPropertyChanged( "ParameterName" );
                this.SignalPropertyChanged( "UsesMappings" );
                this.SignalPropertyChanged( "AddingMappingsAllowed" );
                this.SignalPropertyChanged( "ValueMappings" );
            }
        }

        /// <summary>
        /// Follows the same merged read and per-descriptor write as ParameterName, including the
        /// same four notifications.
        /// </summary>
        public override DeviceName DeviceName
        {
            get
            {
                MergedPropertyModel pm = this.PropertyModel as MergedPropertyModel;

                if (pm != null)
                {
                    return (DeviceName)new MergedPropertyModel( (System.Collections.Generic.IList<IPropertyModel>)( (System.Collections.Generic.IList<object>)pm.Values ).Select<object, IPropertyModel>( descriptor => new PropertyDescriptorPropertyModel( descriptor, 
                              System.ComponentModel.TypeDescriptor.GetProperties( descriptor )[ "DeviceName" ] ) ).ToList() ).Value;
                }

                return ( (DoubleValueSourceDescriptor)this.PropertyModel.Value ).DeviceName;
            }

            set
            {
                MergedPropertyModel pm = this.PropertyModel as MergedPropertyModel;

                if (pm != null)
                {
                    foreach (var val in pm.Values)
                    {
                        ( (DoubleValueSourceDescriptor)val ).DeviceName = value;
                    }
                }
                else
                {
                    ( (DoubleValueSourceDescriptor)this.PropertyModel.Value ).DeviceName = value;
                }

                this.SignalPropertyChanged( "DeviceName" );
                this.SignalPropertyChanged( "UsesMappings" );
                this.SignalPropertyChanged( "AddingMappingsAllowed" );
                this.SignalPropertyChanged( "ValueMappings" );
            }
        }

        public bool UpdateContinuously
        {
            get
            {
                MergedPropertyModel pm = this.PropertyModel as MergedPropertyModel;

                if (pm != null)
                {
                    // When the merged Value is not a bool, as gives null and the getter reports
                    // false; for example, one descriptor set to true and another to false shows
                    // false.
                    return ( new MergedPropertyModel( ( (System.Collections.Generic.IList<object>)pm.Values ).Select<object, IPropertyModel>( descriptor => new PropertyDescriptorPropertyModel( descriptor, 
                                System.ComponentModel.TypeDescriptor.GetProperties( descriptor )[ "UpdateContinuously" ] ) ).ToList() ).Value as bool? ) ?? false;
                }

                return ( (DoubleValueSourceDescriptor)this.PropertyModel.Value ).UpdateContinuously;
            }

            set
            {
                MergedPropertyModel pm = this.PropertyModel as MergedPropertyModel;

                if (pm != null)
                {
                    foreach (var val in pm.Values)
                    {
                        ( (DoubleValueSourceDescriptor)val ).UpdateContinuously = value;
                    }
                }
                else
                {
                    ( (DoubleValueSourceDescriptor)this.PropertyModel.Value ).UpdateContinuously = value;
                }

                this.SignalPropertyChanged( "UpdateContinuously" );
            }
        }

        public Priority UpdatePriority
        {
            get
            {
                MergedPropertyModel pm = this.PropertyModel as MergedPropertyModel;

                if (pm != null)
                {
                    // Cast directly like ParameterName, without a fallback for mixed priorities.
                    return (Priority)new MergedPropertyModel( ( (System.Collections.Generic.IList<object>)pm.Values ).Select<object, IPropertyModel>( descriptor => new PropertyDescriptorPropertyModel( descriptor, 
                            System.ComponentModel.TypeDescriptor.GetProperties( descriptor )[ "UpdatePriority" ] ) ).ToList() ).Value;
                }

                return ( (DoubleValueSourceDescriptor)this.PropertyModel.Value ).UpdatePriority;
            }

            set
            {
                MergedPropertyModel pm = this.PropertyModel as MergedPropertyModel;

                if (pm != null)
                {
                    foreach (var val in pm.Values)
                    {
                        ( (DoubleValueSourceDescriptor)val ).UpdatePriority = value;
                    }
                }
                else
                {
                    ( (DoubleValueSourceDescriptor)this.PropertyModel.Value ).UpdatePriority = value;
                }

                this.SignalPropertyChanged( "UpdatePriority" );
            }
        }

        public override ValueMappingCollection<string, DoubleValueSourceDescriptor> ValueMappings
        {
            get
            {
                MergedPropertyModel pm = this.PropertyModel as MergedPropertyModel;

                if (pm != null)
                {
                    // No collection is offered for several descriptors; null is returned rather
                    // than the first descriptor's mappings.
                    return null;
                }

                return ( (DoubleValueSourceDescriptor)this.PropertyModel.Value ).ValueMappings;
            }
        }

        public override bool UsesMappings
        {
            get
            {
                MergedPropertyModel pm = this.PropertyModel as MergedPropertyModel;

                if (pm != null)
                {
                    // Reports false for several descriptors even if every one uses mappings, while
                    // the setter below still writes to all of them.
                    return false;
                }

                return ( (DoubleValueSourceDescriptor)this.PropertyModel.Value ).UsesMappings;
            }

            set
            {
                MergedPropertyModel pm = this.PropertyModel as MergedPropertyModel;

                if (pm != null)
                {
                    foreach (var val in pm.Values)
                    {
                        ( (DoubleValueSourceDescriptor)val ).UsesMappings = value;
                    }
                }
                else
                {
                    ( (DoubleValueSourceDescriptor)this.PropertyModel.Value ).UsesMappings = value;
                }

                // InitializeSelectedIndex runs before the notifications, so listeners that react
                // to them see the index already matching the new UsesMappings value.
                this.InitializeSelectedIndex();
                this.SignalPropertyChanged( "UsesMappings" );
                this.SignalPropertyChanged( "AddingMappingsAllowed" );
                this.SignalPropertyChanged( "ValueMappings" );
            }
        }

        public override bool AddingMappingsAllowed
        {
            get
            {
                MergedPropertyModel pm = this.PropertyModel as MergedPropertyModel;

                if (pm != null)
                {
                    // Adding is refused for several descriptors, in line with UsesMappings and
                    // ValueMappings.
                    return false;
                }

                return ( (DoubleValueSourceDescriptor)this.PropertyModel.Value ).AddingMappingsAllowed;
            }
        }

        /// <summary>
        /// Static because it is called in the base constructor arguments, where this instance
        /// cannot yet be used; it yields a model of the ParameterName property for the parameter
        /// name editor.
        /// </summary>
        private static IPropertyModel GetParameterNamePropertyModel(IPropertyModel propertyModel)
        {
            MergedPropertyModel pm = propertyModel as MergedPropertyModel;

            if (pm != null)
            {
                // Each descriptor's ParameterName property is looked up by name through
                // TypeDescriptor, and the PropertyDescriptorCollection indexer returns null for a
                // name it does not contain.
                return new MergedPropertyModel( ( (System.Collections.Generic.IList<object>)pm.Values ).Select<object, IPropertyModel>( descriptor => new PropertyDescriptorPropertyModel( descriptor, System.ComponentModel.TypeDescriptor.GetProperties( descriptor )[ "ParameterName" ] ) ).ToList() );
            }

            return new PropertyDescriptorPropertyModel( propertyModel.Value, System.ComponentModel.TypeDescriptor.GetProperties( propertyModel.Value )[ "ParameterName" ] );
        }
    }
}

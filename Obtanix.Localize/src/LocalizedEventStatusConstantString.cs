/*
 * Keeps, for each event of an event-status descriptor, a LocalizedString built from one constant
 * attribute's value, keyed by event identifier, and returns localized text per event.
 * AssignLocalizationIndices asks LocalizationProvider for an index for each event's default text,
 * and ClearLocalizationIndicies drops the indices. Both replace the dictionary entries with new
 * LocalizedString objects and then raise Changed. AddLocalizationIndicesTo collects the non-empty
 * indices into a string collection, the kind of input LocalizationProvider.CreateLocalizations
 * takes. A TypeConverter gives a property editor one read-only descriptor per distinct constant
 * string, showing that string's index.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;
using Newtonsoft.Json;

namespace Obtanix.Localize
{
    [ Serializable , TypeConverter( typeof( LocalizedEventStatusConstantStringConverter ) ) , JsonObject( MemberSerialization.OptIn ) ]
    public class LocalizedEventStatusConstantString : ISerializable
    {
        /// <summary>
        /// Keyed by event identifier. Each value carries the attribute's default text and, once
        /// indices are assigned, a localization index.
        /// </summary>
        [ JsonProperty( PropertyName = "ConstLocalizedStrings" ) ]
        private Dictionary< int , LocalizedString > _constLocalizedStrings;

        [ JsonProperty( PropertyName = "Descriptor" ) ]
        private EventStatusDescriptor _descriptor;

        public event Action< LocalizedEventStatusConstantString > Changed;

        /// <summary>
        /// The attribute argument selects which constant attribute of each event supplies the text.
        /// Only the dictionary keeps a reference to it.
        /// </summary>
        public LocalizedEventStatusConstantString(
            EventStatusDescriptor descriptor , EventStatusDescriptor.AttributeDescriptor attribute )
        {
            _descriptor = descriptor;
            _constLocalizedStrings = new Dictionary< int , LocalizedString >();
            foreach( EventStatusDescriptor.EventDescriptor eventDescriptor in descriptor.Events )
            {
                TextValue value = descriptor.ConstantAttributeValue( eventDescriptor.Identifier , attribute );
                // Dictionary.Add throws ArgumentException if two events share an identifier.
                // Construction therefore needs unique identifiers in descriptor.Events.
                _constLocalizedStrings.Add( eventDescriptor.Identifier , new LocalizedString( value.AsString() ) );
            }
        }

        /// <summary>
        /// Backs DeepClone. It builds a new dictionary with a new LocalizedString per entry from
        /// the copy's value, so swapping entries in one instance leaves the other's dictionary
        /// untouched. The descriptor reference is shared.
        /// </summary>
        private LocalizedEventStatusConstantString( LocalizedEventStatusConstantString copy )
        {
            _constLocalizedStrings = new Dictionary< int , LocalizedString >();
            foreach( KeyValuePair< int , LocalizedString > pair in copy._constLocalizedStrings )
            { _constLocalizedStrings.Add( pair.Key , new LocalizedString( pair.Value ) ); }
            _descriptor = copy._descriptor;
        }

        /// <summary>
        /// Leaves both fields null for Json.NET to fill from the opted-in properties. Members that
        /// use the dictionary need it populated first.
        /// </summary>
        [ JsonConstructor ] public LocalizedEventStatusConstantString() {}

        protected LocalizedEventStatusConstantString( SerializationInfo info , StreamingContext context )
        {
            _constLocalizedStrings = info.Get< Dictionary< int , LocalizedString > >( "_constLocalizedStrings" );
            _descriptor = info.Get< EventStatusDescriptor >( "_descriptor" );
        }

        public void GetObjectData( SerializationInfo info , StreamingContext context )
        {
            info.AddValue( "_constLocalizedStrings" , _constLocalizedStrings );
            info.AddValue( "_descriptor" , _descriptor );
        }

        /// <summary> Gets the general descriptor </summary>
        public EventStatusDescriptor Descriptor => _descriptor;

        /// <summary>
        /// Gets the localized text used for a particular event identifier, this text is based on the ConstantString attribute
        /// </summary>
        public TextValue GetLocalizedText( int eventId , TextValue defaultValue )
        {
            // If the event has no entry, the caller's defaultValue is returned as given. Otherwise
            // the entry's ToString text is wrapped in a new TextValue.
            return !_constLocalizedStrings.ContainsKey( eventId )
                ? defaultValue
                : new TextValue( _constLocalizedStrings[ eventId ].ToString() );
        }

        public LocalizedEventStatusConstantString DeepClone() { return new LocalizedEventStatusConstantString( this ); }

        /// <summary>
        /// Adds localization indicies to a list of localization indices.
        /// </summary>
        public void AddLocalizationIndicesTo( ICollection< string > indices )
        {
            foreach( LocalizedString constString in _constLocalizedStrings.Values )
            { AddLocalizationIndex( indices , constString.LocalizationIndex ); }
        }

        /// <summary>
        /// Adds an index if it is not null or empty
        /// </summary>
        private static void AddLocalizationIndex( ICollection< string > indices , string index )
        {
            if( !string.IsNullOrEmpty( index ) )
            { indices.Add( index ); }
        }

        /// <summary>
        /// Requests that new localization indices be assigned to each item in use by this localized enumeration
        /// </summary>
        public void AssignLocalizationIndices()
        {
            // The descriptor's segmented name is sent with every request, so all of this
            // instance's indices are requested under one name. LocalizationProvider forwards the
            // call to its add-in, so an add-in must be assigned before this runs.
            string[] name = _descriptor.Name.AsArray;

            // The loop walks a copied key array, not the dictionary. Each entry can then be
            // replaced while the loop is running.
            foreach( int eventId in EventIds )
            {
                // A new LocalizedString is stored rather than the existing one being changed.
                // Descriptors made earlier by GetProperties still hold the old object.
                _constLocalizedStrings[ eventId ] = new LocalizedString(
                    _constLocalizedStrings[ eventId ].DefaultText ,
                    LocalizationProvider.GetLocalizationIndex( name , _constLocalizedStrings[ eventId ].DefaultText ) );
            }

            // Raised only after every entry has been updated, so observers never see a partly
            // assigned set.
            NotifyChanged();
        }

        /// <summary>
        /// Clears all existing localization indices. This class will no longer return localized strings
        /// </summary>
        public void ClearLocalizationIndicies()
        {
            foreach( int eventId in EventIds )
            { _constLocalizedStrings[ eventId ] = new LocalizedString( _constLocalizedStrings[ eventId ].DefaultText ); }

            NotifyChanged();
        }

        /// <summary>
        /// Notifys the registered change observer, when a change of indices has occured
        /// </summary>
        private void NotifyChanged() { if( Changed != null ) { Changed( this ); } }

        /// <summary>
        /// A non-duplicated list of constant attribute strings to represent, with their localization indices
        /// </summary>
        private LocalizedString[] ConstantStrings
        {
            get
            {
                var result = new List< LocalizedString >();
                foreach( LocalizedString constString in _constLocalizedStrings.Values )
                {
                    // List.Contains uses LocalizedString equality. For example, two events whose
                    // entries compare equal give one element, so the property editor and ToString
                    // show it once. The check is a linear scan per entry.
                    if( !result.Contains( constString ) )
                        result.Add( constString );
                }
                return result.ToArray();
            }
        }

        /// <summary>
        /// List of event IDs represented by a localized constant string within this instance
        /// </summary>
        private int[] EventIds
        {
            get
            {
                var result = new List< int >();
                foreach( int eventId in _constLocalizedStrings.Keys )
                    result.Add( eventId );
                return result.ToArray();
            }
        }

        #region property editor support

        /// <summary>
        /// Base property descriptor for attribute editor,
        /// one for each constant value
        /// </summary>
        internal PropertyDescriptorCollection GetProperties( Attribute[] attributes )
        {
            var propertyDescriptors = new PropertyDescriptorCollection( null );
            foreach( LocalizedString constString in ConstantStrings )
                propertyDescriptors.Add( new ElementPropertyDescriptor( constString ) );
            return propertyDescriptors;
        }

        /// <summary>
        /// specific property descriptor to return localization indices, besides the toString, attributes are immutable
        /// </summary>
        private class ElementPropertyDescriptor : PropertyDescriptor
        {
            private readonly LocalizedString _constString;

            public ElementPropertyDescriptor( LocalizedString constString )
                : base( constString.DefaultText , new Attribute[ 0 ] )
            { _constString = constString; }

            public override Type ComponentType => typeof( LocalizedEventStatusConstantString );

            public override Type PropertyType => typeof( string );

            /// <summary>
            /// The component argument is ignored and the captured object's index is read. After
            /// AssignLocalizationIndices or ClearLocalizationIndicies, GetProperties must be called
            /// again to show the new indices.
            /// </summary>
            public override object GetValue( object component ) => _constString.LocalizationIndex;

            public override void SetValue( object component , object value ) => throw new NotSupportedException();

            public override string Category => "Appearance";

            public override string Description => "Localization index for " + Name + " value";

            public override bool IsReadOnly => true;

            public override bool ShouldSerializeValue( object component ) => false;

            public override bool CanResetValue( object component ) => false;

            public override void ResetValue( object component ) => throw new NotSupportedException();
        }

        /// <summary> for attribute viewer </summary>
        public override string ToString()
        {
            var constantStrings = new List< string >();

            foreach( LocalizedString value in ConstantStrings )
            {
                constantStrings.Add( value.ToString() );
            }
            // Sorting makes the output independent of dictionary order. For example, entries
            // showing "Stop" and "Run" always give "Run, Stop".
            constantStrings.Sort();

            return new System.Text.StringBuilder( string.Join( ", " , constantStrings ) ).ToString();
        }

        #endregion
    }

    internal class LocalizedEventStatusConstantStringConverter : TypeConverter
    {
        /// <summary>
        /// Always true. The enumeration converter, by contrast, reports property support only while
        /// a localization add-in is assigned.
        /// </summary>
        public override bool GetPropertiesSupported( ITypeDescriptorContext context ) => true;

        public override PropertyDescriptorCollection GetProperties(
            ITypeDescriptorContext context , object value , Attribute[] attributes ) =>
            ( ( LocalizedEventStatusConstantString ) value ).GetProperties( attributes );
    }
}

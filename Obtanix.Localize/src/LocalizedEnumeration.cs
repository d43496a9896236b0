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
    /// <summary>
    /// Wraps an EnumerationDescriptor and adds a localization key for each element and one for the
    /// else text. Binary serialization and Json use different member names.
    /// </summary>
    [ Serializable , TypeConverter( typeof( LocalizedEnumerationConverter ) ) , JsonObject( MemberSerialization.OptIn ) ]
    public class LocalizedEnumeration : ISerializable , IEquatable< LocalizedEnumeration >
    {
        [ JsonProperty( PropertyName = "Descriptor" ) ]
        private readonly EnumerationDescriptor _descriptor;

        [ JsonProperty( PropertyName = "LocalizedElements" ) ]
        private readonly Element[] _localizedElements;

        [ JsonProperty( PropertyName = "ElseLocIndex" ) ]
        private string _elseLocIndex;

        private event Action< LocalizedEnumeration > _changed;

        /// <summary>
        /// One Element per descriptor element, in the same order. ArrayEquals and the legacy
        /// deserialization path rely on this index correspondence.
        /// </summary>
        private LocalizedEnumeration( EnumerationDescriptor enumDescriptor )
        {
            _descriptor = enumDescriptor;
            _localizedElements = new Element[ _descriptor.Elements.Length ];
            for( var index = 0 ; index < _descriptor.Elements.Length ; index++ )
                _localizedElements[ index ] = new Element( _descriptor.Elements[ index ] );
        }

        /// <summary>
        /// Each access builds a new descriptor, so every call returns a new instance. Compare
        /// results with Equals, not by reference.
        /// </summary>
        private static LocalizedEnumeration BooleanEnumeration =>
            Get(
                new EnumerationDescriptor(
                    "DummyToolKitBooleanEnumeration", new[] {
                        new EnumerationDescriptor.EnumerationElement( bool.TrueString, 1 ),
                        new EnumerationDescriptor.EnumerationElement( bool.FalseString, 0 )
                    }
                )
            );

        /// <summary>
        /// The instance is cached on the descriptor, so every caller with that descriptor shares
        /// one set of keys. Any non-LocalizedEnumeration value in Translations is replaced.
        /// </summary>
        public static LocalizedEnumeration Get( EnumerationDescriptor enumDescriptor )
        {
            if( !( enumDescriptor.Translations is LocalizedEnumeration ) )
            {
                enumDescriptor.Translations = new LocalizedEnumeration( enumDescriptor );
            }
            return ( LocalizedEnumeration ) enumDescriptor.Translations;
        }

        /// <summary>
        /// The existing instance is kept only when its descriptor equals the new one. Otherwise the
        /// instance cached on the new descriptor is used, and the existing keys are not carried
        /// over.
        /// </summary>
        public static LocalizedEnumeration Get(
            LocalizedEnumeration existing , EnumerationDescriptor enumerationDescriptor )
        {
            if( existing == null )
            { return Get( enumerationDescriptor ); }
            return existing.GetLocalized( enumerationDescriptor );
        }

        /// <summary>
        /// A null descriptor or a non-enumerated, non-boolean type gets the shared
        /// NullLocalizedEnumeration, which cannot be localized.
        /// </summary>
        public static LocalizedEnumeration Get( ParameterDescriptor parameterDescriptor )
        {
            if( parameterDescriptor is null )
            { return NullLocalizedEnumeration; }
            if( parameterDescriptor.DataTypeDescriptor is BooleanDescriptor )
            { return BooleanEnumeration; }
            var enumeratedIntegerDescriptor = parameterDescriptor.DataTypeDescriptor as EnumeratedIntegerDescriptor;
            if( enumeratedIntegerDescriptor == null )
            { return NullLocalizedEnumeration; }
            return Get( enumeratedIntegerDescriptor.Enumeration );
        }

        /// <summary>
        /// Unlike the overload above, other data types return existing unchanged, even when it is
        /// null. The parameterDescriptor argument must not be null.
        /// </summary>
        public static LocalizedEnumeration Get( LocalizedEnumeration existing , ParameterDescriptor parameterDescriptor )
        {
            if( parameterDescriptor.DataTypeDescriptor is BooleanDescriptor )
            { return BooleanEnumeration; }
            if( !( parameterDescriptor.DataTypeDescriptor is EnumeratedIntegerDescriptor ) )
            { return existing; }
            return Get( existing , ( ( EnumeratedIntegerDescriptor ) parameterDescriptor.DataTypeDescriptor ).Enumeration );
        }

        private LocalizedEnumeration GetLocalized( EnumerationDescriptor enumerationDescriptor )
        { return _descriptor.Equals( enumerationDescriptor ) ? this : Get( enumerationDescriptor ); }

        /// <summary>
        /// Used by Json.NET, which fills the JsonProperty fields after construction.
        /// </summary>
        [ JsonConstructor ]
        public LocalizedEnumeration() {}

        private LocalizedEnumeration( SerializationInfo info , StreamingContext context )
        {
            _descriptor = ( EnumerationDescriptor ) info.GetValue( "_descriptor" , typeof( EnumerationDescriptor ) );
            _elseLocIndex = info.GetString( "_elseLocIndex" );
            // Older data stored only "_elementLocIndices", a key array parallel to the descriptor
            // elements. Elements are rebuilt from it.
            if( info.Exists( "_localizedElements" ) )
            { _localizedElements = ( Element[] ) info.GetValue( "_localizedElements" , typeof( object ) ); }
            else
            {
                #region old for backwards compatibility

                _localizedElements = new Element[ _descriptor.Elements.Length ];
                // The legacy array must have at least as many entries as the descriptor has
                // elements.
                var localeKeyIndices = ( string[] ) info.GetValue( "_elementLocIndices" , typeof( string[] ) );
                for( var index = 0 ; index < _localizedElements.Length ; index++ )
                {
                    _localizedElements[ index ] = new Element( _descriptor.Elements[ index ] )
                        { LocalizationIndex = localeKeyIndices[ index ] };
                }

                #endregion
            }
        }

        public void GetObjectData( SerializationInfo info , StreamingContext context )
        {
            // Anything equal to the null enumeration is written as a stub whose GetRealObject
            // returns the shared instance, so deserialized references keep that identity.
            if( Equals( NullLocalizedEnumeration ) )
            {
                info.SetType( typeof( NullLocalizedEnumerationDeserializer ) );
                return;
            }
            info.AddValue( "_descriptor" , _descriptor );
            info.AddValue( "_elseLocIndex" , _elseLocIndex );
            info.AddValue( "_localizedElements" , _localizedElements );
        }

        public event Action< LocalizedEnumeration > Changed
        {
            add
            {
                // The shared null instance never holds handlers, so subscribers of unrelated
                // parameters are not kept alive through it. The == here compares references.
                if( this == NullLocalizedEnumeration )
                { return; }
                _changed += value;
            }

            remove
            {
                if( this == NullLocalizedEnumeration )
                { return; }
                _changed -= value;
            }
        }

        /// <summary> The identifying name of the enumeration </summary>
        public ParameterName Name => _descriptor.Name;

        /// <summary> Gets all localized elements in the enumeration </summary>
        [ Browsable( false ) ]
        public Element[] Elements => _localizedElements;

        /// <summary>
        /// Returns the localized string from this enumeration for a given parameter value in XML format
        /// </summary>
        /// <param name="parameterValue"></param>
        /// <returns></returns>
        public object GetDisplayValue( string parameterValue )
        {
            // An Element is returned rather than a string so GetWritableValue can map it back. Its
            // ToString shows the translation. Matching is ordinal and case-sensitive.
            Element e = FindElement( parameterValue );
            if( e != null )
            { return e; }

            // return the Else text when appropriate
            if( string.Equals( parameterValue , _descriptor.ElseText ) )
            { return LocalizationProvider.LocalizedText( _elseLocIndex , parameterValue ); }

            return parameterValue;
        }

        /// <summary> Returns the display representation of the value </summary>
        public string GetDisplayString( string parameterValue ) { return GetDisplayValue( parameterValue ).ToString(); }

        /// <summary>
        /// Returns the XML string in an enumeration, that gets set to a parameter for the given display value. Display value
        /// can be in the form of a translated string, or a translated element of the enumeration
        /// </summary>
        /// <param name="displayValue">The currently displayed string or enumeration element</param>
        /// <returns>The enumeration XML string to set to the parameter</returns>
        public TextValue GetWritableValue( object displayValue )
        {
            // Reverse of GetDisplayValue. Because the fallback passed here is null, a string
            // matches the else text only when the else key has a translation in the loaded set.
            // Every other string gives null.
            string parameterValue = null;

            // handle enumeration element, get the associated element text
            if( displayValue is Element )
            { parameterValue = ( ( Element ) displayValue ).DefaultText; }
            else if( displayValue is string
                     && ( ( string ) displayValue ).Equals( LocalizationProvider.LocalizedText( _elseLocIndex , null ) ) )
            { parameterValue = _descriptor.ElseText; }
            if( parameterValue == null )
            { return null; }
            return new TextValue( parameterValue );
        }

        /// <summary>
        /// Returns the non-localized element, from a generic element, or from a localized element.
        /// </summary>
        /// <param name="displayValue"></param>
        /// <returns></returns>
        public EnumerationDescriptor.EnumerationElement NonLocalizedElement( object displayValue )
        { return displayValue is Element ? ( ( Element ) displayValue ).NonLocalizedElement : null; }

        /// <summary>
        /// Gets a localization index for a given default enumeration element name.
        /// </summary>
        private string GetLocalizationIndex( string defaultName )
        {
            Element element = FindElement( defaultName );
            return element == null ? null : element.LocalizationIndex;
        }

        /// <summary> Finds the first element in the mapping that has the passed text as the generic text </summary>
        private Element FindElement( string text )
        {
            // Returns the first match. Ordinal, case-sensitive comparison.
            return Array.Find( _localizedElements , element => string.Equals( element.DefaultText , text ) );
        }

        /// <summary> Gets or sets the localization index used for the else text </summary>
        [ DisplayName( "<Else>" ) , Category( "Appearance" ) ,
          Description( "The text displayed for values that are not in the enumeration" ) , ReadOnly( true ) ]
        public string ElseLocalizationIndex
        {
            get { return _elseLocIndex; }
            set
            {
                // Empty is stored as null, so equality and key collection treat both alike.
                // Changed is raised even if the value is unchanged.
                _elseLocIndex = string.IsNullOrEmpty( value ) ? null : value;
                NotifyChanged();
            }
        }

        //equality only cares about descriptor and the localization indices. The actual generic and localized values are not taken into account
        public bool Equals( LocalizedEnumeration other )
        {
            // Elements are compared pairwise in order, so the same keys in a different order are
            // not equal.
            return ReferenceEquals( this , other )
                   || ( other != null && _descriptor.Equals( other._descriptor )
                        && string.Equals( _elseLocIndex , other._elseLocIndex )
                        && Element.ArrayEquals( _localizedElements , other._localizedElements ) );
        }

        public override bool Equals( object obj ) { return Equals( obj as LocalizedEnumeration ); }

        public override int GetHashCode() { return base.GetHashCode(); }

        /// <summary>
        /// Gives the translated names joined by ", ", plus " : " and the else text when there is
        /// one. Example: "On, Off : Other".
        /// </summary>
        public override string ToString()
        {
            // each name without its value...
            string[] elementNames = Array.ConvertAll( _localizedElements , element => element.ToString() );
            var result = new System.Text.StringBuilder( string.Join( ", " , elementNames ) );

            // now show the else name (if any)
            string elseDisplayString = LocalizationProvider.LocalizedText( _elseLocIndex , _descriptor.ElseText );
            if( elseDisplayString != null )
            {
                result.Append( " : " );
                result.Append( elseDisplayString );
            }

            return result.ToString();
        }

        /// <summary>
        /// Shared placeholder for parameters without an enumeration. It is recognized by Equals, so
        /// equal instances count as it too.
        /// </summary>
        public static readonly LocalizedEnumeration NullLocalizedEnumeration =
            new LocalizedEnumeration( EnumerationDescriptor.NullEnumerationDescriptor );

        /// <summary> Gets if localizations can be added </summary>
        public bool CanLocalize => !Equals( NullLocalizedEnumeration );

        /// <summary>
        /// Adds localization indices used for localization to an endpoint, these indices will
        /// be updated for the correct localized text for an endpoint when a new locale is selected.
        /// </summary>
        public void AddLocalizationIndicesTo( ICollection< string > indices )
        {
            // Keys are added without a duplicate check, so the collection type decides whether
            // repeats are kept.
            if( !CanLocalize )
            { return; }
            AddLocalizationIndex( indices , _elseLocIndex );
            foreach( Element element in _localizedElements )
            { AddLocalizationIndex( indices , element.LocalizationIndex ); }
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
            if( !CanLocalize )
            { return; }

            // Keys are requested by the enumeration's segmented name plus each default text. This
            // requires an assigned add-in. Changed is raised once, after all keys are set.
            string[] name = _descriptor.Name.AsArray;
            _elseLocIndex = LocalizationProvider.GetLocalizationIndex( name , _descriptor.ElseText );
            foreach( Element element in _localizedElements )
            { element.LocalizationIndex = LocalizationProvider.GetLocalizationIndex( name , element.DefaultText ); }

            NotifyChanged();
        }

        /// <summary>
        /// Clears all existing localization indices. This class will no longer return localized strings
        /// </summary>
        public void ClearLocalizationIndicies()
        {
            // With every key null, all text falls back to the default names.
            _elseLocIndex = null;
            foreach( Element element in _localizedElements )
            { element.LocalizationIndex = null; }

            NotifyChanged();
        }

        /// <summary>
        /// Notifys the registered change observer, when a change of indices has occured
        /// </summary>
        private void NotifyChanged() { if( _changed != null ) { _changed( this ); } }

        /// <summary>
        /// Base property descriptor for attribute editor,
        /// one per enumeration element and one for the ELSE element.
        /// </summary>
        internal PropertyDescriptorCollection GetProperties( Attribute[] attributes )
        {
            var propertyDescriptors = new PropertyDescriptorCollection( null );
            // The else row exists only when the descriptor has else text. It reuses the real
            // property so its "<Else>" display name and attributes apply.
            if( _descriptor.ElseText != null )
            {
                PropertyDescriptor elseDescriptor =
                    TypeDescriptor.GetProperties( this , attributes ).Find( "ElseLocalizationIndex" , false );
                propertyDescriptors.Add( elseDescriptor );
            }
            // One read-only row per element, named by the element's default name.
            foreach( EnumerationDescriptor.EnumerationElement element in _descriptor.Elements )
                propertyDescriptors.Add( new ElementPropertyDescriptor( element.Name ) );

            return propertyDescriptors;
        }

        /// <summary>
        /// Associates a single enumeration element with a localization index.
        /// </summary>
        [ Serializable , JsonObject( MemberSerialization.OptIn ) ]
        public class Element : IEquatable< Element >
        {
            [ JsonProperty( PropertyName = "NonLocalizedElement" ) ]
            private EnumerationDescriptor.EnumerationElement _nonLocalizedElement;

            public Element( EnumerationDescriptor.EnumerationElement nonLocalizedElement )
            { _nonLocalizedElement = nonLocalizedElement; }

            [ JsonConstructor ] public Element() {}

            /// <summary> Gets the base element text to localize </summary>
            public string DefaultText => _nonLocalizedElement.Name;

            /// <summary>Gets or sets the localization index associated with this element</summary>
            [ JsonProperty( PropertyName = "LocalizationIndex" ) ]
            internal string LocalizationIndex { get; set; }

            /// <summary>Returns the non-localized enumeration element associated with this element</summary>
            public EnumerationDescriptor.EnumerationElement NonLocalizedElement => _nonLocalizedElement;

            /// <summary>
            /// Returns the localized string for this element, or the default text, if no localized string
            /// is available.
            /// </summary>
            public override string ToString()
            {
                // A grid or list bound to Elements therefore shows the translated name.
                return LocalizationProvider.LocalizedText( LocalizationIndex , _nonLocalizedElement.Name );
            }

            public bool Equals( Element other )
            {
                return ReferenceEquals( this , other )
                       || ( other != null && _nonLocalizedElement.Equals( other._nonLocalizedElement )
                            && string.Equals( LocalizationIndex , other.LocalizationIndex ) );
            }

            public override bool Equals( object obj ) { return Equals( obj as Element ); }

            /// <summary>
            /// Combines the same fields Equals compares, so equal elements hash alike.
            /// </summary>
            public override int GetHashCode()
            {
                if( LocalizationIndex == null )
                { return _nonLocalizedElement.GetHashCode(); }

                return _nonLocalizedElement.GetHashCode() ^ LocalizationIndex.GetHashCode();
            }

            /// <summary>
            /// Order-sensitive. Entries of a must not be null.
            /// </summary>
            internal static bool ArrayEquals( Element[] a , Element[] b )
            {
                if( a == b )
                { return true; }

                if( a == null || b == null || a.Length != b.Length )
                { return false; }

                for( var i = 0 ; i < a.Length ; i++ )
                {
                    if( !a[ i ].Equals( b[ i ] ) )
                    { return false; }
                }

                return true;
            }
        }

        /// <summary>
        /// Helper class for deserialization to assign this instance of NullLocalizedEnumeration for all applicable references
        /// </summary>
        [ Serializable ]
        sealed class NullLocalizedEnumerationDeserializer : IObjectReference
        {
            public object GetRealObject( StreamingContext context ) { return NullLocalizedEnumeration; }
        }

        /// <summary>
        /// specific property descriptor to return localization indices, besides the toString, attributes are immutable
        /// </summary>
        private class ElementPropertyDescriptor : PropertyDescriptor
        {
            public ElementPropertyDescriptor( string name )
                : base( name , new Attribute[ 0 ] ) {}

            public override Type ComponentType => typeof( LocalizedEnumeration );

            public override Type PropertyType => typeof( string );

            /// <summary>
            /// Looks the key up by element name on every call. With duplicate names, the first
            /// element's key is shown.
            /// </summary>
            public override object GetValue( object component ) =>
                ( ( LocalizedEnumeration ) component ).GetLocalizationIndex( Name );

            public override void SetValue( object component , object value ) => throw new NotSupportedException();

            public override string Category => "Appearance";

            public override string Description => "Localization index for " + Name + " enumeration element";

            public override bool IsReadOnly => true;

            public override bool ShouldSerializeValue( object component ) => false;

            public override bool CanResetValue( object component ) => false;

            public override void ResetValue( object component ) => throw new NotSupportedException();
        }
    }

    internal class LocalizedEnumerationConverter : TypeConverter
    {
        /// <summary>
        /// Key rows are only offered while an add-in is assigned.
        /// </summary>
        public override bool GetPropertiesSupported( ITypeDescriptorContext context ) =>
            LocalizationProvider.AddInAssigned;

        public override PropertyDescriptorCollection GetProperties(
            ITypeDescriptorContext context , object value , Attribute[] attributes ) =>
            ( ( LocalizedEnumeration ) value ).GetProperties( attributes );
    }
}

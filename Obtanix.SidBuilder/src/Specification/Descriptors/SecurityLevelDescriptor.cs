/*
 * Holds the ordered list of security levels read from and written to a SID file, along with the
 * level entries themselves. Parse walks the child elements named Level and builds one entry per
 * element. Add, Remove and Move keep each entry's Number equal to its 1-based position in the
 * list, so numbers come from list order rather than from the file. IsValid and Write go through
 * every entry in list order; each level reports its own missing name and writes its own Level
 * element.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Xml;
using Obtanix.Sid;
using System.Collections.Generic;
using System.Drawing.Design;

namespace Obtanix.SidBuilder.Specification.Descriptors
{
    public class SecurityLevelDescriptorCollection : ICollection<SecurityLevelDescriptor>
    {
        #region CONSTRUCTION

        /// <summary>
        /// Children not named Level are skipped without a message, and elements are read in
        /// document order; because Add renumbers, levels numbered 5 and 7 in the file end up as 1
        /// and 2.
        /// </summary>
        public static SecurityLevelDescriptorCollection Parse( XmlNode securityNode )
        {
            SecurityLevelDescriptorCollection securityLevelDescriptors = new SecurityLevelDescriptorCollection();

            foreach( XmlNode node in securityNode.ChildNodes )
            {
                if( node.Name.Equals( "Level" ) )
                {
                    ParseLevel( node, securityLevelDescriptors );
                }
            }

            return securityLevelDescriptors;
        }

        #endregion

        #region ICollection<SecurityLevelDescriptor> Members

        public void Clear()
        {
            _securityLevelDescriptors.Clear();
        }

        /// <summary>
        /// Contains and Remove use the list's default equality, and SecurityLevelDescriptor does
        /// not override Equals, so entries match by reference.
        /// </summary>
        public bool Contains( SecurityLevelDescriptor descriptor )
        {
            return _securityLevelDescriptors.Contains( descriptor );
        }

        public void CopyTo( SecurityLevelDescriptor[] array, int arrayIndex )
        {
            _securityLevelDescriptors.CopyTo( array, arrayIndex );
        }

        public int Count
        {
            get { return _securityLevelDescriptors.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove( SecurityLevelDescriptor descriptor )
        {
            // Renumbering runs even when nothing was removed; removing the second of levels 1, 2
            // and 3 makes the former third level number 2.
            bool removed = _securityLevelDescriptors.Remove( descriptor );
            Renumber();
            return removed;
        }

        #endregion

        #region IEnumerable<SecurityLevelDescriptor> Members

        public IEnumerator<SecurityLevelDescriptor> GetEnumerator()
        {
            return _securityLevelDescriptors.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _securityLevelDescriptors.GetEnumerator();
        }

        #endregion

        #region PUBLIC METHODS

        public void Add( SecurityLevelDescriptor descriptor )
        {
            // The new entry takes the next number, for example 3 when two levels already exist,
            // whatever number it was built with.
            descriptor.SetNumber( _securityLevelDescriptors.Count + 1 );
            _securityLevelDescriptors.Add( descriptor );
        }

        public void Move( SecurityLevelDescriptor descriptor, int index )
        {
            // The index is a position in the list after the entry has been taken out, and must lie
            // between 0 and that shortened count; moving the first of three entries to index 2
            // puts it last, and Renumber then gives 1, 2, 3 in the new order.
            _securityLevelDescriptors.Remove( descriptor );
            _securityLevelDescriptors.Insert( index, descriptor );
            Renumber();
        }

        /// <summary>
        /// Adds no checks of its own; each level reports to the same messages object.
        /// </summary>
        public void IsValid( IUserMessages messages )
        {
            foreach( SecurityLevelDescriptor descriptor in _securityLevelDescriptors )
            {
                descriptor.IsValid( messages );
            }
        }

        #endregion

        #region PRIVATE METHODS

        private void Renumber()
        {
            // Numbers start at 1, not 0.
            int number = 1;
            foreach( SecurityLevelDescriptor descriptor in _securityLevelDescriptors )
            {
                descriptor.SetNumber( number );
                ++number;
            }
        }

        /// <summary>
        /// Writes one Level element per entry in list order, so reading the file back gives the
        /// same order and therefore the same numbers.
        /// </summary>
        public void Write( XmlTextWriter fileWriter )
        {
            foreach( SecurityLevelDescriptor descriptor in _securityLevelDescriptors )
            {
                descriptor.Write( fileWriter );
            }
        }

        /// <summary>
        /// Name and Number are matched case-sensitively, and any other attribute is traced and
        /// ignored; int.Parse throws on a Number value that is not an integer.
        /// </summary>
        private static void ParseLevel( XmlNode levelNode, SecurityLevelDescriptorCollection securityLevelDescriptors )
        {
            string name = null;
            int number = 0;
            bool foundNumber = false;

            foreach( XmlNode levelNodeAttribute in levelNode.Attributes )
            {
                if( levelNodeAttribute.Name.Equals( "Name" ) )
                {
                    name = levelNodeAttribute.Value;
                    continue;
                }

                if( levelNodeAttribute.Name.Equals( "Number" ) )
                {
                    number = int.Parse( levelNodeAttribute.Value );
                    foundNumber = true;
                    continue;
                }

                Trace.WriteLine( string.Format( "Unexpected attribute ({0}) in Security Protocol Level definition in SID file.", 
                    levelNodeAttribute.Name), "SID Parser");
            }

            // A missing attribute is only traced: the level is still added, and a null name is
            // later reported as an error by IsValid.
            if( name == null || !foundNumber )
            {
                Trace.WriteLine("Missing Security Protocol Level attribute(s) in Security Protocol element in SID file.", "SID Parser");
            }

            // The parsed number is passed in, but Add overwrites it with the entry's position.
            securityLevelDescriptors.Add( new SecurityLevelDescriptor( number, name ) );
        }

        #endregion

        #region DATA MEMBERS

        private List<SecurityLevelDescriptor> _securityLevelDescriptors = new List<SecurityLevelDescriptor>();

        #endregion
    }

    /// <summary>
    /// One named level; Number has no setter, so the grid shows it read-only, and only SetNumber,
    /// called by the collection, changes it.
    /// </summary>
    public class SecurityLevelDescriptor
    {
        public SecurityLevelDescriptor( int number, string name )
        {
            _number = number;
            _name = name;
        }

        [Category( "Description" )]
        [Description( "The number of the level." )]
        public int Number
        {
            get { return _number; }
        }

        public void SetNumber( int number )
        {
            _number = number;
        }

        [Category( "Description" )]
        [Description( "The name of the level." )]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public override string ToString()
        {
            // For a level named Admin at position 2, this gives "Admin (Level 2)".
            return string.Format( "{0} (Level {1})", Name, Number );
        }

        public void IsValid( IUserMessages messages )
        {
            // Only the name is checked, and an empty name counts the same as a null one.
            if( string.IsNullOrEmpty( _name ) )
            {
                messages.AddError( "Security: A name is required for level " + _number );
            }
        }

        public void Write( XmlTextWriter fileWriter )
        {
            // The element and attribute names match the ones ParseLevel reads, so a written level
            // can be parsed back.
            fileWriter.WriteStartElement( "Level" );
            fileWriter.WriteAttributeString( "Number", XmlConvert.ToString( _number ) );
            fileWriter.WriteAttributeString( "Name", _name );
            fileWriter.WriteEndElement();
        }

        #region ATTRIBUTES

        private int _number;
        private string _name;

        #endregion
    }
}

using System;
using System.ComponentModel;
using System.Reflection;
using Obtanix;
using Obtanix.Localize;
using Obtanix.ToolKit;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// type converter to convert Plot
    /// </summary>
    internal class PlotConverter : TypeConverter
    {
        #region overrides
        /// <summary>Returns whether this object supports properties</summary>
        /// <param name="context">An <see cref="T:System.ComponentModel.ITypeDescriptorContext" /> that provides a format context.</param>
        /// <returns>
        ///   <see langword="true" /> if this object supports properties; otherwise, <see langword="false" />.</returns>
        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return true;
        }



        /// <param name="context"></param>
        /// <param name="value"></param>
        /// <param name="attributes"></param>
        /// <returns><see cref="PropertyDescriptorCollection" />
        /// </returns>
        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            PropertyDescriptorCollection propCollection = TypeDescriptor.GetProperties(value, attributes);
            // The cast throws for any value that is not a Plot, so this converter only suits Plot
            // instances.
            Plot CallingPlot = (Plot)value;
            // Both a localization add-in and a plot able to localize are required before the
            // Enumeration setting is shown.
            if (LocalizationProvider.AddInAssigned && CallingPlot.Enumeration.CanLocalize)
            {
                //case1: localizer assigned, & plot can localize so return all.
                return propCollection;
            }

            //case2: localizer is unassigned or plot can not localize so must remove Enumeration property from collection and return it.
            PropertyDescriptorCollection propRetCollection = new PropertyDescriptorCollection(null);
            // Copies every descriptor except Enumeration into a new collection rather than editing
            // the collection returned by TypeDescriptor.
            foreach (PropertyDescriptor pd in propCollection)
            {
                // Matched by exact, case-sensitive property name, so renaming the Enumeration
                // property stops it being hidden.
                if (! pd.Name.Equals("Enumeration"))
                {//add only if not enumeration
                    propRetCollection.Add(pd);
                }
            }
            return propRetCollection;
        }

        #endregion
    }
}

// Stand-in for ActiproSoftware.Windows.Controls.Grids.PropertyData.IPropertyModel (not served): one
// property shown in the grid: the object(s) it belongs to (Target), its value, and its editor.
using System.Collections.Generic;
using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;

namespace ActiproSoftware.Windows.Controls.Grids.PropertyData
{
    public interface IPropertyModel : IDataModel
    {
        object Target { get; }

        object Value { get; set; }

        /// <summary>The value of each object the model stands for (one value unless merged).</summary>
        IEnumerable<object> Values { get; }

        bool IsSelected { get; set; }

        PropertyEditor ValuePropertyEditor { get; }

        void Refresh(PropertyRefreshReason reason);
    }
}

// Stand-in for ActiproSoftware.Windows.Controls.Grids.PropertyData.CategoryEditorModel (not served):
// the data context of a category editor: the category's properties as named children. 009's category
// editors read Children["..."] and dispose the model when they let it go.
using System;

namespace ActiproSoftware.Windows.Controls.Grids.PropertyData
{
    public class CategoryEditorModel : IDataModel, IDisposable
    {
        public CategoryEditorModel(string name)
        {
            Name = name;
            Children = new DataModelCollection(this);
        }

        public string Name { get; }

        public IDataModel Parent { get; internal set; }

        public DataModelCollection Children { get; }

        public void Dispose()
        {
            Children.Clear();
        }
    }
}

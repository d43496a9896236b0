// Stand-in for the child collection of an Actipro property-grid data model (not served): 009 reads
// children by position, by enumeration and by name (CategoryEditorModel.Children["Capacity"]).
// Adding a child makes its owner its Parent.
using System.Collections.ObjectModel;
using System.Linq;

namespace ActiproSoftware.Windows.Controls.Grids.PropertyData
{
    public class DataModelCollection : Collection<IDataModel>
    {
        private readonly IDataModel _owner;

        public DataModelCollection(IDataModel owner)
        {
            _owner = owner;
        }

        /// <summary>The child with the given name, or null when there is none.</summary>
        public IDataModel this[string name]
        {
            get { return this.FirstOrDefault(child => child.Name == name); }
        }

        protected override void InsertItem(int index, IDataModel item)
        {
            base.InsertItem(index, item);
            SetParent(item, _owner);
        }

        protected override void SetItem(int index, IDataModel item)
        {
            SetParent(this[index], null);
            base.SetItem(index, item);
            SetParent(item, _owner);
        }

        protected override void RemoveItem(int index)
        {
            SetParent(this[index], null);
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (IDataModel child in this)
            {
                SetParent(child, null);
            }
            base.ClearItems();
        }

        private static void SetParent(IDataModel child, IDataModel parent)
        {
            if (child is PropertyModelBase propertyModel)
            {
                propertyModel.Parent = parent;
            }
            else if (child is CategoryEditorModel categoryEditorModel)
            {
                categoryEditorModel.Parent = parent;
            }
        }
    }
}

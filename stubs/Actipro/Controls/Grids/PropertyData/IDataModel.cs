// Stand-in for ActiproSoftware.Windows.Controls.Grids.PropertyData.IDataModel (not served): a node of
// the property grid's data tree, with its name, parent and named children.
namespace ActiproSoftware.Windows.Controls.Grids.PropertyData
{
    public interface IDataModel
    {
        string Name { get; }

        IDataModel Parent { get; }

        DataModelCollection Children { get; }
    }
}

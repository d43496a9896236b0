/*
 * Builds a tree from parameter descriptors whose names come as token arrays. Every token but the
 * last becomes a folder node, found or created under its parent, and the last token becomes a leaf
 * tagged with the descriptor or with a caller-given object. The leaf's icon comes from the
 * descriptor's kind; for plain parameters it comes from the data type, found by scanning
 * _imageMap, whose numbers are positions in the ImageList built by the constructor. Removal walks
 * the same folder path, while selection searches the whole tree depth first by node text or by
 * tag. Folders and leaves are told apart only by the closed-folder image index.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System;
using System.Drawing;
using System.Windows.Forms;
using Obtanix.Sid.Descriptors;
using Obtanix.Sid;
using Obtanix.SidBuilder;


namespace Obtanix.ToolKit
{
    /// <summary>
    /// Control designed to display a hierarchy of SID parameters.  This control will determine the
    /// node hierarchy based on a delimiter.  For example, if the delimiter is '.', the parameters
    /// Actuator.Driver.Gain, Actuator.Name, and Engine.Speed would be displayed in a tree as follows:
    /// 
    /// Actuator
    ///     Driver
    ///         Gain
    ///     Name
    /// Engine
    ///     Speed
    ///     
    /// A descriptor tag is associated with each leaf node of the tree.
    /// </summary>
    public class DelimitedNameTreeView : MultiSelectTreeView, IDisposable
    {
        #region Constructors

        public DelimitedNameTreeView()
        {
            // A lookup scans the rows top to bottom and stops at the first type the data type is
            // an instance of, so an earlier row wins over any later row that would also match. The
            // WgTimeDescriptor rows only serve IsSupportedDataType, because the private AddNode
            // picks time icons on its own.
            _imageMap = new object[,]
            {
                // the order of the entries in this array is important for determining
                // the icon of a parameter from its descriptor.

                // first set the images of sub-types of ParameterDescriptor
                { typeof(BooleanDescriptor),             BOOL_IMAGE_INDEX },
                { typeof(EnumeratedIntegerDescriptor),   ENUM_IMAGE_INDEX },
                { typeof(IntegerDescriptor),             NUMBER_IMAGE_INDEX },
                { typeof(FloatDescriptor),               NUMBER_IMAGE_INDEX },
                { typeof(StringDescriptor),              STRING_IMAGE_INDEX },
                { typeof(EventStatusDescriptor),         BELL_IMAGE_INDEX },
                { typeof(LogicManagerDescriptor),        LOGIC_IMAGE_INDEX },
                { typeof(FixedRealDescriptor),           NUMBER_IMAGE_INDEX },
                { typeof(EventStatusDescriptor),         BELL_IMAGE_INDEX },
                { typeof(ArrayDescriptor),               ARRAY_IMAGE_INDEX },
                { typeof(StructureParameterDescriptor),  STRUCTURE_IMAGE_INDEX},
                { typeof(WgTimeDescriptor),              DATE_TIME_IMAGE_INDEX },
                { typeof(WgTimeDescriptor),              TIME_SPAN_IMAGE_INDEX },
            };


            // Images must be added in exactly this order, because the constants below and the
            // lookup table index count are used as positions in this list; inserting or moving an
            // entry shifts every later icon.
            ImageList = new ImageList();
            ImageList.ColorDepth = ColorDepth.Depth32Bit;
            ImageList.ImageSize = new Size(16, 16);

            ImageList.Images.Add(Properties.Resources.Blank); //Images[0]
            ImageList.Images.Add(Properties.Resources.Table2D); //Images[1]
            ImageList.Images.Add(Properties.Resources.Table3D); //Images[2]
            ImageList.Images.Add(Properties.Resources.Number); //Images[3]
            ImageList.Images.Add(Properties.Resources.Boolean);//Images[4]
            ImageList.Images.Add(Properties.Resources.String);//Images[5]
            ImageList.Images.Add(Properties.Resources.Timer);//Images[6]
            ImageList.Images.Add(Properties.Resources.OpenFolder);//Images[7]
            ImageList.Images.Add(Properties.Resources.ClosedFolder);//Images[8]
            ImageList.Images.Add(Properties.Resources.Function);//Images[9]
            ImageList.Images.Add(Properties.Resources.Enum);//Images[10]
            ImageList.Images.Add(Properties.Resources.Bell);//Images[11]
            ImageList.Images.Add(Properties.Resources.LogicMgr);//Images[12]
            ImageList.Images.Add(Properties.Resources.Array1D);//Images[13]
            ImageList.Images.Add(Properties.Resources.Structure);//Images[14]
            ImageList.Images.Add(Properties.Resources.DateTime); //Images[15]
            ImageList.Images.Add(Properties.Resources.TimeSpan);//Images[16]
        }

        #endregion Constructors

        #region Member Variables

        private const int NUMBER_IMAGE_INDEX = 3;
        private const int BOOL_IMAGE_INDEX = 4;
        private const int STRING_IMAGE_INDEX = 5;
        private const int OPEN_FOLDER_IMAGE_INDEX = 7;
        private const int CLOSED_FOLDER_IMAGE_INDEX = 8;
        private const int FUNCTION_IMAGE_INDEX = 9;
        private const int ENUM_IMAGE_INDEX = 10;
        private const int BELL_IMAGE_INDEX = 11;
        private const int LOGIC_IMAGE_INDEX = 12;
        private const int ARRAY_IMAGE_INDEX = 13;
        private const int STRUCTURE_IMAGE_INDEX = 14;
        private const int DATE_TIME_IMAGE_INDEX = 15;
        private const int TIME_SPAN_IMAGE_INDEX = 16;

        /// <summary>
        /// Two-column table: column 0 holds a Type and column 1 a boxed int image position, so each
        /// read needs a cast to Type or int.
        /// </summary>
        private readonly object[,] _imageMap;

        #endregion Member Variables

        #region Public Methods

        /// <summary>
        /// Each name token is resolved under its own parent folder, so only the node at the
        /// parameter's full path is removed. Parent folders
        /// are left in place even when they become empty.
        /// </summary>
        public void RemoveNode(IParameterDescriptor descriptor)
        {
            string[] tokens = descriptor.Name.AsArray;

            TreeNodeCollection nodesCollection = Nodes;
            // If any folder on the path is missing, the method returns without changing the tree.
            // With a single token the loop is skipped, and the leaf is looked for among the root
            // nodes.
            for (int i = 0; i < tokens.Length - 1; i++)
            {
                TreeNode folder = FindNode(tokens[i], nodesCollection);
                if (folder == null)
                {
                    return;
                }
                nodesCollection = folder.Nodes;
            }
            // A folder may have the same text as the parameter, so a folder node is never taken
            // for the last token.
            foreach (TreeNode node in nodesCollection)
            {
                if (node.Text.Equals(tokens[tokens.Length - 1]) && node.ImageIndex != CLOSED_FOLDER_IMAGE_INDEX)
                {
                    // Only the first matching leaf is removed, so a second leaf with the same text
                    // stays.
                    node.Remove();
                    return;
                }
            }
        }

        /// <summary>
        /// Finds the first node anywhere in the tree whose text equals nodeName, folders included;
        /// a string argument binds to this overload rather than the object one.
        /// </summary>
        public void SelectNode(string nodeName)
        {
            TreeNode node = FindNodeInHierarchy(nodeName, Nodes);
            if (node != null)
            {
                SelectedNode = node;
            }
        }

        /// <summary>
        /// Matches on the tag, not the text, so it finds leaves added through AddNode(descriptor),
        /// whose tag is the descriptor itself. If nothing matches, the selection is left as it was.
        /// </summary>
        public void SelectNode(object descriptor)
        {
            TreeNode node = FindNodeInHierarchy(descriptor, Nodes);
            if (node != null)
            {
                SelectedNode = node;
            }
        }

        /// <summary>
        /// Pre-order search: a node is tested before its children, and an earlier sibling's whole
        /// subtree before later siblings. For two nodes with the same text, the one reached first
        /// this way is returned. String.Equals compares ordinally and case-sensitively.
        /// </summary>
        private TreeNode FindNodeInHierarchy(string nodeName, TreeNodeCollection nodes)
        {
            foreach (TreeNode n in nodes)
            {
                if (n.Text.Equals(nodeName))
                {
                    return n;
                }

                TreeNode childNode = FindNodeInHierarchy(nodeName, n.Nodes);
                if (childNode != null)
                {
                    return childNode;
                }
            }
            return null;
        }

        /// <summary>
        /// Looks only at the direct children in nodes and returns the first with equal text, folder
        /// or leaf, or null if none has it.
        /// </summary>
        private TreeNode FindNode(string nodeName, TreeNodeCollection nodes)
        {
            foreach (TreeNode n in nodes)
            {
                if (n.Text.Equals(nodeName))
                {
                    return n;
                }
            }
            return null;
        }

        /// <summary>
        /// Uses the same walk as the string overload, but a node matches when its tag is the same
        /// reference as obj or when obj.Equals reports them equal. Callers pass a non-null obj,
        /// because obj.Equals is called on it.
        /// </summary>
        private TreeNode FindNodeInHierarchy(object obj, TreeNodeCollection nodes)
        {
            foreach (TreeNode n in nodes)
            {
                if (obj == n.Tag || obj.Equals(n.Tag))
                {
                    return n;
                }
                
                TreeNode childNode = FindNodeInHierarchy(obj, n.Nodes);
                if (childNode != null)
                {
                    return childNode;
                }
            }
            return null;
        }

        /// <summary>
        /// The descriptor doubles as the tag, which is what lets SelectNode(object) find the leaf
        /// later.
        /// </summary>
        public void AddNode(IParameterDescriptor descriptor)
        {
            AddNode(descriptor, descriptor);
        }

        /// <summary>
        /// The name needs at least one token, since tokens[i] is read after the loop. Example: for
        /// tokens Actuator, Driver, Gain, the loop reuses or creates Actuator and then Driver under
        /// it, and stops with i at 2, so Gain becomes the leaf. Each call adds a new leaf without
        /// looking for an existing one.
        /// </summary>
        public void AddNode(IParameterDescriptor descriptor, object tag)
        {
            TreeNode node = null;
            TreeNodeCollection nodesCollection = Nodes;

            string[] tokens = descriptor.Name.AsArray;
            int i;
            for (i = 0; i < tokens.Length - 1; i++)
            {
                node = FindNode(tokens[i], nodesCollection);
                if (node == null)
                {
                    // A folder shows the closed image normally and the open image while selected;
                    // RemoveNode relies on the closed index to skip folders.
                    node = new TreeNode(tokens[i], CLOSED_FOLDER_IMAGE_INDEX, OPEN_FOLDER_IMAGE_INDEX);
                    node.Tag = new System.Collections.ArrayList();
                    nodesCollection.Add(node);
                }
                nodesCollection = node.Nodes;
            }

            // The check runs after the folder walk, so an unsupported parameter still gets its
            // parent folders but no leaf.
            if (!IsSupportedDataType(descriptor))
            {
                // do not add parameters that are not supported to the tree
                return;
            }

            node = new TreeNode(tokens[i]);
            nodesCollection.Add(node);
            AddNode(node, descriptor, tag);
        }

        /// <summary>
        /// A plain parameter is supported when its data type matches any _imageMap row. Any other
        /// descriptor is supported only if it is one of the six listed kinds, which are the same
        /// kinds the private AddNode gives icons to.
        /// </summary>
        private bool IsSupportedDataType(IParameterDescriptor descriptor)
        {
            if (descriptor is ParameterDescriptor)
            {
                // Length counts all 26 cells and Rank is 2, which gives the 13 rows; this holds
                // only because the table has exactly two columns.
                for (int i = 0; i < _imageMap.Length / _imageMap.Rank; i++)
                {
                    if (((Type)_imageMap[i, 0]).IsInstanceOfType(
                        ((ParameterDescriptor)descriptor).DataTypeDescriptor))
                    {
                        return true;
                    }
                }
                return false;
            }

            return descriptor is LookupTableDescriptor ||
                   descriptor is FunctionDescriptor ||
                   descriptor is MomentaryFunctionDescriptor ||
                   descriptor is EventStatusDescriptor ||
                   descriptor is LogicManagerDescriptor ||
                   descriptor is StructureParameterDescriptor;
        }

        /// <summary>
        /// The branches mirror IsSupportedDataType, so any descriptor that passed that check
        /// reaches a branch that sets ImageIndex.
        /// </summary>
        private void AddNode(TreeNode newNode, IParameterDescriptor descriptor, object tag)
        {
            newNode.Tag = tag;

            if (descriptor is ParameterDescriptor)
            {
                IDataTypeDescriptor dataType = ((ParameterDescriptor)descriptor).DataTypeDescriptor;

                if (dataType is WgTimeDescriptor)
                {
                    // NonRelative time types get image 15 (date-time), and any other WgTimeType
                    // gets image 16 (time span).
                    newNode.ImageIndex = ((WgTimeDescriptor)dataType).Type == WgTimeDescriptor.WgTimeType.NonRelative ? DATE_TIME_IMAGE_INDEX : TIME_SPAN_IMAGE_INDEX;
                }
                else
                {
                    for (int i = 0; i < _imageMap.Length / _imageMap.Rank; i++)
                    {
                        if (((Type)_imageMap[i, 0]).IsInstanceOfType(dataType))
                        {
                            newNode.ImageIndex = (int)_imageMap[i, 1];
                            break;
                        }
                    }
                }
            }
            else if (descriptor is LookupTableDescriptor)
            {
                // The index count is used directly as an image position: a count of 1 shows
                // Images[1] (Table2D), and a count of 2 shows Images[2] (Table3D).
                newNode.ImageIndex = ((LookupTableDescriptor)descriptor).IndexCount;
            }
            else if (descriptor is FunctionDescriptor || descriptor is MomentaryFunctionDescriptor)
            {
                newNode.ImageIndex = FUNCTION_IMAGE_INDEX;
            }
            else if (descriptor is EventStatusDescriptor)
            {
                newNode.ImageIndex = BELL_IMAGE_INDEX;
            }
            else if (descriptor is LogicManagerDescriptor)
            {
                newNode.ImageIndex = LOGIC_IMAGE_INDEX;
            }
            else if (descriptor is StructureParameterDescriptor)
            {
                newNode.ImageIndex = STRUCTURE_IMAGE_INDEX;
            }

            // TreeView draws SelectedImageIndex for the selected node, so copying the index keeps
            // the icon the same when the node is selected.
            newNode.SelectedImageIndex = newNode.ImageIndex;
        }

        #endregion Public Methods
    }
}

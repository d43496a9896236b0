/*
 * Builds and searches a Windows Forms tree of parameter descriptors whose names split into path
 * segments. Every segment but the last becomes a folder node, found or created on the way down,
 * and the last becomes a leaf whose icon follows the descriptor kind. AddNode walks the segments,
 * skips kinds it has no icon for, then tags and styles the leaf. RemoveNode walks the same path
 * and drops a matching leaf. The select methods search the whole tree depth first, by node text or
 * by tag, and the image list must keep the order that the index constants assume.
 */
namespace Obtanix.SidBuilder
{
    using System;
    using System.Collections;
    using System.Windows.Forms;
    using Obtanix.Sid;
    using Obtanix.Sid.Descriptors;
    using Obtanix.Utility;

    // This tree view displays names that have parent nodes identified with a "/" delimiter.
    // 
    // Top
    // |->Node1
    // |  |-Node2
    // |  	|->Node3
    // |->Node4
    // |	|-Node5
    // In this example, the full path of chose item would be all of the nodes 
    // seperated by the "/", i.e.  Top/Node1/Node2/Node3
    // 
    // This tree view supports the idea of nodes and leafs (items). and the items can be
    // any object, i.e. used for tagging with a specification dataypre, etc.
    //

    /// <summary>
    /// Tree view that shows delimited parameter names.
    /// </summary>
	public class DelimitedNameTreeView : MultiSelectTreeView
	{
		/// <summary>
		/// Positions in the image list built by the constructor; each constant must match the order
		/// in which the images are added there.
		/// </summary>
		private const int NUMBER_IMAGE_INDEX      = 3;
		private const int BOOL_IMAGE_INDEX        = 4;
		private const int STRING_IMAGE_INDEX      = 5;
		private const int OPEN_FOLDER_IMAGE_INDEX = 7;
		private const int CLOSED_FOLDER_IMAGE_INDEX = 8;
		private const int FUNCTION_IMAGE_INDEX    = 9;
		private const int ENUM_IMAGE_INDEX        = 10;
		private const int BELL_IMAGE_INDEX		  = 11;
		private const int LOGIC_IMAGE_INDEX		  = 12;
		private const int ARRAY_IMAGE_INDEX		  = 13;
		private const int STRUCTURE_IMAGE_INDEX	  = 14;
		private const int DATE_TIME_IMAGE_INDEX	  = 15;
		private const int TIME_SPAN_IMAGE_INDEX	  = 16;

		/// <summary>
		/// Maps data type descriptor types to image indices; callers test the rows in order with
		/// IsInstanceOfType, so the first row that fits, including a base type or interface,
		/// decides both support and icon.
		/// </summary>
		private readonly object[,] _imageMap = new object[,]
			{
				{typeof (BooleanDescriptor), BOOL_IMAGE_INDEX},
				{typeof (EnumeratedIntegerDescriptor), ENUM_IMAGE_INDEX},
				{typeof (IntegerDescriptor), NUMBER_IMAGE_INDEX},
				{typeof (FloatDescriptor), NUMBER_IMAGE_INDEX},
				{typeof (StringDescriptor), STRING_IMAGE_INDEX},
				{typeof (EventStatusDescriptor), BELL_IMAGE_INDEX},
				{typeof (LogicManagerDescriptor), LOGIC_IMAGE_INDEX},
				{typeof (FixedRealDescriptor), NUMBER_IMAGE_INDEX},
				{typeof (EventStatusDescriptor), BELL_IMAGE_INDEX},
				{typeof (IArrayDescriptor), ARRAY_IMAGE_INDEX},
				{typeof (StructureParameterDescriptor), STRUCTURE_IMAGE_INDEX},
				{typeof (WgTimeDescriptor), DATE_TIME_IMAGE_INDEX},
				{typeof (WgTimeDescriptor), TIME_SPAN_IMAGE_INDEX}
			};

        public DelimitedNameTreeView()
		{
			// Images are added in a fixed order so their positions match the constants: Blank is
			// 0, Table2D 1, Table3D 2, Number 3, and so on up to TimeSpan at 16.
			ImageList = new ImageList();
			ImageList.ColorDepth = ColorDepth.Depth32Bit;
			ImageList.ImageSize = new System.Drawing.Size(TIME_SPAN_IMAGE_INDEX, TIME_SPAN_IMAGE_INDEX);

			ImageList.Images.Add(Obtanix.SidBuilder.Properties.Resources.Blank);       
			ImageList.Images.Add(Obtanix.SidBuilder.Properties.Resources.Table2D);
			ImageList.Images.Add(Obtanix.SidBuilder.Properties.Resources.Table3D);
			ImageList.Images.Add(Obtanix.SidBuilder.Properties.Resources.Number);
			ImageList.Images.Add(Obtanix.SidBuilder.Properties.Resources.Boolean);
			ImageList.Images.Add(Obtanix.SidBuilder.Properties.Resources.String);       
			ImageList.Images.Add(Obtanix.SidBuilder.Properties.Resources.Timer);
			ImageList.Images.Add(Obtanix.SidBuilder.Properties.Resources.OpenFolder);


			ImageList.Images.Add(Obtanix.SidBuilder.Properties.Resources.ClosedFolder);
			ImageList.Images.Add(Obtanix.SidBuilder.Properties.Resources.Function);
			ImageList.Images.Add(Obtanix.SidBuilder.Properties.Resources.Enum);
			ImageList.Images.Add(Obtanix.SidBuilder.Properties.Resources.Bell);
			ImageList.Images.Add(Obtanix.SidBuilder.Properties.Resources.LogicMgr);
			ImageList.Images.Add(Obtanix.SidBuilder.Properties.Resources.Array1D);
			ImageList.Images.Add(Obtanix.SidBuilder.Properties.Resources.Structure);
			ImageList.Images.Add(Obtanix.SidBuilder.Properties.Resources.DateTime);
			ImageList.Images.Add(Obtanix.SidBuilder.Properties.Resources.TimeSpan);
		}

		/// <summary>
		/// Follows the folder path of the name and removes the first item node, not a folder, with
		/// the last path segment as its text. The name needs at least one segment.
		/// </summary>
		public void RemoveNode(IParameterDescriptor descriptor)
		{
			string[] pathNames = descriptor.Name.AsArray;
			string nodeName = pathNames[pathNames.Length-1];

			TreeNodeCollection currentNodes = Nodes;
			// Descends one folder per segment except the last; if a folder is missing,
			// currentNodes becomes null and nothing is removed. For Top/Node1/Node3 it walks Top,
			// then Node1, and looks for Node3 among Node1's children.
			for (int i = 0; i < pathNames.Length-1 && currentNodes != null; i++)
			{
				TreeNode folder = FindNode(pathNames[i], currentNodes);
				currentNodes = folder != null ? folder.Nodes : null;
			}

			TreeNode node = null;
			if (currentNodes != null)
			{
				foreach (TreeNode candidate in currentNodes)
				{
					// Folder nodes carry CLOSED_FOLDER_IMAGE_INDEX as their image, so this test
					// keeps a folder with the same text as the leaf from being removed; only the
					// first match is taken.
					if (candidate.Text.Equals(nodeName) && candidate.ImageIndex != CLOSED_FOLDER_IMAGE_INDEX)
					{
						node = candidate;
						break;
					}
				}
			}

			if (node != null)
			{
				node.Remove();
			}		
		}

		/// <summary>
		/// Selects the first node, folder or leaf, whose text equals nodeName anywhere in the tree,
		/// in depth-first order; with no match the selection is left as it was.
		/// </summary>
		public void SelectNode(string nodeName)
		{
			TreeNode node = FindNodeInHierarchy(nodeName, Nodes);

			if (node != null)
			{
				this.SelectedNode = node;
			}
		}

		/// <summary>
		/// Selects the first node whose Tag is the descriptor or equals it; AddNode(descriptor)
		/// stores the descriptor itself as Tag, so passing that descriptor finds its leaf.
		/// </summary>
		public void SelectNode(object descriptor)
		{
			TreeNode node = FindNodeInHierarchy(descriptor, Nodes);

			if (node != null)
			{
				this.SelectedNode = node;
			}
		}

		#region Utility Functions
		/// <summary>
		/// Pre-order search: a node is tested before its children, and the first exact,
		/// case-sensitive text match wins.
		/// </summary>
		private TreeNode FindNodeInHierarchy(string nodeName, TreeNodeCollection nodes)
		{
			foreach (TreeNode node in nodes)
			{
				if (node.Text.Equals(nodeName))
				{
					return node;
				}

				TreeNode found = FindNodeInHierarchy(nodeName, node.Nodes);

				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		/// <summary>
		/// Looks only at the direct children, so AddNode and RemoveNode match folders level by
		/// level rather than anywhere in the tree.
		/// </summary>
		private TreeNode FindNode(string nodeName, TreeNodeCollection nodes)
		{
			foreach (TreeNode node in nodes)
			{
				if (node.Text.Equals(nodeName))
				{
					return node;
				}
			}
			return null;
		}

		// finds a specific object in the hierarchy
		private TreeNode FindNodeInHierarchy(object obj, TreeNodeCollection nodes)
		{
			foreach (TreeNode node in nodes)
			{
				// Reference identity is tried first, then Equals, so a tag that overrides Equals
				// can match an equal but distinct object.
				if (obj == node.Tag || obj.Equals(node.Tag))
				{
					return node;
				}

				TreeNode found = FindNodeInHierarchy(obj, node.Nodes);

				if (found != null)
				{
					return found;
				}
			}
			return null;
		}
		#endregion

		// tag is what gets returned when this node is selected
		public void AddNode(IParameterDescriptor descriptor)
		{
			// Uses the descriptor as its own tag, which is what SelectNode(object) looks for
			// later.
			AddNode(descriptor, descriptor);
		}

		// tag is what gets returned when this node is selected
		public void AddNode(IParameterDescriptor descriptor, object tag)
		{
      		TreeNode newNode = null;
			TreeNodeCollection currentNode = Nodes;
			string[] pathNames = descriptor.Name.AsArray;

			// this loop is for data access functions
			int currentNameIndex;
			// Every segment but the last is a folder: an existing child with that text is reused,
			// otherwise a new folder with closed and open icons and an empty ArrayList tag is
			// added. For A/B/C this leaves currentNode at B's children and currentNameIndex at 2,
			// the leaf's segment.
			for (currentNameIndex = 0; currentNameIndex < pathNames.Length-1; currentNameIndex++)
			{
                newNode = FindNode(pathNames[currentNameIndex], currentNode);

                if (newNode == null)
                {
                    newNode = new TreeNode(pathNames[currentNameIndex], CLOSED_FOLDER_IMAGE_INDEX, OPEN_FOLDER_IMAGE_INDEX);
                    newNode.Tag = new ArrayList();
                    currentNode.Add(newNode);
                }
                currentNode = newNode.Nodes;
            }

            // The check comes after the folder walk, so the folders on the path stay in the tree
            // even when the leaf itself is skipped.
            if (!IsSupportedDataType(descriptor))
            {
                return;
            }

            newNode = new TreeNode(pathNames[currentNameIndex]);
            currentNode.Add(newNode);
			AddNode(newNode, descriptor, tag);
        }

        private bool IsSupportedDataType(IParameterDescriptor descriptor)
        {
            if (descriptor is ParameterDescriptor)
            {
                // Length counts every cell and Rank is 2 here, so the bound is the row count: 26
                // cells divided by 2 gives 13 rows.
                for (int i = 0; i < (_imageMap.Length)/(uint) _imageMap.Rank; i++)
                {
                    // A ParameterDescriptor is supported only when its data type descriptor fits a
                    // row of _imageMap; other descriptor kinds are accepted by the type list
                    // below.
                    if ( ((Type)_imageMap[i, 0]).IsInstanceOfType(((ParameterDescriptor) descriptor).DataTypeDescriptor))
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
        /// Tags the leaf and picks its icon from the descriptor kind; a kind that matches no branch
        /// keeps the TreeNode's default image index.
        /// </summary>
        private void AddNode(TreeNode newNode, IParameterDescriptor descriptor, object tag)
        {
            newNode.Tag = tag;
            if (descriptor is ParameterDescriptor)
            {
                IDataTypeDescriptor dataDescriptor = ((ParameterDescriptor)descriptor).DataTypeDescriptor;
                if (dataDescriptor is WgTimeDescriptor)
                {
                    // Time descriptors are handled before the table lookup, so the time of day
                    // type gets the date-time icon and any other type gets the time-span icon.
                    newNode.ImageIndex = ((WgTimeDescriptor) dataDescriptor).Type == WgTimeDescriptor.WgTimeType.TimeOfDay
                        ? DATE_TIME_IMAGE_INDEX
                        : TIME_SPAN_IMAGE_INDEX;
                }
                else
                {
                    for (int i = 0; i < (_imageMap.Length)/(uint) _imageMap.Rank; i++)
                    {
                        if ( ((Type)_imageMap[i, 0]).IsInstanceOfType(dataDescriptor))
                        {
                            newNode.ImageIndex = (int) _imageMap[i, 1];
                            break;
                        }
                    }
                }
            }
            else if (descriptor is LookupTableDescriptor)
            {
                // The lookup table's IndexCount is used directly as the image index, so a count of
                // 1 shows the Table2D image and a count of 2 shows the Table3D image.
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

            // Setting the selected image to the normal one keeps the icon the same when the leaf
            // is selected.
            newNode.SelectedImageIndex = newNode.ImageIndex;
        }
    }
}

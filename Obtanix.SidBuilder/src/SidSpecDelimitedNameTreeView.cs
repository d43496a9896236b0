/*
 * Tree control that shows specification parameters as folders built from the segments of their
 * delimited names. Each leaf holds its descriptor in Tag and shows an icon chosen by descriptor
 * type through _imageMap. AddNode creates any missing folders on the way down, and RemoveNode
 * removes a leaf along with any folders that it leaves empty. GetLeafFullNames reads the leaves
 * back depth-first, and UpdateSelectedNode refreshes an icon after a data type changes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.SidBuilder.Properties;
using Obtanix.SidBuilder.Specification;
using Obtanix.SidBuilder.Specification.Descriptors;
using LookupTableDescriptor = Obtanix.SidBuilder.Specification.Descriptors.LookupTableDescriptor;
using FunctionDescriptor = Obtanix.SidBuilder.Specification.Descriptors.FunctionDescriptor;
using EnumeratedIntegerDescriptor = Obtanix.SidBuilder.Specification.Descriptors.EnumeratedIntegerDescriptor;
using BitFieldsDescriptor = Obtanix.SidBuilder.Specification.Descriptors.BitFieldsDescriptor;

namespace Obtanix.SidBuilder
{
    public class SidSpecDelimitedNameTreeView : MultiSelectTreeView, IDisposable
    {
        /// <summary>
        /// Maps exact runtime descriptor types to ImageList indices. A type that is not registered
        /// throws KeyNotFoundException on lookup.
        /// </summary>
        private readonly Dictionary<Type, int> _imageMap = new Dictionary<Type, int>();
        private readonly int _closedFolderImageIndex;
        private readonly int _openFolderImageIndex;

        public SidSpecDelimitedNameTreeView()
        {
            // Indices come from the order in which images are added, so the order of these Add
            // calls fixes every index stored below.
            ImageList = new ImageList
            {
                ColorDepth = ColorDepth.Depth32Bit,
                ImageSize = new Size(16, 16)
            };
            _closedFolderImageIndex = ImageList.Images.Add(Resources.ClosedFolder, ImageList.TransparentColor);
            _openFolderImageIndex = ImageList.Images.Add(Resources.OpenFolder, ImageList.TransparentColor);
            // Integer, float and fixed-real types share one number icon.
            var numberTypeImageIndex = ImageList.Images.Add(Resources.Number, ImageList.TransparentColor);
            _imageMap.Add(typeof(IntegerDescriptor), numberTypeImageIndex);
            _imageMap.Add(typeof(FloatDescriptor), numberTypeImageIndex);
            _imageMap.Add(typeof(FixedRealDescriptor), numberTypeImageIndex);
            var booleanTypeImageIndex = ImageList.Images.Add(Resources.Boolean, ImageList.TransparentColor);
            _imageMap.Add(typeof(BooleanDescriptor), booleanTypeImageIndex);
            var stringTypeImageIndex = ImageList.Images.Add(Resources.String, ImageList.TransparentColor);
            _imageMap.Add(typeof(StringDescriptor), stringTypeImageIndex);
            var lookupTable2DImageIndex = ImageList.Images.Add(Resources.Table2D, ImageList.TransparentColor);
            _imageMap.Add(typeof(LookupTableDescriptor), lookupTable2DImageIndex);
            // Table3D has no map entry. It is reached as the Table2D index plus one, so it must
            // stay directly after Table2D.
            ImageList.Images.Add(Resources.Table3D, ImageList.TransparentColor);
            var functionImageIndex = ImageList.Images.Add(Resources.Function, ImageList.TransparentColor);
            _imageMap.Add(typeof(FunctionDescriptor), functionImageIndex);
            var enumTypeImageIndex = ImageList.Images.Add(Resources.Enum, ImageList.TransparentColor);
            _imageMap.Add(typeof(EnumeratedIntegerDescriptor), enumTypeImageIndex); 
            var bitFieldsTypeImageIndex = ImageList.Images.Add(Resources.BitVector, ImageList.TransparentColor);
            _imageMap.Add(typeof(BitFieldsDescriptor), bitFieldsTypeImageIndex);
            var bitFieldBooleanTypeImageIndex = ImageList.Images.Add(Resources.Bell, ImageList.TransparentColor);
            _imageMap.Add(typeof(BitFieldBooleanDescriptor), bitFieldBooleanTypeImageIndex);
        }

        /// <summary>
        /// Searches the whole tree depth-first for a node whose Tag is this exact object. Does
        /// nothing if none is found.
        /// </summary>
        public void RemoveNode(IParameterDescriptor descriptor)
        {
            var nodeToRemove = FindNodeInHierarchy(descriptor, Nodes);
            if (nodeToRemove != null)
            {
                RemoveNode(nodeToRemove);
            }
        }

        /// <summary>
        /// Works upward recursively. For example, removing the only leaf under Engine/Fuel removes
        /// Fuel, and then Engine if it has no other children. Top-level nodes have a null Parent,
        /// which ends the recursion.
        /// </summary>
        private void RemoveNode(TreeNode node)
        {
            var parentNode = node.Parent;
            node.Remove();
            if (parentNode != null && parentNode.Nodes.Count == 0) // If your parent no longer has any children, remove it.
            {
                RemoveNode(parentNode);
            }
        }

        /// <summary>
        /// Looks only at direct children and compares Text case-sensitively. Returns the first
        /// match or null.
        /// </summary>
        private TreeNode FindNode(string nodeName, TreeNodeCollection nodes)
        {
            foreach (TreeNode node in nodes)
            {
                if (node.Text.Equals(nodeName)) return node;
            }
            return null;
        }

        /// <summary>
        /// Because descriptor is typed as object, == compares references, not values. Returns the
        /// first match in pre-order.
        /// </summary>
        private TreeNode FindNodeInHierarchy(object descriptor, TreeNodeCollection nodes)
        {
            foreach (TreeNode node in nodes)
            {
                if (descriptor == node.Tag) return node;
                var nodeInClosure = FindNodeInHierarchy(descriptor, node.Nodes);
                if(nodeInClosure != null) return nodeInClosure;
            }
            return null;
        }

        private TreeNode FindNode(object descriptor, TreeNodeCollection nodes)
        {
            foreach (TreeNode node in nodes)
            {
                if (descriptor == node.Tag) return node;
            }
            return null;
        }

        /// <summary>
        /// For the segments ["Engine", "Fuel", "Rate"], the loop finds or creates the folders
        /// Engine and Fuel, then adds the leaf Rate. A name with one segment skips the loop and
        /// goes straight in at the top level.
        /// </summary>
        public void AddNode(IParameterDescriptor descriptor, ParameterName name)
        {
            TreeNode newNode = null;
            var currentParentNode = Nodes;
            var splitName = name.AsArray;
            var i = 0;
            for (; i < splitName.Length - 1; ++i )
            {
                newNode = FindNode(splitName[i], currentParentNode);
                if(newNode == null)
                {
                    // Folder nodes are tagged with an empty list rather than a descriptor, which
                    // separates them from leaves in UpdateSelectedNode's type check.
                    newNode = new TreeNode(splitName[i], _closedFolderImageIndex, _openFolderImageIndex){Tag = new List<ParameterName>()};
                    currentParentNode.Add(newNode);
                }
                currentParentNode = newNode.Nodes;
            }
            // A sibling with the same text, leaf or folder, stops the add; the existing node and
            // its descriptor stay unchanged.
            if (FindNode(splitName[i], currentParentNode) != null) // Already there - return.
            {
                return;
            }
            newNode = new TreeNode(splitName[i]);
            currentParentNode.Add(newNode);
            AddNode(newNode, descriptor);
        }

        /// <summary>
        /// Spec items get the icon of their DataTypeDescriptor's type. A lookup table with
        /// IndexCount 2 gets the image added after Table2D; any other lookup table keeps the
        /// TreeNode's default index. Every other descriptor is looked up by its own runtime type.
        /// </summary>
        private void AddNode(TreeNode newNode, IParameterDescriptor descriptor)
        {
            newNode.Tag = descriptor;
            var node = descriptor as SpecItemDescriptor;
            if (node != null)
            {
                newNode.ImageIndex = _imageMap[node.DataTypeDescriptor.GetType()];
            }
            else if (descriptor is LookupTableDescriptor)
            {
                if (((LookupTableDescriptor)descriptor).IndexCount == 2)
                {
                    newNode.ImageIndex = _imageMap[descriptor.GetType()] + 1;
                }
            }
            else
            {
                newNode.ImageIndex = _imageMap[descriptor.GetType()];
            }
            newNode.SelectedImageIndex = newNode.ImageIndex;
        }

        public List<ParameterName> GetLeafFullNames()
        {
            var leafNames = new List<ParameterName>();
            AddLeafNames(Nodes, leafNames);
            return leafNames;
        }

        /// <summary>
        /// Recurses through folders and collects each childless node's name in tree order. Every
        /// leaf's Tag must be a SpecItemDescriptor, or the cast throws InvalidCastException.
        /// </summary>
        private void AddLeafNames(TreeNodeCollection nodes, List<ParameterName> leafNames)
        {
            foreach (TreeNode node in nodes)
            {
                if (node.Nodes.Count == 0)
                {
                    leafNames.Add(((SpecItemDescriptor)node.Tag).Name);
                }
                else
                {
                    AddLeafNames(node.Nodes, leafNames);
                }
            }
        }

        /// <summary>
        /// Recomputes the icon only for the single SelectedNode, and only if that node holds a
        /// SpecItemDescriptor; other selected nodes of a multi-selection are not updated.
        /// </summary>
        public void UpdateSelectedNode()
        {
            if (SelectedNode == null || SelectedNode.Tag == null || !(SelectedNode.Tag is SpecItemDescriptor))
            {
                return;
            }
            SelectedNode.ImageIndex = _imageMap[((SpecItemDescriptor)SelectedNode.Tag).DataTypeDescriptor.GetType()];
            SelectedNode.SelectedImageIndex = SelectedNode.ImageIndex;
            Refresh(); // Work around for a Microsoft Windows bug: when multiple nodes are selected.
        }
    }
}

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolDesigner.ParameterTree
{
    /// <summary>
    /// The settings of a file by their name spaces, for the generic settings editor: the root is
    /// named after the application, each part of a setting's dotted name but the last is a node,
    /// and a setting's editor control (made by the factory) goes to the node of its name space.
    /// Selecting or deselecting a node is reported to the selection callback.
    /// </summary>
    public class GenericSettingsTree : IDisposable
    {
        private readonly Action<TreeNode> _selectionChanged;
        private readonly GenericSettingsEditorControlDescriptorFactory _controlDescriptorFactory;
        private readonly List<GenericSettingsTreeNode> _nodes = new List<GenericSettingsTreeNode>();

        public GenericSettingsTree(string rootName, Action<TreeNode> selectionChanged, GenericSettingsEditorControlDescriptorFactory controlDescriptorFactory)
        {
            _selectionChanged = selectionChanged;
            _controlDescriptorFactory = controlDescriptorFactory;
            RootNode = CreateNode(rootName, null);
        }

        public GenericSettingsTreeNode RootNode { get; }

        /// <summary>
        /// Adds the setting's editor control under its name space; a setting of a kind that has
        /// no editor control is left out.
        /// </summary>
        public void AddParameter(IParameter parameter)
        {
            var controlDescriptor = _controlDescriptorFactory.CreateControlDescriptor(GetDescriptor(parameter));
            if (controlDescriptor == null)
            {
                return;
            }

            var node = RootNode;
            var subNames = parameter.Name.AsArray;
            for (int i = 0; i < subNames.Length - 1; i++)
            {
                node = node.Nodes.OfType<GenericSettingsTreeNode>().FirstOrDefault(child => child.Name == subNames[i])
                    ?? CreateNode(subNames[i], node);
            }

            node.ControlDescriptors.Add(controlDescriptor);
        }

        /// <summary>
        /// Gives every editor control of the tree that shows numbers the number format.
        /// </summary>
        public void SetNumberFormat(NumberFormat numberFormat)
        {
            foreach (var formatable in _nodes.SelectMany(node => node.ControlDescriptors).OfType<IFormatable>())
            {
                formatable.NumberFormat = numberFormat;
            }
        }

        public void Dispose()
        {
            foreach (var node in _nodes)
            {
                node.PropertyChanged -= NodePropertyChanged;
            }
        }

        private GenericSettingsTreeNode CreateNode(string name, TreeNode parent)
        {
            var node = new GenericSettingsTreeNode(name, parent);
            parent?.Nodes.Add(node);
            node.PropertyChanged += NodePropertyChanged;
            _nodes.Add(node);
            return node;
        }

        private void NodePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(TreeNode.IsSelected))
            {
                _selectionChanged?.Invoke((TreeNode)sender);
            }
        }

        private static IParameterDescriptor GetDescriptor(IParameter parameter)
        {
            switch (parameter)
            {
                case IBasicOrArrayParameter basicOrArray:
                    return basicOrArray.Descriptor;
                case LookupTableParameter lookupTable:
                    return lookupTable.Descriptor;
                case ILogicManagerParameter logicManager:
                    return logicManager.Descriptor;
                default:
                    return null;
            }
        }
    }
}

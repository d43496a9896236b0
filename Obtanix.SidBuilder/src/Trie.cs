/*
 * Generic string-path tree: Add stores a value at the end of a path of subkeys, and
 * TraversePreOrder walks the tree. The walk reports each interior node through enterInterior and
 * exitInterior calls that bracket its children, and reports each leaf through atLeaf.
 */
using System;
using System.Collections.Generic;

namespace Obtanix.SidBuilder
{
    internal class Trie<T> where T : class
    {
        public delegate void AtLeafAction(string subKey, T value);

        private class Node
        {
            public string SubKey;
            public T Value;
            public List<Node> Children = new List<Node>();
            public Node(string subKey, T value)
            {
                SubKey = subKey;
                Value = value;
            }
            public Node(string subKey)
            {
                SubKey = subKey;
            }
        }

        private List<Node> _topNodes = new List<Node>();

        public Trie() { }

        /// <summary>
        /// key must have at least one element; an empty array fails when the leaf is indexed at -1.
        /// Interior segments reuse the first matching child. The leaf is always appended, so adding
        /// the same key twice produces two sibling leaves.
        /// </summary>
        public void Add(string[] key, T value)
        {
            var nodes = _topNodes;
            // Interior nodes.
            for(var i=0; i<key.Length-1; ++i)
            {
                var subKey = key[i];
                var node = nodes.Find(node1 => node1.SubKey.Equals(subKey));
                nodes = node != null ? node.Children : AddInteriorNode(nodes, subKey);
            }
            // Leaf node.
            nodes.Add(new Node(key[key.Length - 1], value));
        }

        public void TraversePreOrder(Action<string> enterInterior, AtLeafAction atLeaf, Action<string> exitInterior)
        {
            TraversePreOrder(_topNodes, enterInterior, atLeaf, exitInterior);
        }

        /// <summary>
        /// Children are visited in insertion order. After adding ["a","b"], ["a","c"] and ["d"],
        /// the calls are enter a, leaf b, leaf c, exit a, leaf d. A node with children is treated
        /// only as interior, so any Value it holds is not passed to atLeaf.
        /// </summary>
        private void TraversePreOrder(List<Node> nodes, Action<string> enterInterior, AtLeafAction atLeaf, Action<string> exitInterior)
        {
            foreach (var node in nodes)
            {
                if(node.Children.Count == 0)
                {
                    atLeaf(node.SubKey, node.Value);
                }
                else
                {
                    enterInterior(node.SubKey);
                    TraversePreOrder(node.Children, enterInterior, atLeaf, exitInterior);
                    exitInterior(node.SubKey);
                }
            }
        }

        /// <summary>
        /// Returns the new node's child list so that Add can continue down into it.
        /// </summary>
        private List<Node> AddInteriorNode(List<Node> nodes, string subKey)
        {
            var newNode = new Node(subKey);
            nodes.Add(newNode);
            return newNode.Children;
        }
    }
}

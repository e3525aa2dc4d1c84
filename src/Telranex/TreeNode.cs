using System;
using System.Collections.Generic;

namespace Telranex
{
    /// <summary>
    /// A node of a tree: its data and its child nodes.
    /// </summary>
    [Serializable]
    public class TreeNode<T>
    {
        public T Data { get; }
        public List<TreeNode<T>> Children { get; } = new List<TreeNode<T>>();

        public TreeNode(T data)
        {
            Data = data;
        }

        public TreeNode<T> AddChild(T data)
        {
            var child = new TreeNode<T>(data);
            Children.Add(child);
            return child;
        }
    }
}

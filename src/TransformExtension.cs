/*
 * Extension methods for walking a Transform hierarchy: building a tree copy, resolving a
 * slash-separated path, three traversal orders, and building a backslash-joined full path. The
 * depth-first traversals recurse through nested iterators and yield lazily. The breadth-first
 * traversal keeps the current and next level in two static lists that each call clears and reuses.
 */
using System.Collections.Generic;
using System.Text;
using Telranex;
using JetBrains.Annotations;
using UnityEngine;

public static class TransformExtension
{
    public enum IterateOption
    {
        Allow,
        Skip,
        AllowWithoutChildren,
    }
    
    public static TreeNode<Transform> GetAllChildrenTree(this Transform root)
    {
        var rootNode = new TreeNode<Transform>(root);
        BuildTree(rootNode);
        return rootNode;
    }

    /// <summary>
    /// Adds each child in sibling order to the node that AddChild returns, then recurses into it,
    /// so the tree mirrors the whole hierarchy depth-first.
    /// </summary>
    private static void BuildTree(TreeNode<Transform> sourceNode)
    {
        for (int i = 0; i < sourceNode.Data.childCount; i++)
        {
            var child = sourceNode.Data.GetChild(i);
            BuildTree(sourceNode.AddChild(child));
        }
    }

    /// <summary>
    /// Finds a child by path using recursion
    /// </summary>
    public static Transform FindByPath(this Transform sourceTransform, string path)
    {
        string name;
        // Resolves one segment per call: for "a/b/c" it finds child a, then recurses with "b/c".
        // The last segment goes straight to Find, and a missing segment returns null.
        int index = path.IndexOf('/');
        if (index != -1)
        {
            name = path.Substring(0, index);
        }
        else
        {
            return sourceTransform.Find(path);
        }

        Transform element = sourceTransform.Find(name);
        if (element != null)
        {
            string subString = path.Substring(name.Length + 1, path.Length - name.Length - 1);
            return FindByPath(element, subString);
        }

        return null;
    }
    
    private static List<Transform> tempParents = new List<Transform>();
    private static List<Transform> tempChildren = new List<Transform>();
    
    /// <summary>
    /// Pre-order: each child is yielded before its descendants. With skipDisabled, a child whose
    /// own activeSelf is false is skipped along with its whole subtree.
    /// </summary>
    public static IEnumerable<Transform> IterateAllChildren(this Transform root, bool skipDisabled)
    {
        for (int i = 0; i < root.childCount; i++)
        {
            Transform child = root.GetChild(i);

            if (!skipDisabled || child.gameObject.activeSelf)
            {
                yield return child;

                foreach (var element in child.IterateAllChildren(skipDisabled))
                {
                    yield return element;
                }
            }
        }
    }
    
    public static IEnumerable<Transform> IterateAllChildrenVertically(this Transform root, [CanBeNull] System.Func<Transform, bool> skipChildrenCallback)
    {
        for (int i = 0; i < root.childCount; i++)
        {
            Transform child = root.GetChild(i);
            yield return child;
         
            // Если колбэк вернул true, обход детей этого объекта пропускается
            if (skipChildrenCallback == null || skipChildrenCallback(child) == false)
            {
                foreach (var element in child.IterateAllChildrenVertically(skipChildrenCallback))
                {
                    yield return element;
                }
            }

        }
    }
    
    /// <summary>
    /// Breadth-first: yields every child of the current level before going deeper, e.g. a root with
    /// A (child A1) and B yields A, B, A1. Each child is yielded, but a true predicate keeps its
    /// children out of the next level.
    /// </summary>
    public static IEnumerable<Transform> IterateAllChildrenHorizontally(this Transform root, System.Predicate<Transform> skipChildrenPredicate)
    {
        tempParents.Clear();
        tempChildren.Clear();
        
        tempParents.Add(root);
        
        while(tempParents.Count > 0)
        {
            foreach (var parent in tempParents)
            {
                for (int i = 0; i < parent.childCount; i++)
                {
                    var child = parent.GetChild(i);
                    yield return child;
                    
                    if (skipChildrenPredicate == null || skipChildrenPredicate(child) == false)
                        tempChildren.Add(child);
                }    
            }
            
            tempParents.Clear();
            
            // The next level is copied only after the foreach over tempParents ends, because that
            // list can't change while it is being iterated.
            foreach (var child in tempChildren)
            {
                tempParents.Add(child);
            }
            
            tempChildren.Clear();
        }
    }
    
    public static string GetFullPath(this Transform transform)
    {
        StringBuilder sb = new StringBuilder();
        
        Transform currentTransform = transform;

        do
        {
            bool loopFirstIteration = sb.Length == 0;
            sb.Insert(0, currentTransform.name);

            // The name was just prepended, so inserting at its length puts the separator between
            // it and the rest; e.g. child B under parent A gives "B", then "AB", then "A\B".
            if (!loopFirstIteration)
                sb.Insert(currentTransform.name.Length, "\\");

            currentTransform = currentTransform.parent;

        } while (currentTransform != null);

        return sb.ToString();
    }
}

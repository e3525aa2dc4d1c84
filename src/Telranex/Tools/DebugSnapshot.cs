/*
 * Captures the hierarchy of every loaded scene into a tree of HierarchyNode records, each carrying
 * a JSON form of its GameObject. MakeSnapshot makes one depth-0 root per loaded scene,
 * BuildSceneTree adds that scene's root objects at depth 1, and BuildGameObjectTree recurses
 * through transform children, giving each child its parent's depth plus one. The result is a list
 * of scene roots holding only strings and numbers, with no reference to live objects, so it can be
 * kept after the scene changes, as DebugSnapshotData does.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace Telranex.Tools
{
    public class DebugSnapshot
    {
        /// <summary>
        /// Serializable so Unity can store it as field data; scene nodes leave jsonData null, and
        /// isExpanded is left false when the tree is built.
        /// </summary>
        [Serializable]
        public class HierarchyNode
        {
            public int siblingIndex;
            public string gameObjectName; 
            public string jsonData;
            public int depth;
            public bool isExpanded;
        }

        public static List<TreeNode<HierarchyNode>> MakeSnapshot()
        {
            var rootNodes = new List<TreeNode<HierarchyNode>>();

            for (int i = 0; i < SceneManager.sceneCountInBuildSettings; i++)
            {
                // Only loaded scenes come back valid here, so build scenes that are not loaded are
                // skipped, and loaded scenes outside build settings are never visited.
                var scene = SceneManager.GetSceneByBuildIndex(i);
                if (scene.IsValid())
                {
                    TreeNode<HierarchyNode> sceneRootNode = new TreeNode<HierarchyNode>(
                        new HierarchyNode()
                        {
                            gameObjectName = scene.name,
                            siblingIndex = 0,
                            depth = 0
                        });
                    
                    rootNodes.Add(sceneRootNode);
                    BuildSceneTree(sceneRootNode, scene);
                }
            }

            return rootNodes;
        }

        static void BuildSceneTree(TreeNode<HierarchyNode> sceneRootNode, Scene scene)
        {
            GameObject[] rootGameObjects = scene.GetRootGameObjects();

            foreach (GameObject rootGameObject in rootGameObjects)
            {
                // Root objects record their real index among the scene roots; nested children use
                // the loop index, which equals their sibling index because GetChild(i) is used.
                TreeNode<HierarchyNode> childNode = sceneRootNode.AddChild(
                    new HierarchyNode()
                    {
                        gameObjectName = rootGameObject.name, 
                        siblingIndex = rootGameObject.transform.GetSiblingIndex(),
                        jsonData = DebugUtils.ToJson(rootGameObject),
                        depth = 1,
                    }
                );

                BuildGameObjectTree(childNode, rootGameObject);
            }
        }

        /// <summary>
        /// Depth-first: each child's whole subtree is filled before its next sibling is visited,
        /// and children keep transform order.
        /// </summary>
        static void BuildGameObjectTree(TreeNode<HierarchyNode> node, GameObject gameObject)
        {
            for (int i = 0; i < gameObject.transform.childCount; i++)
            {
                GameObject childGameObject = gameObject.transform.GetChild(i).gameObject;

                TreeNode<HierarchyNode> childNode = node.AddChild(
                    new HierarchyNode()
                    {
                        gameObjectName = childGameObject.name, 
                        siblingIndex = i,
                        depth = node.Data.depth + 1,
                        jsonData = DebugUtils.ToJson(childGameObject)
                    }
                );

                BuildGameObjectTree(childNode, childGameObject);
            }
        }
    }
}

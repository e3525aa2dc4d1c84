/*
 * ScriptableObject holding captured scene trees plus viewer state: the opened file path and the
 * selected object's name and index path.
 */
using System.Collections.Generic;
using UnityEngine;
using Telranex.Tools;

namespace Telranex.Tools
{
    public class DebugSnapshotData : ScriptableObject
    {
        public List<TreeNode<DebugSnapshot.HierarchyNode>> rootNodes;
        
        public string openedFilePath = "";

        public List<int> selectedGOHierarchyPath = new List<int>();
        public string selectedGOName = "";
    }
}

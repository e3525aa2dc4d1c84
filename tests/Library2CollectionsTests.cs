/*
 * Checks Telranex collection, transform and debug helpers against fixed inputs. The first two
 * tests cover the enumerable extensions, MultipleList with its internal iterator, the matrix, the
 * world-space grid and the frame-based load balancing check. The last two build small object
 * hierarchies or buildable scenes, then check tree building, path lookup, iteration orders,
 * component search and the JSON snapshot of loaded scenes. Of these checks, only load balancing
 * counts frames through the player loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using DG.Tweening;
using Telranex;
using Telranex.Tools;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class Library2CollectionsTests : EngineTest
{
    private static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    /// <summary>
    /// Joins names with commas so that whole orders can be compared as one string.
    /// </summary>
    private static string Names(IEnumerable<Transform> items) => string.Join(",", items.Select(x => x.name));

    [Fact]
    public void L17_PicksWeightedRandomMinMaxAndFindsKeys()
    {
        // The total positive weight is 4, so in 1000 picks a expects about 250 and b about 750,
        // while c's negative weight keeps it out. The fixed seed makes the draws repeatable.
        var weights = new Dictionary<string, float> { ["a"] = 1, ["b"] = 3, ["c"] = -2 };
        var random = new System.Random(1);
        var picks = Enumerable.Range(0, 1000).Select(_ => weights.Keys.Random(x => weights[x], random)).ToList();
        Assert.InRange(picks.Count(x => x == "a"), 200, 300);
        Assert.InRange(picks.Count(x => x == "b"), 700, 800);
        Assert.DoesNotContain("c", picks);
        // No Random is passed here, so these draws aren't seeded. Weights 1, 0, 3 give index 2
        // about 750 of 1000 picks and index 1 none.
        var indices = Enumerable.Range(0, 1000).Select(_ => new[] { 1f, 0f, 3f }.RandomIndex(x => x)).ToList();
        Assert.InRange(indices.Count(x => x == 2), 700, 800);
        Assert.DoesNotContain(1, indices);
        // Empty and null sources both give null rather than throwing.
        Assert.Null(new string[0].Random(x => 1f));
        Assert.Null(((string[])null).Random());
        Assert.Contains(new[] { "x", "y" }.Random(), new[] { "x", "y" });

        var words = new[] { "ccc", "a", "bb", "dddd" };
        Assert.Equal("a", IEnumerableExt.Min(words, x => x.Length));
        // The predicate filters before comparing: among lengths over 1 the shortest is bb, and
        // among lengths under 4 the longest is ccc.
        Assert.Equal("bb", IEnumerableExt.Min(words, x => x.Length, x => x.Length > 1));
        Assert.Equal("dddd", IEnumerableExt.Max(words, x => x.Length));
        Assert.Equal("ccc", IEnumerableExt.Max(words, x => x.Length, x => x.Length < 4));
        // A rejected first item with the largest value must not hide the passing ones.
        Assert.Equal("bb", IEnumerableExt.Max(new[] { "dddd", "a", "bb" }, x => x.Length, x => x.Length < 4));
        // Issue 12.21: with no item passing, the predicate is never handed a null.
        Assert.Null(IEnumerableExt.Min(words, x => x.Length, x => x.Length > 9));
        Assert.Null(IEnumerableExt.Max(words, x => x.Length, x => x.Length > 9));
        Assert.Null(IEnumerableExt.Max(new[] { "a" }, x => 1, x => false));

        var list = Enumerable.Range(0, 10).ToList();
        Assert.True(list.IsIndexValid(9));
        Assert.False(list.IsIndexValid(10));
        Assert.False(list.IsIndexValid(-1));
        Assert.False(new List<int>().IsIndexValid(0));
        // Shuffle works in place. The values stay 0..9, and the test expects the order to differ
        // from the sorted one.
        list.Shuffle();
        Assert.Equal(Enumerable.Range(0, 10), list.OrderBy(x => x));
        Assert.NotEqual(Enumerable.Range(0, 10), list);

        var ages = new Dictionary<string, int> { ["ann"] = 30, ["bob"] = 12, ["cid"] = 40 };
        Assert.True(ages.FindKey(x => x.Value < 20, out var young));
        Assert.Equal("bob", young);
        // With no match, the out key is the default, null, while FindKeys gives an empty
        // collection, not null.
        Assert.False(ages.FindKey(x => x.Value > 50, out var none));
        Assert.Null(none);
        Assert.True(ages.FindKeys(x => x.Value > 20, out var older));
        Assert.Equal(new[] { "ann", "cid" }, older.OrderBy(x => x));
        Assert.False(ages.FindKeys(x => x.Value > 50, out var noKeys));
        Assert.Empty(noKeys);

        Assert.Equal(new[] { Timer.StartState.Full, Timer.StartState.Expired }, EnumUtils.GetValues<Timer.StartState>());
        Assert.Equal(StandardShaderExt.BlendMode.Transparent, EnumUtils.ToList<StandardShaderExt.BlendMode>()[3]);
    }

    [Fact]
    public void L17_MultipleListIndexesAcrossListsAndTheIteratorWalksThem()
    {
        List<int> first = new List<int> { 1, 2, 3 }, empty = new List<int>(), last = new List<int> { 4, 5 };
        // The lists are viewed, not copied: the empty one is skipped in indexing, and writes go to
        // the underlying list.
        var multiple = new MultipleList<int>(first, empty, last);
        // Count 5 is 3 + 0 + 2. Index 2 is first[2], index 3 is last[0] and index 4 is last[1].
        Assert.Equal(5, multiple.Count);
        Assert.Equal(3, multiple[2]);
        Assert.Equal(5, multiple[4]);
        multiple[3] = 40;
        Assert.Equal(40, last[0]);
        // Writing past the end is expected not to throw, while reading index 5 does. Once last
        // grows to 3 items, index 5 becomes valid and reads last[2].
        multiple[9] = 90;
        Assert.Throws<IndexOutOfRangeException>(() => multiple[5]);
        last.Add(6);
        Assert.Equal(6, multiple[5]);

        // MultipleIterator is internal; made through its constructor, it walks the collections, skipping the null one.
        var type = typeof(MultipleList<>).Assembly.GetType("MultipleIterator`1").MakeGenericType(typeof(int));
        // The constructor takes an array of collections. The walk follows the live lists, so it
        // sees the 40 written through multiple and the 6 added to last.
        var iterator = (IEnumerator<int>)Activator.CreateInstance(type, new object[] { new IEnumerable<int>[] { first, empty, null, last } });
        var walked = new List<int>();
        while (iterator.MoveNext())
        {
            walked.Add(iterator.Current);
        }
        Assert.Equal(new[] { 1, 2, 3, 40, 5, 6 }, walked);
        Assert.False(iterator.MoveNext());
        iterator.Dispose();

        var matrix = new MatrixUtils.Matrix<int>();
        Assert.Equal(0, matrix.ColumnsCount);
        matrix.rows.Add(new MatrixUtils.Row<int> { cells = { 1, 2, 3 } });
        matrix.rows.Add(new MatrixUtils.Row<int> { cells = { 4 } });
        matrix[1, 0] = 7;
        Assert.Equal(7, matrix.rows[1].cells[0]);
        Assert.Equal(3, matrix[0, 2]);
        // Rows of 3 and 1 cells give a column count of 3; indexing is [row, column].
        Assert.Equal(3, matrix.ColumnsCount);
        Assert.NotNull(new MatrixUtils.MatrixIterator<int>(matrix));

        // 4 rows over x -4..4 and 2 columns over z -2..2.
        var grid = new WorldSpaceGrid<string>(4, 2, new Bounds(Vector3.zero, new Vector3(8, 0, 4)));
        // For (-3.5, 1.5), x is 0.5 past -4, so cell 0, and z is 3.5 past -2, so cell 1.
        Assert.Equal(new Vector2Int(0, 1), grid.WorldToLocal(new Vector3(-3.5f, 0, 1.5f)));
        Assert.Equal(new Vector2Int(2, 0), grid.WorldToLocal(new Vector3(1, 0, -1)));
        // Points below the bounds map to 0. The far corner (4, 2), however, maps to (8/2, 4/2) =
        // (4, 2), outside the 4 by 2 grid, until ClampLocalPosition brings it to (3, 1).
        Assert.Equal(new Vector2Int(0, 0), grid.WorldToLocal(new Vector3(-10, 0, -10)));
        var edge = grid.WorldToLocal(new Vector3(4, 0, 2));
        Assert.Equal(new Vector2Int(4, 2), edge);
        Assert.Equal(new Vector2Int(3, 1), grid.ClampLocalPosition(edge));
        grid[3, 1] = "corner";
        Assert.Equal("corner", grid.Grid[3, 1]);

        // Half a second at 60 ticks: index 7 runs on frames 7 and 37.
        PlayerLoop.Play();
        Frames(7);
        // 0.5 s at 60 ticks is a 30-frame cycle. After 7 frames, indices 7 and 37 (37 mod 30 = 7)
        // are due and 8 is not, while a 0.001 s period, shorter than one frame, is due on every
        // frame.
        Assert.True(LoadBalancingUtils.CheckNeedCalculate(7, 0.5f));
        Assert.True(LoadBalancingUtils.CheckNeedCalculate(37, 0.5f));
        Assert.False(LoadBalancingUtils.CheckNeedCalculate(8, 0.5f));
        Assert.True(LoadBalancingUtils.CheckNeedCalculate(8, 0.001f));
        Frames(1);
        // On the next frame, index 7 is no longer due.
        Assert.False(LoadBalancingUtils.CheckNeedCalculate(7, 0.5f));
    }

    [Fact]
    public void L18_TransformTreePathsIterationsAndFullPath()
    {
        var root = new GameObject("Root");
        var a = Child(root, "A");
        Child(a, "A1");
        var a2 = Child(a, "A2");
        var a2x = Child(a2, "A2x");
        var b = Child(root, "B");
        b.AddComponent<BoxCollider>();
        a2x.AddComponent<BoxCollider>();
        // A2 is made inactive, with A2x under it, to show which walks include inactive branches.
        a2.SetActive(false);

        // The tree includes inactive A2 and its child.
        var tree = root.transform.GetAllChildrenTree();
        Assert.Same(root.transform, tree.Data);
        Assert.Equal("A,B", Names(tree.Children.Select(x => x.Data)));
        Assert.Equal("A1,A2", Names(tree.Children[0].Children.Select(x => x.Data)));
        Assert.Same(a2x.transform, tree.Children[0].Children[1].Children.Single().Data);

        // Paths use '/' and start below the receiver, and an unknown first step gives null.
        Assert.Same(a2x.transform, root.transform.FindByPath("A/A2/A2x"));
        Assert.Same(b.transform, root.transform.FindByPath("B"));
        Assert.Null(root.transform.FindByPath("C/A2/A2x"));

        // The walk is depth-first with parents before children. Passing true drops inactive A2 and
        // the whole branch under it.
        Assert.Equal("A,A1,A2,A2x,B", Names(root.transform.IterateAllChildren(false)));
        Assert.Equal("A,A1,B", Names(root.transform.IterateAllChildren(true)));
        // The predicate stops descent below matching nodes, so A is listed but A1 and A2 are not.
        // Horizontal walks list nodes level by level, and when A2 matches, its child A2x is left
        // out.
        Assert.Equal("A,B", Names(root.transform.IterateAllChildrenVertically(x => x.name == "A")));
        Assert.Equal("A,B,A1,A2,A2x", Names(root.transform.IterateAllChildrenHorizontally(null)));
        Assert.Equal("A,B,A1,A2", Names(root.transform.IterateAllChildrenHorizontally(x => x.name == "A2")));
        // The full path joins names from the scene root down with backslashes.
        Assert.Equal("Root\\A\\A2\\A2x", a2x.transform.GetFullPath());
        Assert.Equal("Root", root.transform.GetFullPath());

        // Inactive objects included, only the given scene's.
        Assert.Equal(2, MonobehaviourUtils.GetAllSceneComponents<BoxCollider>().Count);
        var other = SceneManager.CreateScene("Other");
        // A fresh scene has no colliders, which shows the scene argument limits the search.
        Assert.Empty(MonobehaviourUtils.GetAllSceneComponents<BoxCollider>(other));
    }

    [Fact]
    public void L18_SnapshotListsLoadedScenesWithEachObjectAsJson()
    {
        SceneManager.AddToBuildSettings("First", () =>
        {
            var root = new GameObject("Root");
            var moving = Child(root, "Mover");
            moving.layer = 5;
            moving.SetActive(false);
            var animation = moving.AddComponent<DOTweenAnimation>();
            animation.target = root.transform;
            animation.duration = 2;
            new GameObject("Second root");
        });
        SceneManager.AddToBuildSettings("Second", () => new GameObject("Lone"));
        // Registered without content and never loaded, so it is absent from the snapshot.
        SceneManager.AddToBuildSettings("Never loaded");
        SceneManager.LoadScene("First");
        SceneManager.LoadScene("Second", LoadSceneMode.Additive);

        // The snapshot is a list of scene nodes in load order. Scene nodes have depth 0, their
        // root objects depth 1 with a sibling index, and Mover depth 2.
        var snapshot = DebugSnapshot.MakeSnapshot();
        Assert.Equal(new[] { "First", "Second" }, snapshot.Select(x => x.Data.gameObjectName));
        Assert.Equal(0, snapshot[0].Data.depth);
        var roots = snapshot[0].Children;
        Assert.Equal(new[] { "Root", "Second root" }, roots.Select(x => x.Data.gameObjectName));
        Assert.Equal(new[] { 0, 1 }, roots.Select(x => x.Data.siblingIndex));
        Assert.Equal("Lone", snapshot[1].Children.Single().Data.gameObjectName);
        var mover = roots[0].Children.Single().Data;
        Assert.Equal(2, mover.depth);

        // jsonData holds the object's name, activeSelf, layer and a components array with the
        // Transform first.
        var json = JsonDocument.Parse(mover.jsonData).RootElement;
        Assert.Equal("Mover", json.GetProperty("name").GetString());
        Assert.False(json.GetProperty("activeSelf").GetBoolean());
        Assert.Equal(5, json.GetProperty("layer").GetInt32());
        var components = json.GetProperty("components");
        Assert.Equal("Transform", components[0].GetProperty("type").GetString());
        var tween = components[1];
        Assert.Equal("DOTweenAnimation", tween.GetProperty("type").GetString());
        // The object reference is written as the object's name and the number as a string, and the
        // tweens field is left out of the component's JSON.
        Assert.Equal("Root", tween.GetProperty("target").GetString());
        Assert.Equal("2", tween.GetProperty("duration").GetString());
        Assert.False(tween.TryGetProperty("tweens", out _));
    }
}

// The example does the host's part, as the engine does when it opens a scene and plays it: it
// registers the cell scenes in the build settings, creates the scene's objects with their
// serialized fields set as a scene file would set them, and runs frames. Everything else is the
// add-on's own code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DynamicLoadingKit;
using UnityEngine;

static class Program
{
    const int Rows = 8, Columns = 8;
    const float CellSize = 10f;

    static World world;
    static GameObject player;

    static void Main()
    {
        // The cell scenes of both LODs and of the group name the far LOD is renamed to later.
        foreach (string group in new[] { "Near", "Far", "Distant" })
            for (int column = 1; column <= Columns; column++)
                for (int row = 1; row <= Rows; row++)
                    EngineHost.AddSceneToBuildSettings(group + "_" + column + "_" + row);

        BuildScene();

        RunUntilIdle();
        Print("At start");

        foreach (Vector3 position in new[] { new Vector3(45, 0, 35), new Vector3(55, 0, 35), new Vector3(55, 0, 55), new Vector3(75, 0, 75) })
        {
            player.transform.position = position;
            RunUntilIdle();
            Print("After moving the player to " + position);
        }

        world.ResetWorld(8, 8, 1);
        RunUntilIdle();
        Print("After a world reset by shifting (cell 8,8 is the new origin)");

        Set(world, "worldResetStrategy", WorldResetStrategy.DuplicateWorld);
        world.ResetWorld(6, 6, 1);
        RunUntilIdle();
        Print("After a world reset by duplication (cell 6,6 is the new origin)");

        world.ChangeGroupNameOfLOD(1, 2, "Distant");
        RunUntilIdle();
        Print("After renaming LOD 2's group to Distant");

        foreach (string error in EngineHost.LoggedErrors)
            Console.WriteLine("Error: " + error);
    }

    /// <summary>
    /// The scene: a World with one 8x8 grid layer of two LODs, its loader, sub controller,
    /// destroyer, hierarchy organizer and execution controller, a loading pattern repository with
    /// a ring pattern, and a player with an Active Grid.
    /// </summary>
    static void BuildScene()
    {
        GameObject worldObject = new GameObject("World");
        worldObject.SetActive(false);
        AsyncSceneLoader loader = worldObject.AddComponent<AsyncSceneLoader>();
        SimpleCellObjectDestroyer destroyer = worldObject.AddComponent<SimpleCellObjectDestroyer>();
        NonPoolingPrimaryCellObjectSubController subController = worldObject.AddComponent<NonPoolingPrimaryCellObjectSubController>();
        Set(subController, "cellObjectLoader", loader);
        Set(subController, "cellObjectDestroyer", destroyer);
        StandardHierarchyOrganizer organizer = worldObject.AddComponent<StandardHierarchyOrganizer>();
        Set(organizer, "groupObjectsFromSameLOD", true);
        TimeSlicedExecutionController executionController = worldObject.AddComponent<TimeSlicedExecutionController>();

        WorldGridBase grid = ScriptableObject.CreateInstance<WorldGridBase>();
        grid.name = "Example Grid";
        Set(grid, "rows", Rows);
        Set(grid, "columns", Columns);
        Set(grid, "rowLengths", Enumerable.Repeat(CellSize, Rows).ToArray());
        Set(grid, "columnWidths", Enumerable.Repeat(CellSize, Columns).ToArray());
        Set(grid, "gridLODDetails", new[] { LOD("Near"), LOD("Far") });

        GridLayerState layer = new GridLayerState();
        Set(layer, "worldGrid", grid);
        Set(layer, "cellListeners", new CellListener[0]);
        Set(layer, "lodOverrides", new LODOverride[0]);

        world = worldObject.AddComponent<World>();
        Set(world, "gridLayerStates", new[] { layer });
        Set(world, "primaryCellObjectSubController", subController);
        Set(world, "hierarchyOrganizer", organizer);
        Set(world, "executionController", executionController);

        LoadingPatternRepository repository = ScriptableObject.CreateInstance<LoadingPatternRepository>();
        Set(repository, "loadingPatterns", new[] { RingPattern() });

        player = new GameObject("Player");
        player.SetActive(false);
        player.transform.position = new Vector3(35, 0, 35);
        ActiveGrid activeGrid = player.AddComponent<ActiveGrid>();
        ActiveGridLayerState activeLayer = new ActiveGridLayerState();
        Set(activeLayer, "repositoryIndexOfLoadingPattern", 0);
        Set(activeGrid, "world", world);
        Set(activeGrid, "loadingPatternRepository", repository);
        Set(activeGrid, "activeGridLayerStates", new[] { activeLayer });

        worldObject.SetActive(true);
        player.SetActive(true);
    }

    static GridLODDetails LOD(string groupName)
    {
        GridLODDetails lod = new GridLODDetails();
        Set(lod, "groupName", groupName);
        return lod;
    }

    /// <summary>
    /// A ring pattern around a one-cell inner area: the 3x3 block at LOD 1 and the ring around
    /// it at LOD 2.
    /// </summary>
    static LoadingPattern RingPattern()
    {
        List<PatternElement> elements = new List<PatternElement>();
        for (int row = -2; row <= 2; row++)
            for (int column = -2; column <= 2; column++)
                elements.Add(new PatternElement(new CellClass(row, column, 0), Math.Max(Math.Abs(row), Math.Abs(column)) <= 1 ? 0 : 1));

        CellPattern cellPattern = new CellPattern();
        Set(cellPattern, "dnaCell", new CellClass(0, 0, 0));
        Set(cellPattern, "patternElements", elements.ToArray());
        Set(cellPattern, "levelsOfDetailThickness", new[] { 1, 1 });
        Set(cellPattern, "loadingPatternType", LoadingPatternType.UniformRing);

        LoadingPattern pattern = new LoadingPattern();
        Set(pattern, "name", "Ring");
        Set(pattern, "usesLOD", true);
        Set(pattern, "levelsOfDetail", 2);
        Set(pattern, "innerAreaRows", 1);
        Set(pattern, "innerAreaColumns", 1);
        Set(pattern, "innerAreaLayers", 1);
        Set(pattern, "cellPatterns", new[] { cellPattern });
        return pattern;
    }

    static void RunUntilIdle()
    {
        do EngineHost.RunFrame(); while (world.IsBusy);
        // One more frame lets the active grid see where the player stands now.
        EngineHost.RunFrame();
        while (world.IsBusy)
            EngineHost.RunFrame();
    }

    static void Print(string title)
    {
        Console.WriteLine(title + " (player at " + player.transform.position + "):");
        foreach (WorldCell cell in world[0].WorldCells.OrderBy(c => c.CellOnEndlessGrid.Row).ThenBy(c => c.CellOnEndlessGrid.Column))
        {
            GameObject chunk = cell.GetCellObjectBelongingToCell(1);
            Console.WriteLine("  cell (row {0}, column {1}) LOD {2}: {3} at {4} under {5}",
                cell.CellOnEndlessGrid.Row, cell.CellOnEndlessGrid.Column, cell.LevelOfDetail,
                chunk.name, chunk.transform.position, PathOf(chunk.transform.parent));
        }
    }

    static string PathOf(Transform transform)
    {
        return transform == null ? "(scene root)" : PathOf(transform.parent) + "/" + transform.gameObject.name;
    }

    /// <summary>
    /// Sets a serialized field, private or not, as the engine does when it loads a scene.
    /// </summary>
    static void Set(object target, string field, object value)
    {
        for (Type type = target.GetType(); type != null; type = type.BaseType)
        {
            FieldInfo info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (info != null)
            {
                info.SetValue(target, value);
                return;
            }
        }
        throw new MissingFieldException(target.GetType().Name, field);
    }
}

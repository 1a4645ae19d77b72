// The host's part for the tests: registers cell scenes, builds a scene with its serialized fields
// set as a scene file would, and runs frames of the engine stand-in.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DynamicLoadingKit;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GridStreaming.Tests
{
    /// <summary>Every test starts on an empty engine.</summary>
    public abstract class EngineTest
    {
        protected EngineTest() { EngineHost.Reset(); }
    }

    internal sealed class TestScene
    {
        internal World world;
        internal ActiveGrid activeGrid;
        internal GameObject worldObject, player;
        internal GridLayerState layer;
        internal WorldGridBase grid;
        internal AsyncSceneLoader loader;
        internal NonPoolingPrimaryCellObjectSubController subController;
        internal LoadingPatternRepository repository;

        /// <summary>Sets a serialized field, private or not, as the engine does when it loads a scene.</summary>
        internal static void Set(object target, string field, object value)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (info != null) { info.SetValue(target, value); return; }
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        internal static T Get<T>(object target, string field)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (info != null) return (T)info.GetValue(target);
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        internal static GridLODDetails LOD(string groupName, CellObjectType type = CellObjectType.Non_Terrain_Game_Object)
        {
            GridLODDetails lod = new GridLODDetails();
            Set(lod, "groupName", groupName);
            Set(lod, "cellObjectType", type);
            return lod;
        }

        /// <summary>A 2D grid on the XZ plane of square cells.</summary>
        internal static WorldGridBase Grid(int rows, int columns, float cellSize, params GridLODDetails[] lods)
        {
            WorldGridBase grid = ScriptableObject.CreateInstance<WorldGridBase>();
            grid.name = "Grid";
            Set(grid, "rows", rows);
            Set(grid, "columns", columns);
            Set(grid, "rowLengths", Enumerable.Repeat(cellSize, rows).ToArray());
            Set(grid, "columnWidths", Enumerable.Repeat(cellSize, columns).ToArray());
            Set(grid, "gridLODDetails", lods);
            return grid;
        }

        /// <summary>Registers the scene of every cell of a group as the default 2D naming convention names it.</summary>
        internal static void RegisterScenes(string group, int rows, int columns, Action<GameObject> fillRoot = null)
        {
            for (int column = 1; column <= columns; column++)
                for (int row = 1; row <= rows; row++)
                    EngineHost.AddSceneToBuildSettings(group + "_" + column + "_" + row, fillRoot);
        }

        /// <summary>
        /// A uniform pattern around a one-cell inner area: the cells within nearRings at LOD 1 and
        /// those farther out, within nearRings + farRings, at LOD 2.
        /// </summary>
        internal static LoadingPattern RingPattern(int nearRings, int farRings, int repositoryID = 1, string name = "Ring")
        {
            int reach = nearRings + farRings;
            List<PatternElement> elements = new List<PatternElement>();
            for (int row = -reach; row <= reach; row++)
                for (int column = -reach; column <= reach; column++)
                    elements.Add(new PatternElement(new CellClass(row, column, 0), Math.Max(Math.Abs(row), Math.Abs(column)) <= nearRings ? 0 : 1));
            return Pattern(name, repositoryID, farRings > 0, LoadingPatternType.UniformRing, CellPattern(new CellClass(0, 0, 0), elements, farRings > 0 ? new[] { nearRings, farRings } : new[] { nearRings }, LoadingPatternType.UniformRing));
        }

        internal static CellPattern CellPattern(CellClass mainCell, List<PatternElement> elements, int[] thickness, LoadingPatternType type)
        {
            CellPattern cellPattern = new CellPattern();
            Set(cellPattern, "dnaCell", mainCell);
            Set(cellPattern, "patternElements", elements.ToArray());
            Set(cellPattern, "levelsOfDetailThickness", thickness);
            Set(cellPattern, "loadingPatternType", type);
            return cellPattern;
        }

        internal static LoadingPattern Pattern(string name, int repositoryID, bool usesLOD, LoadingPatternType type, params CellPattern[] cellPatterns)
        {
            LoadingPattern pattern = new LoadingPattern();
            Set(pattern, "name", name);
            Set(pattern, "repositoryID", repositoryID);
            Set(pattern, "usesLOD", usesLOD);
            Set(pattern, "innerAreaRows", 1);
            Set(pattern, "innerAreaColumns", 1);
            Set(pattern, "innerAreaLayers", 1);
            Set(pattern, "cellPatterns", cellPatterns);
            return pattern;
        }

        internal static LoadingPatternRepository Repository(params LoadingPattern[] patterns)
        {
            LoadingPatternRepository repository = ScriptableObject.CreateInstance<LoadingPatternRepository>();
            repository.name = "Repository";
            Set(repository, "loadingPatterns", patterns);
            return repository;
        }

        /// <summary>
        /// A scene with a World of one grid layer (its loader, sub controller, destroyer and
        /// hierarchy organizer on the World's object) and a player with an Active Grid using the
        /// given pattern. configure runs before the objects wake, as a scene file's values would.
        /// </summary>
        internal static TestScene Build(WorldGridBase grid, LoadingPattern pattern, Vector3 playerPosition, Action<TestScene> configure = null)
        {
            TestScene scene = new TestScene { grid = grid };
            scene.worldObject = new GameObject("World");
            scene.worldObject.SetActive(false);
            scene.loader = scene.worldObject.AddComponent<AsyncSceneLoader>();
            SimpleCellObjectDestroyer destroyer = scene.worldObject.AddComponent<SimpleCellObjectDestroyer>();
            scene.subController = scene.worldObject.AddComponent<NonPoolingPrimaryCellObjectSubController>();
            Set(scene.subController, "cellObjectLoader", scene.loader);
            Set(scene.subController, "cellObjectDestroyer", destroyer);
            StandardHierarchyOrganizer organizer = scene.worldObject.AddComponent<StandardHierarchyOrganizer>();

            scene.layer = new GridLayerState();
            Set(scene.layer, "worldGrid", grid);
            Set(scene.layer, "cellListeners", new CellListener[0]);
            Set(scene.layer, "lodOverrides", new LODOverride[0]);

            scene.world = scene.worldObject.AddComponent<World>();
            Set(scene.world, "gridLayerStates", new[] { scene.layer });
            Set(scene.world, "primaryCellObjectSubController", scene.subController);
            Set(scene.world, "hierarchyOrganizer", organizer);

            scene.repository = Repository(pattern);
            scene.player = new GameObject("Player");
            scene.player.SetActive(false);
            scene.player.transform.position = playerPosition;
            scene.activeGrid = scene.player.AddComponent<ActiveGrid>();
            ActiveGridLayerState activeLayer = new ActiveGridLayerState();
            Set(activeLayer, "repositoryIndexOfLoadingPattern", 0);
            Set(scene.activeGrid, "world", scene.world);
            Set(scene.activeGrid, "loadingPatternRepository", scene.repository);
            Set(scene.activeGrid, "activeGridLayerStates", new[] { activeLayer });

            if (configure != null)
                configure(scene);

            scene.worldObject.SetActive(true);
            scene.player.SetActive(true);
            return scene;
        }

        /// <summary>
        /// Adds a second grid layer to a scene that Build's configure is setting up, with its own
        /// pattern (repository ID 2) on the Active Grid.
        /// </summary>
        internal void AddGridLayer(WorldGridBase grid, LoadingPattern pattern)
        {
            GridLayerState second = new GridLayerState();
            Set(second, "worldGrid", grid);
            Set(second, "cellListeners", new CellListener[0]);
            Set(second, "lodOverrides", new LODOverride[0]);
            Set(world, "gridLayerStates", new[] { layer, second });
            Set(activeGrid, "loadingPatternRepository", Repository(Get<LoadingPattern[]>(repository, "loadingPatterns")[0], pattern));
            ActiveGridLayerState activeLayer = new ActiveGridLayerState();
            Set(activeLayer, "repositoryIndexOfLoadingPattern", 1);
            Set(activeGrid, "activeGridLayerStates", new[] { activeGrid.activeGridLayerStates[0], activeLayer });
        }

        /// <summary>Runs frames until the World has nothing left to do and the player's move was seen.</summary>
        internal void RunUntilIdle(int maxFrames = 10000)
        {
            int frames = 0;
            do { EngineHost.RunFrame(); frames++; } while (world.IsBusy && frames < maxFrames);
            EngineHost.RunFrame();
            while (world.IsBusy && frames++ < maxFrames)
                EngineHost.RunFrame();
            Assert.False(world.IsBusy, "the World did not finish");
        }

        internal void MovePlayerTo(Vector3 position)
        {
            player.transform.position = position;
            RunUntilIdle();
        }

        /// <summary>The loaded cells of a grid layer by 1-based endless (row, column).</summary>
        internal Dictionary<(int row, int column), WorldCell> Cells(int layerIndex = 0)
        {
            return world[layerIndex].WorldCells.ToDictionary(c => (c.CellOnEndlessGrid.Row, c.CellOnEndlessGrid.Column));
        }

        /// <summary>Each loaded cell's (1-based endless row, column) with the name of its object.</summary>
        internal Dictionary<(int row, int column), string> CellObjectNames(int layerIndex = 0)
        {
            return Cells(layerIndex).ToDictionary(p => p.Key, p => p.Value.GetCellObjectBelongingToCell(1).name);
        }
    }
}

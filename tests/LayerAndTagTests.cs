/*
 * Checks that loaded chunk objects and their one child receive the layer and tag from the World,
 * from a grid layer override, or from an LOD override, both after the first load and after the
 * player moves one cell. BuildWithChildren registers 6x6 scenes for two groups whose roots each
 * get a child, and builds a 6x6 grid with one near ring and one far ring around the player at (25,
 * 0, 25). The World's settings are applied first, then configure, so a test's overrides sit on top
 * of them. AssertChunks compares every loaded chunk against a function of its LOD.
 */
using DynamicLoadingKit;
using UnityEngine;
using Xunit;

namespace GridStreaming.Tests
{
    public class LayerAndTagTests : EngineTest
    {
        /// <summary>
        /// World defaults: layer 8 on chunks and their children, tag "World" on chunks only.
        /// </summary>
        static TestScene BuildWithChildren(System.Action<TestScene> configure)
        {
            foreach (string group in new[] { "Near", "Far" })
                TestScene.RegisterScenes(group, 6, 6, root => new GameObject("Child").transform.parent = root.transform);
            WorldGridBase grid = TestScene.Grid(6, 6, 10f, TestScene.LOD("Near"), TestScene.LOD("Far"));
            return TestScene.Build(grid, TestScene.RingPattern(1, 1), new Vector3(25, 0, 25), s =>
            {
                TestScene.Set(s.world, "setGameObjectLayer", true);
                TestScene.Set(s.world, "goLayer", 8);
                TestScene.Set(s.world, "setChildGOLayers", true);
                TestScene.Set(s.world, "setGameObjectTag", true);
                TestScene.Set(s.world, "goTag", "World");
                TestScene.Set(s.world, "setChildGOTags", false);
                configure?.Invoke(s);
            });
        }

        /// <summary>Every loaded chunk and its child have the layer and tag expected for the chunk's 1-based LOD.</summary>
        static void AssertChunks(TestScene scene, System.Func<int, (int layer, string tag, int childLayer, string childTag)> expected)
        {
            // 25 is the 5x5 block within two rings of the player's cell (cell 3 at x = 25 with
            // 10-unit cells). It still fits the 6x6 grid after moving to column 4.
            Assert.Equal(25, scene.Cells().Count);
            foreach (WorldCell cell in scene.Cells().Values)
            {
                GameObject chunk = cell.GetCellObjectBelongingToCell(1);
                GameObject child = chunk.transform.GetChild(0).gameObject;
                Assert.Equal(expected(cell.LevelOfDetail), (chunk.layer, chunk.tag, child.layer, child.tag));
            }
        }

        [Fact]
        public void ChunksGetTheWorldsLayerAndTagAtStartAndAfterAMove()
        {
            TestScene scene = BuildWithChildren(null);
            scene.RunUntilIdle();
            // Children take layer 8 because child layers are set, but stay "Untagged" because
            // child tags are not.
            AssertChunks(scene, lod => (8, "World", 8, "Untagged"));

            scene.MovePlayerTo(new Vector3(35, 0, 25));
            AssertChunks(scene, lod => (8, "World", 8, "Untagged"));
        }

        [Fact]
        public void ALayerOverrideReplacesTheWorldsSettingsAndAnLODOverrideReplacesBoth()
        {
            TestScene scene = BuildWithChildren(s =>
            {
                TestScene.Set(s.layer, "overrideGOLayer", true);
                TestScene.Set(s.layer, "goLayer", 9);
                TestScene.Set(s.layer, "setChildGOLayers", false);
                LODOverride far = new LODOverride { lod = 2, overrideGOTag = true, goTag = "Far", setChildGOTags = true };
                TestScene.Set(s.layer, "lodOverrides", new[] { far });
            });
            scene.RunUntilIdle();
            (int, string, int, string) Expected(int lod) => lod == 1 ? (9, "World", 0, "Untagged") : (9, "Far", 0, "Far");
            AssertChunks(scene, Expected);

            scene.MovePlayerTo(new Vector3(35, 0, 25));
            AssertChunks(scene, Expected);
        }
    }
}

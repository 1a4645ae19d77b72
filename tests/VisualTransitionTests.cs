/*
 * Checks that MatPropBlockTransitioner drives a _Fade material property on cell objects along the
 * configured curves. Objects entering fade in, objects leaving fade out before they are removed,
 * and an LOD swap fades the old object out and the new one in. Each frame the test reads every
 * watched object's property block and keeps only changed values. It then compares these sequences
 * with what Along derives from the curves and frame times.
 */
using System.Collections.Generic;
using DynamicLoadingKit;
using UnityEngine;
using Xunit;

namespace GridStreaming.Tests
{
    public class VisualTransitionTests : EngineTest
    {
        /// <summary>
        /// Along uses this together with EngineHost.FrameDuration to decide how many intermediate
        /// curve samples a fade should show.
        /// </summary>
        const float TransitionTime = 0.09f;
        /// <summary>
        /// The middle key at (0.5, 0.2) makes this curve non-linear, so the recorded values only
        /// match if the transitioner really evaluates it.
        /// </summary>
        static readonly AnimationCurve fadeIn = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 0.2f), new Keyframe(1, 1));
        static readonly AnimationCurve fadeOut = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 0));

        static float Fade(GameObject chunk)
        {
            MaterialPropertyBlock block = new MaterialPropertyBlock();
            chunk.GetComponent<Renderer>().GetPropertyBlock(block);
            // The name must match the shaderPropertyName given to the transitioner, or this reads
            // a property it never sets.
            return block.GetFloat(Shader.PropertyToID("_Fade"));
        }

        /// <summary>The values a fade goes through: from, the curve at each frame within the transition time, then to.</summary>
        static List<float> Along(AnimationCurve curve, float from, float to)
        {
            List<float> values = new List<float> { from };
            // Only frames strictly inside the transition are sampled. For example, with a frame
            // duration of 0.02 the frames are 1 to 4 (0.08 < 0.09), giving from, curve(0.222),
            // curve(0.444), curve(0.667), curve(0.889), then to.
            for (int frame = 1; frame * EngineHost.FrameDuration < TransitionTime; frame++)
                values.Add(curve.Evaluate(frame * EngineHost.FrameDuration / TransitionTime));
            values.Add(to);
            return values;
        }

        /// <summary>Adds the chunk's value when it differs from the last one recorded.</summary>
        static void Record(List<float> values, GameObject chunk)
        {
            // A destroyed object compares equal to null, so recording simply stops once a chunk is
            // removed.
            if (chunk == null) return;
            float value = Fade(chunk);
            // Values within 1e-4 of the last entry are dropped, so frames where the fade holds
            // still add nothing and only distinct steps are compared.
            if (values.Count == 0 || System.Math.Abs(values[values.Count - 1] - value) > 1e-4f) values.Add(value);
        }

        [Fact]
        public void ChunksFadeInWhenAddedOutBeforeRemovalAndAcrossAnLODChange()
        {
            foreach (string group in new[] { "Near", "Far" })
                TestScene.RegisterScenes(group, 6, 6, root => root.AddComponent<Renderer>());
            WorldGridBase grid = TestScene.Grid(6, 6, 10f, TestScene.LOD("Near"), TestScene.LOD("Far"));
            TestScene scene = TestScene.Build(grid, TestScene.RingPattern(1, 1), new Vector3(25, 0, 25), s =>
            {
                MatPropBlockTransitioner transitioner = s.worldObject.AddComponent<MatPropBlockTransitioner>();
                TestScene.Set(transitioner, "shaderPropertyName", "_Fade");
                TestScene.Set(transitioner, "transitionTime", TransitionTime);
                transitioner.makeVisibleCurve = fadeIn;
                transitioner.makeInvisibleCurve = fadeOut;
                TestScene.Set(s.layer, "cellVisualTransitionController", transitioner);
            });
            scene.RunUntilIdle();
            // After the first load, every chunk must sit fully faded in at 1.
            Assert.All(scene.Cells().Values, cell => Assert.Equal(1f, Fade(cell.GetCellObjectBelongingToCell(1))));

            // Moving from x 25 to 35 shifts the player from column 3 to column 4. Far_1_3 drops
            // out of range, Far_5_3 comes within one column and becomes Near_5_3, and Far_6_3
            // enters.
            GameObject leaving = GameObject.Find("Far_1_3"), lodFrom = GameObject.Find("Far_5_3");
            List<float> entered = new List<float>(), left = new List<float>(), lodOut = new List<float>(), lodIn = new List<float>();
            // Both starting values (1) are taken before the move, so each fade-out sequence begins
            // at full visibility.
            Record(left, leaving);
            Record(lodOut, lodFrom);
            bool deactivatedVisible = false;
            scene.player.transform.position = new Vector3(35, 0, 25);
            int frames = 0;
            do
            {
                EngineHost.RunFrame();
                frames++;
                Record(entered, GameObject.Find("Far_6_3"));
                Record(lodIn, GameObject.Find("Near_5_3"));
                Record(left, leaving);
                Record(lodOut, lodFrom);
                foreach (GameObject chunk in new[] { leaving, lodFrom })
                    deactivatedVisible |= chunk != null && !chunk.activeSelf && Fade(chunk) != 0f;
            } while ((scene.world.IsBusy || frames < 2) && frames < 10000);

            Assert.Equal(Along(fadeIn, 0, 1), entered, new FloatComparer());
            Assert.Equal(Along(fadeOut, 1, 0), left, new FloatComparer());
            Assert.False(deactivatedVisible);
            Assert.True(leaving == null && lodFrom == null);
            Assert.Equal(Along(fadeIn, 0, 1), lodIn, new FloatComparer());
            Assert.Equal(Along(fadeOut, 1, 0), lodOut, new FloatComparer());
            Assert.Empty(EngineHost.LoggedErrors);
        }

        /// <summary>
        /// The tolerance allows for curve sampling error. GetHashCode returns 0 for every value, so
        /// equality always falls through to Equals.
        /// </summary>
        sealed class FloatComparer : IEqualityComparer<float>
        {
            public bool Equals(float a, float b) { return System.Math.Abs(a - b) < 1e-3f; }
            public int GetHashCode(float value) { return 0; }
        }
    }
}

using System;
using System.Collections.Generic;
using UnityEngine;

namespace DynamicLoadingKit
{
	/// <summary>
	/// This is a cell visual transitioner that utilizes the <ref name="Unity.MaterialPropertyBlock"/> to manipulate a specific property in your shader. The property is specified by the string
	/// <field name="shaderPropertyName"/>. The visual transitions will be performed by modifying the shader during Play-Mode by a float between 0.0 (invisible) and 1.0 (completely visible).
	/// <para> This visual transitioner achieves high performance, yet is more programming intensive. You will need a place in your shader code that utilizes the float value specified by <field name="shaderPropertyName"/> to call the shader to set how much of the chunk should be visible.
	/// For example, if you wish to perform a dithering effect, you will write in your shader code something to the effect of specifying parts of the 3D model to "clip" to achieve the dithering effect. See the DLK Visual Transitioner Samples for an example of this.</para>
	/// </summary>
	[AddComponentMenu("Dynamic Loading Kit/Secondary Components/Material Property Block Cell Visual Transitioner")]
	public class MatPropBlockTransitioner : CellVisualTransitionController
	{
		#region Fields
		/// <summary>
		/// The name of the float property in your shader that this script will manipulate to transition the visibility of the chunks. The script will lerp this value from 0 to 1 for the cells being made visible, and lerp this value from 1 to 0 for the cells being made invisible, over the time period specified by <field name="transitionTime"/>.
		/// </summary>
		[SerializeField, Tooltip("The name of the float property in your shader that this script will manipulate to transition the visibility of the chunks. The script will lerp this value from 0 to 1 for the cells being made visible, and lerp this value from 1 to 0 for the cells being made invisible, over the time period specified by Transition Time.")]
		private string shaderPropertyName = "_PropName";

		/// <summary>
		/// Curve sampled with a normalized time in [0, 1) to produce the fade-in value; the final
		/// frame bypasses it and writes exactly 1.0.
		/// </summary>
		[SerializeField]
		internal AnimationCurve makeVisibleCurve;
		/// <summary>
		/// Curve sampled the same way for fade-out; the final frame bypasses it and writes exactly
		/// 0.0, so the curve's end key never decides the end state.
		/// </summary>
		[SerializeField]
		internal AnimationCurve makeInvisibleCurve;

		/// <summary>
		/// The amount of time each transition will take, in seconds.
		/// </summary>
		[SerializeField, Tooltip("The amount of time each transition will take, in seconds.")]
		private float transitionTime = 0.5f;
		/// <summary>
		/// One block is reused for every renderer: each write first reads the renderer's current
		/// block, so other properties already set on it are kept.
		/// </summary>
		private MaterialPropertyBlock block;
		/// <summary>
		/// Filled while a transition runs and cleared when it finishes, so two transitions of the
		/// same kind must not run at once on this instance.
		/// </summary>
		private List<Renderer> transitionToRenderers;
		private List<Renderer> transitionFromRenderers;
		/// <summary>
		/// Cached in Awake; renaming the shader property at runtime has no effect until Awake runs
		/// again.
		/// </summary>
		private int propID;
		private YieldInstruction yieldOrContinue = new YieldOrContinue();
		/// <summary>
		/// Renderer lookups per frame before yielding during the gather phase. With 25 chunks,
		/// gathering takes three frames: 10, 10, then 5.
		/// </summary>
		const int RENDERERS_TO_GET_PER_FRAME = 10;
		#endregion

		#region Properties
		/// <summary>
		/// The amount of time in seconds each visual transition should take.
		/// </summary>
		/// <value>The duration.</value>
		public float TransitionTime
		{
			get { return transitionTime; }
			set { transitionTime = value; }
		}

		/// <summary>
		/// This <ref name="Unity.MaterialPropertyBlock"/> - based visual transitioner requires changes to occur only to <ref name="Unity.GameObject"/>. Returns <c>true</c>.
		/// </summary>
		/// <value><c>true</c></value>
		public override bool OnlyTransitionCellsUsingGameObjects
		{
			get { return true; }
		}
        #endregion


        #region Implementation of MonoBehaviour
        private void Awake()
		{
            // Both curves must have keys; an empty curve would evaluate to a constant and the fade
            // would snap, so Awake fails loudly instead.
            if(makeVisibleCurve.keys.Length == 0 || makeInvisibleCurve.keys.Length == 0)
            {
                throw new System.Exception("Animation Curves on MatPropBlockTransitioner have not been setup. Open the inspector for this component to have curves automatically setup [no further action required] or adjust the curves to your liking.");
            }

            block = new MaterialPropertyBlock();
			propID = Shader.PropertyToID(shaderPropertyName);
			transitionToRenderers = new List<Renderer>(RENDERERS_TO_GET_PER_FRAME);
			transitionFromRenderers = new List<Renderer>(RENDERERS_TO_GET_PER_FRAME);
		}
		#endregion


		#region Implementation of CellVisualTransitionController
		/// <summary>
		/// This Dynamic Loading Kit component will immediately transition its chunks to their final "visible" state. The shader's float property will immediately be set to 1.0f.
		/// </summary>
		/// <returns>The to activated state.</returns>
		/// <param name="cells">The list of cells whose visuals are to be immediately transitioned to their activated / visible state.</param>
		/// <param name="cellsUseGameObjects">If set to <c>true</c>, the chunks that make up the cells specified in the <c>cells</c> parameter are <ref name="Unity.GameObject"/> instances.</param>
		public sealed override void ImmediatelyTransitionToActivatedState(ReadOnlyList<WorldCell> cells, bool cellsUseGameObjects)
		{
			for(int c = 0; c < cells.Count; c++)
			{
				WorldCell tTo = cells[c];
				// Chunk numbers start at 1 and run up to NumChunks inclusive.
				for(int x = 1; x <= tTo.NumChunks; x++)
				{
					// Only the first Renderer found under each chunk gets the value; other
					// renderers on the same chunk are left unchanged.
					Renderer rend = tTo.GetCellObjectBelongingToCell(x).GetComponentInChildren<Renderer>();
					rend.GetPropertyBlock(block);
					block.SetFloat(propID, 1.0f);
					rend.SetPropertyBlock(block);
				}
			}
		}



		/// <summary>
		/// This Dynamic Loading Kit component will transition its chunks to their final "visible" state. The shader's float property will go from 0.0 to 1.0f over the timespan specified in <field name="transitionTime"/>.
		/// </summary>
		/// <returns>The to activated state.</returns>
		/// <param name="cells">The list of cells whose visuals are to be immediately transitioned to their activated / visible state.</param>
		/// <param name="cellsUseGameObjects">If set to <c>true</c>, the chunks that make up the cells specified in the <c>cells</c> parameter are <ref name="Unity.GameObject"/> instances.</param>
		public sealed override IEnumerator<YieldInstruction> TransitionToActivatedState(ReadOnlyList<WorldCell> cells, bool cellsUseGameObjects)
		{
			#region Grab all the renderers.
			
			int count = 0;
			for(int i = 0; i < cells.Count; i++)
			{
				WorldCell tTo = cells[i];

				for(int c = 1; c <= tTo.NumChunks; c++)
				{
					transitionToRenderers.Add(tTo.GetCellObjectBelongingToCell(c).GetComponentInChildren<Renderer>());
					// The counter is shared across cells, so the yield happens every 10 renderers
					// in total, not every 10 per cell.
					if(++count == RENDERERS_TO_GET_PER_FRAME)
					{
						yield return yieldOrContinue;
						count = 0;
					}
				}
			}
			#endregion

			#region Iterate through all the renderers over the period of time, setting their MaterialPropertyBlock.

			// Timing starts only after gathering is done, so the frames spent gathering are not
			// part of transitionTime.
			float startTime = Time.time;
			float elapsedTime;
            do
            {
				// Yields before the first write, so the first value is set one frame after
				// gathering ends.
				yield return null;
				elapsedTime = Time.time - startTime;
				// With transitionTime 0.5 and 0.2 s elapsed, t is 0.4. If transitionTime is 0, the
				// else branch runs on the first pass and the loop ends after one write.
				float t = elapsedTime / transitionTime;
				float tFadeIn;
				// Once elapsed time reaches transitionTime, the exact end value is written instead
				// of a curve sample, and the loop exits after this pass.
				if(elapsedTime < transitionTime)
				{
					tFadeIn = makeVisibleCurve.Evaluate(t);
				}
                else
                {
					tFadeIn = 1.0f;
				}

				foreach(Renderer rend in transitionToRenderers)
				{
					rend.GetPropertyBlock(block);
					block.SetFloat(propID, tFadeIn);
					rend.SetPropertyBlock(block);
				}
			}
			while(elapsedTime < transitionTime);
			#endregion
			// Cleared only after the loop completes; if the coroutine is stopped early, the list
			// keeps its entries for the next transition.
			transitionToRenderers.Clear();
		}


		/// <summary>
		/// This Dynamic Loading Kit component will transition its chunks' visuals from the activated to the deactivated state. The shader's float property will go from 1.0 to 0.0f over the timespan specified in <field name="transitionTime"/>.
		/// </summary>
		/// <returns>The to deactivated state.</returns>
		/// <param name="cells">The cells whose visuals are to transition from their activated to the deactivated state.</param>
		/// <param name="cellsUseGameObjects">If set to <c>true</c>, the chunks that make up the cells specified in the <c>cells</c> parameter are <ref name="Unity.GameObject"/> instances.</param>
		public sealed override IEnumerator<YieldInstruction> TransitionToDeactivatedState(ReadOnlyList<WorldCell> cells, bool cellsUseGameObjects)
		{
			#region Grab all the renderers.
			int count = 0;
			for(int i = 0; i < cells.Count; i++)
			{
				WorldCell tFrom = cells[i];

                for (int c = 1; c <= tFrom.NumChunks; c++)
				{
					transitionFromRenderers.Add(tFrom.GetCellObjectBelongingToCell(c).GetComponentInChildren<Renderer>());
					// Same shared counter as in the fade-in gather: one yield per 10 renderers
					// across all cells.
					if(++count == RENDERERS_TO_GET_PER_FRAME)
					{
						yield return yieldOrContinue;
						count = 0;
					}
				}
			}
			#endregion

			#region Iterate through all the renderers over the period of time, setting their MaterialPropertyBlock.

			float startTime = Time.time;
			float elapsedTime;
			do
			{
				yield return null;
				elapsedTime = Time.time - startTime;
				float t = elapsedTime / transitionTime;
				float tFadeOut;
				if(elapsedTime < transitionTime)
				{
					tFadeOut = makeInvisibleCurve.Evaluate(t);
                }
                else
                {
					tFadeOut = 0.0f;
				}

				foreach(Renderer rend in transitionFromRenderers)
				{
					rend.GetPropertyBlock(block);
					block.SetFloat(propID, tFadeOut);
					rend.SetPropertyBlock(block);
				}
			}
			while(elapsedTime < transitionTime);
			#endregion
			// Cleared only after the final 0.0 has been written to every renderer.
			transitionFromRenderers.Clear();
		}


		/// <summary>
		/// This Dynamic Loading Kit component both transitions its chunks to their final "visible" state, while also their chunks' visuals from the activated to the deactivated state. The cells to transition to and transition from are specified in the respective arguments. 
		/// <para>The shader's float property will go from 0.0 to 1.0f for the cells to transition to, while also going from 1.0 to 0.0f for the cells to transition from over the timespan specified in <field name="transitionTime"/>.</para></summary>
		/// <returns>The between levels of detail.</returns>
		/// <param name="transitionFrom">The cells to transition from to the deactivated state.</param>
		/// <param name="transitionFromUsesGameObjects">If set to <c>true</c>, the chunks that make up the cells specified in the <c>transitionFrom</c> parameter are <ref name="Unity.GameObject"/> instances.</param>
		/// <param name="transitionTo">The cells to transition visually to the activated state.</param>
		/// <param name="transitionToUsesGameObjects">If set to <c>true</c>, the chunks that make up the cells specified in the <c>transitionTo</c> parameter are <ref name="Unity.GameObject"/> instances.</param>
		public sealed override IEnumerator<YieldInstruction> TransitionBetweenLevelsOfDetail(ReadOnlyList<WorldCell> transitionFrom, bool transitionFromUsesGameObjects, ReadOnlyList<WorldCell> transitionTo, bool transitionToUsesGameObjects)
        {
			#region Grab all the renderers.
			// One counter covers both gather loops, so the per-frame limit of 10 applies to the
			// to-cells and from-cells together.
			int count = 0;
            for (int i = 0; i < transitionTo.Count; i++)
            {
                WorldCell tTo = transitionTo[i];

                for (int c = 1; c <= tTo.NumChunks; c++)
                {
                    transitionToRenderers.Add(tTo.GetCellObjectBelongingToCell(c).GetComponentInChildren<Renderer>());
                    if (++count == RENDERERS_TO_GET_PER_FRAME)
                    {
                        yield return yieldOrContinue;
                        count = 0;
                    }
                }
            }

            for (int i = 0; i < transitionFrom.Count; i++)
            {
                WorldCell tFrom = transitionFrom[i];

                for (int c = 1; c <= tFrom.NumChunks; c++)
                {
                    transitionFromRenderers.Add(tFrom.GetCellObjectBelongingToCell(c).GetComponentInChildren<Renderer>());
                    if (++count == RENDERERS_TO_GET_PER_FRAME)
                    {
                        yield return yieldOrContinue;
                        count = 0;
                    }
                }
            }
            #endregion

            #region Iterate through all the renderers over the period of time, setting their MaterialPropertyBlock.

            float startTime = Time.time;
            float elapsedTime;
            do
            {
                yield return null;
                elapsedTime = Time.time - startTime;
                // Both curves are sampled at the same t, so the fade-in and fade-out stay in step
                // frame by frame.
                float t = elapsedTime / transitionTime;
                float tFadeIn;
                float tFadeOut;
                if (elapsedTime < transitionTime)
                {
					tFadeIn = makeVisibleCurve.Evaluate(t);
					tFadeOut = makeInvisibleCurve.Evaluate(t);
				}
                else
                {
                    tFadeIn = 1.0f;
                    tFadeOut = 0.0f;
                }

                foreach (Renderer rend in transitionToRenderers)
                {
                    rend.GetPropertyBlock(block);
                    block.SetFloat(propID, tFadeIn);
                    rend.SetPropertyBlock(block);
                }
                foreach (Renderer rend in transitionFromRenderers)
                {
                    rend.GetPropertyBlock(block);
                    block.SetFloat(propID, tFadeOut);
                    rend.SetPropertyBlock(block);
                }
            }
            while (elapsedTime < transitionTime);
            #endregion
            // Both lists are emptied only at the end, so this method shares state with the
            // single-direction transitions.
            transitionFromRenderers.Clear();
            transitionToRenderers.Clear();
        }
		#endregion
	}
}

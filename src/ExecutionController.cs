/*
 * MonoBehaviour base class, so an IExecutionController can be a scene component whose subclasses
 * supply both decisions.
 */
using UnityEngine;

namespace DynamicLoadingKit
{
	public abstract class ExecutionController : MonoBehaviour, IExecutionController
	{
		public abstract bool ShouldStartExecuting();
		public abstract bool ShouldContinueExecuting();
	}
}

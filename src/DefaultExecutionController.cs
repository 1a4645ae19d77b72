/*
 * Execution controller that lets execution start but never asks it to continue.
 */
namespace DynamicLoadingKit
{
	internal class DefaultExecutionController : IExecutionController
	{
		bool IExecutionController.ShouldStartExecuting()    { return true;  }
		bool IExecutionController.ShouldContinueExecuting() { return false; }
	}
}

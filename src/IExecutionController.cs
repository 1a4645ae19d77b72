/*
 * Two yes/no decisions: whether execution should start and whether it should continue.
 */
namespace DynamicLoadingKit
{
	public interface IExecutionController
	{
		bool ShouldStartExecuting();
		bool ShouldContinueExecuting();
	}
}

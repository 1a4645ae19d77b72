/*
 * Lists three ways to split asynchronous loading: by chunk, by cell, or all together.
 */
namespace DynamicLoadingKit
{
	public enum AsyncLoadStrategy
	{
		OneChunkAtATime,
		OneCellAtATime,
		AllTogether
	}
}

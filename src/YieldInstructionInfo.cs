/*
 * Internal class with no members.
 */
using UnityEngine;

namespace DynamicLoadingKit
{
	internal class YieldInstructionInfo
	{
	}
}

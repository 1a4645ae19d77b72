/*
 * Subclass of Unity's YieldInstruction with no members, usable wherever a YieldInstruction is
 * expected, such as in the ICellListener enumerators.
 */
namespace DynamicLoadingKit
{
	public class YieldOrContinue : UnityEngine.YieldInstruction
	{
		
	}
}

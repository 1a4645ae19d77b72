/*
 * Six axis directions, West through Down, numbered 0 to 5 in declaration order.
 */
namespace DynamicLoadingKit
{
	public enum Direction
	{
		West  = 0,
		East  = 1,
		North = 2,
		South = 3,
		Up    = 4,
		Down  = 5
	}
}

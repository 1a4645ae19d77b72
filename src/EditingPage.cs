/*
 * The three editing pages: the universal pattern, the choice of an individual pattern cell, and an
 * individual pattern.
 */
namespace DynamicLoadingKit
{
	internal enum EditingPage
	{
		Universal_Pattern,
		Individual_Pattern_Cell_Choice,
		Individual_Pattern
	}
}

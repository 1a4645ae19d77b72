/*
 * A cell string: its text, an action that applies it to a Cell, and a string comparison.
 */
using System;

namespace DynamicLoadingKit
{
	public interface ICellString
	{
		string String{get;}
		
		Action<Cell, int> MatchStringToCell{get;}
	
		bool IsEqualTo(string str);		
	}
}

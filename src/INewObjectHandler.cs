/*
 * Hands out stored objects, uses HasObject to report whether one is available, and takes objects
 * back.
 */
namespace DynamicLoadingKit
{
	internal interface INewObjectHandler<T> where T : class
	{
		bool HasObject{get;}
		T GetObject();
		void AddObject(T obj);
	}
}

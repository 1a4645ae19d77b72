/*
 * Object handler that gives out and takes back objects, with no availability check.
 */
namespace DynamicLoadingKit
{
	public interface ISelfCreatingNewObjectHandler<T> where T : class
	{
		T GetObject();
		void AddObject(T obj);
	}		
}

/*
 * Delegate for try-get lookups that returns success and passes the value out.
 */
namespace DynamicLoadingKit
{
	public delegate bool TryGet <TKey, TValue>(TKey key, out TValue value);
}

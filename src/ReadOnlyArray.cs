/*
 * Gives outside code read-only access to a fixed-length array; code inside this assembly fills it
 * through the internal field.
 */
namespace DynamicLoadingKit {
    public class ReadOnlyArray<T> {
        internal T[] array;

        internal ReadOnlyArray( int arrayLength ) {
            array = new T[arrayLength];
        }

        public int Length {
            get {
                return array.Length;
            }
        }

        public T this[int index] {
            get {
                return array[index];
            }
        }
    }
}

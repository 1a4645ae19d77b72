using System.Collections.Generic;

namespace DynamicLoadingKit
{
    /// <summary>
    /// Holds registrants under integer IDs. An ID stays valid, and names the same registrant,
    /// until it is deregistered; a freed ID may then be handed to a later registrant.
    /// </summary>
    /// <remarks>
    /// IDs are 0-based indices into the internal storage. They are only meaningful to the
    /// component that handed them out.
    /// </remarks>
    /// <typeparam name="T">The type of the registrants.</typeparam>
    public sealed class Registry<T> where T : class
    {
        #region Fields
        /// <summary>
        /// Slot i holds the registrant with ID i, or null when ID i is free.
        /// </summary>
        internal List<T> registrants = new List<T>();
        /// <summary>
        /// IDs whose registrants have been deregistered, reused before new slots are added.
        /// </summary>
        internal Stack<int> freeIDs = new Stack<int>();
        #endregion

        #region Properties
        /// <summary>
        /// The registrant registered under <paramref name="ID"/>.
        /// </summary>
        /// <param name="ID">An ID returned by <see cref="Register"/> and not yet deregistered.</param>
        public T this[int ID]
        {
            get { return registrants[ID]; }
        }
        #endregion

        #region Registration
        /// <summary>
        /// Registers <paramref name="registrant"/> and returns the ID it can be retrieved and
        /// deregistered with.
        /// </summary>
        internal int Register(T registrant)
        {
            if (freeIDs.Count > 0)
            {
                int reusedID = freeIDs.Pop();
                registrants[reusedID] = registrant;
                return reusedID;
            }

            registrants.Add(registrant);
            return registrants.Count - 1;
        }

        /// <summary>
        /// Removes the registrant with the given ID and frees the ID for reuse.
        /// </summary>
        internal void DeRegister(int ID)
        {
            registrants[ID] = null;
            freeIDs.Push(ID);
        }

        /// <summary>
        /// Enumerates every registrant that is currently registered, in ID order.
        /// </summary>
        public IEnumerable<T> RegistrantEntries()
        {
            for (int i = 0; i < registrants.Count; i++)
            {
                if (registrants[i] != null)
                    yield return registrants[i];
            }
        }
        #endregion
    }
}

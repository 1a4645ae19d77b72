using System;

namespace DynamicLoadingKit
{
    public class WorldSyncedToChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The previous world.
        /// </summary>
        public World OldWorld { get; internal set; }

        /// <summary>
        /// The new world.
        /// </summary>
        public World NewWorld { get; internal set; }

        /// <summary>
        /// Lets code in this assembly build the args empty and fill both worlds later through the
        /// internal setters.
        /// </summary>
        internal WorldSyncedToChangedEventArgs() { }

        /// <param name="oldWorld"> The previous world. </param>
        /// <param name="newWorld"> The new world. </param>
        public WorldSyncedToChangedEventArgs(World oldWorld, World newWorld)
        {
            OldWorld = oldWorld;
            NewWorld = newWorld;
        }
    }
}

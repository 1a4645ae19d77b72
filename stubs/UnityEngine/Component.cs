// A plain stand-in for the Unity engine, not the engine: a part attached to a GameObject.
namespace UnityEngine
{
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        /// <summary>A component shares the name of its GameObject.</summary>
        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }
    }
}

// A plain stand-in for the Unity engine, not the engine: base of every engine object.
namespace UnityEngine
{
    public class Object
    {
        static int nextInstanceID = 1;

        internal readonly int instanceID = nextInstanceID++;
        internal bool destroyed;
        string objectName = "";

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        /// <summary>
        /// Destroys the object now. A GameObject takes its children and components with it.
        /// </summary>
        public static void Destroy(Object obj)
        {
            // Unity only marks the object here and destroys it after the current Update loop,
            // before rendering; this stub does the whole destruction during the call.
            if (obj == null)
                return;
            if (obj is GameObject gameObject)
                gameObject.DestroyHierarchy();
            else if (obj is Component component)
                component.gameObject.DestroyComponent(component);
            else
            {
                MessageDispatcher.Send(obj, "OnDisable");
                MessageDispatcher.Send(obj, "OnDestroy");
                obj.destroyed = true;
            }
        }

        static bool IsNull(Object obj)
        {
            return obj is null || obj.destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a), bNull = IsNull(b);
            if (aNull || bNull)
                return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            if (other is null)
                return destroyed;
            return other is Object otherObject && this == otherObject;
        }

        public override int GetHashCode()
        {
            return instanceID;
        }
    }
}

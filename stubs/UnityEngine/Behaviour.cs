// A plain stand-in for the Unity engine, not the engine: a component that can be switched off.
// A disabled script gets no Start, Update or other frame messages.
namespace UnityEngine
{
    public class Behaviour : Component
    {
        bool isEnabled = true;

        /// <summary>Switching it on or off calls OnEnable or OnDisable when the object is active.</summary>
        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (value == isEnabled)
                    return;
                isEnabled = value;
                if (this is MonoBehaviour behaviour && !destroyed && behaviour.awakened && gameObject.activeInHierarchy)
                    MessageDispatcher.Send(this, value ? "OnEnable" : "OnDisable");
            }
        }
    }
}

// A plain stand-in for the Unity engine, not the engine: an object in a scene, holding components.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Keeps each live object in a static list in creation order, with its own Transform as its
    /// first component and the scene from SceneManager.SceneForNewObjects at creation. Activation
    /// changes, AddComponent and destruction walk the object and its descendants through
    /// CollectHierarchy and send Awake, OnEnable, OnDisable and OnDestroy through
    /// MessageDispatcher. ForgetAll empties both lists for a reset without sending any message.
    /// </summary>
    public sealed class GameObject : Object
    {
        /// <summary>Every live GameObject, in creation order.</summary>
        internal static readonly List<GameObject> all = new List<GameObject>();

        internal readonly List<Component> components = new List<Component>();
        internal SceneData sceneData;
        readonly Transform ownTransform;
        bool isActive = true;
        bool destroying;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            ownTransform = new Transform();
            ownTransform.gameObject = this;
            components.Add(ownTransform);
            sceneData = SceneManager.SceneForNewObjects;
            all.Add(this);
        }

        public Transform transform
        {
            get { return ownTransform; }
        }

        /// <summary>
        /// Any integer is accepted here, unlike Unity, which logs an error for a layer outside 0 to
        /// 31.
        /// </summary>
        public int layer { get; set; }

        /// <summary>
        /// Any string is accepted here, unlike Unity, which throws when the tag is not defined in
        /// the project's tags.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public Scene scene
        {
            get { return new Scene(sceneData.handle); }
        }

        public bool activeSelf
        {
            get { return isActive; }
        }

        public bool activeInHierarchy
        {
            get
            {
                Transform parent = ownTransform.parent;
                return isActive && (parent is null || parent.gameObject.activeInHierarchy);
            }
        }

        public void SetActive(bool value)
        {
            if (value == isActive)
                return;
            bool wasActive = activeInHierarchy;
            isActive = value;
            if (wasActive != activeInHierarchy)
                HierarchyActivationChanged(!wasActive);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        /// <summary>
        /// Awake (then OnEnable) runs now when the object is active, else when it is first
        /// activated. Start runs before the component's first Update.
        /// </summary>
        public Component AddComponent(Type componentType)
        {
            if (!typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract || componentType == typeof(Transform))
                throw new ArgumentException("Cannot add a component of type " + componentType + ".");

            Component component = (Component)Activator.CreateInstance(componentType, true);
            component.gameObject = this;
            components.Add(component);

            if (component is MonoBehaviour behaviour)
            {
                MonoBehaviour.all.Add(behaviour);
                if (activeInHierarchy)
                    Enable(behaviour);
            }
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component component in components)
            {
                if (component is T found)
                    return found;
            }
            return default(T);
        }

        /// <summary>
        /// Searches this object, then its children depth first, skipping inactive objects (this
        /// one included) unless includeInactive is set.
        /// </summary>
        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            if (!includeInactive && !activeInHierarchy)
                return default(T);
            T found = GetComponent<T>();
            if (found != null)
                return found;

            foreach (Transform child in ownTransform.children)
            {
                found = child.gameObject.GetComponentInChildren<T>(includeInactive);
                if (found != null)
                    return found;
            }
            return default(T);
        }

        /// <summary>
        /// Finds an active object by name. A name starting with "/" only matches root objects; a
        /// name with "/" inside walks down the hierarchy like a path.
        /// </summary>
        public static GameObject Find(string name)
        {
            bool rootOnly = name.StartsWith("/");
            string[] parts = name.TrimStart('/').Split('/');
            string rest = string.Join("/", parts, 1, parts.Length - 1);

            foreach (GameObject candidate in all)
            {
                if (candidate.name != parts[0] || (rootOnly && !(candidate.transform.parent is null)))
                    continue;
                Transform found = parts.Length == 1 ? candidate.transform : candidate.transform.Find(rest);
                if (!(found is null) && found.gameObject.activeInHierarchy)
                    return found.gameObject;
            }
            return null;
        }

        #region Engine internals
        static void Enable(MonoBehaviour behaviour)
        {
            if (!behaviour.awakened)
            {
                behaviour.awakened = true;
                MessageDispatcher.Send(behaviour, "Awake");
            }
            if (!behaviour.destroyed && behaviour.enabled)
                MessageDispatcher.Send(behaviour, "OnEnable");
        }

        /// <summary>
        /// Called when activeInHierarchy of this object has just flipped: the same flip happened to
        /// every descendant that is itself active.
        /// </summary>
        internal void HierarchyActivationChanged(bool nowActive)
        {
            List<GameObject> affected = new List<GameObject>();
            CollectHierarchy(affected, true);

            foreach (GameObject gameObject in affected)
            {
                foreach (Component component in gameObject.components.ToArray())
                {
                    if (!(component is MonoBehaviour behaviour) || behaviour.destroyed)
                        continue;
                    if (nowActive)
                        Enable(behaviour);
                    else if (behaviour.awakened && behaviour.enabled)
                        MessageDispatcher.Send(behaviour, "OnDisable");
                }
            }
        }

        /// <summary>This object and its descendants, parents before children.</summary>
        void CollectHierarchy(List<GameObject> result, bool onlyActiveSelf)
        {
            result.Add(this);
            foreach (Transform child in ownTransform.children)
            {
                if (!onlyActiveSelf || child.gameObject.isActive)
                    child.gameObject.CollectHierarchy(result, onlyActiveSelf);
            }
        }

        internal void MoveToScene(SceneData scene)
        {
            List<GameObject> hierarchy = new List<GameObject>();
            CollectHierarchy(hierarchy, false);
            foreach (GameObject gameObject in hierarchy)
                gameObject.sceneData = scene;
        }

        internal void DestroyHierarchy()
        {
            if (destroyed || destroying)
                return;

            List<GameObject> hierarchy = new List<GameObject>();
            CollectHierarchy(hierarchy, false);
            List<bool> wasActive = new List<bool>();
            foreach (GameObject gameObject in hierarchy)
            {
                gameObject.destroying = true;
                wasActive.Add(gameObject.activeInHierarchy);
            }

            for (int i = 0; i < hierarchy.Count; i++)
            {
                if (!wasActive[i])
                    continue;
                foreach (Component component in hierarchy[i].components.ToArray())
                {
                    if (component is MonoBehaviour behaviour && behaviour.awakened && behaviour.enabled && !behaviour.destroyed)
                        MessageDispatcher.Send(behaviour, "OnDisable");
                }
            }
            foreach (GameObject gameObject in hierarchy)
            {
                foreach (Component component in gameObject.components.ToArray())
                {
                    if (component is MonoBehaviour behaviour && behaviour.awakened && !behaviour.destroyed)
                        MessageDispatcher.Send(behaviour, "OnDestroy");
                }
            }

            ownTransform.DetachFromParent();
            foreach (GameObject gameObject in hierarchy)
            {
                foreach (Component component in gameObject.components)
                {
                    component.destroyed = true;
                    if (component is MonoBehaviour behaviour)
                        MonoBehaviour.all.Remove(behaviour);
                }
                gameObject.destroyed = true;
                all.Remove(gameObject);
            }
        }

        internal void DestroyComponent(Component component)
        {
            if (component is Transform)
            {
                Debug.LogError("Destroying the Transform component of " + name + " is not allowed. Destroy the GameObject instead.");
                return;
            }
            if (component is MonoBehaviour behaviour)
            {
                if (behaviour.awakened && behaviour.enabled && activeInHierarchy)
                    MessageDispatcher.Send(behaviour, "OnDisable");
                if (behaviour.awakened)
                    MessageDispatcher.Send(behaviour, "OnDestroy");
                MonoBehaviour.all.Remove(behaviour);
            }
            components.Remove(component);
            component.destroyed = true;
        }

        /// <summary>Marks every object destroyed without calling any message (used by a reset).</summary>
        internal static void ForgetAll()
        {
            foreach (GameObject gameObject in all)
            {
                foreach (Component component in gameObject.components)
                    component.destroyed = true;
                gameObject.destroyed = true;
            }
            all.Clear();
            MonoBehaviour.all.Clear();
        }
        #endregion
    }
}

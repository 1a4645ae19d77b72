// A plain stand-in for the Unity engine, not the engine: position and place in the hierarchy.
// Rotation and scale are not modelled: a child's world position is its parent's plus its offset.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;
        Vector3 localPosition;

        internal Transform() { }

        public Vector3 position
        {
            get { return parentTransform is null ? localPosition : parentTransform.position + localPosition; }
            set { localPosition = parentTransform is null ? value : value - parentTransform.position; }
        }

        /// <summary>Setting it keeps the world position; a new parent also brings the object into the parent's scene.</summary>
        public Transform parent
        {
            get { return parentTransform; }
            set { SetParentKeepingWorldPosition(value); }
        }

        public int childCount
        {
            get { return children.Count; }
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        /// <summary>Finds a direct child by name (or a descendant by a "a/b" path), active or not.</summary>
        public Transform Find(string name)
        {
            Transform current = this;
            foreach (string part in name.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in current.children)
                {
                    if (child.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next is null)
                    return null;
                current = next;
            }
            return current;
        }

        void SetParentKeepingWorldPosition(Transform newParent)
        {
            if (newParent is object && newParent.destroyed)
                newParent = null;
            if (ReferenceEquals(newParent, parentTransform))
                return;
            for (Transform t = newParent; t is object; t = t.parentTransform)
            {
                if (ReferenceEquals(t, this))
                {
                    Debug.LogError("Cannot make " + name + " a child of its own descendant " + newParent.name + ".");
                    return;
                }
            }

            Vector3 worldPosition = position;
            bool wasActive = gameObject.activeInHierarchy;

            if (parentTransform is object)
                parentTransform.children.Remove(this);
            parentTransform = newParent;
            if (newParent is object)
            {
                newParent.children.Add(this);
                gameObject.MoveToScene(newParent.gameObject.sceneData);
            }
            position = worldPosition;

            bool nowActive = gameObject.activeInHierarchy;
            if (wasActive != nowActive)
                gameObject.HierarchyActivationChanged(nowActive);
        }

        internal void DetachFromParent()
        {
            if (parentTransform is object)
                parentTransform.children.Remove(this);
            parentTransform = null;
        }
    }
}

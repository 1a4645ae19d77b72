/*
 * Declares an empty Unity component with no fields or behaviour.
 */
using UnityEngine;

namespace DynamicLoadingKit {
    public class ActiveGridResetter : MonoBehaviour {}
}

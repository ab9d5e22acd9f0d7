// Stand-in for UnityEngine.EventSystems: UIBehaviour (base of the UI components) and the EventSystem. There is no
// pointer input.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Unlike Unity, where setting current moves that system to the front, current has no setter
    /// here: the first system enabled stays current until it is disabled.
    /// </summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnRectTransformDimensionsChange() { }
        public bool IsDestroyed() => this == null;
    }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();
        public static EventSystem current => systems.Count > 0 ? systems[0] : null;
        public int pixelDragThreshold = 10;
        protected override void OnEnable() => systems.Add(this);
        protected override void OnDisable() => systems.Remove(this);
    }
}

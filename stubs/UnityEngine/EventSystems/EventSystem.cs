// Stand-in for UnityEngine.EventSystems.EventSystem (Unity UI): the current event system (the last one enabled) and the
// selected object; changing the selection sends OnDeselect/OnSelect to the handlers of the objects involved.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> s_systems = new List<EventSystem>();

        private GameObject _currentSelected;
        private bool _selecting;

        /// <summary>The event system in use: the one enabled last that is still enabled.</summary>
        public static EventSystem current
        {
            get
            {
                s_systems.RemoveAll(s => s == null);
                return s_systems.Count > 0 ? s_systems[s_systems.Count - 1] : null;
            }
        }

        public GameObject currentSelectedGameObject => _currentSelected;

        public bool alreadySelecting => _selecting;

        /// <summary>Moves the selection: the old object gets OnDeselect, the new one OnSelect.</summary>
        public void SetSelectedGameObject(GameObject selected)
        {
            if (_selecting)
            {
                Debug.LogError("Attempting to select " + (selected != null ? selected.name : "null") + " while already selecting an object.");
                return;
            }
            _selecting = true;
            try
            {
                if (selected == _currentSelected)
                {
                    return;
                }
                var previous = _currentSelected;
                if (previous != null)
                {
                    ExecuteEvents.Execute<IDeselectHandler>(previous, new BaseEventData(), (h, d) => h.OnDeselect(d));
                }
                _currentSelected = selected;
                if (selected != null)
                {
                    ExecuteEvents.Execute<ISelectHandler>(selected, new BaseEventData(), (h, d) => h.OnSelect(d));
                }
            }
            finally
            {
                _selecting = false;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            s_systems.Remove(this);
            s_systems.Add(this);
        }

        protected override void OnDisable()
        {
            s_systems.Remove(this);
            base.OnDisable();
        }
    }
}

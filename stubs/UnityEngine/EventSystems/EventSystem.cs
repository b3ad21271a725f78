// Stand-in for Unity's EventSystem (UnityEngine.EventSystems): the current event system and its selected object.
// There is no pointer input headless: no pointer is ever over a UI object.
namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        private static EventSystem current_;
        public static EventSystem current
        {
            get => current_ != null ? current_ : null;
            set => current_ = value;
        }

        public GameObject firstSelectedGameObject { get; set; }
        public GameObject currentSelectedGameObject { get; private set; }
        public bool alreadySelecting { get; private set; }

        protected virtual void OnEnable()
        {
            if (current_ == null) current_ = this;
        }

        protected virtual void OnDisable()
        {
            if (current_ == this) current_ = null;
        }

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (alreadySelecting || selected == currentSelectedGameObject) return;
            alreadySelecting = true;
            var previous = currentSelectedGameObject;
            currentSelectedGameObject = selected;
            if (previous != null)
                foreach (var h in previous.GetComponents<IDeselectHandler>()) h.OnDeselect(pointer);
            if (selected != null)
                foreach (var h in selected.GetComponents<ISelectHandler>()) h.OnSelect(pointer);
            alreadySelecting = false;
        }

        public bool IsPointerOverGameObject() => false;
        public bool IsPointerOverGameObject(int pointerId) => false;
    }
}

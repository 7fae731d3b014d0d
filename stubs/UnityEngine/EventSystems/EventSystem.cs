// Stand-in for Unity's EventSystem and UIBehaviour: the EventSystem keeps the selected object and
// the drag threshold; no pointer is tracked, input comes from ExecuteEvents calls.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }

        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }

    public class EventSystem : UIBehaviour
    {
        GameObject selected;

        /// <summary>The enabled EventSystem (the last one enabled).</summary>
        public static EventSystem current { get; set; }

        public int pixelDragThreshold { get; set; } = 10;
        public GameObject currentSelectedGameObject { get { return selected; } }

        protected override void OnEnable()
        {
            current = this;
        }

        protected override void OnDisable()
        {
            if (current == this)
                current = null;
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            SetSelectedGameObject(selected, new BaseEventData(this));
        }

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (selected == this.selected)
                return;
            ExecuteEvents.Execute(this.selected, pointer, ExecuteEvents.deselectHandler);
            this.selected = selected;
            ExecuteEvents.Execute(selected, pointer, ExecuteEvents.selectHandler);
        }

        /// <summary>No pointer is over anything: nothing is drawn.</summary>
        public bool IsPointerOverGameObject()
        {
            return false;
        }
    }
}

// Stand-in for Unity's event system (UnityEngine.EventSystems): the current EventSystem and its selection,
// input modules run each frame (UpdateModule, ShouldActivateModule/ActivateModule, Process), and ExecuteEvents
// calling the handler interfaces on the target's components.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
    public interface ICancelHandler : IEventSystemHandler { void OnCancel(BaseEventData eventData); }
    public interface IMoveHandler : IEventSystemHandler { void OnMove(AxisEventData eventData); }
    public interface IUpdateSelectedHandler : IEventSystemHandler { void OnUpdateSelected(BaseEventData eventData); }

    public enum MoveDirection { Left, Up, Right, Down, None }

    public abstract class AbstractEventData
    {
        /// <summary>
        /// Always false, since this stub has no Use method; in Unity it turns true once a handler
        /// calls Use.
        /// </summary>
        public virtual bool used { get { return false; } }
    }

    public class BaseEventData : AbstractEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class AxisEventData : BaseEventData
    {
        public AxisEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 moveVector { get; set; }
        public MoveDirection moveDir { get; set; }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public class MouseButtonEventData { }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static EventFunction<ISubmitHandler> submitHandler { get { return (h, d) => h.OnSubmit(d); } }
        public static EventFunction<ICancelHandler> cancelHandler { get { return (h, d) => h.OnCancel(d); } }
        public static EventFunction<IMoveHandler> moveHandler { get { return (h, d) => h.OnMove((AxisEventData)d); } }
        public static EventFunction<IUpdateSelectedHandler> updateSelectedHandler { get { return (h, d) => h.OnUpdateSelected(d); } }

        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            if (target == null || !target.activeInHierarchy) return false;
            bool handled = false;
            foreach (var c in target.components.ToArray())
                if (c is T handler && (!(c is Behaviour b) || b.enabled))
                {
                    functor(handler, eventData);
                    handled = true;
                }
            return handled;
        }
    }

    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
    }

    public class EventSystem : UIBehaviour
    {
        GameObject _current, _last;
        BaseInputModule _module;

        public static EventSystem current { get; set; }

        public GameObject firstSelectedGameObject;
        public bool sendNavigationEvents = true;
        public GameObject currentSelectedGameObject { get { return _current; } }
        public GameObject lastSelectedGameObject { get { return _last; } }

        protected override void OnEnable() { current = this; }

        public void SetSelectedGameObject(GameObject selected) { SetSelectedGameObject(selected, new BaseEventData(this)); }
        /// <summary>
        /// Only swaps the selection and ignores pointer; Unity also sends OnDeselect to the old
        /// object and OnSelect to the new one, which this stub never does.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (selected == _current) return;
            if (_current != null) _last = _current;
            _current = selected;
        }

        protected virtual void Update()
        {
            if (current != this && current != null) return;
            current = this;
            var modules = new List<BaseInputModule>();
            foreach (var c in gameObject.components)
                if (c is BaseInputModule m && m.enabled) modules.Add(m);
            foreach (var m in modules) m.UpdateModule();
            bool changed = false;
            foreach (var m in modules)
                if (m.IsModuleSupported() && m.ShouldActivateModule())
                {
                    if (_module != m) { change(m); changed = true; }
                    break;
                }
            if (_module == null)
                foreach (var m in modules)
                    if (m.IsModuleSupported()) { change(m); changed = true; break; }
            if (!changed && _module != null) _module.Process();
        }

        void change(BaseInputModule module)
        {
            if (_module != null) _module.DeactivateModule();
            _module = module;
            module.ActivateModule();
        }
    }

    public abstract class BaseInputModule : UIBehaviour
    {
        protected EventSystem eventSystem { get { return GetComponent<EventSystem>(); } }

        public abstract void Process();
        public virtual bool IsModuleSupported() { return true; }
        public virtual bool ShouldActivateModule() { return enabled && gameObject.activeInHierarchy; }
        public virtual void ActivateModule() { }
        public virtual void DeactivateModule() { }
        public virtual void UpdateModule() { }

        protected virtual BaseEventData GetBaseEventData() { return new BaseEventData(eventSystem); }

        protected virtual AxisEventData GetAxisEventData(float x, float y, float moveDeadZone)
        {
            var data = new AxisEventData(eventSystem) { moveVector = new Vector2(x, y), moveDir = MoveDirection.None };
            if (new Vector2(x, y).sqrMagnitude >= moveDeadZone * moveDeadZone)
                data.moveDir = Mathf.Abs(x) > Mathf.Abs(y) ? (x > 0 ? MoveDirection.Right : MoveDirection.Left) : (y > 0 ? MoveDirection.Up : MoveDirection.Down);
            return data;
        }
    }

    public abstract class PointerInputModule : BaseInputModule
    {
        protected void ClearSelection() { eventSystem.SetSelectedGameObject(null, GetBaseEventData()); }
    }
}

// Stand-in for Unity's UI (UnityEngine.UI) and UnityEvent (UnityEngine.Events): the parts hold their state only;
// a Selectable moves the selection to the nearest Selectable in the moved direction, a Button runs onClick on submit,
// a Slider moves its value on move left/right and calls onValueChanged.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) { calls.Add(call); }
        public void Invoke() { foreach (var call in calls.ToArray()) call(); }
    }

    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { calls.Add(call); }
        public void Invoke(T0 arg0) { foreach (var call in calls.ToArray()) call(arg0); }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public abstract class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
    }

    public class Image : MaskableGraphic { }

    public class Selectable : UIBehaviour, IMoveHandler
    {
        public virtual void OnMove(AxisEventData eventData)
        {
            Vector3 dir = eventData.moveDir == MoveDirection.Left ? Vector3.left : eventData.moveDir == MoveDirection.Right ? Vector3.right
                : eventData.moveDir == MoveDirection.Up ? Vector3.up : eventData.moveDir == MoveDirection.Down ? Vector3.down : Vector3.zero;
            if (dir == Vector3.zero) return;
            Selectable next = null;
            float best = float.MaxValue;
            foreach (var c in EngineHost.components.ToArray())
            {
                var s = c as Selectable;
                if (s == null || s == this || !s.isActiveAndEnabled) continue;
                Vector3 d = s.transform.position - transform.position;
                // Unity picks the next Selectable by its navigation settings and weighs the angle
                // from the moved direction; here the nearest Selectable anywhere on the side of
                // the move wins.
                if (Vector3.Dot(d, dir) <= 0) continue;
                if (d.sqrMagnitude < best) { best = d.sqrMagnitude; next = s; }
            }
            if (next != null && EventSystem.current != null) EventSystem.current.SetSelectedGameObject(next.gameObject);
        }
    }

    public class Button : Selectable, ISubmitHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();

        /// <summary>
        /// onClick runs on every submit here, while Unity first checks that the button is active
        /// and interactable.
        /// </summary>
        public virtual void OnSubmit(BaseEventData eventData) { onClick.Invoke(); }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }

        float _value, _min, _max = 1f;

        public float minValue { get { return _min; } set { _min = value; this.value = _value; } }
        public float maxValue { get { return _max; } set { _max = value; this.value = _value; } }
        public SliderEvent onValueChanged { get; } = new SliderEvent();

        public float value
        {
            get { return _value; }
            set
            {
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (v == _value) return;
                _value = v;
                onValueChanged.Invoke(v);
            }
        }

        public override void OnMove(AxisEventData eventData)
        {
            float step = (maxValue - minValue) * 0.1f;
            if (eventData.moveDir == MoveDirection.Left) value -= step;
            else if (eventData.moveDir == MoveDirection.Right) value += step;
            else base.OnMove(eventData);
        }
    }
}

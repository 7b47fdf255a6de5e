// Stand-in for Unity's UI package (UnityEngine.UI, UnityEngine.EventSystems): the components the game
// reads and writes, the pointer handler interfaces, and the input module's part as one small helper
// that sends a drag or a click to the handlers of an object.
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Sprite sprite;
        public Color color = new Color(1, 1, 1, 1);

        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class Text : Behaviour
    {
        public string text;
    }

    public class Button : Behaviour, IPointerClickHandler
    {
        public UnityEvent onClick = new UnityEvent();

        public void OnPointerClick(PointerEventData eventData) => onClick.Invoke();
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

    public class PointerEventData
    {
        public GameObject pointerDrag;
        public Vector2 position;
    }

    /// <summary>The input module's part: events go only to the enabled handlers of an active object.</summary>
    public static class InputModule
    {
        static T[] Handlers<T>(GameObject target) =>
            target.activeInHierarchy ? target.GetComponents<T>().Where(h => !(h is Behaviour b) || b.enabled).ToArray() : new T[0];

        /// <summary>
        /// Drags one object onto another: begin drag, drag, drop on the target, end drag. No drag
        /// starts on an object without an enabled begin-drag handler; then it returns false.
        /// </summary>
        public static bool Drag(GameObject dragged, GameObject target)
        {
            var beginDrag = Handlers<IBeginDragHandler>(dragged);
            if (beginDrag.Length == 0) return false;
            var eventData = new PointerEventData { pointerDrag = dragged, position = new Vector2(target.transform.position.x, target.transform.position.y) };
            foreach (var handler in beginDrag) handler.OnBeginDrag(eventData);
            foreach (var handler in Handlers<IDragHandler>(dragged)) handler.OnDrag(eventData);
            foreach (var handler in Handlers<IDropHandler>(target)) handler.OnDrop(eventData);
            foreach (var handler in Handlers<IEndDragHandler>(dragged)) handler.OnEndDrag(eventData);
            return true;
        }

        /// <summary>Clicks an object; false when nothing there takes the click.</summary>
        public static bool Click(GameObject target)
        {
            var click = Handlers<IPointerClickHandler>(target);
            foreach (var handler in click) handler.OnPointerClick(new PointerEventData());
            return click.Length > 0;
        }
    }
}

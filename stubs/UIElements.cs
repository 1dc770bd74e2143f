// Stand-in for Unity (not Unity): UI Toolkit elements built from a UXML file, with trickle-down and
// bubble-up event dispatch and the button's own click.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace UnityEngine.UIElements
{
    public enum TrickleDown { NoTrickleDown, TrickleDown }

    public delegate void EventCallback<in TEventType>(TEventType evt);

    public abstract class EventBase
    {
        internal bool stopped;
        public void StopImmediatePropagation() => stopped = true;
    }

    public class MouseEnterEvent : EventBase { }
    public class MouseLeaveEvent : EventBase { }

    public class PointerDownEvent : EventBase
    {
        public int button { get; set; }
    }

    public class PointerUpEvent : EventBase
    {
        public int button { get; set; }
    }

    public struct StyleBackground
    {
        public Texture2D texture { get; }
        public StyleBackground(Texture2D v) { texture = v; }
    }

    public interface IStyle
    {
        StyleBackground backgroundImage { get; set; }
    }

    class InlineStyle : IStyle
    {
        public StyleBackground backgroundImage { get; set; }
    }

    public class VisualElement
    {
        readonly List<VisualElement> childList = new List<VisualElement>();
        readonly List<(Type type, Action<EventBase> callback, bool trickle)> callbacks = new List<(Type, Action<EventBase>, bool)>();
        VisualElement parentElement;

        public string name { get; set; } = "";
        public IStyle style { get; } = new InlineStyle();

        public void Add(VisualElement child)
        {
            child.parentElement = this;
            childList.Add(child);
        }

        public T Q<T>(string name = null) where T : VisualElement
        {
            if (this is T self && (name == null || self.name == name)) return self;
            return childList.Select(c => c.Q<T>(name)).FirstOrDefault(found => found != null);
        }

        public void RegisterCallback<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown)
            where TEventType : EventBase =>
            callbacks.Add((typeof(TEventType), evt => callback((TEventType)evt), useTrickleDown == TrickleDown.TrickleDown));

        /// <summary>Trickle-down callbacks from the root to this element, then bubble-up ones back to
        /// the root, until one stops the event; then, unless it was stopped, this element's own
        /// default action.</summary>
        public void SendEvent(EventBase evt)
        {
            var path = new List<VisualElement>();
            for (VisualElement e = this; e != null; e = e.parentElement) path.Insert(0, e);
            foreach (var (element, trickle) in path.Select(e => (e, true)).Concat(path.AsEnumerable().Reverse().Select(e => (e, false))))
                foreach (var cb in element.callbacks.ToArray())
                {
                    if (evt.stopped) break;
                    if (cb.trickle == trickle && cb.type.IsInstanceOfType(evt)) cb.callback(evt);
                }
            if (!evt.stopped) ExecuteDefaultAction(evt);
        }

        protected virtual void ExecuteDefaultAction(EventBase evt) { }
    }

    public class Button : VisualElement
    {
        bool pressed;
        public string text { get; set; } = "";
        public event Action clicked;

        protected override void ExecuteDefaultAction(EventBase evt)
        {
            if (evt is PointerDownEvent down && down.button == 0) pressed = true;
            else if (evt is PointerUpEvent up && up.button == 0 && pressed)
            {
                pressed = false;
                clicked?.Invoke();
            }
        }
    }

    public class VisualTreeAsset : Object
    {
        internal XElement root;

        internal VisualElement CloneTree()
        {
            VisualElement Build(XElement x)
            {
                VisualElement element = x.Name.LocalName == "Button"
                    ? new Button { text = (string)x.Attribute("text") ?? "" }
                    : new VisualElement();
                element.name = (string)x.Attribute("name") ?? "";
                foreach (XElement child in x.Elements()) element.Add(Build(child));
                return element;
            }
            return Build(root);
        }
    }

    public class UIDocument : MonoBehaviour
    {
        [NonSerialized] VisualElement rootElement;
        public VisualTreeAsset visualTreeAsset;
        public VisualElement rootVisualElement => rootElement ??= visualTreeAsset?.CloneTree();
    }
}

// Stand-in for Unity's UI Toolkit (UnityEngine.UIElements), not the real UnityEngine package.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements;

public enum DisplayStyle { Flex, None }

public interface IStyle
{
    DisplayStyle display { get; set; }
}

public delegate void EventCallback<in TEventType>(TEventType evt);

public class MouseUpEvent { }

public class StyleSheet : Object { }

public class VisualElement
{
    class Style : IStyle
    {
        public DisplayStyle display { get; set; }
    }

    internal readonly List<VisualElement> children = new();
    readonly List<Delegate> callbacks = new();

    public string name { get; set; }
    public IStyle style { get; } = new Style();
    public List<StyleSheet> styleSheets { get; } = new();

    /// <summary>
    /// Only appends to the list, unlike Unity, which throws on a null child and first removes the
    /// child from any previous parent.
    /// </summary>
    public void Add(VisualElement child) => children.Add(child);
    /// <summary>
    /// Does nothing in this stub, unlike Unity, which records the class name on the element.
    /// </summary>
    public void AddToClassList(string className) { } // classes only matter for styling

    // Depth first, this element included.
    public T Q<T>(string name = null) where T : VisualElement
    {
        if (this is T self && (name == null || this.name == name))
            return self;
        foreach (var child in children)
        {
            var found = child.Q<T>(name);
            if (found != null)
                return found;
        }
        return null;
    }

    public void RegisterCallback<TEventType>(EventCallback<TEventType> callback) => callbacks.Add(callback);

    internal void send<TEventType>(TEventType evt)
    {
        foreach (var callback in callbacks.ToArray())
        {
            try
            {
                (callback as EventCallback<TEventType>)?.Invoke(evt);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}

public class TextElement : VisualElement
{
    public string text { get; set; }
}

public class Label : TextElement { }

public class Button : TextElement { }

public class TextField : VisualElement
{
    public string value { get; set; }
}

public class UIDocument : MonoBehaviour
{
    public VisualElement rootVisualElement { get; } = new VisualElement();
}

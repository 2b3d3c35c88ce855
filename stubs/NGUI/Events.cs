// Stand-in for NGUI's event parts: EventDelegate (a call to a method by name, or to a callback,
// kept in lists and run by Execute), UIEventTrigger (runs its lists on the press, release and click
// messages) and UIInput (a typed value, with onChange run when it changes and onSubmit run by
// whoever submits it).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;

public class EventDelegate
{
    public delegate void Callback();

    public class Parameter
    {
        public object value;
    }

    MonoBehaviour mTarget;
    string mMethodName;
    MethodInfo mMethod;
    Callback mCallback;

    /// <summary>One per parameter of the target method, in order.</summary>
    public Parameter[] parameters = new Parameter[0];

    public EventDelegate(Callback call)
    {
        mCallback = call;
    }

    /// <summary>Calls target's method by name (private ones too); the parameters follow its signature.</summary>
    public EventDelegate(MonoBehaviour target, string methodName)
    {
        mTarget = target;
        mMethodName = methodName;
        for (Type t = target != null ? target.GetType() : null; t != null && mMethod == null; t = t.BaseType)
        {
            mMethod = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                .FirstOrDefault(m => m.Name == methodName);
        }
        if (mMethod != null)
        {
            parameters = mMethod.GetParameters().Select(p => new Parameter()).ToArray();
        }
    }

    bool Same(EventDelegate other)
    {
        return mCallback != null ? mCallback.Equals(other.mCallback) : other.mCallback == null && mTarget == other.mTarget && mMethodName == other.mMethodName;
    }

    public bool Execute()
    {
        if (mCallback != null)
        {
            mCallback();
            return true;
        }
        if (mTarget == null)
        {
            return false;
        }
        if (mMethod == null)
        {
            Debug.LogWarning("EventDelegate: no method " + mMethodName + " on " + mTarget.GetType().Name);
            return false;
        }
        ParameterInfo[] infos = mMethod.GetParameters();
        object[] args = new object[infos.Length];
        for (int i = 0; i < infos.Length; i++)
        {
            args[i] = Argument(parameters[i].value, infos[i].ParameterType);
        }
        try
        {
            mMethod.Invoke(mTarget, args);
        }
        catch (TargetInvocationException e)
        {
            ExceptionDispatchInfo.Capture(e.InnerException).Throw();
        }
        return true;
    }

    static object Argument(object value, Type type)
    {
        if (value == null)
        {
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }
        if (!type.IsInstanceOfType(value) && value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
        {
            return Convert.ChangeType(value, type);
        }
        return value;
    }

    /// <summary>Runs every delegate of the list; a delegate may change the list meanwhile.</summary>
    public static void Execute(List<EventDelegate> list)
    {
        if (list == null)
        {
            return;
        }
        foreach (EventDelegate del in list.ToList())
        {
            if (del != null)
            {
                del.Execute();
            }
        }
    }

    /// <summary>Makes the delegate the list's only one.</summary>
    public static void Set(List<EventDelegate> list, EventDelegate del)
    {
        list.Clear();
        list.Add(del);
    }

    public static EventDelegate Add(List<EventDelegate> list, Callback callback)
    {
        return Add(list, new EventDelegate(callback));
    }

    /// <summary>Adds the delegate unless the list already holds the same call.</summary>
    public static EventDelegate Add(List<EventDelegate> list, EventDelegate del)
    {
        EventDelegate old = list.FirstOrDefault(d => d != null && d.Same(del));
        if (old != null)
        {
            return old;
        }
        list.Add(del);
        return del;
    }
}

/// <summary>Runs its lists on the press, release and click messages the touch would send.</summary>
public class UIEventTrigger : MonoBehaviour
{
    public static UIEventTrigger current;

    public List<EventDelegate> onPress = new List<EventDelegate>();
    public List<EventDelegate> onRelease = new List<EventDelegate>();
    public List<EventDelegate> onClick = new List<EventDelegate>();

    void Run(List<EventDelegate> list)
    {
        UIEventTrigger previous = current;
        current = this;
        try
        {
            EventDelegate.Execute(list);
        }
        finally
        {
            current = previous;
        }
    }

    void OnPress(bool pressed)
    {
        Run(pressed ? onPress : onRelease);
    }

    void OnClick()
    {
        Run(onClick);
    }
}

/// <summary>
/// A text field. Setting value shows it on the label and runs onChange; the one who submits (the
/// Player, as the keyboard's done key) sets current and runs onSubmit.
/// </summary>
public class UIInput : MonoBehaviour
{
    public static UIInput current;

    public UILabel label;
    public List<EventDelegate> onSubmit = new List<EventDelegate>();
    public List<EventDelegate> onChange = new List<EventDelegate>();
    string mValue = "";

    public string value
    {
        get { return mValue; }
        set
        {
            string text = value ?? "";
            if (text == mValue)
            {
                return;
            }
            mValue = text;
            if (label != null)
            {
                label.text = text;
            }
            UIInput previous = current;
            current = this;
            try
            {
                EventDelegate.Execute(onChange);
            }
            finally
            {
                current = previous;
            }
        }
    }
}

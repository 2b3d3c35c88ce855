// Stand-in for NGUI's tweens (UITweener with TweenScale, TweenPosition, TweenAlpha) and
// UIPlayTween: a tween moves its value from `from` to `to` over `duration` seconds of simulated
// real time, as NGUI's tweens ignore the time scale by default (after `delay`, shaped by
// `animationCurve`), plays once forward or backward, then disables itself and runs onFinished.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
    public static UITweener current;

    public float duration = 1f;
    public float delay;
    public AnimationCurve animationCurve;
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    float mFactor;
    int mDirection = 1;
    bool mWaiting = true;
    float mWaited;

    /// <summary>How far the tween is, 0 at from and 1 at to.</summary>
    public float tweenFactor
    {
        get { return mFactor; }
        set { mFactor = Mathf.Clamp01(value); }
    }

    bool AtEnd
    {
        get { return mDirection > 0 ? mFactor >= 1f : mFactor <= 0f; }
    }

    /// <summary>Enabling a tween that has ended plays it again from its beginning.</summary>
    void OnEnable()
    {
        if (AtEnd)
        {
            Restart();
        }
    }

    void Restart()
    {
        mFactor = mDirection > 0 ? 0f : 1f;
        mWaiting = true;
        mWaited = 0f;
    }

    void Update()
    {
        float step = Time.unscaledDeltaTime;
        if (mWaiting)
        {
            mWaited += step;
            if (mWaited < delay)
            {
                return;
            }
            mWaiting = false;
        }
        mFactor = duration > 0f ? Mathf.Clamp01(mFactor + mDirection * step / duration) : (mDirection > 0 ? 1f : 0f);
        Sample(mFactor);
        if (AtEnd)
        {
            enabled = false;
            UITweener previous = current;
            current = this;
            try
            {
                EventDelegate.Execute(onFinished);
            }
            finally
            {
                current = previous;
            }
        }
    }

    void Sample(float factor)
    {
        OnUpdate(animationCurve != null ? animationCurve.Evaluate(factor) : factor);
    }

    /// <summary>Sets the value at t (0 gives from, 1 gives to; a curve may go past either).</summary>
    protected abstract void OnUpdate(float t);

    public void Play(bool forward)
    {
        mDirection = forward ? 1 : -1;
        enabled = true;
    }

    public void PlayForward()
    {
        Play(true);
    }

    public void PlayReverse()
    {
        Play(false);
    }

    /// <summary>Goes back to the start of the current direction, waiting for the delay again.</summary>
    public void ResetToBeginning()
    {
        Restart();
        Sample(mFactor);
    }

    public void AddOnFinished(EventDelegate.Callback callback)
    {
        EventDelegate.Add(onFinished, callback);
    }

    public void AddOnFinished(EventDelegate del)
    {
        EventDelegate.Add(onFinished, del);
    }
}

public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;

    protected override void OnUpdate(float t)
    {
        transform.localScale = from + (to - from) * t;
    }
}

/// <summary>From and to start at the object's place, so a tween nobody set up leaves it there.</summary>
public class TweenPosition : UITweener
{
    public Vector3 from;
    public Vector3 to;

    void Awake()
    {
        from = to = transform.localPosition;
    }

    protected override void OnUpdate(float t)
    {
        transform.localPosition = from + (to - from) * t;
    }
}

/// <summary>Fades the widget or panel on the same object, if it has one.</summary>
public class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;

    protected override void OnUpdate(float t)
    {
        UIRect rect = GetComponent<UIRect>();
        if (rect != null)
        {
            rect.alpha = from + (to - from) * t;
        }
    }
}

/// <summary>Plays the tweens of its object and its children forward or backward.</summary>
public class UIPlayTween : MonoBehaviour
{
    public bool resetIfDisabled;

    public void Play(bool forward)
    {
        foreach (UITweener tween in GetComponentsInChildren<UITweener>(true))
        {
            bool reset = resetIfDisabled && !tween.enabled;
            tween.Play(forward);
            if (reset)
            {
                tween.ResetToBeginning();
            }
        }
    }
}

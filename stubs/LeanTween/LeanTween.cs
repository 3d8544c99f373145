// Stand-in for LeanTween (tweening library, global namespace): starts tweens and delayed calls that a hidden
// runner advances on the frame loop, and cancels them by object or id.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class LeanTween
{
    private static readonly List<LTDescr> s_tweens = new List<LTDescr>();

    static LeanTween()
    {
        Engine.Restarted += () => s_tweens.Clear();
    }

    /// <summary>Tweens are not limited in number here, so there is nothing to set up.</summary>
    public static void init(int maxSimultaneousTweens)
    {
    }

    public static LTDescr delayedCall(float delayTime, Action callback)
    {
        return Add(new LTDescr(LTDescr.Kind.DelayedCall, null, null, Vector3.zero, delayTime)).setOnComplete(callback);
    }

    /// <summary>A delayed call tied to an object: cancelled with it, dropped if it is destroyed.</summary>
    public static LTDescr delayedCall(GameObject gameObject, float delayTime, Action callback)
    {
        return Add(new LTDescr(LTDescr.Kind.DelayedCall, gameObject, null, Vector3.zero, delayTime)).setOnComplete(callback);
    }

    /// <summary>Tweens a number from..to; read it with setOnUpdate.</summary>
    public static LTDescr value(GameObject gameObject, float from, float to, float time)
    {
        return Add(new LTDescr(LTDescr.Kind.Value, gameObject, null, new Vector3(to, 0f, 0f), time)).setFrom(from);
    }

    public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
    {
        return Add(new LTDescr(LTDescr.Kind.Scale, gameObject, null, to, time));
    }

    public static LTDescr scale(RectTransform rectTransform, Vector3 to, float time)
    {
        return Add(new LTDescr(LTDescr.Kind.Scale, rectTransform.gameObject, rectTransform, to, time));
    }

    public static LTDescr scaleX(GameObject gameObject, float to, float time)
    {
        return Add(new LTDescr(LTDescr.Kind.ScaleX, gameObject, null, new Vector3(to, 0f, 0f), time));
    }

    public static LTDescr scaleY(GameObject gameObject, float to, float time)
    {
        return Add(new LTDescr(LTDescr.Kind.ScaleY, gameObject, null, new Vector3(to, 0f, 0f), time));
    }

    /// <summary>Moves the object's world position.</summary>
    public static LTDescr move(GameObject gameObject, Vector3 to, float time)
    {
        return Add(new LTDescr(LTDescr.Kind.Move, gameObject, null, to, time));
    }

    /// <summary>Moves a UI element's anchoredPosition.</summary>
    public static LTDescr move(RectTransform rectTransform, Vector2 to, float time)
    {
        return Add(new LTDescr(LTDescr.Kind.MoveAnchored, rectTransform.gameObject, rectTransform, to, time));
    }

    public static LTDescr moveLocalX(GameObject gameObject, float to, float time)
    {
        return Add(new LTDescr(LTDescr.Kind.MoveLocalX, gameObject, null, new Vector3(to, 0f, 0f), time));
    }

    public static LTDescr moveLocalY(GameObject gameObject, float to, float time)
    {
        return Add(new LTDescr(LTDescr.Kind.MoveLocalY, gameObject, null, new Vector3(to, 0f, 0f), time));
    }

    /// <summary>Turns the object's local z angle (degrees) to the given angle.</summary>
    public static LTDescr rotateZ(GameObject gameObject, float to, float time)
    {
        return Add(new LTDescr(LTDescr.Kind.RotateZ, gameObject, null, new Vector3(to, 0f, 0f), time));
    }

    public static LTDescr alphaCanvas(CanvasGroup canvasGroup, float to, float time)
    {
        return Add(new LTDescr(LTDescr.Kind.CanvasAlpha, canvasGroup.gameObject, canvasGroup, new Vector3(to, 0f, 0f), time));
    }

    /// <summary>Stops every tween and delayed call of the object, without completing them.</summary>
    public static void cancel(GameObject gameObject)
    {
        if (ReferenceEquals(gameObject, null))
        {
            return;
        }
        foreach (var tween in s_tweens.ToArray())
        {
            if (ReferenceEquals(tween.Target, gameObject))
            {
                s_tweens.Remove(tween);
                tween.Cancel(false);
            }
        }
    }

    /// <summary>Stops the tween with this id, without completing it; unknown ids are ignored.</summary>
    public static void cancel(int uniqueId)
    {
        var tween = s_tweens.Find(t => t.id == uniqueId);
        if (tween != null)
        {
            s_tweens.Remove(tween);
            tween.Cancel(false);
        }
    }

    public static void cancelAll(bool callComplete)
    {
        var all = s_tweens.ToArray();
        s_tweens.Clear();
        foreach (var tween in all)
        {
            tween.Cancel(callComplete);
        }
    }

    public static bool isTweening(int uniqueId)
    {
        return s_tweens.Exists(t => t.id == uniqueId && !t.Finished);
    }

    private static LTDescr Add(LTDescr tween)
    {
        LeanTweenRunner.Ensure();
        s_tweens.Add(tween);
        return tween;
    }

    /// <summary>One frame for every tween (called by the runner).</summary>
    internal static void Tick()
    {
        foreach (var tween in s_tweens.ToArray())
        {
            try
            {
                tween.Advance();
            }
            catch (Exception e)
            {
                tween.Cancel(false);
                Engine.Report(e);
            }
            if (tween.Finished)
            {
                s_tweens.Remove(tween);
            }
        }
    }

    /// <summary>Eased progress for t in 0..1.</summary>
    internal static float Ease(LeanTweenType type, float t)
    {
        const float overshoot = 1.70158f;
        switch (type)
        {
            case LeanTweenType.easeInQuad:
                return t * t;
            case LeanTweenType.easeOutQuad:
                return 1f - (1f - t) * (1f - t);
            case LeanTweenType.easeInOutQuad:
                return t < 0.5f ? 2f * t * t : 1f - Mathf.Pow(-2f * t + 2f, 2f) / 2f;
            case LeanTweenType.easeInCubic:
                return t * t * t;
            case LeanTweenType.easeOutCubic:
                return 1f - Mathf.Pow(1f - t, 3f);
            case LeanTweenType.easeInOutCubic:
                return t < 0.5f ? 4f * t * t * t : 1f - Mathf.Pow(-2f * t + 2f, 3f) / 2f;
            case LeanTweenType.easeInSine:
                return 1f - Mathf.Cos(t * Mathf.PI / 2f);
            case LeanTweenType.easeOutSine:
                return Mathf.Sin(t * Mathf.PI / 2f);
            case LeanTweenType.easeInOutSine:
                return -(Mathf.Cos(Mathf.PI * t) - 1f) / 2f;
            case LeanTweenType.easeInBack:
                return (overshoot + 1f) * t * t * t - overshoot * t * t;
            case LeanTweenType.easeOutBack:
            {
                float u = t - 1f;
                return 1f + (overshoot + 1f) * u * u * u + overshoot * u * u;
            }
            case LeanTweenType.easeInOutBack:
            {
                float s = overshoot * 1.525f;
                return t < 0.5f
                    ? Mathf.Pow(2f * t, 2f) * ((s + 1f) * 2f * t - s) / 2f
                    : (Mathf.Pow(2f * t - 2f, 2f) * ((s + 1f) * (t * 2f - 2f) + s) + 2f) / 2f;
            }
            case LeanTweenType.easeShake:
                // Two full swings, fading out, back to the start at the end.
                return Mathf.Sin(t * Mathf.PI * 4f) * (1f - t);
            default:
                return t;
        }
    }
}

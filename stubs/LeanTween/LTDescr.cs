// Stand-in for LTDescr (tweening library, global namespace): one tween or delayed call, configured by chained
// setters. The LeanTween runner advances it each frame by the scaled or unscaled frame time; it writes its eased
// value to its target (scale, position, rotation, alpha) or hands it to onUpdate, loops once, with clamp or
// ping-pong, and calls onComplete when it ends (never for endless loops, never when cancelled).
using System;
using UnityEngine;

public class LTDescr
{
    internal enum Kind
    {
        Value,
        Scale,
        ScaleX,
        ScaleY,
        Move,
        MoveLocalX,
        MoveLocalY,
        MoveAnchored,
        RotateZ,
        CanvasAlpha,
        DelayedCall
    }

    private enum Loop
    {
        Once,
        Clamp,
        PingPong
    }

    private static int s_nextId = 1;

    private readonly Kind _kind;
    private readonly bool _hasTarget;
    private readonly GameObject _target;
    private readonly Component _subject;
    private readonly float _duration;
    private Vector3 _from;
    private readonly Vector3 _to;
    private bool _hasFrom;
    private bool _started;
    private float _passed;
    private LeanTweenType _ease;
    private Loop _loop = Loop.Once;
    private int _repeat;
    private int _cyclesDone;
    private bool _backwards;
    private bool _ignoreTimeScale;
    private Action _onComplete;
    private Action<float> _onUpdate;

    internal LTDescr(Kind kind, GameObject target, Component subject, Vector3 to, float duration)
    {
        id = s_nextId++;
        _kind = kind;
        _hasTarget = !ReferenceEquals(target, null);
        _target = target;
        _subject = subject;
        _to = to;
        _duration = Mathf.Max(0f, duration);
    }

    public int id { get; }

    internal GameObject Target => _target;

    internal bool Finished { get; private set; }

    public LTDescr setIgnoreTimeScale(bool useUnScaledTime)
    {
        _ignoreTimeScale = useUnScaledTime;
        return this;
    }

    public LTDescr setEase(LeanTweenType easeType)
    {
        _ease = easeType;
        return this;
    }

    public LTDescr setEaseInOutSine()
    {
        return setEase(LeanTweenType.easeInOutSine);
    }

    public LTDescr setEaseOutQuad()
    {
        return setEase(LeanTweenType.easeOutQuad);
    }

    public LTDescr setEaseInOutQuad()
    {
        return setEase(LeanTweenType.easeInOutQuad);
    }

    /// <summary>A damped back-and-forth around the start that ends where it began (the target value is the
    /// first swing's extent).</summary>
    public LTDescr setEaseShake()
    {
        return setEase(LeanTweenType.easeShake);
    }

    public LTDescr setOnComplete(Action onComplete)
    {
        _onComplete = onComplete;
        return this;
    }

    /// <summary>Called every frame with the tweened value (value tweens) or the eased progress (others).</summary>
    public LTDescr setOnUpdate(Action<float> onUpdate)
    {
        _onUpdate = onUpdate;
        return this;
    }

    /// <summary>Goes to the target and back, endlessly unless setRepeat gives a number of legs.</summary>
    public LTDescr setLoopPingPong()
    {
        _loop = Loop.PingPong;
        return this;
    }

    /// <summary>Restarts from the start value each cycle, endlessly unless setRepeat gives a number of cycles.</summary>
    public LTDescr setLoopClamp()
    {
        _loop = Loop.Clamp;
        return this;
    }

    /// <summary>Number of cycles (legs for ping-pong) of a looping tween; negative: forever.</summary>
    public LTDescr setRepeat(int repeat)
    {
        _repeat = repeat;
        return this;
    }

    public LTDescr setFrom(float from)
    {
        return setFrom(new Vector3(from, 0f, 0f));
    }

    public LTDescr setFrom(Vector3 from)
    {
        _from = from;
        _hasFrom = true;
        return this;
    }

    internal void Cancel(bool callOnComplete)
    {
        if (Finished)
        {
            return;
        }
        Finished = true;
        if (callOnComplete)
        {
            _onComplete?.Invoke();
        }
    }

    /// <summary>Advances by one frame's time.</summary>
    internal void Advance()
    {
        if (Finished)
        {
            return;
        }
        if (_hasTarget && (_target == null || (!ReferenceEquals(_subject, null) && _subject == null)))
        {
            // The object went away: the tween stops without completing.
            Finished = true;
            return;
        }
        float dt = _ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
        if (!_started)
        {
            _started = true;
            if (!_hasFrom)
            {
                _from = ReadCurrent();
            }
        }
        _passed += dt;
        bool legDone = _passed + 1e-5f >= _duration;
        float t = legDone || _duration <= 0f ? 1f : _passed / _duration;
        Apply(t);
        if (!legDone)
        {
            return;
        }
        if (_loop == Loop.Once)
        {
            Finished = true;
            _onComplete?.Invoke();
            return;
        }
        _cyclesDone++;
        if (_repeat > 0 && _cyclesDone >= _repeat)
        {
            Finished = true;
            _onComplete?.Invoke();
            return;
        }
        _passed = _duration > 0f ? Mathf.Max(0f, _passed - _duration) : 0f;
        if (_loop == Loop.PingPong)
        {
            _backwards = !_backwards;
        }
    }

    private Vector3 ReadCurrent()
    {
        Transform transform = _target != null ? _target.transform : null;
        switch (_kind)
        {
            case Kind.Scale:
                return transform.localScale;
            case Kind.ScaleX:
                return new Vector3(transform.localScale.x, 0f, 0f);
            case Kind.ScaleY:
                return new Vector3(transform.localScale.y, 0f, 0f);
            case Kind.Move:
                return transform.position;
            case Kind.MoveLocalX:
                return new Vector3(transform.localPosition.x, 0f, 0f);
            case Kind.MoveLocalY:
                return new Vector3(transform.localPosition.y, 0f, 0f);
            case Kind.MoveAnchored:
                return ((RectTransform)_subject).anchoredPosition;
            case Kind.RotateZ:
                float z = transform.localEulerAngles.z;
                return new Vector3(z > 180f ? z - 360f : z, 0f, 0f);
            case Kind.CanvasAlpha:
                return new Vector3(((CanvasGroup)_subject).alpha, 0f, 0f);
            default:
                return _from;
        }
    }

    private void Apply(float t)
    {
        if (_kind == Kind.DelayedCall)
        {
            return;
        }
        float eased = LeanTween.Ease(_ease, _backwards ? 1f - t : t);
        Vector3 value = _from + (_to - _from) * eased;
        Transform transform = _target != null ? _target.transform : null;
        switch (_kind)
        {
            case Kind.Scale:
                transform.localScale = value;
                break;
            case Kind.ScaleX:
                transform.localScale = new Vector3(value.x, transform.localScale.y, transform.localScale.z);
                break;
            case Kind.ScaleY:
                transform.localScale = new Vector3(transform.localScale.x, value.x, transform.localScale.z);
                break;
            case Kind.Move:
                transform.position = value;
                break;
            case Kind.MoveLocalX:
                transform.localPosition = new Vector3(value.x, transform.localPosition.y, transform.localPosition.z);
                break;
            case Kind.MoveLocalY:
                transform.localPosition = new Vector3(transform.localPosition.x, value.x, transform.localPosition.z);
                break;
            case Kind.MoveAnchored:
                ((RectTransform)_subject).anchoredPosition = new Vector2(value.x, value.y);
                break;
            case Kind.RotateZ:
                Vector3 euler = transform.localEulerAngles;
                transform.localRotation = Quaternion.Euler(euler.x, euler.y, value.x);
                break;
            case Kind.CanvasAlpha:
                ((CanvasGroup)_subject).alpha = value.x;
                break;
        }
        _onUpdate?.Invoke(_kind == Kind.Value ? value.x : eased);
    }
}

// Stand-in for UnityEngine.MonoBehaviour (Unity engine): script component whose messages (Awake, Start, Update, ...)
// the frame loop in Engine calls by name; coroutines and Invoke run on that loop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> _coroutines = new List<Coroutine>();
        internal readonly List<Engine.PendingInvoke> _invokes = new List<Engine.PendingInvoke>();
        internal bool _awoken;
        internal bool _started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var coroutine = new Coroutine(this, routine);
            _coroutines.Add(coroutine);
            Engine.StepCoroutine(coroutine, null);
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
            {
                routine.Stop();
                _coroutines.Remove(routine);
            }
        }

        public void StopAllCoroutines()
        {
            foreach (var c in _coroutines.ToArray())
            {
                c.Stop();
            }
            _coroutines.Clear();
        }

        /// <summary>
        /// Unity also has InvokeRepeating and a CancelInvoke with no argument that cancels every
        /// pending call; this stub offers neither.
        /// </summary>
        public void Invoke(string methodName, float time)
        {
            _invokes.Add(new Engine.PendingInvoke(methodName, Time.time + time, -1f));
        }

        public void CancelInvoke(string methodName)
        {
            _invokes.RemoveAll(i => i.Method == methodName);
        }

        public bool IsInvoking(string methodName)
        {
            return _invokes.Exists(i => i.Method == methodName);
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour Owner;
        internal readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
        internal object Waiting;
        internal int WaitFrame = -1;
        internal bool Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            Stack.Push(routine);
        }

        internal void Stop()
        {
            Done = true;
            Stack.Clear();
        }
    }

    /// <summary>
    /// Unlike Unity's CustomYieldInstruction, this one does not implement IEnumerator, so it cannot
    /// be stepped through MoveNext and Current.
    /// </summary>
    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly float _waitTime;
        private float _endTime = -1f;

        public WaitForSecondsRealtime(float time)
        {
            _waitTime = time;
        }

        public override bool keepWaiting
        {
            get
            {
                if (_endTime < 0f)
                {
                    _endTime = Time.realtimeSinceStartup + _waitTime;
                }
                if (Time.realtimeSinceStartup < _endTime)
                {
                    return true;
                }
                _endTime = -1f;
                return false;
            }
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;

        public WaitUntil(Func<bool> predicate)
        {
            _predicate = predicate;
        }

        public override bool keepWaiting => !_predicate();
    }

    /// <summary>
    /// This stub has no progress or priority, which Unity's AsyncOperation provides; isDone changes
    /// only through Complete.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        private bool _done;

        public virtual bool isDone => _done;

        public bool allowSceneActivation { get; set; } = true;

        public event Action<AsyncOperation> completed;

        internal void Complete()
        {
            if (_done)
            {
                return;
            }
            _done = true;
            completed?.Invoke(this);
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = string.Empty;
            Engine.SendMessageTo(so, "Awake", null);
            Engine.SendMessageTo(so, "OnEnable", null);
            return so;
        }
    }
}

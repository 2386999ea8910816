// A plain stand-in for the Unity engine's player loop (UnityEngine), written for this project's
// scripts; it is not the engine. The host steps it one frame at a time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        /// <summary>
        /// Each step sets Time.time to the frame count times 0.02 s, so 50 steps make one second
        /// whatever the wall clock; the engine measures real frame time instead.
        /// </summary>
        public const float FrameTime = 0.02f;
        static readonly List<MonoBehaviour> _behaviours = new();
        // Those not awoken yet, so that activating an object looks only at them.
        static readonly List<MonoBehaviour> _asleep = new();
        static readonly List<Coroutine> _coroutines = new();
        static readonly Dictionary<(Type, string), MethodInfo> _messages = new();
        static bool _loaded;
        static int _frame;

        /// <summary>False once the game has called Application.Quit.</summary>
        public static bool Running => !Application.HasQuit;

        /// <summary>Forgets the last scene, before the host builds a new one.</summary>
        public static void Reset()
        {
            _behaviours.Clear();
            _asleep.Clear();
            _coroutines.Clear();
            DG.Tweening.DOTween.Tweens.Clear();
            _loaded = false;
            _frame = 0;
            Time.time = 0;
            Application.HasQuit = false;
        }

        /// <summary>
        /// Runs one frame. The first one loads the scene: Awake on every active object, then Start
        /// before each component's first Update.
        /// </summary>
        public static void Step()
        {
            if (_loaded) _frame++;
            Time.time = _frame * FrameTime;
            if (!_loaded)
            {
                _loaded = true;
                AwakeActive();
            }
            foreach (var behaviour in Live())
            {
                if (behaviour.Started) continue;
                behaviour.Started = true;
                Send(behaviour, "Start");
            }
            // FixedUpdate runs exactly once per step, before Update; the engine runs it on its own
            // fixed timestep, which can be zero or several times in one frame.
            foreach (var behaviour in Live().Where(b => b.Started)) Send(behaviour, "FixedUpdate");
            foreach (var behaviour in Live().Where(b => b.Started)) Send(behaviour, "Update");
            foreach (var coroutine in _coroutines.ToList())
            {
                if (!coroutine.Done && _frame >= coroutine.ResumeFrame && Time.time >= coroutine.ResumeTime) Resume(coroutine);
            }
            _coroutines.RemoveAll(c => c.Done);
            DG.Tweening.DOTween.Update(FrameTime);
        }

        static List<MonoBehaviour> Live() =>
            _behaviours.Where(b => b.Awoken && b.enabled && b.gameObject.activeInHierarchy).ToList();

        static void AwakeActive()
        {
            foreach (var behaviour in _asleep.ToList())
            {
                if (!behaviour.gameObject.activeInHierarchy || !_asleep.Remove(behaviour)) continue;
                behaviour.Awoken = true;
                Send(behaviour, "Awake");
            }
        }

        internal static void Added(Component component)
        {
            if (component is not MonoBehaviour behaviour) return;
            behaviour.Awoken = behaviour.Started = false;
            _behaviours.Add(behaviour);
            _asleep.Add(behaviour);
            if (_loaded) AwakeActive();
        }

        internal static void ActiveChanged(GameObject gameObject)
        {
            if (!_loaded) return;
            if (gameObject.activeInHierarchy) AwakeActive();
            else StopInactive();
        }

        static void StopInactive()
        {
            foreach (var coroutine in _coroutines)
            {
                if (!coroutine.Owner.gameObject.activeInHierarchy || !_behaviours.Contains(coroutine.Owner)) coroutine.Done = true;
            }
        }

        internal static void Destroy(GameObject gameObject)
        {
            while (gameObject.transform.childCount > 0) Destroy(gameObject.transform.GetChild(0).gameObject);
            foreach (var behaviour in gameObject.Components.OfType<MonoBehaviour>())
            {
                _asleep.Remove(behaviour);
                if (_behaviours.Remove(behaviour) && behaviour.Awoken) Send(behaviour, "OnDestroy");
            }
            gameObject.transform.SetParentKeepingLocal(null);
            gameObject.SetActive(false);
            StopInactive();
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine { Owner = owner, Routine = routine };
            _coroutines.Add(coroutine);
            Resume(coroutine);
            return coroutine;
        }

        static void Resume(Coroutine coroutine)
        {
            try
            {
                if (!coroutine.Routine.MoveNext())
                {
                    coroutine.Done = true;
                    return;
                }
                coroutine.ResumeFrame = _frame + 1;
                coroutine.ResumeTime = coroutine.Routine.Current is WaitForSeconds wait ? Time.time + wait.Seconds : 0;
            }
            catch (Exception e)
            {
                coroutine.Done = true;
                Debug.LogException(e);
            }
        }

        static void Send(MonoBehaviour behaviour, string message)
        {
            var key = (behaviour.GetType(), message);
            if (!_messages.TryGetValue(key, out var method))
                _messages[key] = method = key.Item1.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            try
            {
                method?.Invoke(behaviour, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }
    }
}

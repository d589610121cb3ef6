// Stand-in for Unity's Animator: its state is named by its parameters and it sends the clip events registered for that state.
// It reads its controller's clipEvents, else EngineHost.ClipEvents (EngineHost.RegisterClipEvents); the frame loop calls Animator.UpdateAll once a frame.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        public int shortNameHash;
    }

    /// <summary>
    /// Current state = the last trigger still playing, else the last bool set true, else "Idle".
    /// Each state loops (except EngineHost.OnceStates, whose events are sent once per entry) (LoopLength seconds of scaled time, times speed); at mid-loop the methods of its controller's clipEvents[state], else of EngineHost.ClipEvents[state],
    /// are sent to the MonoBehaviours on the same GameObject (private ones too; default arguments, "" for a string).
    /// A trigger is consumed after one loop.
    /// </summary>
    public class Animator : Behaviour
    {
        /// <summary>Length of one loop (seconds of scaled time).</summary>
        const float LoopLength = 1f;
        static readonly Dictionary<int, string> hashNames = new Dictionary<int, string>();

        readonly List<string> bools = new List<string>();
        readonly List<string> triggers = new List<string>();
        string state;
        float loopTime;
        bool eventsSent;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;
        public bool isInitialized { get { return isActiveAndEnabled; } }

        public static int StringToHash(string name)
        {
            unchecked
            {
                int h = (int)2166136261;
                foreach (char c in name) h = (h ^ c) * 16777619;
                hashNames[h] = name;
                return h;
            }
        }

        string CurrentState()
        {
            if (triggers.Count > 0) return triggers[triggers.Count - 1];
            return bools.Count > 0 ? bools[bools.Count - 1] : "Idle";
        }

        public void SetBool(string name, bool value)
        {
            if (!value) bools.Remove(name);
            else if (!bools.Contains(name)) bools.Add(name);
        }
        public void SetBool(int id, bool value) { SetBool(hashNames[id], value); }
        public void SetTrigger(string name) { triggers.Remove(name); triggers.Add(name); }
        public void ResetTrigger(string name) { triggers.Remove(name); }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo { shortNameHash = StringToHash(CurrentState()) };
        }

        /// <summary>Advances every active Animator by one frame (the frame loop calls it after Update and coroutines, before LateUpdate); one whose object is being destroyed sends no more clip events.</summary>
        internal static void UpdateAll()
        {
            foreach (Animator animator in Engine.FindAll(typeof(Animator), false))
                if (animator.enabled && !animator.destroyed && !Engine.IsDestroying(animator.gameObject)) animator.Step();
        }

        void Step()
        {
            string current = CurrentState();
            if (current != state)
            {
                state = current;
                loopTime = 0f;
                eventsSent = false;
            }
            loopTime += Time.deltaTime * speed;
            if (!eventsSent && loopTime >= LoopLength / 2f)
            {
                eventsSent = true;
                string[] methods;
                if ((runtimeAnimatorController != null && runtimeAnimatorController.clipEvents.TryGetValue(state, out methods)) || EngineHost.ClipEvents.TryGetValue(state, out methods))
                    foreach (string method in methods) SendClipEvent(method);
            }
            if (loopTime >= LoopLength)
            {
                loopTime -= LoopLength;
                eventsSent = EngineHost.OnceStates.Contains(state);
                if (triggers.Count > 0 && triggers[triggers.Count - 1] == state) triggers.Remove(state);
            }
        }

        void SendClipEvent(string method)
        {
            foreach (MonoBehaviour behaviour in GetComponents<MonoBehaviour>())
            {
                for (Type t = behaviour.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    MethodInfo m = Array.Find(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly), x => x.Name == method);
                    if (m == null) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    object[] args = new object[ps.Length];
                    for (int i = 0; i < ps.Length; i++)
                        args[i] = ps[i].ParameterType == typeof(string) ? string.Empty : ps[i].ParameterType.IsValueType ? Activator.CreateInstance(ps[i].ParameterType) : null;
                    try { m.Invoke(behaviour, args); }
                    catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); }
                    break;
                }
            }
        }
    }
}

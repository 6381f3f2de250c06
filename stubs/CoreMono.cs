// Stand-in for UnityEngine's MonoBehaviour, coroutines and yield instructions: messages found by
// name and sent in Unity's order, coroutines resumed by the frame loop on simulated time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, enabledSent;
        internal readonly long order = StandIn.NextOrder();
        internal readonly int executionOrder;

        protected MonoBehaviour() { executionOrder = GetType().GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0; }

        public static void print(object message) => Debug.Log(message);

        internal void Send(string message, params object[] args)
        {
            if (Messages.Send(this, message, args) is IEnumerator routine) StartCoroutine(routine);
        }
        internal void SendOnEnable() { if (enabledSent) return; enabledSent = true; Send("OnEnable"); }
        internal void SendOnDisable() { if (!enabledSent) return; enabledSent = false; Send("OnDisable"); }

        internal void EnabledChanged()
        {
            if (!awoken || owner == null || !owner.activeInHierarchy) return;
            if (enabled) SendOnEnable();
            else SendOnDisable();
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (owner == null || !owner.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine);
            Coroutines.Start(c);
            return c;
        }
        public Coroutine StartCoroutine(string methodName)
        {
            MethodInfo m = Messages.Find(GetType(), methodName, 0);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                Debug.LogError($"Coroutine '{methodName}' couldn't be started!");
                return null;
            }
            return StartCoroutine((IEnumerator)m.Invoke(this, null));
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) Coroutines.Stop(c => c == routine); }
        public void StopAllCoroutines() => Coroutines.Stop(c => c.owner == this);
    }

    /// <summary>Finds message methods by name, public or private, up the class hierarchy.</summary>
    static class Messages
    {
        static readonly Dictionary<(Type, string, int), MethodInfo> cache = new Dictionary<(Type, string, int), MethodInfo>();
        public static MethodInfo Find(Type type, string name, int argCount)
        {
            if (cache.TryGetValue((type, name, argCount), out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length == argCount && !m.IsAbstract) { found = m; break; }
                if (found != null) break;
            }
            return cache[(type, name, argCount)] = found;
        }
        /// <summary>Calls the message if the target has it; returns what it returned.</summary>
        public static object Send(object target, string name, params object[] args)
        {
            MethodInfo m = Find(target.GetType(), name, args.Length);
            try { return m?.Invoke(target, args.Length == 0 ? null : args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
        }
    }

    public class YieldInstruction { }

    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float time) { seconds = time; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal Func<bool> waitingFor;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        /// <summary>Runs until the next yield that waits; false once finished.</summary>
        internal void Step()
        {
            waitingFor = null;
            while (stack.Count > 0 && !done)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); done = true; break; }
                if (done) break;
                if (!more) { stack.Pop(); continue; }
                object y = top.Current;
                switch (y)
                {
                    case null: waitingFor = () => true; return;
                    case WaitForSeconds w: { double until = Time.timeDouble + w.seconds; waitingFor = () => Time.timeDouble + 1e-6 >= until; return; }
                    case WaitForSecondsRealtime w: { double until = Time.unscaledTimeDouble + w.seconds; waitingFor = () => Time.unscaledTimeDouble + 1e-6 >= until; return; }
                    case Coroutine c: waitingFor = () => c.done; return;
                    case AsyncOperation op: waitingFor = () => op.isDone; return;
                    case IEnumerator nested: stack.Push(nested); continue;
                    default: waitingFor = () => true; return;
                }
            }
            done = true;
        }
    }

    static class Coroutines
    {
        internal static readonly List<Coroutine> running = new List<Coroutine>();
        // A coroutine that starts while the loop resumes the others waits for the next frame's pass.
        internal static void Start(Coroutine c)
        {
            running.Add(c);
            c.Step();
            if (c.done) running.Remove(c);
            else c.waitingFor = Ready(c.waitingFor);
        }
        // The first resume of a "yield return null" is the next frame, never the frame it started in.
        static Func<bool> Ready(Func<bool> cond)
        {
            int frame = Time.frameCount;
            return () => Time.frameCount > frame && cond();
        }
        internal static void ResumeAll()
        {
            foreach (Coroutine c in running.ToArray())
            {
                if (c.done) continue;
                if (c.owner == null || !c.owner.gameObject.activeInHierarchy) { c.done = true; continue; }
                if (c.waitingFor != null && !c.waitingFor()) continue;
                c.Step();
                if (!c.done) c.waitingFor = Ready(c.waitingFor);
            }
            running.RemoveAll(c => c.done);
        }
        internal static void Stop(Predicate<Coroutine> which)
        {
            foreach (Coroutine c in running) if (which(c)) c.done = true;
            running.RemoveAll(c => c.done);
        }
        internal static void StopOwnedBy(GameObject go) => Stop(c => c.owner.owner == go || c.owner.destroyed);
    }
}

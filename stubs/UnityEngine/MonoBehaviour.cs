// Stand-in for the Unity engine's MonoBehaviour, coroutines and yield instructions (UnityEngine.dll).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken, m_Started, m_OnEnableCalled;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (m_GameObject == null || m_Destroyed || m_GameObject.m_Template || !m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine(this, routine);
            EngineLoop.s_Coroutines.Add(co);
            co.Advance();
            return co;
        }
        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo m = EngineLoop.FindMethod(GetType(), methodName);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            IEnumerator e = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 1 ? new object[] { value } : null);
            Coroutine co = StartCoroutine(e);
            if (co != null) co.m_MethodName = methodName;
            return co;
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.Stop(); }
        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine co in EngineLoop.s_Coroutines.FindAll(c => c.m_Owner == this && c.m_Routine == routine)) co.Stop();
        }
        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine co in EngineLoop.s_Coroutines.FindAll(c => c.m_Owner == this && c.m_MethodName == methodName)) co.Stop();
        }
        public void StopAllCoroutines()
        {
            foreach (Coroutine co in EngineLoop.s_Coroutines.FindAll(c => c.m_Owner == this)) co.Stop();
        }

        public void Invoke(string methodName, float time) { EngineLoop.AddInvoke(this, methodName, time, -1f); }
        public void CancelInvoke() { EngineLoop.s_Invokes.RemoveAll(i => i.owner == this); }
        public void CancelInvoke(string methodName) { EngineLoop.s_Invokes.RemoveAll(i => i.owner == this && i.method == methodName); }

        public static void print(object message) { Debug.Log(message); }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    // A running coroutine: an IEnumerator stepped by the frame loop, waiting on what it last yielded.
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Routine;
        internal string m_MethodName;
        internal bool m_Done, m_EndOfFrame;
        internal int m_ResumeFrame;      // not before this frame
        internal float m_ResumeTime;     // not before this (scaled) game time
        internal Coroutine m_Child;      // a nested coroutine it waits for
        internal Func<bool> m_Ready;     // e.g. a WWW being done

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { m_Owner = owner; m_Routine = routine; }

        internal void Stop()
        {
            m_Done = true;
            if (m_Child != null) m_Child.Stop();
            EngineLoop.s_Coroutines.Remove(this);
        }

        internal bool CanResume(bool endOfFrame)
        {
            if (m_Done || m_EndOfFrame != endOfFrame || Time.frameCount < m_ResumeFrame || !Time.Reached(m_ResumeTime)) return false;
            if (m_Child != null && !m_Child.m_Done) return false;
            return m_Ready == null || m_Ready();
        }

        // Runs the routine until it yields something to wait for, or ends.
        internal void Advance()
        {
            while (true)
            {
                m_Child = null; m_Ready = null; m_EndOfFrame = false; m_ResumeTime = 0f;
                m_ResumeFrame = Time.frameCount + 1;
                bool more;
                try { more = m_Routine.MoveNext(); }
                catch (Exception e) { EngineLoop.Report(e); more = false; }
                if (!more || m_Done) { Stop(); return; }
                object y = m_Routine.Current;
                if (y is WaitForSeconds) m_ResumeTime = Time.time + ((WaitForSeconds)y).m_Seconds;
                else if (y is WaitForEndOfFrame)
                {
                    m_EndOfFrame = true;
                    m_ResumeFrame = EngineLoop.s_InFrame && !EngineLoop.s_InEndOfFrame ? Time.frameCount : Time.frameCount + 1;
                }
                else if (y is Coroutine) m_Child = (Coroutine)y;
                else if (y is WWW) { WWW w = (WWW)y; m_Ready = () => w.isDone; }
                else if (y is IEnumerator)
                {
                    Coroutine child = new Coroutine(m_Owner, (IEnumerator)y);
                    EngineLoop.s_Coroutines.Add(child);
                    child.Advance();
                    if (child.m_Done) continue;
                    m_Child = child;
                }
                return;
            }
        }
    }

    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(string className)
        {
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t = a.GetType(className);
                if (t != null && typeof(ScriptableObject).IsAssignableFrom(t)) return CreateInstance(t);
            }
            Debug.LogError("Instance of " + className + " couldn't be created because there is no script with that name.");
            return null;
        }
        public static ScriptableObject CreateInstance(Type type)
        {
            // Only the constructor runs here; Unity also calls the new instance's Awake and
            // OnEnable inside CreateInstance.
            ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            return so;
        }
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
    }
}

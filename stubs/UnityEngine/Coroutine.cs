// Stand-in for the Unity engine: coroutines and what they yield (null, WaitForSeconds, WaitForFixedUpdate, a nested routine).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;
        public WaitForSeconds(float seconds) { m_seconds = seconds; }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { NextFrame, Seconds, FixedUpdate, Routine }

        internal readonly MonoBehaviour m_owner;
        readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal bool m_done;
        internal Wait m_wait;
        internal int m_frame;           // the frame it yielded in (null resumes in a later frame)
        internal double m_wakeTime;     // WaitForSeconds: game time to resume at
        internal Coroutine m_waitFor;   // a Coroutine yielded: resume when it is done

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { m_owner = owner; m_stack.Push(routine); }

        // Whether the loop's pass of this kind may resume it now.
        internal bool Ready(Wait pass)
        {
            if (m_done) return false;
            if (pass == Wait.FixedUpdate) return m_wait == Wait.FixedUpdate;
            switch (m_wait)
            {
                case Wait.NextFrame: return m_frame < Time.s_frameCount;
                case Wait.Seconds: return Time.Now >= m_wakeTime - 1e-6;
                case Wait.Routine: return m_waitFor == null || m_waitFor.m_done;
            }
            return false;
        }

        // Runs the routine up to its next yield and records what it waits for.
        internal void Advance()
        {
            while (!m_done)
            {
                IEnumerator e = m_stack.Peek();
                bool more;
                try { more = e.MoveNext(); }
                catch (Exception ex) { m_done = true; Engine.LogException(ex); return; }
                if (m_done) return;
                if (!more)
                {
                    m_stack.Pop();
                    if (m_stack.Count == 0) m_done = true;
                    continue;
                }
                // Any other value, WaitForEndOfFrame included, resumes next frame here; Unity
                // resumes WaitForEndOfFrame at the end of the current frame.
                object y = e.Current;
                if (y is IEnumerator) { m_stack.Push((IEnumerator)y); continue; }
                m_frame = Time.s_frameCount;
                m_waitFor = null;
                if (y is WaitForSeconds) { m_wait = Wait.Seconds; m_wakeTime = Time.Now + ((WaitForSeconds)y).m_seconds; }
                else if (y is WaitForFixedUpdate) m_wait = Wait.FixedUpdate;
                else if (y is Coroutine) { m_wait = Wait.Routine; m_waitFor = (Coroutine)y; }
                else m_wait = Wait.NextFrame;
                return;
            }
        }
    }
}

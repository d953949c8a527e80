// Stand-in for the Unity engine's coroutine types (UnityEngine): YieldInstruction, WaitForSeconds,
// WaitForFixedUpdate, WaitForEndOfFrame, Coroutine, AsyncOperation; written for this game's scripts.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { Frame, Seconds, Fixed, EndOfFrame, Routine, Async }
        internal IEnumerator m_routine;
        internal MonoBehaviour m_owner;
        internal bool m_done;
        internal Wait m_wait;
        internal int m_frame;
        internal double m_until;
        internal AsyncOperation m_op;
        internal List<Coroutine> m_waiters;
        internal Coroutine() { }
    }

    /// <summary>
    /// Has no public isDone or progress here, unlike Unity's AsyncOperation; completion is only the
    /// internal flag that the engine host sets once the requested level has loaded.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        internal bool m_done;
    }
}

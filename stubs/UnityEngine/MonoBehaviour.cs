// Stand-in for the Unity engine's MonoBehaviour (UnityEngine), written for this game's scripts.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_started, m_enableSent;

        public Coroutine StartCoroutine(IEnumerator routine) => EngineHost.StartCoroutine(this, routine, null);
        public void StopAllCoroutines() => EngineHost.StopCoroutines(this, null);

        public void Invoke(string methodName, float time) => EngineHost.AddInvoke(this, methodName, time, -1f);
    }
}

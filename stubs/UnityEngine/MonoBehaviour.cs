// Stand-in for UnityEngine.MonoBehaviour: coroutines and print.
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) { return Coroutines.Start(this, routine, null); }
        // Only coroutines started by name can be stopped by name.
        public Coroutine StartCoroutine(string methodName) { return Coroutines.Start(this, (IEnumerator)EngineLoop.FindMethod(GetType(), methodName).Invoke(this, null), methodName); }
        public void StopCoroutine(IEnumerator routine) { Coroutines.Stop(c => c.owner == this && c.routine == routine); }
        public void StopCoroutine(Coroutine routine) { Coroutines.Stop(c => c == routine); }
        public void StopCoroutine(string methodName) { Coroutines.Stop(c => c.owner == this && c.methodName == methodName); }
        public void StopAllCoroutines() { Coroutines.Stop(c => c.owner == this); }

        public static void print(object message) { Debug.Log(message); }
    }
}

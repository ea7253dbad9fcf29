// Stand-in for the Unity engine (MonoBehaviour): coroutines and Invoke run in the stand-in's frame loop (EngineLoop).
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, enableCalled, started;

        public Coroutine StartCoroutine(IEnumerator routine) => EngineLoop.StartCoroutine(this, routine);

        public void StopCoroutine(IEnumerator routine) => EngineLoop.StopCoroutine(this, c => c.routine == routine);
        public void StopCoroutine(Coroutine routine) => EngineLoop.StopCoroutine(this, c => c == routine);
        public void StopAllCoroutines() => EngineLoop.StopAllCoroutines(this);

        public void Invoke(string methodName, float time) => EngineLoop.AddInvoke(this, methodName, time, 0f);

        public void InvokeRepeating(string methodName, float time, float repeatRate) =>
            EngineLoop.AddInvoke(this, methodName, time, System.Math.Max(repeatRate, 0.00001f));

        public void CancelInvoke(string methodName) => EngineLoop.CancelInvoke(this, methodName);
        public bool IsInvoking(string methodName) => EngineLoop.IsInvoking(this, methodName);
    }
}

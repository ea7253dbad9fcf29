// Stand-in for JEM's JEMSingletonBehaviour<T> (JEM.Unity.Common): a behaviour that registers its one instance.
using UnityEngine;

namespace JEM.Unity.Common
{
    public abstract class JEMSingletonBehaviour<T> : MonoBehaviour where T : JEMSingletonBehaviour<T>
    {
        private static T instance;

        /// <summary>The registered instance, or null while none is awake.</summary>
        public static T Instance => instance;

        /// <summary>The registered instance; finds one in the scene when none has registered yet.</summary>
        public static T GetInstance()
        {
            if (instance == null)
                instance = FindObjectOfType<T>();
            return instance;
        }

        protected void Awake()
        {
            if (instance != null && instance != this)
                Debug.LogWarning("More than one " + typeof(T).Name + " in the scene; the newest one is kept.", this);
            instance = (T)this;
            OnAwake();
        }

        protected void OnDestroy()
        {
            if (instance != this) return;
            OnSingletonDestroyed();
            instance = null;
        }

        /// <summary>Called on Awake, after the instance has been registered.</summary>
        protected virtual void OnAwake() { }

        /// <summary>Called when the registered instance is destroyed.</summary>
        protected virtual void OnSingletonDestroyed() { }
    }

    /// <summary>Stand-in for JEM's JEMRegenerableBehaviour&lt;T&gt;: a singleton that makes itself again when none exists.</summary>
    public abstract class JEMRegenerableBehaviour<T> : JEMSingletonBehaviour<T> where T : JEMRegenerableBehaviour<T>
    {
        public new static T Instance
        {
            get
            {
                if (GetInstance() == null)
                    new GameObject(typeof(T).Name).AddComponent<T>();
                return GetInstance();
            }
        }
    }
}

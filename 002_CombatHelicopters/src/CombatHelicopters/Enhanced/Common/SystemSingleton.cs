/*
 * Base class for singleton behaviours that take part in the phased preparation run by
 * SingletonSystemPreparing. On awake it registers five wrapper coroutines under its Unity instance
 * ID and a system name, and it unregisters them when the singleton is destroyed. Subclasses
 * override the protected On... coroutines, each of which by default yields a single null. The
 * wrappers forward to these overrides. For the two Photon phases the wrappers also reject a second
 * run and set the matching IsPrepared flag after the override's enumerator has been yielded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using JEM.Unity.Common;
using UnityEngine;

namespace CombatHelicopters.Enhanced.Common
{
    public abstract class SystemSingleton<TScript> : JEMSingletonBehaviour<TScript> where TScript : JEMSingletonBehaviour<TScript>
    {
        /// <summary>
        /// A null or empty value makes GetSystemName fall back to the upper-cased type name.
        /// </summary>
        [CanBeNull]
        protected virtual string SystemName { get; } = string.Empty;

        public bool IsPreparedBeforePhoton { get; private set; }
        public bool IsPreparedAfterPhoton { get; private set; }

        /// <summary>
        /// For example, a subclass RadarSystem with no override is registered as "RADARSYSTEM".
        /// </summary>
        [NotNull]
        private string GetSystemName()
        {
            if (!string.IsNullOrEmpty(SystemName))
            {
                return SystemName;
            }

            string systemName = GetType().Name?.ToUpper();
            if (systemName == null)
            {
                throw new NullReferenceException();
            }

            return systemName;
        }

        /// <summary>
        /// Registering here makes the system part of any phase run that reaches its entry
        /// afterwards. RegisterEvents ignores a second call with the same instance ID.
        /// </summary>
        protected override void OnAwake()
        {
            string systemName = GetSystemName();
            int instanceID = GetInstanceID();
            var eventRefs = new SingletonSystemPreparing.EventReference
            {
                BeforePhoton = InternalPrepareBeforePhoton,
                AfterPhoton = InternalPrepareAfterPhoton,
                AfterPlatform = InternalPrepareAfterPlatform,
                ReinitializeFirst = InternalReinitializeFirst,
                ReinitializeSecond = InternalReinitializeSecond
            };
            SingletonSystemPreparing.RegisterEvents(instanceID, systemName, eventRefs);
        }

        /// <summary>
        /// With the entry removed, later phase runs no longer call this object's coroutines.
        /// </summary>
        protected override void OnSingletonDestroyed()
        {
            int instanceID = GetInstanceID();
            SingletonSystemPreparing.UnregisterEvents(instanceID);
        }

        /// <summary>
        /// The throw happens on the first step of the enumerator. Inside ExecuteAllEvents it
        /// reaches the exception handler there and is logged, and that entry is not counted.
        /// </summary>
        private IEnumerator InternalPrepareBeforePhoton()
        {
            if (IsPreparedBeforePhoton)
            {
                throw new InvalidOperationException("You can't prepare system twice.");
            }

            // The flag is set only when this wrapper resumes after yielding the override's
            // enumerator, so an exception thrown before then leaves it false.
            yield return OnPrepareBeforePhoton();
            IsPreparedBeforePhoton = true;
        }

        private IEnumerator InternalPrepareAfterPhoton()
        {
            if (IsPreparedAfterPhoton)
            {
                throw new InvalidOperationException("You can't apply system twice.");
            }

            yield return OnPrepareAfterPhoton();
            IsPreparedAfterPhoton = true;
        }

        /// <summary>
        /// This wrapper and the two below have no guard or flag, so they can run any number of
        /// times.
        /// </summary>
        private IEnumerator InternalPrepareAfterPlatform()
        {
            yield return OnPrepareAfterPlatform();
        }

        private IEnumerator InternalReinitializeFirst()
        {
            yield return OnReinitializeFirstPhase();
        }

        private IEnumerator InternalReinitializeSecond()
        {
            yield return OnReinitializeSecondPhase();
        }

        /// <summary>
        /// The default yields a single null, which is one step that does nothing.
        /// </summary>
        protected virtual IEnumerator OnPrepareBeforePhoton()
        {
            yield return null;
        }

        protected virtual IEnumerator OnPrepareAfterPhoton()
        {
            yield return null;
        }

        protected virtual IEnumerator OnPrepareAfterPlatform()
        {
            yield return null;
        }

        protected virtual IEnumerator OnReinitializeFirstPhase()
        {
            yield return null;
        }

        protected virtual IEnumerator OnReinitializeSecondPhase()
        {
            yield return null;
        }
    }
}

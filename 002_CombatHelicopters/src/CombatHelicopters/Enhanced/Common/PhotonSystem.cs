/*
 * Registers each singleton subclass in a shared static table when it wakes, and removes it when
 * the singleton is destroyed. PrepareAllSystems can then run each registered system's preparation
 * coroutine one after another. Each entry pairs a display name with InternalPrepare, which runs
 * the subclass's OnPreparePhoton and then marks the system prepared. A system that throws is
 * logged and counted as failed while the loop continues.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CombatHelicopters.Client;
using JEM.Unity;
using JEM.Unity.Common;
using JetBrains.Annotations;
using UnityEngine;

namespace CombatHelicopters.Enhanced.Common
{
    public abstract class PhotonSystem<TScript> : JEMSingletonBehaviour<TScript>
        where TScript : JEMSingletonBehaviour<TScript>
    {
        [CanBeNull] protected virtual string SystemName { get; } = string.Empty;

        public bool IsPrepared { get; private set; }

        /// <summary>
        /// Uses the runtime type name in upper case when SystemName is null or empty.
        /// </summary>
        [NotNull]
        private string GetSystemName()
            => string.IsNullOrEmpty(SystemName) ? GetType().Name!.ToUpper() : SystemName;

        /// <summary>
        /// Keyed by instance ID, so Dictionary.Add throws if the same ID is registered twice.
        /// </summary>
        protected override void OnAwake()
            => PhotonSystemPreparing.PreparingEvents.Add(GetInstanceID(),
                new Tuple<string, PhotonSystemPreparing.PrepareSystems>(GetSystemName(), InternalPrepare));

        protected override void OnSingletonDestroyed()
            => PhotonSystemPreparing.PreparingEvents.Remove(GetInstanceID());

        private IEnumerator InternalPrepare()
        {
            if (IsPrepared)
                throw new InvalidOperationException("You can't prepare one system twice.");

            yield return OnPreparePhoton();

            // Set only after OnPreparePhoton finishes, so a system whose preparation throws stays
            // unprepared.
            IsPrepared = true;
        }

        protected abstract IEnumerator OnPreparePhoton();
    }

    public static class PhotonSystemPreparing
    {
        internal static readonly Dictionary<int, Tuple<string, PrepareSystems>> PreparingEvents =
            new Dictionary<int, Tuple<string, PrepareSystems>>();

        internal delegate IEnumerator PrepareSystems();

        public static IEnumerator PrepareAllSystems([CanBeNull] Action<string> reportPreparingTarget)
        {
            if (GameSettings.DebugModeBool)
                Debug.Log($"Preparing total of {PreparingEvents.Count} PHOTON systems.");

            int systemsPrepared = 0;
            // Systems are prepared in the dictionary's enumeration order, and each one is awaited
            // to the end before the next starts.
            foreach ((int key, Tuple<string, PrepareSystems> value) in PreparingEvents)
            {
                if (value.Item2 != null)
                {
                    if (GameSettings.DebugModeBool)
                        Debug.Log("Preparing PHOTON SYSTEM=" + value.Item1);

                    reportPreparingTarget?.Invoke(value.Item1);

                    // The callback sets failed, so only systems that finish without an exception
                    // are counted. The final log compares that count with all entries, including
                    // any with a null delegate.
                    bool failed = false;
                    yield return JEMOperation.WaitForCoroutineCatchException(value.Item2(),
                        exception =>
                        {
                            Debug.LogException(exception);
                            failed = true;
                        });

                    if (!failed) systemsPrepared++;
                }
            }

            if (GameSettings.DebugModeBool)
                Debug.Log($"{systemsPrepared} of {PreparingEvents.Count} PHOTON systems prepared.");
        }
    }
}

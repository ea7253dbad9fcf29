/*
 * Keeps a static, shared registry of system singletons, each holding a set of coroutine callbacks
 * for preparation phases, and runs one chosen phase across them in registration order.
 * RegisterEvents adds an entry keyed by instance ID and ignores repeats. UnregisterEvents removes
 * that entry. ExecuteAllEvents is a coroutine: for each entry, onExecute picks one delegate from
 * the entry's EventReference, and entries whose pick is null are skipped. For the rest it reports
 * the name, then waits on that delegate's coroutine, and the handler it passes logs any exception
 * with Debug.LogException. Whatever is registered when a phase runs decides which systems take
 * part.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using JEM.Unity;
using UnityEngine;

namespace CombatHelicopters.Enhanced.Common
{
    internal static class SingletonSystemPreparing
    {
        /// <summary>
        /// Each phase is a coroutine factory: calling the delegate creates a new enumerator for
        /// that run.
        /// </summary>
        public delegate IEnumerator EnumeratorDelegate();

        /// <summary>
        /// One delegate per phase. ExecuteAllEvents reads a single field through its selector, and
        /// a null field means the instance takes no part in that phase.
        /// </summary>
        public struct EventReference
        {
            public EnumeratorDelegate BeforePhoton;
            public EnumeratorDelegate AfterPhoton;
            public EnumeratorDelegate AfterPlatform;
            public EnumeratorDelegate ReinitializeFirst;
            public EnumeratorDelegate ReinitializeSecond;
        }

        /// <summary>
        /// Registry entry. InstanceID is the key used both to reject duplicates and to find the
        /// entry on removal.
        /// </summary>
        private struct SingletonInstance
        {
            public int InstanceID;
            public string SingletonName;
            public EventReference Events;
        }

        /// <summary>
        /// Kept in registration order, which is the order ExecuteAllEvents runs the entries in.
        /// </summary>
        private static readonly List<SingletonInstance> Instances = new List<SingletonInstance>();

        internal static IEnumerator ExecuteAllEvents(string operationName, Func<EventReference, EnumeratorDelegate> onExecute, [CanBeNull] Action<string> onBeforeInstanceExecution)
        {
            int eventsExecuted = 0;
            
            // The indexed loop reads Count again after each wait, so registrations or removals
            // made while a phase yields do not throw as they would under a foreach enumerator.
            for (int i = 0; i < Instances.Count; i++)
            {
                SingletonInstance singleton = Instances[i];
                
                // A null onExecute also yields a null delegate, so every entry is skipped. A
                // typical selector is e => e.AfterPhoton.
                EnumeratorDelegate @delegate = onExecute?.Invoke(singleton.Events);
                
                if (@delegate != null)
                {
                    onBeforeInstanceExecution?.Invoke(singleton.SingletonName);
                    
                    // The lambda below sets this captured flag when the wrapped coroutine reports
                    // an exception.
                    bool exceptionCaught = false;
                   
                    yield return JEMOperation.WaitForCoroutineCatchException(@delegate(), exception =>
                    {
                        Debug.LogException(exception);
                        exceptionCaught = true;
                    });

                    if (!exceptionCaught)
                    {
                        eventsExecuted++;
                    }
                }
            }
        }

        /// <summary>
        /// A repeated ID is ignored: registering ID 42 twice keeps the first name and events.
        /// </summary>
        internal static void RegisterEvents(in int instanceID, in string systemName, in EventReference events)
        {
            for (int i = 0; i < Instances.Count; i++)
            {
                if (Instances[i].InstanceID == instanceID)
                {
                    return;
                }
            }

            var singleton = new SingletonInstance
            {
                InstanceID = instanceID,
                SingletonName = systemName,
                Events = events
            };

            Instances.Add(singleton);
        }

        /// <summary>
        /// Removes only the first entry with this ID. An unknown ID changes nothing.
        /// </summary>
        internal static void UnregisterEvents(in int instanceID)
        {
            for (int i = 0; i < Instances.Count; i++)
            {
                if (Instances[i].InstanceID == instanceID)
                {
                    Instances.RemoveAt(i);
                    return;
                }
            }
        }
        
    }
}

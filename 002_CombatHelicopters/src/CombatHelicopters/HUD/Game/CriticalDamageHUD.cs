/*
 * Blinks a text warning on the HUD for three kinds of event: heavy recent damage while health is
 * low, a hit to a critical module, and an incoming missile with an optional clock direction.
 * Producers append entries to a backlog, and whenever no display coroutine is running Update takes
 * the oldest entry and ShowWarning blinks its localized text timesToShow times. Awake subscribes
 * OnTakeDamage to HitLocalDetector.OnTakeDamage and OnDestroy removes it. Each hit is stored as a
 * pair of time and fraction of max health, and these are summed over the last DelayTime seconds to
 * decide whether the damage warning fires.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static HelicopterModule;
using CombatHelicopters.HeliborneCommon.Utils.ModernBehaviour;

namespace CombatHelicopters.HUD.Game
{
    public class CriticalDamageHUD : ModernBehaviour
    {
        [SerializeField]
        private GameObject WarningObject;
        [SerializeField]
        private Text WarningText;
        /// <summary>
        /// Each blink is shown for ShowTime (doubled for missiles) and then hidden for WaitTime.
        /// </summary>
        public float ShowTime = 0.7f;
        public float WaitTime = 0.3f;
        /// <summary>
        /// The length, in seconds, of the window over which recent damage is summed.
        /// </summary>
        public float DelayTime = 10f;

        private class WarningToShow
        {
            public int timesToShow = 1;
            public bool damage;
            public HelicopterModuleType moduleType;
            public bool atgm;
            /// <summary>
            /// −1 means no direction is shown.
            /// </summary>
            public int atgmDirection = -1;
        }

        [Range(0f, 1f)]
        public float HealthThreshold = 0.3f;
        [Range(0f, 1f)]
        public float DamageThreshold = 0.05f;

        /// <summary>
        /// Appended in Time.time order, which RemoveOldDamages relies on to trim only the front of
        /// the list.
        /// </summary>
        private readonly List<Tuple<float, float>> _timesAndDamages = new List<Tuple<float, float>>();

        private List<WarningToShow> warningsBacklog = new List<WarningToShow>();

        private bool showCoroutineRunning;

        public void Init()
        {
            warningsBacklog.Clear();
            showCoroutineRunning = false;
            HideWarning();
        }

        public void OnTakeDamage(float damage, float newHealth, float maxHealth)
        {
            // Every hit is recorded, even above the health threshold, so earlier hits still count
            // once health drops.
            _timesAndDamages.Add(new Tuple<float, float>(Time.time, damage / maxHealth));

            // Example: max 1000, a 30-damage hit leaving 250 health gives 0.25 < 0.3. With another
            // 30-damage hit in the last 10 s the sum is 0.06 ≥ 0.05, so a three-blink warning is
            // queued.
            if (newHealth / maxHealth < HealthThreshold)
            {
                float sumDamage = CountDamages();
                if (DamageThreshold <= sumDamage)
                {
                    var warning = new WarningToShow()
                    {
                        timesToShow = 3,
                        damage = true
                    };

                    // Clearing the list means the next damage warning needs fresh damage that
                    // reaches the threshold again.
                    _timesAndDamages.Clear();
                    warningsBacklog.Add(warning);
                }
            }
        }

        public void ShowCriticalModuleWarning(HelicopterModuleType mt)
        {
            var warning = new WarningToShow()
            {
                timesToShow = 2,
                damage = false,
                moduleType = mt
            };
            warningsBacklog.Add(warning);
        }

        public void ShowATGMWarning(int oclock, bool playDirection)
        {
            var warning = new WarningToShow()
            {
                timesToShow = 1,
                damage = false,
                atgm = true
            };
            if (playDirection)
            {
                warning.atgmDirection = oclock;
            }
            warningsBacklog.Add(warning);
            Debug.Log("Adding atgm warning to backlog, total = " + warningsBacklog.Count);
        }








        protected void Awake()
        {
            Init();

            HitLocalDetector.OnTakeDamage += OnTakeDamage;
        }
        private void Update()
        {
            // One warning at a time. The coroutine sets the flag synchronously before the next
            // Update.
            if (!showCoroutineRunning)
            {
                if (warningsBacklog.Count > 0)
                {
                    WarningToShow warning = warningsBacklog[0];
                    warningsBacklog.RemoveAt(0);

                    StartCoroutine(ShowWarning(warning));
                }
            }
        }
        protected void OnDestroy()
        {
            HitLocalDetector.OnTakeDamage -= OnTakeDamage;
        }

        private void RemoveOldDamages()
        {
            float time = Time.time - DelayTime;

            int i = 0, n = _timesAndDamages.Count;
            // Counts the expired entries at the front and stops at the first entry inside the
            // window.
            while (i < n && _timesAndDamages[i].Item1 < time)
            {
                ++i;
            }

            if (0 < i)
            {
                _timesAndDamages.RemoveRange(0, i);
            }
        }

        private float CountDamages()
        {
            RemoveOldDamages();
            float sumDamages = 0;
            for (int i = 0, n = _timesAndDamages.Count; i < n; ++i)
            {
                sumDamages += _timesAndDamages[i].Item2;
            }
            return sumDamages;
        }

        private IEnumerator ShowWarning(WarningToShow warning)
        {
            showCoroutineRunning = true;
            yield return null;
            for (int i = 0, n = warning.timesToShow; i < n; ++i)
            {
                if (warning.atgm)
                {
                    WarningText.text = Localization.Get("Combat.Warning.ATGM", null) + (warning.atgmDirection != -1 ? " " + Localization.Get($"Combat.Warning.Oclock.{warning.atgmDirection}", null) : "");
                }
                else
                {
                    WarningText.text = warning.damage ? Localization.Get("Combat.Warning.CriticalDamage", null) : Localization.Get("Combat.Warning." + warning.moduleType.ToString(), null);
                }
                ShowWarning();
                // A missile blink shows for 1.4 s and the others for 0.7 s, each followed by 0.3 s
                // hidden. A damage warning therefore lasts about 3 s.
                yield return new WaitForSeconds((warning.atgm ? 2 : 1) * ShowTime);
                HideWarning();
                yield return new WaitForSeconds(WaitTime);
            }
            showCoroutineRunning = false;
        }
        private void ShowWarning()
        {
            WarningObject.SetActive(true);
        }
        private void HideWarning()
        {
            WarningObject.SetActive(false);
        }
    }
}

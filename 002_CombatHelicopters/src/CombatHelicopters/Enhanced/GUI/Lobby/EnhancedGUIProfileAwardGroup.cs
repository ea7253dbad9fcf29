/*
 * Shows up to two awards from a list in two fixed slots, marking each awarded when the current
 * player's award collection has its ID; a slot without a list entry is hidden and entries past the
 * second are ignored.
 */
using System;
using System.Collections.Generic;
using CombatHelicopters.WorldCommon.Managers;
using JEM.Unity.Extension;
using JetBrains.Annotations;
using UnityEngine;

namespace CombatHelicopters.Enhanced.GUI.Lobby
{
    public sealed class EnhancedGUIProfileAwardGroup : MonoBehaviour
    {
        public EnhancedGUIProfileAward award1;
        public EnhancedGUIProfileAward award2;
	
        public void ProvideAwards([NotNull] List<AwardData> awards)
        {
            if (awards == null)
                throw new ArgumentNullException(nameof(awards));

            // Fetched once per call; ContainsKey on each award ID decides awarded versus greyed
            // out.
            var playerAwards = AwardsManager.GetInstance().CurrentPlayerAllAwards;

            // An empty list hides both slots; a one-item list fills the first and hides the
            // second.
            if (awards.Count >= 1)
            {
                award1.SetStripData(awards[0], playerAwards.ContainsKey(awards[0].ID));
                award1.SetActive(true);
            }
            else
                award1.SetActive(false);
		
            if (awards.Count >= 2)
            {
                award2.SetStripData(awards[1], playerAwards.ContainsKey(awards[1].ID));
                award2.SetActive(true);
            }
            else
                award2.SetActive(false);
        }
    }
}

/*
 * Shows which of the local helicopter's weapons exist and which one is selected, every frame.
 * ReceivePLH supplies the helicopter that Update reads, and RemovePLH stops the updates. For each
 * slot, Update shows the slot's root when that weapon exists, then swaps the slot's passive and
 * active objects to mark the selected weapon.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace CombatHelicopters.HUD
{
public class CanvasHUD : MonoBehaviour {
	public GameObject[] weaponRoots;
	public GameObject[] weaponPassive;
	public GameObject[] weaponActive;
	public Text ircmText;
	public Text airborneAAtext;

	PhotonLocalHelicopter plh;

	public void ReceivePLH(PhotonLocalHelicopter pl) {
		plh = pl;
	}

	public void RemovePLH() {
		plh = null;
	}

	void Update() {
		if (plh == null)
			return;

		Dictionary<int, ArmamentController> weapons = plh.GetWeapons();
		int currentWeapon = plh.GetCurrentWeapon();

		for (int i = 0, n = weaponPassive.Length; i < n; i++)
		{
			// Weapon ids start at 1, so slot 0 shows weapon 1. weaponRoots and weaponActive must
			// be at least as long as weaponPassive.
			if (weapons.ContainsKey(i + 1)) {
				weaponRoots[i].SetActive(true);

				if (i + 1 == currentWeapon) {
					weaponPassive[i].SetActive(false);
					weaponActive[i].SetActive(true);
				} else {
					weaponPassive[i].SetActive(true);
					weaponActive[i].SetActive(false);
				} 
			} else {
				weaponRoots[i].SetActive(false);
			}
		}
	}
}
}

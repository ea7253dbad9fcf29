/*
 * Each frame, shows the weapon slots of the attached helicopter on the HUD: slot i stands for
 * weapon key i + 1 and is hidden, passive or active. Nothing updates until ReceivePLH supplies a
 * helicopter, and RemovePLH stops the updates again.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CanvasHUD : MonoBehaviour
{
	public void ReceivePLH(PhotonLocalHelicopter pl)
	{
		this.plh = pl;
	}

	public void RemovePLH()
	{
		this.plh = null;
	}

	private void Update()
	{
		if (this.plh == null)
		{
			return;
		}
		Dictionary<int, ArmamentController> weapons = this.plh.GetWeapons();
		int currentWeapon = this.plh.GetCurrentWeapon();
		int i = 0;
		// The loop bound comes from weaponPassive, so weaponRoots and weaponActive need at least
		// as many entries.
		int num = this.weaponPassive.Length;
		while (i < num)
		{
			if (weapons.ContainsKey(i + 1))
			{
				this.weaponRoots[i].SetActive(true);
				if (i + 1 == currentWeapon)
				{
					this.weaponPassive[i].SetActive(false);
					this.weaponActive[i].SetActive(true);
				}
				else
				{
					this.weaponPassive[i].SetActive(true);
					this.weaponActive[i].SetActive(false);
				}
			}
			else
			{
				this.weaponRoots[i].SetActive(false);
			}
			i++;
		}
	}

	public GameObject[] weaponRoots;

	public GameObject[] weaponPassive;

	public GameObject[] weaponActive;

	public Text ircmText;

	public Text airborneAAtext;

	private PhotonLocalHelicopter plh;
}

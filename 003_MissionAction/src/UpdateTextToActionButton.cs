/*
 * On enable, shows the key bound to actionCode in this object's Text.
 */
using UnityEngine;
using UnityEngine.UI;

public class UpdateTextToActionButton : MonoBehaviour 
{
	public string actionCode;
	public bool axisPositive = true;
	public bool axisNegative = false;

	void OnEnable()
	{
		if (actionCode != string.Empty) 
		{
			// Positive side first unless only axisNegative is set.
			bool positiveFirst = axisPositive ? true : axisNegative ? false : true;
			var button = GameKey.GetButtonOnlyKey( actionCode, positiveFirst );
			GetComponent<Text>().text = button;
		}
	}

}

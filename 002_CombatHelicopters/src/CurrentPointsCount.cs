/*
 * Shows the current points count in the attached Text. Start fills it from ProgressManager's
 * current value, and later PointsCountUpdated events rewrite it. The listener is removed in
 * OnDestroy.
 */
using CombatHelicopters.WorldCommon.Managers;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class CurrentPointsCount : MonoBehaviour
{
	private Text _label;

	private void Refresh(int value)
	{
		this._label.text = value.ToString();
	}

	private void Awake()
	{
		this._label = GetComponent<Text>();
	}

	private void Start()
	{
		ProgressManager.PointsCountUpdated.AddListener(Refresh);
		Refresh(ProgressManager.GetInstance().CurrentPointsCount);
	}

	private void OnDestroy()
	{
		ProgressManager.PointsCountUpdated.RemoveListener(Refresh);
	}
}

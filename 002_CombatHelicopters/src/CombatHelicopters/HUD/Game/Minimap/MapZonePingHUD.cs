using UnityEngine;
using CombatHelicopters.HeliborneCommon.Utils.ModernBehaviour;
using static CombatHelicopters.HeliborneCommon.Utils.ObjectPoolExtensions;

namespace CombatHelicopters.HUD.Game.Minimap
{
	public class MapZonePingHUD : GUIBehaviour
	{
		[SerializeField] private int PingRepeatTimes = 5;

		private void Awake()
		{
			// The lifetime is fixed when the object first wakes, so a pooled instance that is
			// reused does not schedule it again.
			Invoke(nameof(DestroyObject), GetComponent<Animation>().clip.length * PingRepeatTimes);
		}

		private void Update()
		{
			// Marks the image dirty every frame so the animated values are redrawn.
			Image.SetAllDirty();
		}

		private void DestroyObject()
		{
			gameObject.Recycle();
		}
	}
}

using UnityEngine;
using CombatHelicopters.HeliborneCommon.Utils.ModernBehaviour;
using static CombatHelicopters.HeliborneCommon.Utils.ObjectPoolExtensions;

namespace CombatHelicopters.HUD.Game.Minimap
{
	public class MapZonePingHUD : GUIBehaviour
	{
		[SerializeField] private int PingRepeatTimes = 5;

		private void OnEnable()
		{
			// The lifetime is scheduled each time the object is enabled, so a pooled instance
			// that is reused is recycled too.
			CancelInvoke(nameof(DestroyObject));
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

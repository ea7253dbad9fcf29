/*
 * Links map clicks and pings. Pressing a zone sends a zone ping that names it, and each received
 * ping is shown either by MapHUDZones or as a MapPingHUD spawned under PingsRoot. Both handlers
 * are static-event subscriptions held only while the component is enabled.
 */
using UnityEngine;

[RequireComponent(typeof(MapHUD), typeof(MapHUDZones))]
public class MapHUDPings : MonoBehaviour
{
	[SerializeField]
	private RectTransform PingsRoot;

	[SerializeField]
	private MapPingHUD MapPingHUD;

	private MapHUD MapHUD;

	private MapHUDZones MapHUDZones;

	private void ZonePressed(LandingZone zone)
	{
		string name = zone.GetName();
		Singleton<PingsManager>.Instance.SendPing(PingFactory.ZonePing(name));
	}

	private void PingRecieved(PingData ping)
	{
		// Zone pings go to MapHUDZones. ShortSpotted is placed at the ping's map position, and the
		// long replies at the sender helicopter's current position. Any other type is ignored.
		switch (ping.PingType)
		{
		case PingData.Type.Zone:
			MapHUDZones.ZonePingReceived(ping.ZoneID);
			break;
		case PingData.Type.ShortSpotted:
		{
			Vector2 pos = MapHUD.TransformToUI(ping.MapPosition);
			MapPingHUD mapPingHUD = MapPingHUD.Spawn(PingsRoot, pos);
			mapPingHUD.SetType(ping.PingType, AudioData.GetAudioClip(ping));
			break;
		}
		case PingData.Type.LongYes:
		case PingData.Type.LongNo:
		case PingData.Type.LongAttacking:
		case PingData.Type.LongCover:
		case PingData.Type.LongFollow:
		case PingData.Type.LongHelp:
		case PingData.Type.LongBacking:
		{
			Vector2 pos2 = MapHUD.TransformToUI(ping.SenderHelicopter.transform.position);
			MapPingHUD mapPingHUD2 = MapPingHUD.Spawn(PingsRoot, pos2);
			mapPingHUD2.SetType(ping.PingType, AudioData.GetAudioClip(ping));
			break;
		}
		}
	}

	private void Awake()
	{
		MapHUD = GetComponent<MapHUD>();
		MapHUDZones = GetComponent<MapHUDZones>();
	}

	private void OnEnable()
	{
		MapZoneHUD.OnZonePressed += ZonePressed;
		PingsManager.OnPingRecieved += PingRecieved;
	}

	private void OnDisable()
	{
		MapZoneHUD.OnZonePressed -= ZonePressed;
		PingsManager.OnPingRecieved -= PingRecieved;
	}
}

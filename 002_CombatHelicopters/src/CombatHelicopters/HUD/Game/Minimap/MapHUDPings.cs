/*
 * Connects map pings to the HUD. Pressing a landing zone sends a zone ping through PingsManager,
 * and received pings are shown: zone pings are passed to MapHUDZones, and the other handled types
 * are spawned as MapPingHUD markers with an audio clip. The handlers are attached only while the
 * component is enabled.
 */
using CombatHelicopters.Enhanced.Audio;
using CombatHelicopters.HeliborneCommon.Utils;
using CombatHelicopters.Pings;
using JEM.Unity.Common;
using UnityEngine;

namespace CombatHelicopters.HUD.Game.Minimap;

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
        // The zone ping is built from the zone's name.
        string landingName = zone.GetName();

        JEMSingletonBehaviour<PingsManager>.Instance.SendPing(PingFactory.ZonePing(landingName));
    }

    private void PingRecieved(PingData ping)
    {
        switch (ping.PingType)
        {
            // Zone pings highlight the zone by its ID instead of spawning a marker.
            case PingData.Type.Zone:
                MapHUDZones.ZonePingReceived(ping.ZoneID);
                break;
            case PingData.Type.ShortSpotted:
                // A spotted ping is placed at the map position carried in the ping.
                Vector2 pos = MapHUD.TransformToUI(ping.MapPosition, false);
                MapPingHUD.Spawn(PingsRoot, pos).SetType(ping.PingType, EnhancedAudio.GetAudioClip(ping));
                break;
            case PingData.Type.LongYes:
            case PingData.Type.LongNo:
            case PingData.Type.LongAttacking:
            case PingData.Type.LongCover:
            case PingData.Type.LongFollow:
            case PingData.Type.LongHelp:
            case PingData.Type.LongBacking:
                // Long pings are placed at the sender helicopter's position when the ping arrives,
                // not where it was sent; ping types not listed here draw nothing.
                Vector2 mapPos = MapHUD.TransformToUI(ping.SenderHelicopter.transform.position, false);
                MapPingHUD.Spawn(PingsRoot, mapPos).SetType(ping.PingType, EnhancedAudio.GetAudioClip(ping));
                break;
        }
    }

    private void Awake()
    {
        // Unity runs Awake before OnEnable, so both references are set before any handler can
        // fire.
        MapHUD = GetComponent<MapHUD>();
        MapHUDZones = GetComponent<MapHUDZones>();
    }

    private void OnEnable()
    {
        MapZoneHUD.OnZonePressed += ZonePressed;
        PingsManager.OnPingReceived += PingRecieved;
    }

    private void OnDisable()
    {
        MapZoneHUD.OnZonePressed -= ZonePressed;
        PingsManager.OnPingReceived -= PingRecieved;
    }
}

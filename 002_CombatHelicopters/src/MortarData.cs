/*
 * Protobuf payload carrying a mortar's remaining ammo inside turret data.
 */
using ProtoBuf;

[ProtoContract]
public class MortarData
{
	[ProtoMember(1)]
	public int Ammo;
}

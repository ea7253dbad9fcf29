/*
 * Bundles position and control as protobuf members 1 and 2. ToNetwork and FromNetwork convert only
 * position, not control.
 */
using Helicopters;
using ProtoBuf;

namespace CombatHelicopters.Common
{
  [ProtoContract]
  public class HeliData : BigData
  {
    [ProtoMember(1)]
    public HeliPosition position = new HeliPosition();
    [ProtoMember(2)]
    public HeliControl control = new HeliControl();

    public void ToNetwork() => this.position.ToFloat();

    public void FromNetwork() => this.position.FromFloat();
  }
}

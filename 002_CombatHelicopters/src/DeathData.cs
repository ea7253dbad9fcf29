/*
 * Records who killed a helicopter and how. Part of it converts to and from a Photon Hashtable
 * keyed 1 to 3.
 */
using ExitGames.Client.Photon;

public class DeathData {

	public int OffenderId = -1;
	public int AssistId = -1;
	public int SupplierId = -1;

	public bool ShotFromGround = false;
	public bool ShotFromMortar = false;
	public bool ShotByDoorgunner = false;

	public DeathData() { }

	public DeathData(Hashtable source) {
		if (source.ContainsKey(1)) SupplierId = (int)source[1];

		if (source.ContainsKey(2)) ShotFromMortar = (bool)source[2];
		if (source.ContainsKey(3)) ShotByDoorgunner = (bool)source[3];
	}

	/// <summary>
	/// Fields at their defaults are left out, and the Hashtable constructor leaves missing keys at
	/// their defaults.
	/// </summary>
	public Hashtable ToHashtable() {
		var table = new Hashtable();
		if (SupplierId != -1) table.Add(1, SupplierId);

		if (ShotFromMortar) table.Add(2, ShotFromMortar);
		if (ShotByDoorgunner) table.Add(3, ShotByDoorgunner);
		return table;
	}
}

/*
 * Wraps one Steam Workshop item. The constructor reads the item's state flags and, when it is
 * installed, its size, folder and timestamp. The file helpers then resolve names against that
 * folder and load images from it as textures or sprites.
 */
using System.IO;
using Steamworks;
using UnityEngine;

public class WorkshopItem
{
	public EItemState State { get; private set; }
	public string Folder { get; private set; }
	public ulong Size { get; private set; }
	public uint Timestamp { get; private set; }
	public PublishedFileId_t ItemID { get; private set; }
	public bool IsValid { get; private set; }

	/// <summary>
	/// This is the buffer length passed to GetItemInstallInfo for the folder path.
	/// </summary>
	static readonly uint MaximumPathLength = 300;

	public bool Installed {
		get { return IsValid && (State & EItemState.k_EItemStateInstalled) != 0; }
	}

	public WorkshopItem(PublishedFileId_t item) {
		IsValid = true;
		ItemID = item;
		State = (EItemState)SteamUGC.GetItemState(item);

		// Folder stays null when the item was not installed at construction, which is the case
		// FileExists checks for.
		if (Installed) {
			UpdateInstallInfo();
		}
	}

	void UpdateInstallInfo() {
		ulong size;
		string folder;

		uint timestamp;
		SteamUGC.GetItemInstallInfo(ItemID, out size, out folder, MaximumPathLength, out timestamp);

		Size = size;
		Folder = folder;
		Timestamp = timestamp;
	}

	public bool FileExists(string fileName) {
		if (Folder == null) {
			return false;
		}
		return FileExistsFull(Path.Combine(Folder, fileName));
	}

	public bool FileExistsFull(string fullPath) {
		return File.Exists(fullPath);
	}

	public Sprite GetSprite(string fileName, TextureFormat textureFormat = TextureFormat.ARGB32) {
		return GetSprite(fileName, new Vector2(0.5f, 0.5f), textureFormat);
	}

	/// <summary>
	/// The rect covers the whole texture, so a missing file produces a sprite built from the empty
	/// texture.
	/// </summary>
	public Sprite GetSprite(string fileName, Vector2 pivot, TextureFormat textureFormat = TextureFormat.ARGB32) {
		Texture2D texture = GetTexture(fileName, textureFormat);
		return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), pivot);
	}

	public Texture2D GetTexture(string fileName, TextureFormat textureFormat = TextureFormat.ARGB32) {
		// Path.Combine needs a non-null Folder, so this expects an item that was installed when it
		// was constructed.
		string fullPath = Path.Combine(Folder, fileName);

		// When the file is missing, this empty texture is returned as it is, and LoadImage resizes
		// it to the image's own dimensions.
		Texture2D preview = new Texture2D(0, 0, textureFormat, false);

		if (FileExistsFull(fullPath)) {
			byte[] tex = File.ReadAllBytes(fullPath);
			preview.LoadImage(tex);
		}
		return preview;
	}
}

/*
 * Wraps one Steam Workshop item ID: the constructor reads its state flags and, when the installed
 * bit is set, copies size, folder and timestamp from the install info. The file helpers then
 * resolve names against that folder, and GetTexture and GetSprite load an image file from it into
 * a Unity texture or sprite.
 */
using UnityEngine;
using Steamworks;
using System.IO;

public class WorkshopItem
{
	/// <summary>
	/// Buffer size handed to GetItemInstallInfo, which limits how long the returned folder path can
	/// be.
	/// </summary>
	private static readonly uint MaximumPathLength = 300;

	public WorkshopItem(PublishedFileId_t item)
	{
		this.IsValid = true;
		this.ItemID = item;
		this.State = (EItemState)SteamUGC.GetItemState(item);
		if (Installed)
			UpdateInstallInfo();
	}

	public EItemState State
	{
		get;
		private set;
	}

	public string Folder
	{
		get;
		private set;
	}

	public ulong Size
	{
		get;
		private set;
	}

	public uint Timestamp
	{
		get;
		private set;
	}

	public PublishedFileId_t ItemID
	{
		get;
		private set;
	}

	public bool IsValid
	{
		get;
		private set;
	}

	public bool Installed
	{
		get
		{
			// Tests only the installed bit, so other state bits set alongside it do not change the
			// answer.
			return IsValid && (State & EItemState.k_EItemStateInstalled) == EItemState.k_EItemStateInstalled;
		}
	}

	void UpdateInstallInfo()
	{
		ulong size;
		string folder;
		uint timestamp;
		SteamUGC.GetItemInstallInfo(ItemID, out size, out folder, MaximumPathLength, out timestamp);

		this.Size = size;
		this.Folder = folder;
		this.Timestamp = timestamp;
	}


	public bool FileExists(string fileName)
	{
		// Folder is null for items that were not installed, so no file exists for them.
		if (Folder == null)
			return false;
		return FileExistsFull(Path.Combine(Folder, fileName));
	}

	public bool FileExistsFull(string fullPath)
	{
		return File.Exists(fullPath);
	}

	public Sprite GetSprite(string fileName, TextureFormat textureFormat = TextureFormat.ARGB32)
	{
		return GetSprite(fileName, new Vector2(0.5f, 0.5f), textureFormat);
	}

	public Sprite GetSprite(string fileName, Vector2 pivot, TextureFormat textureFormat = TextureFormat.ARGB32)
	{
		Texture2D texture = GetTexture(fileName, textureFormat);
		// The rectangle covers the whole texture and the pivot is a fraction of its size, so (0.5,
		// 0.5) centres it.
		Sprite sprite = Sprite.Create(texture, new Rect(0f, 0f, (float)texture.width, (float)texture.height), pivot);
		return sprite;
	}

	public Texture2D GetTexture(string fileName, TextureFormat textureFormat = TextureFormat.ARGB32)
	{
		string path = Path.Combine(Folder, fileName);

		// When the file is missing, this empty 0 by 0 texture is returned as is instead of null.
		Texture2D texture = new Texture2D(0, 0, textureFormat, false);
		if (FileExistsFull(path))
		{
			byte[] bytes = File.ReadAllBytes(path);

			// LoadImage replaces the texture's size and pixels with those of the decoded image.
			texture.LoadImage(bytes);
		}
		return texture;
	}
}

/*
 * Singleton error overlay that collects lines of text. It starts hidden with empty content. Once
 * Show activates it, Update quits the game on any key press through PhotonLauncher.
 */
using JEM.Unity.Common;
using UnityEngine;
using UnityEngine.UI;

public sealed class ErrorMessage : JEMSingletonBehaviour<ErrorMessage>
{
	[SerializeField] private GameObject Root;
	[SerializeField] private Text Content;

	public void AppendText(string text)
	{
		// Each appended text becomes its own line ending in a newline.
		this.Content.text = this.Content.text + text + '\n';
	}

	public void Show()
	{
		this.Root.SetActive(true);
		this.gameObject.SetActive(true);
	}

	protected override void OnAwake() { }

	private void Start()
	{
		this.Content.text = string.Empty;
		this.gameObject.SetActive(false);
	}

	private void Update()
	{
		if (Input.anyKeyDown)
		{
			CombatHelicopters.Photon.PhotonLauncher.QuitGame();
		}
	}
}

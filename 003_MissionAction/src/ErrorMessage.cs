/*
 * Error overlay singleton. AppendText gathers messages one per line, Show reveals them, and any
 * key press afterward calls PhotonLauncher.QuitGame.
 */
using UnityEngine;
using UnityEngine.UI;

public class ErrorMessage : Singleton<ErrorMessage>
{
    [SerializeField]
    private GameObject Root;
    [SerializeField]
    private Text Content;

    public void AppendText(string text)
    {
        // Each call adds a trailing newline, so messages stack as separate lines.
        Content.text = Content.text + text + "\n";
    }

    public void Show()
    {
        Root.SetActive(true);
        gameObject.SetActive(true);
    }
	
	void Start ()
    {
        Content.text = string.Empty;
        // Starts empty and hidden; Update only runs after Show turns it on.
        gameObject.SetActive(false);
    }

    void Update()
    {
        if ( Input.anyKeyDown)
        {
            PhotonLauncher.QuitGame();
        }
    }
}

using UnityEngine;
using UnityEngine.UI;
using System.Text;

/// <summary>
/// One scoreboard row; Clear hides it so the same line can show another player later.
/// </summary>
public class PlayerTabLine : ModernBehaviour
{
    public delegate void PlayerIdCallback(int playerId);

    public Button SelectButton;

	/// <summary>
	/// The nickname field.
	/// </summary>
	[SerializeField]
	private Text Nickname;

	/// <summary>
	/// The rank view, basic component for displaying an icon with base rank image.
	/// </summary>
	[SerializeField]
	private AwardView Rank;

	/// <summary>
	/// Number of frags.
	/// </summary>
	[SerializeField]
	private Text Frags;

	/// <summary>
	/// Number of captures.
	/// </summary>
	[SerializeField]
	private Text Captures;

	/// <summary>
	/// Number of sorties.
	/// </summary>
	[SerializeField]
	private Text Sorties;

	/// <summary>
	/// Active when this player is dead.
	/// </summary>
	[SerializeField]
	private GameObject DeadObject;

	/// <summary>
	/// Active when this line shows a player.
	/// </summary>
	[SerializeField]
	private GameObject InfoObject;

	/// <summary>
	/// Self Player Panel - highlites player on Score Table which player is viewing in Score Table.
	/// </summary>
	[SerializeField]
	private GameObject SelfPanel;

	/// <summary>
	/// Whether the model name is shown before the nickname.
	/// </summary>
	[Space (10.0f)]
	[SerializeField]
	private bool ModelFirst = true;

	/// <summary>
	/// The maximum text length for nickname and model name together.
	/// </summary>
	[SerializeField]
	private int MaximumTextLength = 22;

	/// <summary>
	/// The number of dots in three-dot sequence.
	/// </summary>
	[SerializeField]
	private int ThreeDotsLength = 2;
	
	private PlayerIdCallback OnPressed;
	private int currentPlayerId;

	/// <summary>
	/// Sets the parameters of player to line.
	/// </summary>
	public void SetParameters(CombatStatistics.PlayerRecord player, PlayerIdCallback whenPressed = null)
	{
		InfoObject.SetActive(true);
		OnPressed = whenPressed;
		
		// Lines are reused for different players, so the old click handler is removed before a new
		// one is added.
		SelectButton.onClick.RemoveAllListeners();
		SelectButton.onClick.AddListener(() =>
			{
				ButtonPressed();
			});


        UpdateName(player);

        UpdateRank(player);

		// The click handler reads this field when pressed, so it reports whichever player the line
		// shows at that moment.
		currentPlayerId = player.id;

		Frags.text = player.frag.ToString();
		Captures.text = player.capture.ToString();
		Sorties.text = player.sortie.ToString();

        DeadObject.SetActive(!player.alive);

		if (SelfPanel != null)
		{
			SelfPanel.SetActive(player.id == PhotonStarter.Ref.LocalPlayerId());
		}
	}

	/// <summary>
	/// Updates the name and model.
	/// </summary>
	private void UpdateName(CombatStatistics.PlayerRecord player)
	{
		StringBuilder playerNameBuilder = new StringBuilder();
        // Room for "[model] " is reserved only while the player is alive. Example: limit 22, model
        // "Mi-24" gives 14 characters for the name.
        int limitLength = MaximumTextLength - (player.alive ? player.model.Length + 3 : 0);
        string playerName = player.name;
		if (playerName.Length > limitLength)
        {
			// Example with limit 14 and ThreeDotsLength 2: the first 12 characters plus "..." give
			// 15, one over the limit; a limit below ThreeDotsLength makes Substring throw.
			playerName = playerName.Substring (0, limitLength - ThreeDotsLength)
                         + "...";
		}
		if (player.alive)
		{
			if (!ModelFirst)
			{
				playerNameBuilder.Append(playerName).Append(" ");
			}
			
			playerNameBuilder.Append("[").Append(player.model).Append("]");

			if (ModelFirst)
			{
				playerNameBuilder.Append(" ").Append(playerName);
			}
		}
		else
        {
            playerNameBuilder.Append(playerName);
		}

		Nickname.text = playerNameBuilder.ToString();
	}

	/// <summary>
	/// Updates the rank.
	/// </summary>
	private void UpdateRank(CombatStatistics.PlayerRecord player)
	{
        Rank.AwardID = PlayersProfilesManager.Instance.GetPlayerRank(player.id);
	}

	private void ButtonPressed()
	{
		if (OnPressed != null)
		{
			OnPressed(currentPlayerId);
		}
	}
	
	public void Clear()
	{
		InfoObject.SetActive(false);
		DeadObject.SetActive(false);
		if (SelfPanel != null)
		{
			SelfPanel.SetActive(false);
		}
	}
}

/*
 * Shows training-flight hints: a notice that names the key bound to the training-tips action, and
 * a tips panel whose visibility is a persisted game setting. OnEnable builds the notice text and
 * sets both panels. Update keeps the notice in step with the in-game HUD and toggles the panel
 * when that action is pressed.
 */
using UnityEngine;
using Rewired;
using UnityEngine.UI;

public class ControlTipsHUD : MonoBehaviour {

	public GameObject controlTipsRoot;
	public GameObject noticeRoot;
	public Text showHideText;
	public string showHideLocalization;

	Player playerInput;

	// Use this for initialization
	void Start () 
	{
		playerInput = ReInput.players.GetPlayer(0);
	}

	void OnEnable()
	{
		// The HUD test passes when no IngameHUD exists, or when one exists with ShowHUD on; only
		// an existing but hidden HUD hides the tips.
		if ( PhotonLauncher.Ref.IsTrainingFlight() &&
             (IngameHUD.Ref != null && IngameHUD.Ref.ShowHUD || IngameHUD.Ref == null) )
		{
			var button = GameKey.GetButtonOnlyKey("Show Training Tips");
			// With no bound key, the notice shows ??? in place of {0} in the localized format
			// string.
			if (button == string.Empty)
				button = "???";
			
			showHideText.text = string.Format( Localization.Get(showHideLocalization), button );
			controlTipsRoot.SetActiveWithTest( GameSettings.ShowTrainingTips );
            noticeRoot.SetActiveWithTest(true);
		}
		else
		{
			controlTipsRoot.SetActiveWithTest (false);
            noticeRoot.SetActiveWithTest(false);
        }
	}
	
	// Update is called once per frame
	void Update () 
	{
		if ( PhotonLauncher.Ref.IsTrainingFlight() ) 
        {
            noticeRoot.SetActiveWithTest(IngameHUD.Ref != null && IngameHUD.Ref.ShowHUD || IngameHUD.Ref == null);

            if ( playerInput.GetButtonDown("Show Training Tips") ) 
			{
				GameSettings.ChangeShowTrainingTipsTo( ! GameSettings.ShowTrainingTips );
				controlTipsRoot.SetActiveWithTest( GameSettings.ShowTrainingTips );
			}
		}
        else
            noticeRoot.SetActiveWithTest(false);

    }
}

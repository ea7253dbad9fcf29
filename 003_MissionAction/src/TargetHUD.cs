/*
 * Keeps one pooled on-screen icon for each object the match's sky scanner reports and refreshes
 * every icon each frame relative to the local player's helicopter. The scanner calls
 * OnScannedObjectChanged to create or re-initialise an icon and OnScannedObjectRemoved to recycle
 * it; these subscriptions last while the component is enabled. Each icon gets this component as
 * its settings, which exposes the public sprites, sizes, offsets and colours below to it. A scene
 * change recycles all icons, and a key toggles the shared nickname setting passed to each update.
 */
using UnityEngine;
using System.Collections.Generic;

public class TargetHUD : Singleton<TargetHUD>
{
	public float landingHeight = 30;

	[Header("Element 0 - friendly (наш); Element 1 - enemy (враг)")]
	[Header("Helipad")]
	public Sprite helipadSprite;
	public float helipadsMinSize;
	public float helipadsAddSize;
	public float helipadHeight;
	public Vector3 helipadOffset;
	[Header("Antiaircrafts")]
	public Sprite[] antiaircraftsSprites;
	public float antiaircraftsMinSize;
	public float antiaircraftsAddSize;
	public float zenitkaHeight;
	public Vector3 zenitkaOffset;
	[Header("Vehicles")]
	public Sprite[] vehiclesSprites;
	public float vehiclesMinSize;
	public float vehiclesAddSize;
	public float vehicleHeight;
    public Vector3 vehicleOffset;
    [Header("Cargos")]
    public Sprite[] cargoSprites;
    public float cargoMinSize;
    public float cargoAddSize;
    public float cargoHeight;
    public Vector3 cargoOffset;
    [Header("Soldiers and DynamicTurrets")]
	public Sprite[] soldiersSprites;
	public float soldiersMinSize;
	public float soldiersAddSize;
	public float soldierHeight;
	public int soldierFontSize;
	public Vector3 soldierOffset;
	public Color[] soldierLabelsColors;
	public Color[] soldierLabelsOutlinesColors;
	[Header("Landings")]
	public Sprite[] soldierLandingSprites;
	public Sprite[] vehicleLandingSprites;
	public Sprite[] fullLandingSprites;
	public Sprite emptyLandingSprite;
	public Sprite contestedLandingSprite;
    public Sprite dockSprite;
	public Sprite landingActionReadinessSprite;
	public float landingsMinSize;
	public float landingsAddSize;
	public float landingLabelOffset;
	public int landingFontSize;
	public Vector3 landingOffset;
	public Color landingzoneLabelColor;
	public Color landingzoneLabelOutlineColor;
	[Header("Helicopters")]
	public Sprite[] helicoptersSprites;
	public float helicoptersMinSize;
	public float helicoptersAddSize;
	public float helicopterHeight;
	public int helicopterFontSize;
	public Vector3 helicopterOffset;
	public Color[] helicoptersLabelsColors;
	public Color[] helicoptersLabelsOutlinesColors;
    public Sprite[] HelicoptersIconsByCombatClass;
    public Color[] helicoptersIconsColors;
    [Header("GameObjects")]
    public GameObject iconsRoot;
    public GameObject iconPrefab;

	/// <summary>
	/// One icon per scanned object; icons are pool instances and go back to the pool through
	/// Recycle.
	/// </summary>
	Dictionary<ScannedObject, TargetIconHUD> targets = new Dictionary<ScannedObject, TargetIconHUD>();
	/// <summary>
	/// Set by RegisterLocalHelicopter; until then the icons are updated with null.
	/// </summary>
	private PhotonHelicopterBase localHelicopter;

    void OnActiveSceneChanged(UnityEngine.SceneManagement.Scene previousScene, UnityEngine.SceneManagement.Scene currentScene)
    {
        // Scenes missing from the build settings report buildIndex -1, so switching to one keeps
        // the icons.
        if (currentScene.buildIndex >= 0)
            RemoveAll();
    }

    protected void Awake()
	{
		base.Awake();
        // Awake runs before OnEnable subscribes to the scanner, so the pool exists before the
        // first spawn.
        ObjectPoolExtensions.CreatePool(iconPrefab);
		RemoveAll();

        UnityEngine.SceneManagement.SceneManager.activeSceneChanged += OnActiveSceneChanged;
    }

    void OnDestroy()
    {
        // Unsubscribes from the static scene event, which would otherwise keep calling into this
        // destroyed component.
        UnityEngine.SceneManagement.SceneManager.activeSceneChanged -= OnActiveSceneChanged;
        base.OnDestroy();
    }

	public void RegisterLocalHelicopter( PhotonHelicopterBase newLocalHelicopter )
	{
		localHelicopter = newLocalHelicopter;
	}

	void Update()
	{
		// Flipping the shared setting reaches every icon through the loop below in the same frame.
		if ( GameKey.IsDown("Show nicknames") )
		{
			GameSettings.ShowPlayerNicknames = ! GameSettings.ShowPlayerNicknames;
		}

		foreach( var target in targets )
		{
			target.Value.UpdateView( localHelicopter, GameSettings.ShowPlayerNicknames );
		}
	}

	public void RemoveAll()
	{
		foreach( var target in targets )
		{
			target.Value.Recycle();
		}
		targets.Clear();
	}

	public void OnScannedObjectChanged( ScannedObject scannedObject )
	{
		TargetIconHUD target = null;
		// A tracked object keeps its icon, which is re-initialised from the object's current type.
		if ( targets.TryGetValue( scannedObject, out target ) )
		{
			target.InitByCurrentType( GameSettings.ShowPlayerNicknames );
		}
		else
		{
            // New icons come from the pool under iconsRoot and start hidden; they get this
            // component as settings and a unit label scale before SetScannedObject initialises
            // them.
            var icon = iconPrefab.Spawn(iconsRoot.transform);
            icon.SetActive(false);
            target = icon.GetComponent<TargetIconHUD>();

			targets.Add ( scannedObject, target );
			target.settings = this;
            target.label.rectTransform.localScale = Vector3.one;
            target.SetScannedObject( scannedObject, GameSettings.ShowPlayerNicknames );
		}
		// Both paths refresh the icon at once instead of waiting for the next Update.
		target.UpdateView( localHelicopter, GameSettings.ShowPlayerNicknames );
	}

	public void OnScannedObjectRemoved( ScannedObject scannedObject )
	{
		TargetIconHUD target = null;
		// Unknown objects are ignored, so a repeated removal does nothing.
		if ( targets.TryGetValue( scannedObject, out target ) )
		{
			targets.Remove( scannedObject );
			target.Recycle();
		}
	}

	protected void OnEnable()
	{
		MatchLogic.Instance.SkyScanner.SubscribeOnScannedObjectChanged( OnScannedObjectChanged );	
		MatchLogic.Instance.SkyScanner.SubscribeOnScannedObjectRemoved( OnScannedObjectRemoved );	
	}

	protected void OnDisable()
	{
		// Unsubscribing is skipped when MatchLogic no longer exists.
		if (MatchLogic.Exists ())
		{
			MatchLogic.Instance.SkyScanner.UnsubscribeOnScannedObjectChanged(OnScannedObjectChanged);
			MatchLogic.Instance.SkyScanner.UnsubscribeOnScannedObjectRemoved(OnScannedObjectRemoved);
		}
	}
}

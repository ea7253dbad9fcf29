/*
 * Keeps one screen-space target icon for each object reported by the match's sky scanner and
 * refreshes all of them every frame. A change event from the scanner spawns an icon from the
 * prefab the first time an object is seen, or re-initialises the existing icon; a remove event
 * recycles it. The dictionary keyed by ScannedObject is the only record of which icons are live.
 * Every icon update receives the registered local helicopter, and icons stay hidden until one is
 * registered. Icons are also cleared on Awake and whenever a scene from the build list becomes
 * active.
 */
using JEM.Unity.Common;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using CombatHelicopters.Client;
using CombatHelicopters.HeliborneCommon.Utils;
using CombatHelicopters.Photon;

namespace CombatHelicopters.HUD
{
    public sealed class TargetHUD : JEMSingletonBehaviour<TargetHUD>
    {
        /// <summary>
        /// TargetIconHUD indexes the per-team arrays in this component with
        /// ScannedObject.StrangerIndex. HelicoptersIconsByCombatClass is the exception: it holds
        /// three entries per team.
        /// </summary>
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
        public float landingHeight = 30f;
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
        /// Update enumerates this dictionary, so icon updates must not add or remove entries while
        /// it runs.
        /// </summary>
        private Dictionary<ScannedObject, TargetIconHUD> targets = new Dictionary<ScannedObject, TargetIconHUD>();
	
        /// <summary>
        /// Null until RegisterLocalHelicopter is called; while it is null, every icon hides itself
        /// in UpdateView.
        /// </summary>
        private PhotonHelicopterBase localHelicopter;

        protected override void OnAwake()
        {
            // Prepares the prefab for the Spawn and Recycle calls used below.
            iconPrefab.CreatePool();
            RemoveAll();
            SceneManager.activeSceneChanged += OnActiveSceneChanged;
        }

        protected override void OnSingletonDestroyed()
        {
            SceneManager.activeSceneChanged -= OnActiveSceneChanged;
        }

        private void OnActiveSceneChanged(Scene previousScene, Scene currentScene)
        {
            // Scenes not in the build settings report a build index of -1, so only scenes from the
            // build list clear the icons.
            bool enteringMission = currentScene.buildIndex >= 0;
            
            if (enteringMission)
            {
                RemoveAll();
            }
        }

        public void RegisterLocalHelicopter(PhotonHelicopterBase newLocalHelicopter)
        {
            localHelicopter = newLocalHelicopter;
        }

        void Update()
        {
            if (GameKey.IsDown("Show nicknames"))
                GameSettings.ShowPlayerNicknames = !GameSettings.ShowPlayerNicknames;
            
            foreach (KeyValuePair<ScannedObject, TargetIconHUD> target in targets)
            {
                // Passes the current nickname setting, so a toggle made this frame reaches every
                // icon at once.
                target.Value.UpdateView(localHelicopter, GameSettings.ShowPlayerNicknames);
            }
        }

        public void RemoveAll()
        {
            foreach (KeyValuePair<ScannedObject, TargetIconHUD> target in targets)
            {
                // Icons are recycled before the dictionary is emptied, so none is left on screen
                // without an entry.
                target.Value.Recycle();
            }
            targets.Clear();
        }

        public  void OnScannedObjectChanged(ScannedObject scannedObject)
        {
            TargetIconHUD icon;
            if (targets.TryGetValue(scannedObject, out icon))
            {
                // A known object only has its icon rebuilt for its possibly changed type; no new
                // icon is spawned.
                icon.InitByCurrentType(GameSettings.ShowPlayerNicknames);
            }
            else
            {
                GameObject spawnedIcon = iconPrefab.Spawn(iconsRoot.transform);
                // Starts hidden; the UpdateView at the end of this method decides whether it
                // appears.
                spawnedIcon.SetActive(false);
                icon = spawnedIcon.GetComponent<TargetIconHUD>();
                targets.Add(scannedObject, icon);

                // settings must be assigned before SetScannedObject, because every InitAs method
                // reads its sizes, sprites and colours from it.
                icon.settings = this;
                // A reused instance may still carry a label scale from earlier use, since
                // UpdateView rescales the labels of soldiers, turrets and landing zones.
                icon.label.rectTransform.localScale = Vector3.one;
                icon.SetScannedObject(scannedObject, GameSettings.ShowPlayerNicknames);
            }
            icon.UpdateView(localHelicopter, GameSettings.ShowPlayerNicknames);
        }

        private void OnScannedObjectRemoved(ScannedObject scannedObject)
        {
            TargetIconHUD icon;
            if (targets.TryGetValue(scannedObject, out icon))
            {
                // Objects without an icon are ignored, so a repeated remove event does nothing.
                targets.Remove(scannedObject);
                icon.Recycle();
            }
        }

        protected void OnEnable()
        {
			// Without a running match there is no scanner to subscribe to; OnDisable makes the
			// same check, so subscribe and unsubscribe stay paired.
			if (MatchLogic.Instance == null)
				return;

            MatchLogic.Instance.SkyScanner.SubscribeOnScannedObjectChanged(OnScannedObjectChanged);
            MatchLogic.Instance.SkyScanner.SubscribeOnScannedObjectRemoved(OnScannedObjectRemoved);
        }

        protected void OnDisable()
        {
			if (MatchLogic.Instance == null)
				return;

            MatchLogic.Instance.SkyScanner.UnsubscribeOnScannedObjectChanged(OnScannedObjectChanged);
            MatchLogic.Instance.SkyScanner.UnsubscribeOnScannedObjectRemoved(OnScannedObjectRemoved);
        }
    }
}

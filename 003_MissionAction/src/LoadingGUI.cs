/*
 * Drives the battle loading screen. Activate fills in the briefing text and a map background for
 * PhotonLauncher's loaded map, Update mirrors the launcher's progress on the slider, and
 * BattleWasLoaded marks completion and fades the background. After that any key calls OnContinue,
 * which notifies the launcher, starts combat for a waiting room's boss and recycles the screen;
 * entering the entry scene recycles it too.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using CombatHelicopters.HUD;
using CombatHelicopters.HUD.Game;
using CombatHelicopters.Photon;
using CombatHelicopters.HeliborneCommon.Utils;

public class LoadingGUI : Singleton<LoadingGUI>
{
    [Serializable]
    public class MapsBacks
    {
        public string MapName;
        public Sprite Image;
    }

    [Header("Settings")]
    [SerializeField] private MapsBacks[] Backs;
    [SerializeField] private float BackVanishingTime = 1.0f;
    [SerializeField] private float BackVanishingDelay = 1.0f;
    [Header("Objects")]
    [SerializeField] private GameObject MissionDetails;
    [SerializeField] private GameObject ProgressBarHolder;
    [SerializeField] private Slider ProgressSlider;
    [SerializeField] private GameObject BackHolder;
    [SerializeField] private Image BackImage;
    [SerializeField] private Text ObjectivesLabel;
    [SerializeField] private Text RulesLabel;
    [SerializeField] private Text NotesLabel;
    [SerializeField] private Button ButtonOK;
    [SerializeField] private Text LoadingText;
    

    /// <summary>
    /// Guards completion so the text change and fade run once per showing; OnEnable clears it, so a
    /// reused screen waits for a new load signal.
    /// </summary>
    private bool IsLevelWasLoaded;

    public void Activate()
    {
        string mapName = PhotonLauncher.Instance.LoadedMapName;

        BackImage.sprite = GetBackImage(mapName);
        ObjectivesLabel.text = Localization.Get("Lobby.Loading.Briefing.Objectives." + mapName);
        RulesLabel.text = Localization.Get("Lobby.Loading.Briefing.Rules." + mapName);
        NotesLabel.text = Localization.Get("Lobby.Loading.Briefing.Notes." + mapName);

        ProgressBarHolder.SetActiveWithTest(true);
        ButtonOK.gameObject.SetActiveWithTest(false);
        BackHolder.SetActiveWithTest(true);

        // Briefing details are hidden for historical loads.
        MissionDetails.SetActiveWithTest(!PhotonLauncher.Instance.LoadingHistorical);

        LoadingText.text = Localization.Get("Lobby.Loading");
    }

    private void SetLoadingWasCompleted()
    {
        if (!IsLevelWasLoaded)
        {
            LoadingText.text = Localization.Get("Lobby.Loading.Complete");

            IsLevelWasLoaded = true;

            HideBack();
        }
    }

    public void OnContinue()
    {
        PhotonLauncher.Instance.OnLoadingScreenClosed();

        // If boss didn't press the start button we should press it for him
        if (PhotonLauncher.Instance.IsRoomWaiting() && PhotonLauncher.Instance.IsRoomBoss())
        {
            IngameHUD.Ref.OnStartCombat();
        }

        gameObject.Recycle();
    }

    void Start()
    {
        PhotonLauncher.BattleWasLoaded.AddListener(OnBattleWasLoaded);
        SceneManager.activeSceneChanged += OnActiveSceneChanged;
    }

    void OnEnable()
    {
        ProgressSlider.value = 0f;
        IsLevelWasLoaded = false;
    }

    void Update()
    {
        bool loading = PhotonLauncher.IsLevelLoading;

        // Once loading stops, the bar is pushed to 100.
        float progress = loading ? PhotonLauncher.Instance.loadingProgress : 100f;

        if (ProgressSlider.value != progress)
        {
            ProgressSlider.value = progress;
        }

        if (IsLevelWasLoaded && Input.anyKeyDown)
        {
            OnContinue();
        }
    }

    private void OnActiveSceneChanged(Scene previousScene, Scene currentScene)
    {
        if (currentScene.buildIndex == UnityConstants.Scenes.Entry)
        {
            gameObject.Recycle();
        }
    }

    void OnDestroy()
    {
        // Removes both handlers registered in Start, so the static event and the scene callback
        // stop reaching a destroyed screen.
        PhotonLauncher.BattleWasLoaded.RemoveListener(OnBattleWasLoaded);
        SceneManager.activeSceneChanged -= OnActiveSceneChanged;
        base.OnDestroy();
    }

    private void OnBattleWasLoaded()
    {
        SetLoadingWasCompleted();
    }

    private Sprite GetBackImage(string mapName)
    {
        // Backs[0] is the fallback for unknown maps and is skipped by the search, so Backs needs
        // at least one entry; e.g. with three entries, a map matching neither entry 1 nor entry 2
        // gets entry 0's image.
        Sprite image = Backs[0].Image;

        for (int i = 1, cnt = Backs.Length; i < cnt; i++)
        {
            MapsBacks backPair = Backs[i];
            if (backPair.MapName == mapName)
            {
                image = backPair.Image;
                break;
            }
        }

        return image;
    }

    private void HideBack()
    {
        StartCoroutine(BackVanishing());
    }

    private IEnumerator BackVanishing()
    {
        Image[] images = BackHolder.GetComponentsInChildren<Image>();
        yield return new WaitForSeconds(BackVanishingDelay);
        float time = 0f;
        while (time < 1f)
        {
            // Alpha falls linearly from 1 to 0 as time goes from 0 to 1, e.g. 0.25 gives 0.75,
            // while each image keeps its RGB.
            float alpha = Mathf.Lerp(1f, 0f, time);

            for (int i = 0, cnt = images.Length; i < cnt; i++)
            {
                Image image = images[i];

                Color color = image.color;

                image.color = color.ChangeAlpha(alpha);
            }
            yield return null;
            // time is normalised by BackVanishingTime, so with 2 s at 50 fps each frame adds 0.01
            // and the fade takes 100 frames.
            time += Time.deltaTime / BackVanishingTime;
        }

        // The loop exits before alpha reaches exactly 0, so deactivating the holder completes the
        // hiding.
        BackHolder.SetActiveWithTest(false);
    }
}

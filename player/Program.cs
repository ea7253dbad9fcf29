using System;
using System.Collections.Generic;
using System.Linq;
using CombatHelicopters.Enhanced;
using CombatHelicopters.Enhanced.GUI;
using CombatHelicopters.Enhanced.Platform;
using CombatHelicopters.Photon;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace CombatHelicopters.Player
{
    /// <summary>The start: loads the Entry scene and runs the frame loop; with "offline", presses the main menu's offline button.</summary>
    public static class Boot
    {
        /// <summary>About a minute of game time at the loop's 50 frames a second.</summary>
        public const int MaxFrames = 3000;

        private static readonly Dictionary<TMP_Text, string> shown = new Dictionary<TMP_Text, string>();

        public static bool MainMenuShown => EnhancedGUIMainMenu.Instance != null && EnhancedGUIMainMenu.Instance.IsActive;

        public static bool LocalPlayStarted =>
            PhotonLauncher.Starter != null && PhotonLauncher.Starter.IsInLocalMode() && PhotonLauncher.Instance.IsOfflinePlay
            && EnhancedMaster.MasterStatus == EnhancedMasterStatus.IsOffline && EnhancedPlatform.WasPlatformPreparingPerformed;

        /// <summary>Registers the scenes and asks for the Entry scene, which loads with the first frame.</summary>
        public static void Start()
        {
            shown.Clear();
            BootScenes.Register();
            SceneManager.LoadScene(EnhancedEntry.EntrySceneName);
        }

        /// <summary>Runs frames until <paramref name="done"/> holds (true) or the loop ends or runs out of frames (false), printing new status texts.</summary>
        public static bool RunUntil(Func<bool> done)
        {
            for (int i = 0; i < MaxFrames; i++)
            {
                EngineLoop.RunFrames(1);
                foreach (var text in BootScenes.StatusTexts.Where(t => t && t.gameObject.activeInHierarchy && !string.IsNullOrEmpty(t.text)))
                    if (!shown.TryGetValue(text, out var before) || before != text.text)
                        Console.WriteLine("[" + text.name + "] " + (shown[text] = text.text));
                if (done()) return true;
            }
            return false;
        }

        /// <summary>Presses the main menu's offline button, as a user would.</summary>
        public static void PressOffline()
        {
            Console.WriteLine("[player] pressing " + EnhancedGUIMainMenu.Instance.gamePlayOffline.name);
            EnhancedGUIMainMenu.Instance.gamePlayOffline.onClick.Invoke();
        }

        /// <summary>
        /// The developer's map test: once the start has prepared the systems, opens the map scene directly and clicks the LocalLauncher picker's button of
        /// <paramref name="helicopter"/> (the current squad's first, if none is given) for team A.
        /// </summary>
        public static int MapTest(string map, string helicopter)
        {
            Start();
            if (!RunUntil(() => MainMenuShown))
            {
                Console.WriteLine("[player] the main menu was not shown");
                return 1;
            }
            if (!BootScenes.OpenMapTest(map))
            {
                Console.WriteLine("[player] there is no map " + map);
                return 1;
            }
            if (!RunUntil(() => LocalLauncher.Ref != null))
            {
                Console.WriteLine("[player] the map test did not start");
                return 1;
            }
            helicopter ??= PlayerData.CurrentSquad.Helicopters[0].Model;
            Console.WriteLine("[player] picking " + helicopter);
            UnityEngine.GUI.Click(helicopter);
            if (!RunUntil(() => PhotonLauncher.Instance.CurrentLocalHelicopter != null))
            {
                Console.WriteLine("[player] no helicopter spawned");
                return 1;
            }
            Console.WriteLine("[player] " + helicopter + " spawned at " + PhotonLauncher.Instance.CurrentLocalHelicopter.transform.position);
            return 0;
        }

        public static int Main(string[] args)
        {
            if (args.Length > 1 && args[0] == "map") return MapTest(args[1], args.Length > 2 ? args[2] : null);
            bool offline = args.Contains("offline");
            Start();
            if (!RunUntil(() => MainMenuShown))
            {
                Console.WriteLine("[player] the main menu was not shown");
                return 1;
            }
            Console.WriteLine("[player] main menu shown");
            if (!offline) return 0;
            PressOffline();
            if (!RunUntil(() => LocalPlayStarted))
            {
                Console.WriteLine("[player] local play did not start");
                return 1;
            }
            Console.WriteLine("[player] local play started");
            return 0;
        }
    }
}

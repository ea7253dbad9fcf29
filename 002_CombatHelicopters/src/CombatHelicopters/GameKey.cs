/*
 * Answers input queries for the first Rewired player and maps game ids to action names and bound
 * key names. The static constructor runs on first use of the class: it resolves the menu keybind
 * and ten digit keybinds through KeybindsManager and caches player 0. Trooper and gun ids become
 * action names, which are then either checked for a press this frame or turned into the bound
 * element's name for display. Failed lookups yield an empty string.
 */
using Rewired;
using UnityEngine;

namespace CombatHelicopters
{
	public static class GameKey
	{
        /// <summary>
        /// Index i holds the keybind named "Num." + i, for i from 0 to 9.
        /// </summary>
        public static Keybind[] Nums;
        public static Keybind MenuOpen;

        static Player playerInput;

        static GameKey() {
            MenuOpen = KeybindsManager.GetKeybind("menu_open");

            playerInput = ReInput.players.GetPlayer(0);
            Nums = new Keybind[10];
            for (int i = 0; i <= 9; i++) {
                Nums[i] = KeybindsManager.GetKeybind("Num." + i);
            }
        }

        public static bool IsPressed(string name) {
            if (playerInput == null) {
                return false;
            }
            return playerInput.GetButton(name);
        }

        /// <summary>
        /// True only on the frame the action becomes pressed, unlike IsPressed, which stays true
        /// while it is held.
        /// </summary>
        public static bool IsDown(string name) {
            return playerInput != null && playerInput.GetButtonDown(name);
        }

        public static bool IsUp(string name) {
            if (playerInput == null) {
                return false;
            }
            return playerInput.GetButtonUp(name);
        }

        public static bool IsMarkingMap() {
            if (playerInput == null) {
                return false;
            }

            return playerInput.GetButton("Show cursor");
        }


        /// <summary>
        /// Id 0 maps to an empty name without logging; ids outside 0–3 log an error and also return
        /// empty.
        /// </summary>
        public static string GetTrooperKey(int id) {
            switch (id) {
				case 0:
					return "";
				case 1:
					return "Drop Manpad";
                case 2:
					return "Drop RPG";
                case 3:
					return "Drop Mortar";
                default:
                    Debug.LogErrorFormat("Cant find trooper key for '{0}'", id);
                    return "";
            }
        }

        /// <summary>
        /// An empty action name returns empty straight away, so id 0 and unknown ids never reach
        /// the binding lookup.
        /// </summary>
        public static string GetTrooperButtonKey(int id) {
            string keyName = GetTrooperKey(id);
            if (!string.IsNullOrEmpty(keyName)) {
                return GetButtonKey(keyName);
            }
            else {
                return "";
            }
        }

        public static bool IsTrooperButtonDown(int id) {
            return IsDown(GetTrooperKey(id));
        }

        /// <summary>
        /// Ids run 1–7 with no id 0, so 0 logs an error like any unknown id.
        /// </summary>
        public static string GetGunKey(int id) {
            switch (id) {
                case 1:
                    return "Select Gun";
                case 2:
                    return "Select Rockets";
                case 3:
                    return "Select Gunpod";
                case 4:
                    return "Select ATGM";
				case 5:
					return "Select Missile";
				case 6:
					return "Select Artillery";
				case 7:
					return "Select Gunner";
				default:
                    Debug.LogErrorFormat("Cant find gun key for '{0}'", id);
                    return "";
            }
        }

        public static string GetGunButtonKey(int id) {
            string keyName = GetGunKey(id);
            if (!string.IsNullOrEmpty(keyName)) {
                return GetButtonKey(keyName);
            }
            else {
                return "";
            }
        }

        public static bool IsGunButtonDown(int id) {
            return IsDown(GetGunKey(id));
        }

        /// <summary>
        /// Walks the player's controller maps in order and returns the element name of the first
        /// button mapping for the action whose axis contribution matches the pole, positive by
        /// default. Axis and button elements share that test, and disabled maps are skipped only
        /// when onlyEnabledMaps is set. Logs and returns empty when nothing matches.
        /// </summary>
        public static string GetButtonOnlyKey(string actionName, bool positive = true, bool onlyEnabledMaps = false)
        {
			Pole pole = positive ? Pole.Positive : Pole.Negative;

			var maps = playerInput.controllers.maps.GetAllMaps();

			foreach (var map in maps)
			{
				if (onlyEnabledMaps && !map.enabled) {
					continue;
				}
				
                var keys = map.ButtonMapsWithAction(actionName, false);

                foreach (var k in keys)
                {
                    ControllerElementType type = k.elementType;

                    switch (type)
                    {
                        case ControllerElementType.Axis:
                            if (k.axisContribution == pole)
                            {
                                return k.elementIdentifierName;
                            }

                            continue;

                        case ControllerElementType.Button:
                            if (k.axisContribution != pole)
                            {
                                continue;
                            }

                            return k.elementIdentifierName;

                        default:
                            continue;

                    }
                }
			}

			Debug.LogErrorFormat("Couldn't find button key '{0}'", actionName);
			return "";
        }

        /// <summary>
        /// Takes the first element map bound to the action on any controller type, and logs before
        /// returning empty if there is none.
        /// </summary>
        public static string GetButtonKey(string actionName)
        {
            var action = playerInput.controllers.maps.GetFirstElementMapWithAction(actionName, false);
			if (action != null)
			{
				return action.elementIdentifierName;
			}
			else
			{
				Debug.LogErrorFormat("Couldn't find button key '{0}'", actionName);
				return "";
			}
        }


        /// <summary>
        /// Prefers a joystick binding and falls back to the first binding on any controller; unlike
        /// GetButtonKey, a miss returns empty without logging.
        /// </summary>
        public static string GetButtonStartingWithJoystick(string actionName)
        {
            var findJoyAction = playerInput.controllers.maps.GetFirstElementMapWithAction(ControllerType.Joystick, actionName, false);
			if (findJoyAction != null)
			{
				return findJoyAction.elementIdentifierName;
			}

			var findKeyboardKey = playerInput.controllers.maps.GetFirstElementMapWithAction(actionName, false);
			if (findKeyboardKey != null)
			{
				return findKeyboardKey.elementIdentifierName;
			}

			return "";
        }
    }
}

/*
 * Wraps input queries on Rewired player 0 and turns action names into the names of the bound input
 * elements for display. The static constructor caches the menu keybind, the ten number keybinds
 * and the player, and all other members rely on that player. Trooper and gun ids map to fixed
 * action names, which then go to IsDown or GetButtonKey.
 */
using System;
using Rewired;
using UnityEngine;

public static class GameKey
{
    public static Keybind[] Nums;

    public static Keybind MenuOpen;

    private static Player playerInput;

    static GameKey()
    {
        GameKey.MenuOpen = KeybindsManager.GetKeybind("menu_open");
        GameKey.playerInput = ReInput.players.GetPlayer(0);
        // Index n holds the keybind named "Num." plus n, for n from 0 to 9.
        GameKey.Nums = new Keybind[10];
        for (int i = 0; i <= 9; i++)
        {
            GameKey.Nums[i] = KeybindsManager.GetKeybind("Num." + i);
        }
    }

    /// <summary>
    /// The three query methods return false without asking Rewired when no player was found.
    /// IsPressed holds true while the button is down, IsDown is true only on the frame it goes
    /// down, and IsUp only on the frame it is released.
    /// </summary>
    public static bool IsPressed(string name)
    {
        return !(GameKey.playerInput == null) && GameKey.playerInput.GetButton(name);
    }

    public static bool IsDown(string name)
    {
        return !(GameKey.playerInput == null) && GameKey.playerInput.GetButtonDown(name);
    }

    public static bool IsUp(string name)
    {
        return !(GameKey.playerInput == null) && GameKey.playerInput.GetButtonUp(name);
    }

    public static bool IsMarkingMap()
    {
        return !(GameKey.playerInput == null) && GameKey.playerInput.GetButton("Show cursor");
    }

    /// <summary>
    /// Id 0 returns an empty string without logging, while any id outside 0 to 3 logs an error and
    /// then returns an empty string.
    /// </summary>
    public static string GetTrooperKey(int id)
    {
        switch (id)
        {
            case 0:
                return string.Empty;
            case 1:
                return "Drop Manpad";
            case 2:
                return "Drop RPG";
            case 3:
                return "Drop Mortar";

        }
        Debug.LogErrorFormat("Cant find trooper key for '{0}'", new object[]
        {
            id
        });
        return string.Empty;
    }

    /// <summary>
    /// The binding lookup is skipped for an empty action name, so id 0 gives an empty string
    /// without a second error from GetButtonKey.
    /// </summary>
    public static string GetTrooperButtonKey(int id)
    {
        string trooperKey = GameKey.GetTrooperKey(id);
        if (!string.IsNullOrEmpty(trooperKey))
        {
            return GameKey.GetButtonKey(trooperKey);
        }
        return string.Empty;
    }

    public static bool IsTrooperButtonDown(int id)
    {
        return GameKey.IsDown(GameKey.GetTrooperKey(id));
    }

    /// <summary>
    /// Ids 1 to 7 map to weapon selection actions, and any other id, including 0, logs an error and
    /// returns an empty string.
    /// </summary>
    public static string GetGunKey(int id)
    {
        switch (id)
        {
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

        }
        Debug.LogErrorFormat("Cant find gun key for '{0}'", new object[]
        {
            id
        });
        return string.Empty;
    }

    public static string GetGunButtonKey(int id)
    {
        string gunKey = GameKey.GetGunKey(id);
        if (!string.IsNullOrEmpty(gunKey))
        {
            return GameKey.GetButtonKey(gunKey);
        }
        return string.Empty;
    }

    public static bool IsGunButtonDown(int id)
    {
        return GameKey.IsDown(GameKey.GetGunKey(id));
    }

    /// <summary>
    /// Walks all of the player's controller maps in order, or only the enabled ones when
    /// onlyEnabledMaps is true. It returns the element name of the first button or axis binding
    /// whose contribution matches the requested pole, and passing false for positive selects the
    /// negative side. This method and the two lookups below use playerInput directly, so a player
    /// must have been found.
    /// </summary>
    public static string GetButtonOnlyKey(string actionName, bool positive, bool onlyEnabledMaps = false)
    {
        Pole pole = (!positive) ? Pole.Negative : Pole.Positive;

        ControllerMap[] allMaps = GameKey.playerInput.controllers.maps.GetAllMaps();
        for (int i = 0; i < allMaps.Length; i++)
        {
            ControllerMap controllerMap = allMaps[i];
            if (!onlyEnabledMaps || controllerMap.enabled)
            {
                ActionElementMap[] array2 = controllerMap.ButtonMapsWithAction(actionName, false);
                for (int j = 0; j < array2.Length; j++)
                {
                    ActionElementMap actionElementMap = array2[j];
                    if (actionElementMap.elementType == ControllerElementType.Button)
                    {
                        if (actionElementMap.axisContribution == pole)
                        {
                            return actionElementMap.elementIdentifierName;
                        }
                    }
                    else
                    {
                        if (actionElementMap.elementType == ControllerElementType.Axis && actionElementMap.axisContribution == pole)
                        {
                            return actionElementMap.elementIdentifierName;
                        }
                    }
                }
            }
        }
        // Reached when no map binds the action with that pole.
        Debug.LogErrorFormat("Couldn't find button key '{0}'", new object[]
        {
            actionName
        });
        return string.Empty;
    }

    /// <summary>
    /// Takes the first binding for the action in any of the player's maps, whatever the controller
    /// type.
    /// </summary>
    public static string GetButtonKey(string actionName)
    {
        ActionElementMap firstElementMapWithAction = GameKey.playerInput.controllers.maps.GetFirstElementMapWithAction(actionName, false);
        if (firstElementMapWithAction != null)
        {
            return firstElementMapWithAction.elementIdentifierName;
        }
        Debug.LogErrorFormat("Couldn't find button key '{0}'", new object[]
        {
            actionName
        });
        return string.Empty;
    }

    /// <summary>
    /// Prefers a joystick binding and otherwise falls back to the first binding on any controller.
    /// Unlike GetButtonKey, it returns an empty string without logging when neither exists.
    /// </summary>
    public static string GetButtonStartingWithJoystick(string actionName)
    {
        ActionElementMap firstElementMapWithAction = GameKey.playerInput.controllers.maps.GetFirstElementMapWithAction(ControllerType.Joystick, actionName, false);
        if (firstElementMapWithAction != null)
        {
            return firstElementMapWithAction.elementIdentifierName;
        }
        firstElementMapWithAction = GameKey.playerInput.controllers.maps.GetFirstElementMapWithAction(actionName, false);
        if (firstElementMapWithAction != null)
        {
            return firstElementMapWithAction.elementIdentifierName;
        }
        return String.Empty;
    }
}

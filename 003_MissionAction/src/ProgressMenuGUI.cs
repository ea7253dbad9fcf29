/*
 * Stores which progress side was last opened, chosen from a helicopter's nation: USSR gives 0 and
 * any other nation gives 1.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProgressMenuGUI : ContentMenuBase
{
    public void PrepareForOpen(string model)
    {
        PrepareForOpen(GameData.GetHelicopterInfo(model));
    }

    public void PrepareForOpen(HelicopterInfo helicopterInfo)
    {
        if (helicopterInfo.nation == HelicopterInfo.VisualNation.USSR)
        {
            GameSettings.LastOpenedProgressSide(0);
        }
        else
        {
            GameSettings.LastOpenedProgressSide(1);
        }
    }
}

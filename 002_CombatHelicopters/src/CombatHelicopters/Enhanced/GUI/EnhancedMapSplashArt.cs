/*
 * Serializable entry that matches a map name to two sprites, image and artImage.
 */
using UnityEngine;

namespace CombatHelicopters.Enhanced.GUI
{
    [System.Serializable]
    public struct EnhancedMapSplashArt
    {
        public string mapName;
        public Sprite image;
        public Sprite artImage;
    }
}

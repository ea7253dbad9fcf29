/*
 * Serializable helmet record holding model and sticker indices, both starting at zero, plus a
 * five-slot paint array.
 */
using System;
using Beebyte.Obfuscator;
using JetBrains.Annotations;

namespace CombatHelicopters.Enhanced.Data
{
    /// <summary>
    /// Helmet data
    /// </summary>
    [Serializable]
    public class HelmetData
    {
        [Skip] public int model = 0;
        [Skip] public int sticker = 0;
        [Skip] public int[] paints = new int[5];
    }
}

/*
 * Builds, once, the sorted list of helicopters that can be picked from the global helicopter
 * collection, and returns that cached list on every later call. Entries whose names start with PC-
 * are dropped. Hidden entries are kept only in the editor or for a developer account.
 */
using System;
using System.Collections.Generic;
using static CombatHelicopters.Common.HelicopterLoader;
using CombatHelicopters.HeliborneCommon.Utils.Extensions;
using CombatHelicopters.HUD;
using CombatHelicopters.Photon;
using JetBrains.Annotations;
using UnityEngine;

using Debug = UnityEngine.Debug;

namespace CombatHelicopters.Enhanced
{
    public static class EnhancedHelicopters
    {
        /// <summary>
        /// Null until the first call. After that the same list instance is returned, so a change
        /// made by one caller is seen by all.
        /// </summary>
        private static List<EnhancedHelicopterInfo> _preparedList;

        [NotNull]
        public static List<EnhancedHelicopterInfo> GetListOfHelicopters()
        {
            if (_preparedList == null)
            {
                var list = new List<EnhancedHelicopterInfo>();
                for (var i = 0; i < HelicopterCollection.Helicopters.Length; i++)
                {
                    var heliGameObject = HelicopterCollection.Helicopters[i];
                    var heliInfo = heliGameObject.GetComponent<EnhancedHelicopterInfo>();

                    if (heliGameObject.name.StartsWith("PC-")) continue;

                    // Visibility is decided when the list is first built; the cached list is never
                    // rebuilt later.
                    if (heliInfo.IsHidden())
                    {
                        if (Application.isEditor || PhotonStarter.Ref.IsCurrentSteamIdBelongsToDev()) list.Add(heliInfo);
                    }
                    else
                    {
                        list.Add(heliInfo);
                    }
                }

                // Sorts by nation with the default nation first, then by manufacturer with the
                // default one last, then by first generation, then by year, all ascending. For
                // example, two entries with the same nation and maker and generations 2 and 3 put
                // 2 first, and equal generations fall back to year.
                list.Sort((x, y) =>
                {
                    if (x.Nation != y.Nation)
                    {
                        if (x.Nation == default) return -1;
                        if (y.Nation == default) return 1;

                        return x.Nation.CompareTo(y.Nation);
                    }

                    if (x.Manufacturer != y.Manufacturer)
                    {
                        if (x.Manufacturer == default) return 1;
                        if (y.Manufacturer == default) return -1;

                        return x.Manufacturer >= y.Manufacturer ? 1 : -1;
                    }

                    var xGeneration = x.Generations.First();
                    var yGeneration = y.Generations.First();
                    if (xGeneration != yGeneration) return xGeneration >= yGeneration ? 1 : -1;

                    if (Math.Abs(x.Year - y.Year) < float.Epsilon) return 0;

                    return x.Year < y.Year ? -1 : 1;
                });

                _preparedList = list;
            }

            return _preparedList;
        }
    }
}

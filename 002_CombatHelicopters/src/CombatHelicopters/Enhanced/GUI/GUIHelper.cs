/*
 * Turns game identifiers into localized display text for the lobby and loading screens by building
 * Localization keys from nation values, map names and generation numbers. Map lookups strip
 * "_night" from the key so night variants reuse their day map's entries, and some of them then
 * append a separate night label. Overloads without an isNight flag infer it from the map name and
 * forward to the flagged versions. The generation helpers pick one entry from a list and pass it
 * to GetGenerationDisplayName, which adds an upper-cased prefix format. Helicopters use the last
 * entry and maps use the first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using CombatHelicopters.Common;
using CombatHelicopters.HUD;
using JetBrains.Annotations;

namespace CombatHelicopters.Enhanced.GUI
{
    public static class GUIHelper
    {
        [NotNull]
        public static string GetNationDisplayName(EnhancedNation nation)
        {
            // Values outside the enum are rejected first, so a cast integer gets
            // InvalidEnumArgumentException. The default case below only fires for a defined member
            // that has no case here.
            if (!Enum.IsDefined(typeof(EnhancedNation), nation))
                throw new InvalidEnumArgumentException(nameof(nation), (int)nation, typeof(EnhancedNation));

            switch (nation)
            {
                case EnhancedNation.USSR:
                    return Localization.Get("Lobby.Squad.NationFilter.1");
                case EnhancedNation.USA:
                    return Localization.Get("Lobby.Squad.NationFilter.2");
                default:
                    throw new ArgumentOutOfRangeException(nameof(nation), nation, null);
            }
        }

        /// <summary>
        /// Fills the three briefing strings from keys that share one map suffix. For example,
        /// mapName "forest_night" with isNight true looks up
        /// Lobby.Loading.Briefing.Objectives.forest, .Rules.forest and .Notes.forest. With isNight
        /// false the suffix stays in the key.
        /// </summary>
        public static void GetMapDisplayInfo([NotNull] in string mapName, in bool isNight, out string mapDisplayObjectives, out string mapDisplayRules, out string mapDisplayNotes)
        {
            if (mapName == null) throw new ArgumentNullException(nameof(mapName));
            
            string mapDisplayName = mapName;
            // Replace removes every occurrence of the lowercase "_night", not only a trailing one.
            if (isNight)
                mapDisplayName = mapDisplayName.Replace("_night", string.Empty);
            
            mapDisplayObjectives = Localization.Get("Lobby.Loading.Briefing.Objectives." + mapDisplayName);
            mapDisplayRules = Localization.Get("Lobby.Loading.Briefing.Rules." + mapDisplayName);
            mapDisplayNotes = Localization.Get("Lobby.Loading.Briefing.Notes." + mapDisplayName);
        }

        public static void GetMapDisplayName([NotNull] in string mapName, out string mapDisplayName)
        {
            // Night detection here ignores case and matches "night" anywhere in the name, while
            // the overload strips only the lowercase "_night". A null mapName fails here with
            // NullReferenceException from ToLower, not with ArgumentNullException.
            GetMapDisplayName(mapName, mapName.ToLower().Contains("night"), out mapDisplayName);
        }
        
        public static void GetMapDisplayName([NotNull] in string mapName, in bool isNight, out string mapDisplayName)
        {
            if (mapName == null) throw new ArgumentNullException(nameof(mapName));
            
            // Example: "forest_night" with isNight true gives the key "Lobby.Map.forest". Its
            // .pref1 and .pref2 texts are combined through Lobby.Map.pref_format, and the
            // Lobby.Map.pref_night text is appended to the whole result.
            string localizationKey = "Lobby.Map." + mapName;
            if (isNight)
                localizationKey = localizationKey.Replace("_night", string.Empty);
            
            string nameFormat = Localization.Get("Lobby.Map.pref_format");
            string mapDisplayNameA = Localization.Get(localizationKey + ".pref1");
            string mapDisplayNameB = Localization.Get(localizationKey + ".pref2");
            // string.Format puts the first part into {0} and the second into {1} of the localized
            // format.
            string displayName = string.Format(nameFormat, mapDisplayNameA, mapDisplayNameB);
            if (isNight)
                displayName += Localization.Get("Lobby.Map.pref_night");
            
            mapDisplayName = displayName;
        }
        
        public static void GetMapDisplayNameFull([NotNull] in string mapName, out string mapDisplayNameA, out string mapDisplayNameB)
        {
            // As in GetMapDisplayName, a null mapName throws NullReferenceException from ToLower
            // before the overload's null check.
            GetMapDisplayNameFull(mapName, mapName.ToLower().Contains("night"), out mapDisplayNameA, out mapDisplayNameB);
        }
        
        public static void GetMapDisplayNameFull([NotNull] in string mapName, in bool isNight, out string mapDisplayNameA, out string mapDisplayNameB)
        {
            if (mapName == null) throw new ArgumentNullException(nameof(mapName));

            string localizationKey = "Lobby.Map." + mapName;
            if (isNight)
                localizationKey = localizationKey.Replace("_night", string.Empty);
            
            mapDisplayNameA = Localization.Get(localizationKey + ".pref1");
            mapDisplayNameB = Localization.Get(localizationKey + ".pref2");
            // Unlike GetMapDisplayName, there is no shared format here, and the night label is
            // added to the second part only.
            if (isNight)
                mapDisplayNameB += Localization.Get("Lobby.Map.pref_night");
        }

        [NotNull] 
        public static string GetHelicopterGenerationDisplayName([NotNull] in List<int> generations, GenerationDisplayType displayType = GenerationDisplayType.FullPrefix)
        {
            if (generations == null) throw new ArgumentNullException(nameof(generations));
            if (generations.Count == 0) throw new ArgumentException("Value cannot be an empty collection.", nameof(generations));

            // The list is used in the order given and is not sorted, so "last" means the final
            // element.
            return GetGenerationDisplayName(generations[generations.Count - 1], displayType);
        }
        
        [NotNull]
        public static string GetMapGenerationDisplayName([NotNull] in string mapName, GenerationDisplayType displayType = GenerationDisplayType.FullPrefix)
        {
            if (mapName == null) throw new ArgumentNullException(nameof(mapName));
            
            // The looked-up list goes to the list overload, which throws if it is null or empty.
            List<int> generations = GameData.GetMapGenerations(mapName);
            return GetMapGenerationDisplayName(generations, displayType);
        }
        
        [NotNull]
        public static string GetMapGenerationDisplayName([NotNull] in List<int> generations, GenerationDisplayType displayType = GenerationDisplayType.FullPrefix)
        {
            if (generations == null) throw new ArgumentNullException(nameof(generations));
            if (generations.Count == 0) throw new ArgumentException("Value cannot be an empty collection.", nameof(generations));

            // Maps show their first generation, whereas helicopters show their last.
            return GetGenerationDisplayName(generations[0], displayType);
        }
        
        
        [NotNull]
        public static string GetGenerationDisplayName(in int generation, GenerationDisplayType displayType = GenerationDisplayType.FullPrefix)
        {
            // Generations outside 1 to 4 show the literal "N/A", which is not localized.
            string genName = "N/A";
            switch (generation)
            {
                case 1:
                    genName = Localization.Get("Generation.1");
                    break;
                case 2:
                    genName = Localization.Get("Generation.2");
                    break;
                case 3:
                    genName = Localization.Get("Generation.3");
                    break;
                case 4:
                    genName = Localization.Get("Generation.4");
                    break;
                default:
                    genName = "N/A";
                    break;
            }

            switch (displayType)
            {
                case GenerationDisplayType.NoPrefix:
                    return genName;
                
                case GenerationDisplayType.FullPrefix:
                    // Only the prefix format is upper-cased. genName keeps its localized casing
                    // and is substituted into the format's {0}.
                    return string.Format(Localization.Get("Lobby.Msc.Generation").ToUpper(), genName);
                
                case GenerationDisplayType.ShortPrefix:
                    return string.Format(Localization.Get("Lobby.Msc.Generation.Short").ToUpper(), genName);
                
                default:
                    throw new ArgumentOutOfRangeException(nameof(displayType), displayType, null);
            }
        }
    }
}

/*
 * Enums for terrain settings: colour channel, fog type, and the sections of the settings and
 * texture menus, each numbered from 0 in listed order. RTPFogType.None comes last with value 3,
 * not 0.
 */
using UnityEngine;

public enum RTPColorChannels {
R,
G,
B,
A
}

public enum RTPFogType {
Exponential,
Exp2,
Linear,
None
}

public enum ReliefTerrainSettingsItems {
MainSettings,
UVblend,
GlobalColor,
GlobalNormal,
Superdetail,
POMSettings,
VerticalTex,
Snow,
Water,
Glitter
}

public enum ReliefTerrainControlTexturesItems {
Compose,
Acquire,
Controlmaps
}

public enum ReliefTerrainDerivedTexturesItems {
Atlasing,
Heightmaps,
Bumpmaps,
Globalnormal
}

public enum ReliefTerrainMenuItems {
Details,
Control,
CombinedTextures,
GeneralSettings
}

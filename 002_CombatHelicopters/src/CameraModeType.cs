/*
 * Lists the three camera modes: Default, HUD and ATGM views.
 */
using Beebyte.Obfuscator;

[SkipRename]
internal enum CameraModeType
{
    Default,
    HUD,
    ATGM
}

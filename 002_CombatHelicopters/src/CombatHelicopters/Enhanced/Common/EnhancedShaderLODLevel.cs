/*
 * Shader LOD values named by shader kind, from VertexLit at 100 to ParallaxSpecular at 600.
 */
namespace CombatHelicopters.Enhanced.Common
{
    public enum EnhancedShaderLODLevel
    {
        VertexLit = 100,
        DecalReflective = 150,
        Diffuse = 200,
        DiffuseDetail = 250,
        Bumped = 300,
        BumpedSpecular = 400,
        Parallax = 500,
        ParallaxSpecular = 600
    }
}

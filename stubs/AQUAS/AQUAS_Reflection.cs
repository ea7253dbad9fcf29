// Stand-in for the AQUAS water asset's reflection component (global namespace, as the callers name it): settings are held; nothing is drawn.
using UnityEngine;

public class AQUAS_Reflection : MonoBehaviour
{
    public int m_TextureSize = 256;
    public Camera cam;
}

/*
 * Opens the inspector-assigned buttonLink through Application.OpenURL when invoked.
 */
using UnityEngine;

public class SocialButtonScript : MonoBehaviour
{
    public string buttonLink;
    public void OpenLinkURL()
    {
        Application.OpenURL(buttonLink);
    }
}

/*
 * Forces the sibling Light's culling mask to the configured layers. Update polls until the mask
 * differs, writes it once and then removes this component. The Light reference is fetched again
 * after every scene load.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LightSetter : MonoBehaviour
{
    [SerializeField]
    private LayerMask cullingMask;

    private Light mainLight;

    void Start()
    {
        mainLight = GetComponent<Light>();
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    void OnDestroy()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    void OnSceneLoaded(Scene scene, LoadSceneMode loadMode)
    {
        mainLight = GetComponent<Light>();
    }

    void Update()
    {
        if (mainLight && mainLight.cullingMask != cullingMask)
        {
            mainLight.cullingMask = cullingMask;
            Destroy(this);
        }
    }
}

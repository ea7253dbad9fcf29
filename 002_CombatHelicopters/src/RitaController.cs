using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Для работы контроллера, типа аудиосорс на объекте быть должен без вопросов
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class RitaController : MonoBehaviour
{
    private AudioSource pinger;
    
    // Start is called before the first frame update
    void Start()
    {
        pinger = GetComponent<AudioSource>();
    }

    public void OnMissileLocked()
    {
        // Both events share one tone, and a tone already playing is not restarted, so repeated
        // events do not stutter.
        if (pinger != null && !pinger.isPlaying)
        {
            pinger.Play();
        }
    }

    public void OnMissileApproaching()
    {
        if (pinger != null && !pinger.isPlaying)
        {
            pinger.Play();
        }
    }

    // Подписываем контроллер на события приближающихся и засвеченных соединением ракет
    protected void OnEnable()
    {
        // The handlers are static events, so OnDisable must remove them or a disabled object keeps
        // receiving calls.
        PhotonLocalHelicopter.OnMissileLocked += OnMissileLocked;
        PhotonLocalHelicopter.OnMissileApproaching += OnMissileApproaching;
    }

    // Отписываемся
    protected void OnDisable()
    {
        PhotonLocalHelicopter.OnMissileLocked -= OnMissileLocked;
        PhotonLocalHelicopter.OnMissileApproaching -= OnMissileApproaching;
    }
}

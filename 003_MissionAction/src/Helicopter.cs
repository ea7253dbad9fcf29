/*
 * Holds the scene references and tuning numbers of one helicopter model and switches its visual
 * state. The rotor methods swap which of two object sets is visible: a standing set or a spinning
 * set. The aim methods show or hide the sight grid. The movement values are grouped under text
 * hints into accelerations, decelerations, speed limits and angle limits.
 */
using UnityEngine;
using MovementEffects;

public class Helicopter : MonoBehaviour
{
    public GameObject body;
    /// <summary>
    /// The arrays come in pairs. rotorStop and rotorGo, and likewise the two tail arrays, are the
    /// standing and spinning versions of a rotor. After either rotor call, only one side of each
    /// pair is active.
    /// </summary>
    public GameObject[] rotorStop;
    public GameObject[] rotorGo;
    public GameObject[] tailRotorStop;
    public GameObject[] tailRotorGo;
    public GameObject[] rocketPod;
    public GameObject aim;	// прицельная сетка для локального вертолёта
    public float defaultTangage;

    public string horhint = "Горизонтальное движение";
    public float horizontalAcceleration = 10.0f;
    public float horizontalDecceleration = 15.0f;
    public float horizontalMaxSpeed = 50.0f;
    public float horizontalMaxAngle = 15.0f;

    public string strhint = "Стрейф вправо-влево";
    public float strafeAcceleration = 10.0f;
    public float strafeDecceleration = 20.0f;
    public float strafeMaxSpeed = 30.0f;
    public float strafeMaxAngle = 30.0f;

    public string hythint = "Макс угол крена при рыскании";
    public float horizontalYawTiltMaxAngle = 15.0f;

    public string hafhint = "Макс угол наклона по тангажу вверх/вниз";
    public float horizontalAngleForcedMax = 10.0f;

    public string verhint = "Вертикальное движение";
    public float verticalAcceleration = 5.0f;
    public float verticalDecceleration = 10.0f;
    public float verticalMaxSpeed = 20.0f;
    
    public string yawhint = "Рыскание по горизонтали";
    public float yawAcceleration = 45.0f;
    public float yawLimit = 60.0f;

    void Update()
    {
    }

    /// <summary>
    /// There is no null check here, so aim has to be assigned before either aim method is called.
    /// </summary>
    public void EnableAim()
    {
        aim.SetActive(true);
    }

    public void DisableAim()
    {
        aim.SetActive(false);
    }

    /// <summary>
    /// Hides the standing rotor objects before showing the spinning ones. The main arrays are
    /// walked unconditionally. The tail arrays are optional and skipped when null, so a model
    /// without a tail rotor can leave them unassigned.
    /// </summary>
    public void EnableRotor()
    {
        foreach (GameObject go in rotorStop)
        {
            go.SetActive(false);
        }

        if (tailRotorStop != null)
        {
            foreach (GameObject go in tailRotorStop)
            {
                go.SetActive(false);
            }
        }

        foreach (GameObject go in rotorGo)
        {
            go.SetActive(true);
        }

        if (tailRotorGo != null)
        {
            foreach (GameObject go in tailRotorGo)
            {
                go.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Mirror of EnableRotor: the standing objects are turned on and the spinning objects off, with
    /// the same null handling for the tail arrays.
    /// </summary>
    public void DisableRotor()
    {
        foreach (GameObject go in rotorStop)
        {
            go.SetActive(true);
        }

        if (tailRotorStop != null)
        {
            foreach (GameObject go in tailRotorStop)
            {
                go.SetActive(true);
            }
        }

        foreach (GameObject go in rotorGo)
        {
            go.SetActive(false);
        }

        if (tailRotorGo != null)
        {
            foreach (GameObject go in tailRotorGo)
            {
                go.SetActive(false);
            }
        }
    }

}

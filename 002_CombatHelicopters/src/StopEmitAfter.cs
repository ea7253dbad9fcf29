/*
 * Turns off the ParticleSystem's emission timeout seconds after Start and destroys the object
 * destroyAfter seconds after that, so particles already emitted live until then.
 */
using Beebyte.Obfuscator;
using UnityEngine;

[Skip]
public class StopEmitAfter : MonoBehaviour
{
    public float timeout = 45f;
    public float destroyAfter = 10f;

    private float timeToStop;
    private float timeToDestroy;

    private void Start()
    {
        timeToStop = Time.time + timeout;
        // With the defaults, emission stops 45 s after Start and the object is destroyed at 55 s.
        timeToDestroy = Time.time + timeout + destroyAfter;
    }

    private void LateUpdate()
    {
        if (Time.time > timeToStop)
        {
            if (GetComponent<ParticleSystem>() != null)
            {
                ParticleSystem.EmissionModule em = GetComponent<ParticleSystem>().emission;
                em.enabled = false;
            }
        }

        if (Time.time > timeToDestroy)
        {
            Destroy(gameObject);
        }
    }
}

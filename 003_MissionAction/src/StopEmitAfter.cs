/*
 * Stops a legacy ParticleEmitter from emitting timeout seconds after Start and destroys the
 * GameObject destroyAfter seconds after that.
 */
using Beebyte.Obfuscator;
using UnityEngine;


[Skip]
public class StopEmitAfter : MonoBehaviour
{
    public float timeout = 45.0f;
    public float destroyAfter = 10.0f;

    private float timeToStop;
    private float timeToDestroy;



    private void Start()
    {
        timeToStop = Time.time + timeout;
        // With the defaults, emission stops 45 seconds after Start and the object is destroyed at
        // 55 seconds.
        timeToDestroy = Time.time + timeout + destroyAfter;
    }

    private void LateUpdate()
    {
        // The emitter is looked up every frame; without one, only the destruction takes place.
        if (Time.time > timeToStop && GetComponent<ParticleEmitter>() != null)
        {
            GetComponent<ParticleEmitter>().emit = false;
        }

        if (Time.time > timeToDestroy)
        {
            Destroy(gameObject);
        }
    }
}

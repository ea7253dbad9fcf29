/*
 * Manages a helicopter's flare countermeasures. It fires salvos from a set of particle emitters,
 * keeps a flare count and refills it on the pad or automatically in the air. Awake sizes the stock
 * from the number of active emitters. DeployIRCM starts a PerformDrop coroutine that emits flares
 * one after another and subtracts them from the count. When a salvo leaves the count at exactly
 * zero, AutoRefill restores the full stock after a timed wait. IsEmitting and IsRefillingInAir
 * gate both CanDrop and RefillWeapons.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DropIRCM : MonoBehaviour {
    [Tooltip("Количество выбрасываемых ловушек за запуск")]
    [SerializeField]
    private int DropAmount = 5;
    [Tooltip("Время между ловушками в одном запуске")]
    [SerializeField]
    private float EmitPause = 0.15f;
    [Tooltip("Время между запусками")]
    [SerializeField]
    private float DropPause;

    [Tooltip("Максимальное число запусков")]
    [SerializeField]
    private int MaxDropsAmount = 15;
    [Tooltip("Время перезарядки одного выпуска в воздухе")]
    [SerializeField]
    private float OneChargeAirRefillTime = 2f;

    [SerializeField]
    private List<ParticleSystem> emitters;

    public List<Vector3> LocalDropDirections = new List<Vector3>();

    public int CurrentAmount { get; private set; }
    public int AmountPerDrop { get; private set; }

    public int MaxAmount { get; private set; }

    public bool IsRefillingInAir { get; private set; }
    public float AirRefillProgress { get; private set; }

    public bool IsEmitting { get; private set; }

    /// <summary>
    /// A drop needs a whole salvo in stock and no salvo or air refill in progress.
    /// </summary>
    public bool CanDrop
    {
        get { return !IsEmitting && CurrentAmount >= AmountPerDrop && !IsRefillingInAir; }
    }

    private void Awake()
    {
        LocalDropDirections.Clear();

        // The loop walks backward so that RemoveAt does not shift emitters that are still to be
        // visited.
        for (int i = emitters.Count-1; i >=0; i--)
        {
            var emitter = emitters[i];
            if (!emitter.gameObject.activeSelf)
            {
                emitters.RemoveAt(i);
                Debug.LogWarning("There is disabled emitter in helicopter");
            }
            else
            {
                emitter.enableEmission = false;
            }

            LocalDropDirections.Add(transform.InverseTransformDirection(emitter.transform.forward));

            PaintExplosionRecursively(emitter.transform);
        }
        // For example, 2 emitters and 5 flares per emitter give a salvo of 10 and a stock of 15 ×
        // 10 = 150.
        AmountPerDrop = emitters.Count*DropAmount;
        MaxAmount = MaxDropsAmount* AmountPerDrop;

        IsRefillingInAir = false;
        AirRefillProgress = 0f;

        CurrentAmount = MaxAmount;


        if (GetComponent<AudioSource>() != null)
        {
            GetComponent<AudioSource>().loop = false;
        }

        // Each remaining emitter gets a FlareWaterHit component.
        foreach (var emitter in emitters)
        {
            emitter.gameObject.AddComponent<FlareWaterHit>();
        }
    }

    private void PaintExplosionRecursively(Transform tr)
    {
        ParticleSystem ps = tr.GetComponent<ParticleSystem>();
        if (ps != null)
        {
            PaintMaterials(ps.GetComponent<Renderer>());
        }
        else
        {
            ParticleRenderer pr = tr.GetComponent<ParticleRenderer>();
            if (pr != null)
            {
                PaintMaterials(pr);
            }
        }

        foreach (Transform tre in tr)
        {
            PaintExplosionRecursively(tre);
        }
    }

    private void PaintMaterials(Renderer render)
    {
        GunLoader.ChangeToNightMaterial(render);
    }

    /// <summary>
    /// Offers this component to any ancestor that handles RegisterIRCM. With no receiver, nothing
    /// happens.
    /// </summary>
    public void ModelBehaviourStartedWithOwner(GameObject own)
    {
        SendMessageUpwards("RegisterIRCM", this, SendMessageOptions.DontRequireReceiver);
    }

    public void RefillWeaponsType(int refillType)
    {
        // Full and partial refills currently take the same path, and any other type does nothing.
        if(refillType == LandingBayController.REFILL_FULL)
        {
            RefillWeapons();
        }else if (refillType == LandingBayController.REFILL_PARTIAL)
        {
            RefillWeapons();
        }
    }

    /// <summary>
    /// Ignored during an air refill. Assume a salvo of 10 and a maximum of 150. When idle, 135
    /// becomes min(155, 150) = 150. While a salvo is being emitted, 145 becomes 155, because that
    /// stays below 160; the flares still to be emitted then bring the count down.
    /// </summary>
    public void RefillWeapons()
    {
        if (!IsRefillingInAir)
        {
            if (IsEmitting)
            {
                int wantedAmount = CurrentAmount + AmountPerDrop;
                if (wantedAmount < MaxAmount + AmountPerDrop)
                {
                    CurrentAmount = wantedAmount;
                }
            }
            else
            {
                CurrentAmount = Mathf.Min(CurrentAmount + 2 * AmountPerDrop, MaxAmount);
            }
        }
    }

    private void StartAutoRefill()
    {
        if (!IsRefillingInAir)
        {
            StartCoroutine(AutoRefill());
        }
    }

    /// <summary>
    /// Recomputes salvo size and maximum from the new per-emitter count, then fills the stock
    /// completely.
    /// </summary>
    public void ResetDropAmount(int to)
    {
        this.DropAmount = to;
        AmountPerDrop = emitters.Count * DropAmount;
        MaxAmount = MaxDropsAmount * AmountPerDrop;
        CurrentAmount = MaxAmount;
    }

    /// <summary>
    /// Sets both values directly, without clamping, and leaves AmountPerDrop unchanged.
    /// </summary>
    public void SetCurrentAndMax(int cur, int m)
    {
        this.MaxAmount = m;
        this.CurrentAmount = cur;
    }

    /// <summary>
    /// Takes OneChargeAirRefillTime × MaxDropsAmount seconds, for example 2 × 15 = 30.
    /// AirRefillProgress runs from 0 to 1, and CanDrop stays false throughout.
    /// </summary>
    private IEnumerator AutoRefill()
    {
        IsRefillingInAir = true;
        AirRefillProgress = 0f;

        float time = 0f;
        float totalTime = OneChargeAirRefillTime * MaxDropsAmount;

        while(time < totalTime)
        {
            time += Time.deltaTime;
            AirRefillProgress = time / totalTime;
            yield return null;
        }

        CurrentAmount = MaxAmount;
        IsRefillingInAir = false;
        AirRefillProgress = 0f;
    }


    /// <summary>
    /// Passing true skips every CanDrop condition, including the emitting and refilling checks.
    /// </summary>
    public bool DeployIRCM(bool dontCheckAmount = false)
    {
        if (dontCheckAmount || CanDrop)
        {
            StartCoroutine(PerformDrop());
            return true;
        }

        return false;
    }

    /// <summary>
    /// Emits DropAmount times, EmitPause apart, then waits DropPause before clearing IsEmitting.
    /// The whole salvo therefore blocks further drops.
    /// </summary>
    private IEnumerator PerformDrop()
    {
        IsEmitting = true;

        WaitForSeconds dropPause = new WaitForSeconds(EmitPause);
        for (int i = 0; i < DropAmount; i++)
        {
            EmitOneIRCM();
            yield return dropPause;
        }

        yield return new WaitForSeconds(DropPause);

        IsEmitting = false;

        // Air refill starts only when the count lands exactly on zero.
        if (CurrentAmount == 0)
        {
            StartAutoRefill();
        }
    }

    /// <summary>
    /// Fires one flare from each emitter and removes that many from the count. A full salvo thus
    /// removes emitters × DropAmount.
    /// </summary>
    private void EmitOneIRCM()
    {
        if (GetComponent<AudioSource>() != null)
        {
            GetComponent<AudioSource>().Play();
        }

        for (int i = 0, emittersCount = emitters.Count; i < emittersCount; i++)
        {
            emitters[i].Emit(1);
        }

        CurrentAmount -= emitters.Count;
    }
}

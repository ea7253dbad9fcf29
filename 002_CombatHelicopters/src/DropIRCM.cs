/*
 * Manages a helicopter's stock of decoys and how they are released. Awake collects the active
 * emitters, works out how many decoys one drop and a full load hold, and fills the stock.
 * DeployIRCM starts the PerformDrop coroutine, which calls EmitOneIRCM DropAmount times; each call
 * fires one particle from every emitter and subtracts from CurrentAmount. When a drop empties the
 * stock, AutoRefill refills it in flight over a fixed time, and while that runs CanDrop is false
 * and RefillWeapons does nothing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class DropIRCM : MonoBehaviour
{
    [Tooltip("Количество выбрасываемых ловушек за запуск")]
    [SerializeField] private int DropAmount = 5;
    
    [Tooltip("Время между ловушками в одном запуске")]
    [SerializeField] private float EmitPause = 0.15f;
    
    [Tooltip("Время между запусками")]
    [SerializeField] private float DropPause = 0.15f;

    [Tooltip("Максимальное число запусков")]
    [SerializeField] private int MaxDropsAmount = 15;
    
    [Tooltip("Время перезарядки одного выпуска в воздухе")]
    [SerializeField] private float OneChargeAirRefillTime = 2;

    [SerializeField] private List<ParticleSystem> emitters;
    
    public List<Vector3> LocalDropDirections = new List<Vector3>();
    public int CurrentAmount { get; private set; } 
    public int AmountPerDrop { get; private set; }
    public int MaxAmount { get; private set; }
    public bool IsRefillingInAir { get; private set; }
    public float AirRefillProgress { get; private set; }
    public bool IsEmitting { get; private set; } = false;

    /// <summary>
    /// Example: with 2 emitters and DropAmount 5, a drop needs at least 10 in stock. No drop starts
    /// while one is running or while the in-air refill is under way.
    /// </summary>
    public bool CanDrop => (!IsEmitting && CurrentAmount >= AmountPerDrop && !IsRefillingInAir);
    
    private void Awake()
    {
        LocalDropDirections.Clear();
        // Walks backwards so RemoveAt does not shift entries that are still to be visited. Because
        // of this, LocalDropDirections is filled in reverse list order.
        for (int i = emitters.Count - 1; i >= 0; i --)
        {
            var emitter = emitters[i];
            if (!emitter.gameObject.activeSelf)
            {
                emitters.RemoveAt(i);
                Debug.LogWarning("There is disabled emitter in helicopter");
            }
            else
            {
                // With emission off, the system emits nothing by itself, so particles come only
                // from the Emit calls in EmitOneIRCM.
                emitter.enableEmission = false;
            }

            // Stores the emitter's forward axis in this object's local space, so the direction
            // stays valid as the helicopter turns.
            LocalDropDirections.Add(transform.InverseTransformDirection(emitter.transform.forward));
            
            PaintExplosionRecursively(emitter.transform);
        }

        // Example: 2 emitters with DropAmount 5 give 10 per drop, and with MaxDropsAmount 15 the
        // full stock is 150. These counts use the list after removal.
        AmountPerDrop = emitters.Count * DropAmount;
        MaxAmount = MaxDropsAmount * AmountPerDrop;

        IsRefillingInAir = false;
        AirRefillProgress = 0;
        CurrentAmount = MaxAmount;

        // Looping is turned off so that each Play in EmitOneIRCM sounds once.
        if (GetComponent<AudioSource>() != null)
        {
            GetComponent<AudioSource>().loop = false;
        }

        // Runs after removal, so only the emitters still in the list get a FlareWaterHit
        // component.
        foreach (var emitter in emitters)
        {
            emitter.gameObject.AddComponent<FlareWaterHit>();
        }
    }

    /// <summary>
    /// Walks the whole hierarchy under tr, depth first, and passes each particle renderer it finds
    /// to GunLoader.ChangeToNightMaterial.
    /// </summary>
    private void PaintExplosionRecursively(Transform tr)
    {
        ParticleSystem explosion = tr.GetComponent<ParticleSystem>();
        
        if(explosion != null) PaintMaterials(explosion.GetComponent<Renderer>());
        else
        {
            ParticleSystemRenderer partRend = tr.GetComponent<ParticleSystemRenderer>();
            if (partRend != null) PaintMaterials(partRend);
        }

        foreach (Transform trChild in tr)
        {
            PaintExplosionRecursively(trChild);
        }
    }
    
    private void PaintMaterials(Renderer render)
    {
        GunLoader.ChangeToNightMaterial(in render);
    }

    /// <summary>
    /// Announces this component to this object and its parents through RegisterIRCM, with no error
    /// if nothing receives it.
    /// </summary>
    public void ModelBehaviourStartedWithOwner(GameObject own)
    {
        SendMessageUpwards("RegisterIRCM", this, SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// Both listed resupply types do the same refill, and any other value is ignored.
    /// </summary>
    public void RefillWeaponsType(int refillType)
    {
        switch (refillType)
        {
            case (int) AmmoResuplyType.RESUPLY_SUPPLY_MORTARS:
                RefillWeapons();
                break;
            case (int) AmmoResuplyType.RESUPLY_HELI:
                RefillWeapons();
                break;
        }
    }
    
    /// <summary>
    /// Makes no change while the in-air refill runs, because that coroutine sets the stock to
    /// MaxAmount when it ends.
    /// </summary>
    public void RefillWeapons()
    {
        if (IsRefillingInAir)
            return;

        // During a drop, adds one drop's worth whenever the stock is below MaxAmount. The stock
        // can therefore exceed MaxAmount by less than one drop while the running drop keeps
        // subtracting.
        if (IsEmitting)
        {
            int max = CurrentAmount + AmountPerDrop;
            if (max < MaxAmount + AmountPerDrop)
            {
                CurrentAmount = max;
            }
            return;
        }

        // Otherwise adds two drops' worth, capped at MaxAmount: 140 of 150 at 10 per drop becomes
        // 150.
        CurrentAmount = Mathf.Min(CurrentAmount + 2 * AmountPerDrop, MaxAmount);
    }

    private void StartAutoRefill()
    {
        if (!IsRefillingInAir)
            StartCoroutine(AutoRefill());
    }

    /// <summary>
    /// Recomputes both derived counts from the new DropAmount, then fills the stock to the new
    /// maximum.
    /// </summary>
    public void ResetDropAmount(int to)
    {
        DropAmount = to;
        AmountPerDrop = emitters.Count * DropAmount;
        MaxAmount = MaxDropsAmount * AmountPerDrop;
        CurrentAmount = MaxAmount;
    }
    
    /// <summary>
    /// Sets the counts directly. AmountPerDrop is unchanged, so CanDrop still compares against the
    /// old per-drop size.
    /// </summary>
    public void SetCurrentAndMax(int cur, int m)
    {
        MaxAmount = m;
        CurrentAmount = cur;
    }
    
    private IEnumerator AutoRefill()
    {
        IsRefillingInAir = true;
        AirRefillProgress = 0;
        float time = 0;
        // Example: with a 2 s refill per drop and MaxDropsAmount 15, the full refill takes 30 s,
        // and AirRefillProgress rises from 0 toward 1 each frame.
        float totalTime = OneChargeAirRefillTime * MaxDropsAmount;
        while (time < totalTime)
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
    /// Passing true skips the whole CanDrop test, including the emitting and refilling checks, and
    /// the method then always returns true.
    /// </summary>
    public bool DeployIRCM(bool dontCheckAmount = false)
    {
        if (!dontCheckAmount && !CanDrop) return false;
        
        StartCoroutine(PerformDrop());
        return true;
    }
    
    private IEnumerator PerformDrop()
    {
        IsEmitting = true;
        // One WaitForSeconds instance is reused for every step of this drop.
        WaitForSeconds delay = new WaitForSeconds(EmitPause);

        for (int i = 0; i < DropAmount; i++)
        {
            EmitOneIRCM();
            yield return delay;
        }

        yield return new WaitForSeconds(DropPause);
        IsEmitting = false;
        // Only an exact zero starts the in-air refill. For example, 150 in stock at 10 per drop
        // reaches zero after the fifteenth drop.
        if (CurrentAmount == 0)
        {
            StartAutoRefill();
        }
    }
    
    private void EmitOneIRCM()
    {
        if(GetComponent<AudioSource>() != null)
            GetComponent<AudioSource>().Play();

        int count = emitters.Count;
        for (int i = 0; i < count; i++)
        {
            emitters[i].Emit(1);
        }

        // Subtracts one per emitter, so DropAmount steps take exactly AmountPerDrop from the
        // stock.
        CurrentAmount -= emitters.Count;
    }
}

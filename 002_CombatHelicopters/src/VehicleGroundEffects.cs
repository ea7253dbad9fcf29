/*
 * Switches ground effects, such as dust, under a vehicle according to the surface it stands on.
 * While effects are enabled, Update periodically casts a ray downward and picks the first
 * configured effect whose layer mask matches the hit surface, or the default effect otherwise.
 * Only one effect emits at a time, and effects are turned on and off by toggling particle emission
 * rather than deactivating objects.
 */
using Beebyte.Obfuscator;
using System.Collections.Generic;
using UnityEngine;

[Skip]
public class VehicleGroundEffects : MonoBehaviour
{
    public bool EffectsEnabled { get; private set; }

    [Space(10)]
    [Header("Эффект, если вдруг ничего не обнаружили, может быть пустым")]
    [SerializeField] private EffectType DefaultEffect;

    [Header("Эффекты в зависимости от типа поверхности")]
    [SerializeField] private List<EffectType> SpecialEffects;

    [SerializeField]
    private float TypeCheckPeriod = 0.5f;

    [SerializeField]
    private bool RandomizeInitialTime = true;

    [SerializeField]
    private float CheckHeight = 2f;
    [SerializeField]
    private float CheckDistance = 4f;
    /// <summary>
    /// Union of all effect layers, filled in Awake, so the ray only hits surfaces that some effect
    /// cares about.
    /// </summary>
    private LayerMask CheckingLayers = 0;

    private EffectType CurrentEffect;

    private float NextCheckTime;

    private void Awake()
    {
        // Each effect is initialized here, which activates its root and forces emission off before
        // any check runs.
        foreach(var effectType in SpecialEffects)
        {
            CheckingLayers |= effectType.Layer;
            effectType.Init();
        }
        CheckingLayers |= DefaultEffect.Layer;
        DefaultEffect.Init();
    }

    private void OnEnable()
    {
        // A random offset within one period spreads the checks of many vehicles over different
        // frames.
        if (RandomizeInitialTime) NextCheckTime = Time.time + UnityEngine.Random.Range(0, TypeCheckPeriod);
    }

    private void OnDisable()
    {
        // Stops emission when the component is disabled; the enabled flag itself is left
        // unchanged.
        EnableEffect(null);
    }

    void Update()
    {
        if (EffectsEnabled && Time.time >= NextCheckTime)
        {
            NextCheckTime = Time.time + TypeCheckPeriod;
            CheckType();
        }
    }

    public void SetEffectsEnabled(bool isEnabled)
    {
        EffectsEnabled = isEnabled;
        // Re-evaluates at once so the change shows without waiting for the timer.
        CheckType();
    }

    private void CheckType()
    {
        EffectType group = null;
        if (EffectsEnabled)
        {
            group = DefaultEffect;
            // The ray starts CheckHeight above the pivot and runs CheckDistance down, so with
            // defaults 2 and 4 it finds ground up to 2 units below the pivot.
            if (Physics.Raycast(transform.position + new Vector3(0f, CheckHeight, 0f), new Vector3(0f, -1f, 0f), out RaycastHit hit, CheckDistance, CheckingLayers))
            {
                int layermask = 1 << hit.transform.gameObject.layer;
                // List order decides priority when a layer appears in more than one effect.
                foreach (EffectType specialGroup in SpecialEffects)
                {
                    if ((specialGroup.Layer.value & layermask) > 0)
                    {
                        group = specialGroup;
                        break;
                    }
                }
            }
        }
        EnableEffect(group);
    }

    private void EnableEffect(EffectType effect)
    {
        // Only a change of effect touches particle systems; with effects disabled, group is null
        // and everything is switched off.
        if (CurrentEffect != effect)
        {
            if (CurrentEffect != null) CurrentEffect.SetActive(false);
            if (effect != null)	effect.SetActive(true);
            CurrentEffect = effect;
        }
    }

    [System.Serializable]
    private class EffectType
    {
        public GameObject EffectRoot;
        public LayerMask Layer = 0;

        private ParticleSystem[] ParticleSystems;
        private bool HasEffects;
        private bool EffectsActive;

        /// <summary>
        /// The root stays active from here on; visibility is driven only by emission, so particles
        /// already emitted fade out naturally. A missing root leaves HasEffects false and SetActive
        /// does nothing.
        /// </summary>
        public void Init()
        {
            if (EffectRoot)
            {
                EffectRoot.SetActive(true);
                Transform effectTransform = EffectRoot.transform;
                ParticleSystems = effectTransform.GetComponentsInChildren<ParticleSystem>();
                HasEffects = ParticleSystems.Length > 0;
            }
            SetActive(false, true);
        }

        /// <summary>
        /// force makes the first call write emission even though EffectsActive already matches.
        /// </summary>
        public void SetActive(bool active, bool force=false)
        {
            if (HasEffects && ((active != EffectsActive) || force))
            {
                foreach (var particleSystem in ParticleSystems)
                {
                    var emission = particleSystem.emission;
                    emission.enabled = active;
                }
                EffectsActive = active;
            }
        }
    }
}

/*
 * Shows a blinking warning banner for heavy damage, critical modules and incoming ATGMs. Warnings
 * are queued in warningsBacklog. Update starts the ShowWarning coroutine for the oldest one only
 * while no other is running, so warnings play in order and never overlap. Damage warnings come
 * from HitDetector.OnTakeDamage, which records each hit as a fraction of max health and queues a
 * warning when health is low and recent damage adds up to enough. Module and ATGM warnings are
 * queued directly by their public methods.
 */
using UnityEngine;
using Rewired;
using System.Collections.Generic;
using Tuple = global::Tuple<float, float>;
using UnityEngine.UI;

public class CriticalDamageHUD : ModernBehaviour 
{
	[SerializeField] private GameObject WarningObject = null;
    [SerializeField] private Text WarningText = null;

    /// <summary>
    /// Set by the coroutine for its whole run and read by Update, keeping one warning on screen at
    /// a time.
    /// </summary>
    private bool showCoroutineRunning = false;
    private class WarningToShow
    {
        public bool damage;
        public HelicopterModule.HelicopterModuleType moduleType;
        public bool atgm;
        /// <summary>
        /// Number of show-and-hide cycles for this warning. An atgmDirection of -1 means no clock
        /// direction is appended to the text.
        /// </summary>
        public int timesToShow = 1;
        public int atgmDirection = -1;
    }

    public float ShowTime = 0.7f;
    public float WaitTime = 0.3f;

    public float DelayTime = 10.0f;

    [Range(0.0f, 1.0f)]
    public float HealthThreshold = 0.3f;

    [Range(0.0f, 1.0f)]
    public float DamageThreshold = 0.05f;

    /// <summary>
    /// Pairs of hit time and damage as a fraction of max health. They are appended in time order,
    /// so RemoveOldDamages can trim from the front.
    /// </summary>
    private List<Tuple> TimesAndDamages = new List<Tuple>();

    private List<WarningToShow> warningsBacklog = new List<WarningToShow>();
    
	public void Init() 
	{
        warningsBacklog.Clear();
        showCoroutineRunning = false;
		
		HideWarning();
		
	}

    public void OnTakeDamage(float damage, float newHealth, float maxHealth)
    {
        // Example: 60 damage on 1000 max health with 250 left records 0.06. Since 0.25 is below
        // the 0.3 threshold, a damage warning is queued if the last DelayTime seconds sum to at
        // least 0.05.
        TimesAndDamages.Add(new Tuple(Time.time, damage / maxHealth));

        if ( newHealth / maxHealth < HealthThreshold)
        {
            float damages = CountDamages();
            if ( DamageThreshold <= damages)
            {
                WarningToShow w = new WarningToShow();
                w.timesToShow = 3;
                w.damage = true;

                // After the history is cleared, the next damage warning needs a fresh
                // DamageThreshold worth of hits.
                TimesAndDamages.Clear();

                warningsBacklog.Add(w);
            }
        }
    }

    public void ShowCriticalModuleWarning(HelicopterModule.HelicopterModuleType mt)
    {

        WarningToShow w = new WarningToShow();
        w.timesToShow = 2;
        w.damage = false;
        w.moduleType = mt;

        warningsBacklog.Add(w);
    }

    public void ShowATGMWarning(int oclock, bool playDirection)
    {
        WarningToShow w = new WarningToShow();
        w.timesToShow = 1;
        w.damage = false;
        w.atgm = true;
        if (playDirection)
        {
            w.atgmDirection = oclock;
        }
        warningsBacklog.Add(w);

        Debug.Log("Adding atgm warning to backlog, total = " + warningsBacklog.Count);

    }

    protected void Awake()
    {
       Init();
       HitDetector.OnTakeDamage += OnTakeDamage;
    }

     void Update()
     {


         // StartCoroutine runs ShowWarning up to its first yield at once, so the flag is already
         // set by the next Update and no second warning starts.
         if ( !showCoroutineRunning && warningsBacklog.Count >0 )
         {
             WarningToShow w = warningsBacklog[0];
             warningsBacklog.RemoveAt(0);
             StartCoroutine(ShowWarning(w));
         }

     }

    protected void OnDestroy()
    {
        HitDetector.OnTakeDamage -= OnTakeDamage;
    }

    private void RemoveOldDamages()
    {
        // Drops entries older than DelayTime seconds. Because entries are in time order, the scan
        // stops at the first recent one and removes the whole old prefix in one call.
        float delayTimeStamp = Time.time - DelayTime;

        const int ZERO = 0;
        int i = ZERO;
        var count = TimesAndDamages.Count;

        while (i < count && TimesAndDamages[i].First < delayTimeStamp)
            ++i;

        if (ZERO < i)
            TimesAndDamages.RemoveRange(ZERO, i);
    }

    private float CountDamages()
    {
        // Sums only the hits inside the last DelayTime seconds, after the trim.
        RemoveOldDamages();

        float damages = 0;

        const int ZERO = 0;
        int i = ZERO;
        var count = TimesAndDamages.Count;

        while (i < count)
        {
            damages += TimesAndDamages[i].Second;
            ++i;
        }

        return damages;
    }

   

	private System.Collections.IEnumerator ShowWarning(WarningToShow warning) {
        showCoroutineRunning = true;
        // Waits one frame before the first cycle.
        yield return null;

        for (int i = 0; i < warning.timesToShow; i++)
        {
            if (warning.atgm)
            {
                WarningText.text = Localization.Get("Combat.Warning.ATGM") + (warning.atgmDirection != -1 ? " " + Localization.Get("Combat.Warning.Oclock."+warning.atgmDirection) : string.Empty);
            }
            else
            {
                // Module warnings use a tag built from the enum name: 'Combat.Warning.' plus
                // moduleType.
                WarningText.text = warning.damage ? Localization.Get("Combat.Warning.CriticalDamage") : Localization.Get("Combat.Warning." + warning.moduleType.ToString());
            } 
            ShowWarning();
            // One cycle is ShowTime visible, doubled for ATGM warnings, then WaitTime hidden. With
            // the defaults, a damage warning runs 3 × (0.7 + 0.3) = 3 seconds.
            yield return new WaitForSeconds((warning.atgm ? 2f : 1f)* ShowTime);
            HideWarning();
            yield return new WaitForSeconds(WaitTime);
        }

        showCoroutineRunning = false;
	}

	private void ShowWarning() {
		WarningObject.SetActive (true);
	}

	private void HideWarning() {
		WarningObject.SetActive (false);
	}
}

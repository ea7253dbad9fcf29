/*
 * Holds the gun prefabs, the shared ricochet settings and the day/night material pairs, and
 * exposes them through the static Ref set in Start. The ricochet chance drops linearly from
 * bounceFlatChance at a 0-degree attack angle to zero at bounceZeroAngle, and is scaled by a
 * modifier picked from the hit surface's layer. Start rebuilds two static lookup tables from
 * NightMaterials. ChangeToNightMaterial then uses them to swap a renderer's material either way,
 * depending on Battlefield.IsNightMap.
 */
using UnityEngine;
using System.Collections.Generic;

public class GunLoader : MonoBehaviour {
		
	public GameObject[] gunPrefabs; 
	public static GunLoader Ref;

	[Header("Префаб рикошета для всех патронов")]
	public GameObject ricochetPrefab;

	[Tooltip("Шанс рикошета при угле атаке 0 градусов")]
	public float bounceFlatChance = 0.25f;
	[Tooltip("Угол атаки после которого шанс рикошета становится ноль")]
	public float bounceZeroAngle = 25f;
	
	[Tooltip("Модификатор рикошета от брони")]
	public float bounceArmorModifier = 1f;
	[Tooltip("Модификатор рикошета от земли")]
	public float bounceGroundModifier = 0.75f;
	[Tooltip("Модификатор рикошета от воды")]
	public float bounceWaterModifier = 1/10f;
	
	[System.Serializable]
	public class NightMaterialSubstitute {
		public Material dayMaterial;
		public Material nightMaterial;
	}
	
	public List<NightMaterialSubstitute> NightMaterials = new List<NightMaterialSubstitute>();
	
	private static Dictionary<Material, Material> NightSubstitutes = new Dictionary<Material, Material>();
	private static Dictionary<Material, Material> DayOriginals = new Dictionary<Material, Material>();
	
	void Start () {
		Ref = this;
		// The static tables outlive this component, so they are emptied before being refilled; a
		// repeated dayMaterial or nightMaterial in the list makes Add throw.
		NightSubstitutes.Clear();
		DayOriginals.Clear();
		NightMaterials.ForEach(nm => {
				NightSubstitutes.Add(nm.dayMaterial, nm.nightMaterial);
				DayOriginals.Add(nm.nightMaterial, nm.dayMaterial);
			});
	}

	public GameObject GetPrefab(string name) {
		// Returns the first prefab whose name matches exactly; a name that matches nothing is
		// logged and gives null.
		foreach(GameObject g in gunPrefabs) {
			if(g.name == name)
				return g;
		}
		Debug.Log("GunLoader no " + name + " in GunLoader!");
		return null;
	}
	
	//Возвращает префаб для добавки рикошета
	public static GameObject RicochetPrefab {
		get { return Ref.ricochetPrefab; }
	}
	
	//Проверка рикошета
	public static bool CalculateRicochetFromSurface(float attackAngle, int surfaceLayer) {

		// Before Start has set Ref, or when no ricochet prefab is assigned, no ricochet is ever
		// reported.
		if (Ref == null)
			return false;
		
		if (Ref.ricochetPrefab == null)
		{
			return false;
		}
		
		float surfaceModifier = 0f;
		//Если поверхность металлическая или непробиваемая стена, то считаем от брони
		if (Helper.MetallOrHardLayers.Contains (surfaceLayer))
			surfaceModifier = Ref.bounceArmorModifier;
		else if (surfaceLayer == 4) //Если вода, то от воды
			surfaceModifier = Ref.bounceWaterModifier; //Рикошет от воды крайне редкий
		else //Иначе считаем все остальное поверхностью земли
			surfaceModifier = Ref.bounceGroundModifier;

		// Example: angle 10, zero angle 25, flat chance 0.25 on ground (modifier 0.75) gives 0.75
		// * 0.25 * (1 - 0.4) = 0.1125.
		if (attackAngle > Ref.bounceZeroAngle)
			return false;
		
		var chanceToFlat = surfaceModifier * Ref.bounceFlatChance * (1f - attackAngle / Ref.bounceZeroAngle);

		if (chanceToFlat == 0)
			return false;
		// A roll at or below the chance counts as a ricochet.
		if (UnityEngine.Random.Range(0f, 1f) > chanceToFlat)
		{
			return false;
		}
		
		return true;
	}
	
	public static void ChangeToNightMaterial(Renderer render) {
		if(render == null || render.sharedMaterial == null) return;

		if(Battlefield.IsNightMap()) {
			// Lookups are keyed by sharedMaterial, so only renderers currently using exactly a
			// listed material change; all others are left as they are.
			if(NightSubstitutes.ContainsKey(render.sharedMaterial))
			{
				render.material = NightSubstitutes[render.sharedMaterial];
			}
		} else {
			if(DayOriginals.ContainsKey(render.sharedMaterial))
			{
				render.material = DayOriginals[render.sharedMaterial];
			}
		}
	}
}

using UnityEngine;
using Beebyte.Obfuscator;
/// <summary>
/// Empty marker component; only its presence on an object carries meaning.
/// </summary>
[Skip]
public class AmmoPlace : MonoBehaviour {
	

	
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}

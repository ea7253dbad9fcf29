using UnityEngine;

/// <summary>
/// Behaves as a marker only; its transform is what matters.
/// </summary>
[Beebyte.Obfuscator.Skip]
public class AmmoPlace : MonoBehaviour
{
    // Start is called before the first frame update
    
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}

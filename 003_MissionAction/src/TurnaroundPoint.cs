using UnityEngine;

#if !SKIP_OBFUSCATING
[Beebyte.Obfuscator.Skip]
#endif
public class TurnaroundPoint : MonoBehaviour
{
    void Start()
    {

    }

    void Update()
    {

    }
}

using UnityEngine;

#if !SKIP_OBFUSCATING
[Beebyte.Obfuscator.Skip]
#endif
public class Pathshoulder : MonoBehaviour
{
    public Color color = Color.green;

    void Start()
    {

    }

    void Update()
    {

    }

    void OnDrawGizmos()
    {
        Gizmos.color = color;

        Vector3 lastPosition = Vector3.zero;
        int counter = 1;

        foreach (Transform key in transform)
        {
            if (lastPosition != Vector3.zero)
                Gizmos.DrawLine(lastPosition, key.position);

            if (counter == 1)
                Gizmos.DrawWireSphere(key.position, 5);
            else if (counter == transform.childCount)
                Gizmos.DrawWireCube(key.position, new Vector3(5, 5, 5));
            else if (key.name.StartsWith("Anchor"))
            {
                Gizmos.DrawWireSphere(key.position, 5);
                Gizmos.DrawLine(transform.GetChild(transform.childCount - 1).position, key.position);
            }
            else
                Gizmos.DrawWireSphere(key.position, 2);

            lastPosition = key.position;
            counter++;
        }
    }
}

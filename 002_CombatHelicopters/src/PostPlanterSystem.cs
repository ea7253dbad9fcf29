using UnityEngine;

public class PostPlanterSystem : MonoBehaviour
{
    [Header("Which layers to put on")]
    public LayerMask groundMask;               //이 레이어의 콜라이더 위에만 올라가도록
    [Header("Pillar example")]
    public GameObject postSample;       // columne example
    [Header("The root of the wire attachment points in the example of a pole")]
    public Transform postLineRoot;      // Points of attachment of wires relative to the pole
    [Header("Wire example")]
    public GameObject lineSample;       // Wire Example
    [Header("Wire example renderer - for length measurements")]
    public Renderer lineRendererSample; // Wire Example Renderer
    [Header("Example of filter and renderer for the final object")]
    public GameObject meshCombineSample; // Filter and renderer example for final object

    [Space(24)]

    [Header("CURRENT POST LINE")]
    // current post line
    public Transform resultRoot;        // Parent for created items

    [Header("Use the first post from the previous line")]
    public bool useFirstPost;           // Take the first post from the last line
    [Header("First post from the previous line (if necessary)")]
    public Transform firstPost;         // / - the top pillar from the previous line to start with it

    /// <summary>
    /// Length of one wire span taken from the sample renderer's world bounds along X, so it depends
    /// on the sample's current rotation and scale.
    /// </summary>
    public float LineLength
    {
        get { return lineRendererSample.bounds.size.x; }
    }

    /// <summary>
    /// Stores the pole the scene gizmo measures from; the log is only for checking the measured
    /// wire length.
    /// </summary>
    public void SetLastPost(Transform post)
    {
        lastPost = post;
        Debug.Log("line lenght = " + LineLength + " full bounds = " + lineRendererSample.bounds.size.x);
    }

    float calculatedLineLength;

    Transform lastPost;

    private void OnDrawGizmosSelected()
    {
        if (lastPost != null)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawLine(lastPost.position, lastPost.position + Vector3.up * 30);

            Gizmos.color = Color.yellow;
            // Marks where the next pole would stand, one wire length behind the last pole along
            // its backward axis.
            Gizmos.DrawLine(lastPost.position - lastPost.forward * LineLength, lastPost.position - lastPost.forward * LineLength + Vector3.up * 30);
            Gizmos.DrawSphere(lastPost.position - lastPost.forward * LineLength, 2);
        }
    }

}

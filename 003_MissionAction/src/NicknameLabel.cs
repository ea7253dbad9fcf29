/*
 * At Start, fills a text label with the nickname from PhotonLauncher, falling back to a Text
 * component on the same object when none is assigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class NicknameLabel : MonoBehaviour
{
    [SerializeField]
    private Text Label;

    void Start()
    {
        var testLabel = Label != null ? Label : GetComponent<Text>();
        if (testLabel != null)
        {
            testLabel.text = PhotonLauncher.Ref.GetNickname();
        }
    }
}

/*
 * Shows the points earned as plain text. UpdateAmountGlobal reaches the instance registered in
 * Start and does nothing before one exists.
 */
using UnityEngine;
using UnityEngine.UI;

public class EarnedPointsHUD : MonoBehaviour
{
    public GameObject contentsRoot;
    public Text earnedAmountText;

    private static EarnedPointsHUD Instance;

    void Start()
    {
        Instance = this;
        earnedAmountText.text = string.Empty;
    }
    public void Show(bool val)
    {
        contentsRoot.SetActiveWithTest(val);
    }

    public void UpdateAmount(int newAmount)
    {
        earnedAmountText.text = newAmount.ToString();
    }


    public static void UpdateAmountGlobal(int newAmount)
    {
        if (Instance != null)
        {
            Instance.UpdateAmount(newAmount);
        }
    }
}

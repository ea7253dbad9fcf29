/*
 * One row of a helicopter list. SetParameters fills in the name, price, nation flag, icon and
 * generation badges from a HelicopterInfo. The two buttons report through static callbacks that
 * receive the row itself, so listeners read Model and HeliInfo to learn which helicopter was
 * picked.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;


public class HelicopterListObject:GuiBehaviour
{
    [SerializeField] private Text PriceText;
    [SerializeField] private Text NameText;
    [SerializeField] private Image NationImage;
    [SerializeField] private Button AddButton;
    [SerializeField] private Button SelectButton;
    [SerializeField] private ChangeHelicopterIcon HelicopterIcon;
    [SerializeField] private GameObject NotAvailibleGameObject;
    [SerializeField] private RectTransform GenerationsRoot;
    [SerializeField, Space(10)] private Sprite[] Nations;
    [SerializeField] private Sprite[] Generations;
    [SerializeField] private GameObject GenerationPrefab;

    /// <summary>
    /// These start as empty lambdas, so invoking them is valid when nothing has subscribed.
    /// </summary>
    public static Action<HelicopterListObject> OnAddButtonPressed = (a) => { };
    public static Action<HelicopterListObject> OnSelectButtonPressed = (a) => { };

    public string Model { get; private set; }
    public HelicopterInfo HeliInfo { get; private set; }

    public void SetParameters(string model, HelicopterInfo hi, bool showAddButton)
    {
        Model = model;
        HeliInfo = hi;

        NameText.text = Model;
        PriceText.text = GameData.PriceHelicopter(model).ToString();
        // The nation enum's integer value indexes Nations, so the array order must follow the
        // enum.
        NationImage.sprite = Nations[(int) hi.nation];

        HelicopterIcon.brightIcon = hi.iconPassive;
        HelicopterIcon.darkIcon = hi.iconActive;
        HelicopterIcon.Image.sprite = HelicopterIcon.darkIcon;

        AddButton.gameObject.SetActive(showAddButton);

        AddGenerations();
    }

    public void SetIsCurrent(bool isCurrent)
    {
        SelectButton.interactable = !isCurrent;
        // overrideSprite takes precedence over sprite, so the bright icon marks the current row
        // and null restores the dark icon set in SetParameters.
        HelicopterIcon.Image.overrideSprite = (isCurrent ? HelicopterIcon.brightIcon : null);
    }

    public void ShowNotAvailible(bool show)
    {
        NotAvailibleGameObject.SetActive(show);
    }

    private void AddGenerations()
    {
        List<int> gens = HeliInfo.generations;
        int genCount = gens != null ? Mathf.Min(1, gens.Count) : 0;
        for (int i = 0; i < genCount; i++)
        {
            // Existing children are reused before any are spawned, and surplus ones are hidden in
            // the loop below, so repeated calls don't pile up badges.
            GameObject genObject = (i < GenerationsRoot.childCount) ? GenerationsRoot.GetChild(i).gameObject : GenerationPrefab.Spawn(GenerationsRoot);
            genObject.SetActive(true);
            var genImage = genObject.GetComponent<Image>();
            // Generation numbers start at 1, so generation 1 uses Generations[0].
            genImage.sprite = Generations[gens[i] - 1];
        }
        for (int i = genCount; i < GenerationsRoot.childCount; i++)
        {
            GenerationsRoot.GetChild(i).gameObject.SetActive(false);
        }
    }
    
    public void AddButtonCliked()
    {
        OnAddButtonPressed(this);
    }

    public void SelectButtonClicked()
    {
        OnSelectButtonPressed(this);
    }
}

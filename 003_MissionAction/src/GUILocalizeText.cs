using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using CombatHelicopters.GUI;
using CombatHelicopters.HUD;

/// <summary>
/// Just attach this to button so this will localize it
/// </summary>
[RequireComponent(typeof(Text))]
public class GUILocalizeText : MonoBehaviour
{
    public Text Text { get; private set; }

    /// <summary>
    /// Awake does not run on an inactive object, so texts that have never been activated neither
    /// subscribe nor get Text assigned.
    /// </summary>
    private void Awake()
    {
        Text = GetComponent<Text>();
        this.TextBorderAutoSize = GetComponent<TextBorderAutoSize>();

        Localization.OnLocalizationChanged += LocalizationChanged;
    }

    private void OnDestroy()
    {
        Localization.OnLocalizationChanged -= LocalizationChanged;
    }

    /// <summary>
    /// depicts text that we want to localize
    /// </summary>
    [SerializeField]
    [FormerlySerializedAs("code")]
    string Tag;

    /// <summary>
    /// Parameters of current Tag - so we could update just tag
    /// </summary>
    object[] LastArguments;
    bool WasUpdated = false;
    TextBorderAutoSize TextBorderAutoSize;

    void Start()
    {
        // If SetTag or UpdateParams ran before Start, their text is kept and not replaced by a
        // version without arguments.
        if (!WasUpdated && !string.IsNullOrEmpty(Tag))
        {
            UpdateText(true);
        }
    }

    public void SetTag(string tag, params object[] args)
    {
        // Setting the same tag again ignores the new arguments. Use UpdateParams or SetTagForce to
        // change them.
        if (tag != Tag)
        {//дабы случайно не сетнуть тот же тэг, а для этого не требуются параметры, а чек не нажат
            SetTagForce(tag, args);
        }
    }

    public void SetTagForce(string tag, params object[] args)
    {//выставляет новый тэг независимо от того, отличается ли он от текущего, сразу же перерисовывает текст, сразу с параметрами
        Tag = tag;
        UpdateParams(args);
    }

    public void UpdateParams(params object[] args)
    {//обновляет только параметры, независимо от того, есть ли отличия с текущими, сразу же перерисовывает текст
        UpdateText(false, args);
    }

    public void SetTextPlain(string text)
    {
        SetText(text);
    }

    public string GetTag()
    {
        return Tag;
    }

    private void LocalizationChanged()
    {
        // Reapplies the last arguments so formatted texts keep their values after a language
        // switch.
        UpdateText(checkLocalization: false, args: LastArguments);
    }

    void UpdateText(bool checkLocalization, params object[] args)
    {
        // Set even when returning early, so Start does not retry.
        WasUpdated = true;

        if (checkLocalization && string.IsNullOrEmpty(Localization.CurrentLanguage))
        {
            return;
        }

        LastArguments = args;

        var textraw = Localization.Get(Tag);
        // Localized strings store line breaks as the two characters backslash and n.
        textraw = textraw.Replace(@"\n", System.Environment.NewLine);
        // Without arguments the text is used as is, so braces in it are not parsed as format
        // items.
        var text = (LastArguments == null || args.Length == 0) ? textraw : string.Format(textraw, LastArguments);
        SetText(text);

        if (this.TextBorderAutoSize != null)
        {
            this.TextBorderAutoSize.UpdateBorderSize();
        }
    }

    void SetText(string text)
    {
        // Text is still null when this is called before Awake has run, for example on an inactive
        // object.
        if (Text == null)
        { //в редких случаях, нам звиздец!
            Text = GetComponent<Text>();
        }

        if (Text != null)
        {
            this.Text.text = text;
        }
        else
        {
            Debug.LogError("Cant find text component on " + this.name);
        }
    }


}

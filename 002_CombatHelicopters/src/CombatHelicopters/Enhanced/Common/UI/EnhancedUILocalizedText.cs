/*
 * Fills a Text or TextMeshProUGUI on the same object with the localized string for Tag, optionally
 * formatted with arguments, and refreshes it when the language changes. Awake finds the text
 * component and subscribes to Localization.OnLocalizationChanged, and OnDestroy unsubscribes.
 * OnEnable and every language change render again with the last arguments. Start renders once, and
 * only if a language is set, when nothing has rendered yet. Callers change the tag or arguments
 * through SetTag, SetTagForce or UpdateParams, or bypass localization with SetTextPlain.
 */
using CombatHelicopters.GUI;
using CombatHelicopters.HUD;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace CombatHelicopters.Enhanced.Common.UI
{
    public sealed class EnhancedUILocalizedText : MonoBehaviour
    {
        /// <summary>
        /// The localization key. FormerlySerializedAs makes data saved under the field name "code"
        /// still load into it.
        /// </summary>
        [FormerlySerializedAs("code")]
        [SerializeField]
        private string Tag;
        
        private Text Text { get; set; }
        private TextMeshProUGUI TextPro { get; set; }
        /// <summary>
        /// Looked up only when a legacy Text is present.
        /// </summary>
        private TextBorderAutoSize _textBorderAutoSize;
        
        /// <summary>
        /// Kept so that LocalizationChanged and OnEnable apply the same format arguments again.
        /// </summary>
        private object[] _lastArguments;
        /// <summary>
        /// Set by every UpdateText call, even one that returns early, so that Start does not render
        /// a second time.
        /// </summary>
        private bool _wasUpdated;
        private bool _textCollected;
        private bool _isProText;
        private bool _hasText;

        private void Awake()
        {
            CollectText();
            Localization.OnLocalizationChanged += LocalizationChanged;
        }

        private void OnEnable()
        {
            LocalizationChanged();
        }

        private void OnDestroy()
        {
            Localization.OnLocalizationChanged -= LocalizationChanged;
        }

        private void Start()
        {
            if (!_wasUpdated && !string.IsNullOrEmpty(Tag))
            {
                UpdateText(true);
            }
        }

        /// <summary>
        /// Runs once. A legacy Text takes priority: TextMeshProUGUI is looked up only when there is
        /// no Text component.
        /// </summary>
        private void CollectText()
        {
            if (_textCollected)
            {
                return;
            }
            
            Text = GetComponent<Text>();

            if (Text == null)
            {
                TextPro = GetComponent<TextMeshProUGUI>();
            }
            else
            {
                _textBorderAutoSize = GetComponent<TextBorderAutoSize>();
            }
            
            _textCollected = true;
            _isProText = TextPro != null;
            _hasText = _isProText || Text != null;
        }

        /// <summary>
        /// If the tag is the same, nothing happens even when the arguments differ. Use UpdateParams
        /// or SetTagForce in that case.
        /// </summary>
        public void SetTag(in string tag, params object[] args)
        {
            if (tag != Tag)
            {
                SetTagForce(tag, args);
            }
        }
        
        public void SetTagForce(in string tag, params object[] args)
        {
            Tag = tag;
            UpdateParams(args);
        }

        public void UpdateParams(params object[] args)
        {
            UpdateText(false, args);
        }

        /// <summary>
        /// Writes the text directly and leaves Tag unchanged. If Tag is not empty, the next
        /// language change or OnEnable puts the localized string back.
        /// </summary>
        public void SetTextPlain(in string text)
        {
            SetText(text);
        }

        public string GetTag()
        {
            return Tag;
        }
        
        private void LocalizationChanged()
        {
            UpdateText(false, _lastArguments);
        }

        private void UpdateText(in bool checkLocalization, params object[] args)
        {
            _wasUpdated = true;

            // Only Start passes true, so it renders nothing until a current language is set.
            if (checkLocalization && string.IsNullOrEmpty(Localization.CurrentLanguage))
            {
                return;
            }
            
            if (string.IsNullOrEmpty(Tag))
            {
                return;
            }
            
            // Stored before rendering, so a call with no arguments also clears the arguments used
            // on later refreshes.
            _lastArguments = args;
            
            string localized = Localization.Get(Tag);
            // Turns the literal two-character sequence backslash-n in translations into real line
            // breaks.
            localized = localized.Replace("\\n", System.Environment.NewLine);
            // The string is formatted only when arguments are given. For example, "Kills: {0}"
            // with args {5} becomes "Kills: 5".
            string customText = _lastArguments == null || args.Length == 0 ? localized : string.Format(localized, _lastArguments);
            
            SetText(customText);

            // Resizes the border to fit the new text. This applies only with a legacy Text,
            // because that is the only case where the component is looked up.
            if (_textBorderAutoSize != null)
            {
                _textBorderAutoSize.UpdateBorderSize();
            }
        }

        private void SetText(in string text)
        {
            CollectText();
            
            // Logs the error with this object as context and leaves the text unchanged.
            if (!_hasText)
            {
                Debug.LogError("Can't find text on component of name: " + name, this);
                return;
            }

            if (_isProText)
            {
                TextPro.text = text;
            }
            else
            {
                Text.text = text;
            }
        }
    }
}

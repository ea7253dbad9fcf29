/*
 * Tints a group of UI graphics as one unit. It collects Image, Text and TextMeshProUGUI components
 * under one or more roots and writes the same color to all of them, with the alpha taken from a
 * separate transparency value. SetListeners ties the color to GameSettings.InterfaceColor and the
 * transparency to an optional Beep holder. RemoveListeners must be given the same holder to undo
 * that subscription.
 */
using System;
using System.Collections.Generic;
using CombatHelicopters.Client;
using CombatHelicopters.HeliborneCommon.Utils;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using CombatHelicopters.Common;
using JEM.Core;

namespace CombatHelicopters.HUD.Game
{
    public sealed class VisualElements
    {
        private readonly List<Image> _images = new List<Image>();
        private readonly List<Text> _texts = new List<Text>();
        private readonly List<TextMeshProUGUI> _textsTMP = new List<TextMeshProUGUI>();

        #region .ctor

        public VisualElements(GameObject root)
        {
            AddElements(root);
        }

        #endregion

        #region AddElements

        public void AddElements(GameObject root)
        {
            // Inactive children are included. Repeated calls append without deduplication, so an
            // overlapping root adds the same components again.
            _images.AddRange(root.GetComponentsInChildren<Image>(true));
            _texts.AddRange(root.GetComponentsInChildren<Text>(true));
            _textsTMP.AddRange(root.GetComponentsInChildren<TextMeshProUGUI>(true));

            // Исключаем элементы, имя которых оканчивается на NVE
            _images.RemoveAll(i => i.gameObject.name.EndsWith("NVE"));
            _texts.RemoveAll(i => i.gameObject.name.EndsWith("NVE"));
            _textsTMP.RemoveAll(i => i.gameObject.name.EndsWith("NVE"));

            // Newly added elements take the current color and transparency right away.
            UpdateColors();
        }

        #endregion

        #region Transparency

        public void SetTransparency(float value)
        {
            Transparency = value;
        }

        private float _transparencyValue = 1f;
        private float Transparency
        {
            get
            {
                return _transparencyValue;
            }

            set
            {
                // Values are clamped to 0–1, so 1.3 becomes 1. A value within float.Epsilon of the
                // current one causes no update.
                value = Mathf.Clamp(value, 0f, 1f);
                if (Math.Abs(value - _transparencyValue) <= float.Epsilon)
                    return;

                _transparencyValue = value;
                UpdateColors();
            }
        }

        #endregion

        #region Color

        public void SetColor(Color value)
        {
            Color = value;
        }

        private Color _colorValue = Color.white;
        private Color Color
        {
            get
            {
                return _colorValue;
            }
            set
            {
                if (value == _colorValue)
                    return;

                _colorValue = value;
                UpdateColors();
            }
        }

        #endregion

        #region UpdateColors

        private void UpdateColors()
        {
            var color = Color;
            // The color's own alpha is discarded: a color with alpha 0.5 and a transparency of 0.8
            // is applied with alpha 0.8.
            color.a = Transparency;

            for (int index = 0, more = _images.Count; index < more; index++)
            {
                _images[index].color = color;
            }

            for (int index = 0, more = _texts.Count; index < more; index++)
            {
                _texts[index].color = color;
            }

            for (int index = 0, more = _textsTMP.Count; index < more; index++)
            {
                _textsTMP[index].color = color;
            }
        }
        #endregion

        #region SetListeners / RemoveListeners

        /// <summary>
        /// A null holder resets transparency to 1. Each setting is subscribed before its current
        /// value is applied.
        /// </summary>
        internal void SetListeners(in Beep<float> transparencyHolder = null)
        {
            if (transparencyHolder != null)
            {
                transparencyHolder.OnChanged += SetTransparency;
                SetTransparency(transparencyHolder.Value);
            }
            else
            {
                SetTransparency(1f);
            }

            GameSettings.InterfaceColor.OnChanged += SetColor;
            SetColor(GameSettings.InterfaceColor.Value);
        }

        /// <summary>
        /// Passing a different holder than the one given to SetListeners leaves the original
        /// subscription in place.
        /// </summary>
        internal void RemoveListeners(in Beep<float> transparencyHolder = null)
        {
            if (transparencyHolder != null)
            {
                transparencyHolder.OnChanged -= SetTransparency;
            }

            GameSettings.InterfaceColor.OnChanged -= SetColor;
        }

        #endregion
    }
}

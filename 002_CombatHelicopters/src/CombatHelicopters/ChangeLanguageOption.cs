/*
 * Cycles the game language through Localization's available list, wrapping at both ends, and
 * applies and saves each choice as a setting. OnEnable loads the list and the starting index, so
 * it must run before NextLanguage or PreviousLanguage.
 */
using System.Collections.Generic;
using CombatHelicopters.HUD;
using UnityEngine;
using CombatHelicopters.EnhancedSettings;

namespace CombatHelicopters {
	
	public class ChangeLanguageOption : MonoBehaviour {

		private List<string> _languages;
		private int _currentLanguageIndex;

		private void OnEnable() {
			_languages = Localization.GetAvailableLanguages();
			// If the current language is not in the list, this gives -1, so Next goes to index 0
			// and Previous to the last entry.
			_currentLanguageIndex = _languages.IndexOf(Localization.CurrentLanguage);
		}

		private void OnDisable() {
			_languages = null;
		}

		private void ChangeLanguage(int languageIndex) {
			var selectedLanguage = _languages[languageIndex];
			Localization.SetLanguage(selectedLanguage);
			SettingsWorker.SetString("Localization.CurrentLanguage", selectedLanguage);
		}

		public void NextLanguage() {
			if (_currentLanguageIndex >= _languages.Count - 1) {
				_currentLanguageIndex = 0;
			}
			else {
				_currentLanguageIndex ++;
			}

			ChangeLanguage(_currentLanguageIndex);
		}

		public void PreviousLanguage() {
			if (_currentLanguageIndex <= 0) {
				_currentLanguageIndex = _languages.Count - 1;
			}
			else {
				_currentLanguageIndex--;
			}

			ChangeLanguage(_currentLanguageIndex);
		}

	}

}

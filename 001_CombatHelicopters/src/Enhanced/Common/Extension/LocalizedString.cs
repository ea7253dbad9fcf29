/*
 * String extension that throws on null, then treats the string as a code and returns
 * Localization.Get's text.
 */
namespace CombatHelicopters.Enhanced.Common.Extension {
    using System;
    using CombatHelicopters.HUD;
    using JetBrains.Annotations;

    public static class LocalizedString {
        public static string Localized([NotNull] this string str) {
            if (str == null) throw new ArgumentNullException(nameof(str));
            return Localization.Get(str);
        }
    }
}

/*
 * Hands out fonts chosen by language and point size, and caches each result so each language and
 * size pair is resolved only once. A language listed in CustomFonts uses that entry's pack; any
 * other language, or none, uses the default pack. A size without a matching slot logs an error and
 * returns the pack's fallback font.
 */
using System.Collections.Generic;
using IxvoNo.Attributes.LocalResources;
using IxvoNo.Common.Promises;
using IxvoNo.DTS.Localization;
using UnityEngine;

namespace IxvoNo.Isolated.FontsProvider
{
    [ResourcesPath("Configurations/FontsProvider")]
    public class FontsProvider : ScriptableObject, IFontsProvider, Destroyable
    {
        [SerializeField]
        private FontsPack DefaultFontsPack;
        [SerializeField]
        private CustomFont[] CustomFonts;

        private readonly Dictionary<int, Font> fontsCache = new Dictionary<int, Font>();

        /// <summary>
        /// Uses Unity's object truth test, which turns false once the asset has been destroyed.
        /// </summary>
        public bool IsAlive =>
            this;

        public Font GetFont(short? fontSize, Language? language)
        {
            int dictionaryId = GenerateDictionaryId(fontSize, language);

            // The fallback font is cached too, so the missing-size error is logged only once per
            // key.
            if (fontsCache.ContainsKey(dictionaryId) == false)
                fontsCache.Add(dictionaryId, GenerateFont(fontSize, language));

            return fontsCache[dictionaryId];
        }

        private int GenerateDictionaryId(short? fontSize, Language? language)
        {
            // Puts the language in the upper 16 bits and the size in the lower bits: a language
            // with value 3 and size 14 gives (3 << 16) + 14 = 196622. A null size leaves only the
            // language part, and a null language counts as Language.Any.
            int dictionaryId = (int)(language ?? Language.Any) << 16;
            if (fontSize != null)
                dictionaryId += fontSize.Value;
            return dictionaryId;
        }

        private Font GenerateFont(short? fontSize, Language? language)
        {
            var fontsPack = GetFontsPackForLanguage(language);

            // Only these nine sizes have slots; a null size or any other value falls through to
            // the logged error and the fallback font.
            if (fontSize != null)
                switch (fontSize.Value)
                {
                    case 11: return fontsPack.fontSize11;
                    case 14: return fontsPack.fontSize14;
                    case 16: return fontsPack.fontSize16;
                    case 18: return fontsPack.fontSize18;
                    case 22: return fontsPack.fontSize22;
                    case 24: return fontsPack.fontSize24;
                    case 30: return fontsPack.fontSize30;
                    case 32: return fontsPack.fontSize32;
                    case 36: return fontsPack.fontSize36;
                }

            Core_old.GetLogKeeper().LogError(
                GetType(),
                LocalizationKey.EX_FontsProvider_FontSizeForLanguagePairNotFound,
                "font size: {0}", fontSize
            );

            return fontsPack.fontFallback;
        }

        private FontsPack GetFontsPackForLanguage(Language? language)
        {
            // The first CustomFonts entry for the language wins; with no entries or no language,
            // the default pack is used.
            if (CustomFonts != null && language != null)
            {
                for (int i = 0; i < CustomFonts.Length; i++)
                    if (CustomFonts[i].Language == language.Value)
                        return CustomFonts[i].LanguageFontsPack;
            }

            return DefaultFontsPack;
        }

        [System.Serializable]
        private struct CustomFont
        {
            public Language Language;
            public FontsPack LanguageFontsPack;
        }

        [System.Serializable]
        private struct FontsPack
        {
            public Font fontSize11;
            public Font fontSize14;
            public Font fontSize16;
            public Font fontSize18;
            public Font fontSize22;
            public Font fontSize24;
            public Font fontSize30;
            public Font fontSize32;
            public Font fontSize36;
            public Font fontFallback;
        }
    }
}

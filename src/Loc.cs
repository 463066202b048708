/*
 * Turns text keys and stat values into French or English strings. IsFrench takes the language from
 * the mod's Language setting or, on auto, from the game's current language. T looks up a sentence
 * pair and fills in its placeholders, and Stat names a stat, preferring the game's own translation
 * on auto. Both tables hold (French, English) pairs, and an unknown key falls back to the key or
 * stat name itself instead of failing.
 */
using System;
using System.Collections.Generic;

namespace AutoBuild
{
    // Mod texts only: the game base is localized by the game itself.
    // Every entry is (French, English). The mod's own config (Language = auto|en|fr) can
    // override the game's language.
    internal static class Loc
    {
        /// <summary>
        /// Placeholders follow string.Format numbering, so callers must pass arguments in that
        /// order; for example, result takes the stat name, the score before, the score after and
        /// the changed count.
        /// </summary>
        private static readonly Dictionary<string, (string fr, string en)> Texts = new Dictionary<string, (string, string)>
        {
            ["title"]             = ("Build auto", "Auto build"),
            ["tooltip"]           = ("Équiper les objets du sac qui donnent le plus de {0}",
                                     "Equip the items from your bag that give the most {0}"),
            ["working"]           = ("{0} : recherche du meilleur équipement…", "{0}: finding the best gear…"),
            ["already"]           = ("{0} : déjà au maximum (+{1}).", "{0}: already at the best (+{1})."),
            ["result"]            = ("{0} : +{1} → +{2} ({3} objet(s) changé(s))", "{0}: +{1} → +{2} ({3} item(s) changed)"),
            ["blocked"]           = (", {0} impossible(s)", ", {0} blocked"),
            ["best"]              = ("★ Meilleur build", "★ Best build"),
            ["bestTooltip"]       = ("Proposition de Claude : clique sur un profil pour équiper tout de suite "
                                     + "le meilleur build. Arme choisie pour les stats du perso (dégâts moyens), "
                                     + "puis armure, résistance, esquive, PV…",
                                     "Claude's pick: click a profile to equip the best build right away. "
                                     + "Weapon chosen for the character's stats (average damage), then armor, "
                                     + "resistance, evasion, HP…"),
            ["bestWorking"]       = ("★ {0} : recherche du meilleur build…", "★ {0}: looking for the best build…"),
            ["bestAlready"]       = ("★ {0} : ton équipement est déjà le meilleur selon mes critères (arme : {1}).",
                                     "★ {0}: your gear is already the best by my criteria (weapon: {1})."),
            ["bestResult"]        = ("★ {0} : {1} ({2} {3} %), ~{4} dégâts/attaque, Armure {5}, Résistance {6} ({7} objet(s) changé(s))",
                                     "★ {0}: {1} ({2} {3}%), ~{4} damage/attack, Armor {5}, Resistance {6} ({7} item(s) changed)"),
            ["balanced"]          = ("Équilibré", "Balanced"),
            ["offensive"]         = ("Offensif", "Offensive"),
            ["defensive"]         = ("Défensif", "Defensive"),
            ["custom"]            = ("Réglage perso", "Custom"),
            ["balancedTip"]       = ("équiper le meilleur build, autant de dégâts que de protection.",
                                     "equip the best build, damage and protection count equally."),
            ["offensiveTip"]      = ("équiper le meilleur build en priorité pour les dégâts.", "equip the best build, damage first."),
            ["defensiveTip"]      = ("équiper le meilleur build en priorité pour l'armure, la résistance, "
                                     + "l'esquive et les PV.",
                                     "equip the best build, armor, resistance, evasion and HP first."),
            ["settings"]          = ("Réglage perso", "Custom settings"),
            ["settingsTip"]       = ("Régler chaque critère toi-même", "Adjust each criterion yourself"),
            ["applyCustom"]       = ("★ Équiper avec ces réglages", "★ Equip with these settings"),
            ["wDamage"]           = ("Dégâts", "Damage"),
            ["wMinGain"]          = ("Gain minimum", "Minimum gain"),
            ["minGainTip"]        = ("En dessous de ce gain, l'équipement n'est pas changé.",
                                     "Below this gain, the gear is not changed."),
            ["tip"]               = ("Astuce : enregistre le résultat dans un set avec la disquette.",
                                     "Tip: save the result in a set with the floppy disk."),
        };

        /// <summary>
        /// Keyed by the eCharacterStats value's name as ToString returns it; used when the game has
        /// no translation or the language is forced.
        /// </summary>
        private static readonly Dictionary<string, (string fr, string en)> StatNames = new Dictionary<string, (string, string)>
        {
            ["STR"]  = ("Force", "Strength"),
            ["VIT"]  = ("Vitalité", "Vitality"),
            ["INT"]  = ("Intelligence", "Intelligence"),
            ["AWR"]  = ("Vigilance", "Awareness"),
            ["TAL"]  = ("Talent", "Talent"),
            ["SPD"]  = ("Vitesse", "Speed"),
            ["LCK"]  = ("Chance", "Luck"),
            ["DEF"]  = ("Armure", "Armor"),
            ["RES"]  = ("Résistance", "Resistance"),
            ["EVD"]  = ("Esquive", "Evasion"),
            ["FIND"] = ("Distance de détection", "Find Distance"),
            ["MXHP"] = ("PV max", "Max HP"),
        };

        /// <summary>True when the effective language is French (mod config may force it).</summary>
        public static bool IsFrench
        {
            get
            {
                // Plugin.Language is null until Awake binds it, so early calls behave as auto; the
                // en and fr checks ignore case.
                string setting = Plugin.Language?.Value ?? "auto";
                if (setting.Equals("fr", StringComparison.OrdinalIgnoreCase)) return true;
                if (setting.Equals("en", StringComparison.OrdinalIgnoreCase)) return false;
                // Any language code starting with fr, such as fr or fr-FR, selects French; an
                // empty code, another language or an exception while reading it gives English.
                try
                {
                    string lang = Lang.CURRENT_LANG;
                    return !string.IsNullOrEmpty(lang) && lang.StartsWith("fr", StringComparison.OrdinalIgnoreCase);
                }
                catch { return false; }
            }
        }

        public static string T(string key, params object[] args)
        {
            // An unknown key comes back unchanged, so a missing entry shows up on screen instead
            // of throwing.
            if (!Texts.TryGetValue(key, out var pair)) return key;
            string s = IsFrench ? pair.fr : pair.en;
            // Without arguments the text is returned as is and its braces are not parsed; with
            // arguments, extra ones are ignored, so T("blocked", 2) gives ", 2 blocked" in
            // English.
            return args.Length == 0 ? s : string.Format(s, args);
        }

        /// <summary>Numeric stat name, translated.</summary>
        public static string Stat(eCharacterStats stat)
        {
            // name serves as the StatNames key and, prefixed with CHAR_STAT_, as the game's
            // translation key.
            string name = stat.ToString();
            // On auto, use the game's own translation when it has one.
            if ((Plugin.Language?.Value ?? "auto") == "auto")
            {
                try
                {
                    // The game returns the key itself, or text still holding CHAR_STAT, when it
                    // lacks an entry; both are rejected so the table below is used instead.
                    string key = "CHAR_STAT_" + name;
                    string game = Lang.__t(key);
                    if (!string.IsNullOrEmpty(game) && game != key && !game.Contains("CHAR_STAT"))
                        return game;
                }
                catch { /* fall back to our table */ }
            }
            // A stat missing from the table shows its raw enum identifier.
            if (!StatNames.TryGetValue(name, out var pair)) return name;
            return IsFrench ? pair.fr : pair.en;
        }
    }
}

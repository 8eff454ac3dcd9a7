/*
 * Turns arbitrary text into an identifier-like string by keeping whitelisted ASCII characters,
 * spelling accented Latin letters as plain letters and optionally replacing symbols with
 * underscore-wrapped German words. Clean walks the input one UTF-16 char at a time and checks in a
 * fixed order: the whitelist, then the translates table, then the describe table, and finally
 * falls back to "_". Radical runs Clean and then folds spaces, hyphens and repeated underscores
 * into single underscores for use as a file name. Both tables are static and only read, so calls
 * share no changing state.
 */
using System;

namespace PELLERIX.Common;


public class StringCleaner
{
    #region translates
    /// <summary>
    /// Each entry pairs a set of characters (Item1) with the text that replaces any one of them
    /// (Item2). Entries are searched in array order and the first match wins, so a character listed
    /// in two entries takes the earlier replacement.
    /// </summary>
    static Tuple<string, string>[] translates = new Tuple<string, string>[] {
      new Tuple<string, string>("ÄÆǢǼ", "Ae"),
      new Tuple<string, string>("äæǣǽ", "ae"),
      new Tuple<string, string>("ÖŒ", "Oe"),
      new Tuple<string, string>("öœ", "oe"),
      new Tuple<string, string>("Ü", "Ue"),
      new Tuple<string, string>("ü", "ue"),
      new Tuple<string, string>("ß", "ss"),
      new Tuple<string, string>("ÁÀÂÃÅĀĂǞǠǺȺẠẢẤẦẨẪẬẮẰẲẴẶ", "A"),
      new Tuple<string, string>("ƁƂƄ", "B"),
      new Tuple<string, string>("ĆĈĊČȻÇƇ", "C"),
      new Tuple<string, string>("ĎĐƉƊƋ", "D"),
      new Tuple<string, string>("ÉÈÊËƎẸẺẼẾỀỂỄỆɆ", "E"),
      new Tuple<string, string>("ƑḞ", "F"),
      new Tuple<string, string>("ĜĞĠĢǤƓǴ", "G"),
      new Tuple<string, string>("ĤĦǶȞ", "H"),
      new Tuple<string, string>("ÍÌÎÏĨĪĬĮİ", "I"),
      new Tuple<string, string>("ĴɈ", "J"),
      new Tuple<string, string>("ĶǨḴḲḰ", "K"),
      new Tuple<string, string>("ĹĻĽĿŁȽ", "L"),
      new Tuple<string, string>("ḾṀṂƜ", "M"),
      new Tuple<string, string>("ŃŅŇŊƝȠ", "N"),
      new Tuple<string, string>("ÓÒÔÕØƟƠǪǬǾṌṎṐṒỌỎỐỒỔỖỘỚỜỞỠỢ", "O"),
      new Tuple<string, string>("ṔṖƤ", "P"),
      new Tuple<string, string>("Ɋ", "Q"),
      new Tuple<string, string>("ȐȒɌṞṜṘ", "R"),
      new Tuple<string, string>("ŚŜŞŠȘṨṦṤṢṠ", "S"),
      new Tuple<string, string>("ŢŤŦƮƬȾȚ", "T"),
      new Tuple<string, string>("ÚÙÛŨŪŬŮŰŲǓǕǗǛǙỤỦỨỪỬỮỰɄ", "U"),
      new Tuple<string, string>("ṾṼɅ", "V"),
      new Tuple<string, string>("ẀẂẄẆẈŴẀẂẄẆẈ", "W"),
      new Tuple<string, string>("ẌẊ", "X"),
      new Tuple<string, string>("ÝŶɎ", "Y"),
      new Tuple<string, string>("ŹŻŽŻŽȤ", "Z"),
      new Tuple<string, string>("áàâãåǻɐạảấầẩẫậắằẳẵặ", "a"),
      new Tuple<string, string>("ƀƃƅ", "b"),
      new Tuple<string, string>("ćĉċčçȼ", "c"),
      new Tuple<string, string>("ďđȡ", "d"),
      new Tuple<string, string>("éèêëēĕėęěẹẻẽếềểễệɇ", "e"),
      new Tuple<string, string>("ḟ", "f"),
      new Tuple<string, string>("ĝğġģǥ", "g"),
      new Tuple<string, string>("ĥħȟ", "h"),
      new Tuple<string, string>("íìîïĩīĭįıỉị", "i"),
      new Tuple<string, string>("ĵɉ", "j"),
      new Tuple<string, string>("ķĸḱḳḵ", "k"),
      new Tuple<string, string>("ĺļľŀłȴ", "l"),
      new Tuple<string, string>("ḿṁṃ", "m"),
      new Tuple<string, string>("ńņňŉŋƞ", "n"),
      new Tuple<string, string>("óòôõøōŏǫǭǿṍṏṑṓọỏốồổỗộớờởỡợ", "o"),
      new Tuple<string, string>("ṕṗƥ", "p"),
      new Tuple<string, string>("ɋ", "q"),
      new Tuple<string, string>("ȑȓṟṝṙ", "r"),
      new Tuple<string, string>("șṡṣṥṧṩ", "s"),
      new Tuple<string, string>("ţťŧƫƭț", "t"),
      new Tuple<string, string>("úùûũūŭůűųụủứừửữự", "u"),
      new Tuple<string, string>("ṽṿ", "v"),
      new Tuple<string, string>("ẁẃẅẇẉŵẁẃẅẇẉ", "w"),
      new Tuple<string, string>("ẍẋẍ", "x"),
      new Tuple<string, string>("ŷẏɏ", "y"),
      new Tuple<string, string>("źżžɀẑẓẕ", "z"),
      new Tuple<string, string>("Ƣ", "Oi"),
      new Tuple<string, string>("ƣ", "oi"),
      new Tuple<string, string>("Ĳ", "Ij"),
      new Tuple<string, string>("ĳ", "ij"),
      new Tuple<string, string>("ʫ", "Lz"),
      new Tuple<string, string>("Ȣ", "Ou"),
      new Tuple<string, string>("ȣ", "ou"),
    };
    #endregion

    #region describes
    /// <summary>
    /// Used only when alsoDescribe is true and only after translates found nothing. Each character
    /// in Item1 becomes the whole Item2 text, whose surrounding underscores keep the word apart
    /// from its neighbours, e.g. "a+b" becomes "a_plus_b".
    /// </summary>
    static Tuple<string, string>[] describe = new Tuple<string, string>[] {
      new Tuple<string, string>("©", "_Copyright_"),
      new Tuple<string, string>("®", "_Registered_Trade_Mark_"),
      new Tuple<string, string>("@", "_at_"),
      new Tuple<string, string>("=", "_gleich_"),
      new Tuple<string, string>("<", "_kleiner_"),
      new Tuple<string, string>(">", "_groesser_"),
      new Tuple<string, string>("+", "_plus_"),
      new Tuple<string, string>("&", "_und_"),
      new Tuple<string, string>("-", "_minus_"),
      new Tuple<string, string>("*", "_mal_"),
      new Tuple<string, string>("/", "_geteilt_"),
      new Tuple<string, string>("(", "_Klammer_auf_"),
      new Tuple<string, string>(")", "_Klammer_zu_"),
      new Tuple<string, string>("[", "_eckige_Klammer_auf_"),
      new Tuple<string, string>("]", "_eckige_Klammer_zu_"),
      new Tuple<string, string>("§", "_Paragraph_"),
      new Tuple<string, string>("²", "_hoch_2_"),
      new Tuple<string, string>("³", "_hoch_3_"),
      new Tuple<string, string>("?", "_Fragezeichen_"),
      new Tuple<string, string>(",", "_Komma_"),
      new Tuple<string, string>(".", "_Punkt_"),
      new Tuple<string, string>(";", "_Strichpunkt_"),
      new Tuple<string, string>(":", "_Doppelpunkt_"),
      new Tuple<string, string>("%", "_Prozent_"),
      new Tuple<string, string>("{", "_geschweifte_Klammer_auf_"),
      new Tuple<string, string>("}", "_geschweifte_Klammer_zu_"),
      new Tuple<string, string>("'", "_Apostroph_"),
      new Tuple<string, string>("~", "_Tilde_"),
      new Tuple<string, string>("°", "_Grad_"),
      new Tuple<string, string>("^", "_Zirkumflex_"),
      new Tuple<string, string>("´", "_Akut_"),
      new Tuple<string, string>("`", "_Gravis_"),
      new Tuple<string, string>("\\", "_Backslash_"),
      new Tuple<string, string>("#", "_Doppelkreuz_"),
      new Tuple<string, string>("±", "_Plusminus_"),
      new Tuple<string, string>("Ωωώ", "_Omega_"),
      new Tuple<string, string>("αΑ", "_Alpha_"),
      new Tuple<string, string>("βϐΒ", "_Beta_"),
      new Tuple<string, string>("γΓ", "_Gamma_"),
      new Tuple<string, string>("δΔ", "_Delta_"),
      new Tuple<string, string>("εϵΕ", "_Epsilon_"),
      new Tuple<string, string>("ζΖ", "_Zeta_"),
      new Tuple<string, string>("ηΗ", "_Eta_"),
      new Tuple<string, string>("θϑΘ", "_Teta_"),
      new Tuple<string, string>("ιϊΙ", "_Iota_"),
      new Tuple<string, string>("κΚ", "_Kappa_"),
      new Tuple<string, string>("λΛ", "_Lambda_"),
      new Tuple<string, string>("μΜ", "_Mu_"),
      new Tuple<string, string>("νΝ", "_Nu_"),
      new Tuple<string, string>("ξΞ", "_Xi_"),
      new Tuple<string, string>("οόΟ", "_Omicron_"),
      new Tuple<string, string>("πΠ", "_Pi_"),
      new Tuple<string, string>("ρΡ", "_Rho_"),
      new Tuple<string, string>("σΣ", "_Sigma_"),
      new Tuple<string, string>("τΤ", "_Tau_"),
      new Tuple<string, string>("υϋύΥ", "_Upsilon_"),
      new Tuple<string, string>("φϕΦ", "_Phi_"),
      new Tuple<string, string>("χΧ", "_Chi_"),
      new Tuple<string, string>("ψΨ", "_Psi_"),
      new Tuple<string, string>("¶¶❡", "_Absatz_"),
      new Tuple<string, string>("€", "_Euro_"),
      new Tuple<string, string>("$", "_Dollar_"),
      new Tuple<string, string>("£", "_Pfund_"),
      new Tuple<string, string>("¥", "_Yen_"),
      new Tuple<string, string>("¢", "_Cent_"),
      new Tuple<string, string>("♀", "_weiblich_"),
      new Tuple<string, string>("♂", "_männlich_"),
      new Tuple<string, string>("♥", "_Herz_"),
      new Tuple<string, string>("♠", "_Pik_"),
      new Tuple<string, string>("♣", "_Kreuz_"),
      new Tuple<string, string>("♦", "_Raute_"),
      new Tuple<string, string>("∑", "_Summe_"),
      new Tuple<string, string>("∏", "_Produkt_"),
      new Tuple<string, string>("√", "_Wurzel_"),
      new Tuple<string, string>("‰", "_Promille_"),
      new Tuple<string, string>("∞", "_Unendlich_"),
      new Tuple<string, string>("≠", "_ungleich_"),
      new Tuple<string, string>("≡", "_identisch_"),
      new Tuple<string, string>("≈", "_fast_gleich_"),
      new Tuple<string, string>("≤", "_kleiner_gleich_"),
      new Tuple<string, string>("≥", "_groesser_gleich_"),
      new Tuple<string, string>("½", "_ein_Halb_"),
      new Tuple<string, string>("¼", "_ein_Viertel_"),
      new Tuple<string, string>("¾", "_drei_Viertel_"),
      new Tuple<string, string>("∀", "_fuer_Alle_"),
      new Tuple<string, string>("∃", "_es_existiert_"),
      new Tuple<string, string>("∄", "_es_existiert_kein_"),
      new Tuple<string, string>("∅", "_leere_Menge_"),
      new Tuple<string, string>("∈∊", "_ist_Element_von_"),
      new Tuple<string, string>("∉", "_ist_nicht_Element_von_"),
      new Tuple<string, string>("∩", "_Schnittmenge_"),
      new Tuple<string, string>("∪", "_Vereinigung_"),
      new Tuple<string, string>("∫", "_Integral_"),
      new Tuple<string, string>("⊂", "_ist_echte_Teilmenge_von_"),
      new Tuple<string, string>("⊃", "_ist_echte_Obermenge_von_"),
      new Tuple<string, string>("⊆", "_ist_Teilmenge_von_"),
      new Tuple<string, string>("⊇", "_ist_Obermenge_von_"),
      new Tuple<string, string>("ℕ", "_natuerliche_Zahlen_"),
      new Tuple<string, string>("ℤ", "_ganze_Zahlen_"),
      new Tuple<string, string>("ℚ", "_rationale_Zahlen_"),
      new Tuple<string, string>("ℝ", "_reelle_Zahlen_"),
      new Tuple<string, string>("ℂ", "_komplexe_Zahlen_"),
      new Tuple<string, string>("ℍ", "_Quaternionen_"),
      new Tuple<string, string>("ℙ", "_Primzahlen_"),
      new Tuple<string, string>("ⅅ", "_Definitionsbereich_"),
      new Tuple<string, string>("𝕃", "_Loesungsmenge_"),
      new Tuple<string, string>("𝕎", "_Wertemenge_"),
    };
    #endregion

    /// <summary>
    /// Macht aus einem String einen bezeichner, säubert einen string von komischen Sonderzeichen und erstezt die Umlaute durch ae, oe, ue; viele Sonderzeichen werden durch eine Beschreibung ersetzt.
    /// </summary>
    /// <param name="s"></param>
    /// <param name="otherAcceptedCharacters"></param>
    /// <returns></returns>
    public static string Clean(string s, string otherAcceptedCharacters = "", bool alsoDescribe = true)
    {
        // Output is built up by string concatenation; an empty or all-space input returns "".
        var sO = "";
        // Characters in this set are copied unchanged. otherAcceptedCharacters is appended, so a
        // caller can keep a symbol such as "-" that would otherwise be described or replaced,
        // because this check runs before both tables.
        var sGood = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz_ 0123456789" + otherAcceptedCharacters;

        // Only spaces are trimmed at the ends; tabs and other whitespace go through the lookup
        // below and end up as "_".
        s = s.Trim(' ');
        for (int i = 0; i < s.Length; i++)
        {
            // The current char is turned into a one-character string so the same ordinal IndexOf
            // search can be used against the whitelist and every table entry.
            var c = s[i].ToString();
            // Ordinal comparison matches exact code units, so case and culture rules never make
            // two different characters count as equal.
            if (sGood.IndexOf(c, 0, sGood.Length, StringComparison.Ordinal) >= 0)
            {
                sO += c;
            }
            else
            {
                // found tells the code after the table loop whether a replacement was already
                // appended, so that later steps are skipped for this character.
                var found = false;
                foreach (var t in translates)
                {
                    // Entries with an empty character set are skipped; otherwise any position of c
                    // inside Item1 counts as a match.
                    if (t.Item1.Length > 0 && t.Item1.IndexOf(c, 0, t.Item1.Length, StringComparison.Ordinal) >= 0)
                    {
                        // A single input character may expand to more than one, e.g. "ß" becomes
                        // "ss" and "Ö" becomes "Oe".
                        sO += t.Item2;
                        found = true;
                        break;
                    }
                }
                // A translated letter is never looked up in describe, so only characters without a
                // letter replacement get a descriptive word.
                if (found) continue;
                // With alsoDescribe false, every symbol outside the whitelist and translates turns
                // into a single "_".
                if (alsoDescribe)
                {
                    foreach (var d in describe)
                    {
                        // Same matching rule as for translates: the first describe entry whose set
                        // holds c wins.
                        if (d.Item1.Length > 0 && d.Item1.IndexOf(c, 0, d.Item1.Length, StringComparison.Ordinal) >= 0)
                        {
                            sO += d.Item2;
                            found = true;
                            break;
                        }
                    }
                    // Leaving the describe branch without a match falls through to the "_"
                    // placeholder below.
                    if (found) continue;
                }
                // Fallback for anything not whitelisted, translated or described, e.g. "!" or a
                // tab. Clean("Grüße!") traces as "Gr" + "ue" + "ss" + "e" + "_" and returns
                // "Gruesse_".
                sO += "_";
            }
        }

        // Underscores are not collapsed here; leading, trailing or repeated underscores stay until
        // Radical cleans them up.
        return sO;
    }

    /// <summary>
    /// Macht aus einem String möglichst einen Dateiname, Blanks/BackSlash etc. werden auf "_" gesetzt, andere Charactere werden entfernt.
    /// </summary>
    /// <param name="s"></param>
    /// <param name="otherAcceptedCharacters"></param>
    /// <returns></returns>
    public static string Radical(string s, string otherAcceptedCharacters = "", bool alsoDescribe = true)
    {
        // Spaces and hyphens become "_", then each pass of Replace("__","_") turns a run of n
        // underscores into ceil(n/2), so the three passes fold runs of up to 8 into one (8→4→2→1),
        // and the final Trim removes underscores at both ends. Example: "a - b" cleans to "a
        // _minus_ b", then "a__minus__b", then "a_minus_b"; the '-' replacement only matters when
        // Clean let '-' through via otherAcceptedCharacters.
        return Clean(s, otherAcceptedCharacters, alsoDescribe).Replace(' ', '_').Replace('-', '_').Replace("__", "_").Replace("__", "_").Replace("__", "_").Trim('_');
    }
}

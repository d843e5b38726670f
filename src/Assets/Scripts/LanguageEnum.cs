/*
 * Lists language codes, including regional variants such as pt_br and zh_tw, plus a Gibberish
 * entry.
 */
#region


#endregion

public enum LanguageEnum
{
    da,
    de,
    en,
    es,
    fi,
    fr,
    it,
    ja,
    ko,
    nl,
    no,
    pt,
    pt_br,
    ru,
    sv,
    th,
    tr,
    us,
    zh_cn,
    zh_tw,
    Gibberish
}

/*
 * Asset holding the current and default language and the supported ones; IsSupported checks a
 * language against that list.
 */
using System.Collections.Generic;
using UnityEngine;

public class Strings : ScriptableObject
{
    public SystemLanguage language;
    public SystemLanguage defaultLanguage;
    public List<SystemLanguage> supportedLanguages;

    public bool IsSupported(SystemLanguage language)
    {
        return supportedLanguages.Contains(language);
    }
}

/*
 * Serializable data types for language settings: each language's display name, code and Rewired
 * control-mapper language data, plus lists that pair language codes with fonts.
 */
using System.Collections.Generic;
using UnityEngine;
using Rewired.UI.ControlMapper;

[System.Serializable]
public class LanguageInfo {

  public string displayName;

  public string languageCode;

  public LanguageData rewiredLanguageData;

}

[System.Serializable]
public class LanguageFontPair {

  public string languageCode;

  public Font font;

}

[System.Serializable]
public class LanguageFontGroup {

  public List<LanguageFontPair> languageFonts;

}

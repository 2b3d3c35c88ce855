// Stand-in for SmartLocalization's LanguageManager: loads the text database of a language code
// from src/Resources/Languages/<code>.txt (one "key<TAB>value" line an entry) and tells the
// listener after a change.
using System.Collections.Generic;
using UnityEngine;

namespace SmartLocalization
{
    public class SmartCultureInfo
    {
        public string languageCode;
    }

    public delegate void ChangeLanguageEventHandler(LanguageManager languageManager);

    public class LanguageManager : MonoBehaviour
    {
        static LanguageManager instance;
        public ChangeLanguageEventHandler OnChangeLanguage;
        public Dictionary<string, string> RawTextDatabase = new Dictionary<string, string>();
        public SmartCultureInfo CurrentlyLoadedCulture = new SmartCultureInfo { languageCode = "" };

        public static LanguageManager Instance
        {
            get
            {
                if (!instance)
                {
                    instance = new GameObject("LanguageManager").AddComponent<LanguageManager>();
                }
                return instance;
            }
        }

        public void ChangeLanguage(string languageCode)
        {
            TextAsset texts = Resources.Load("Languages/" + languageCode, typeof(TextAsset)) as TextAsset;
            if (texts == null)
            {
                Debug.LogError("LanguageManager: no language " + languageCode);
                return;
            }
            RawTextDatabase = new Dictionary<string, string>();
            foreach (string line in texts.text.Split('\n'))
            {
                string[] entry = line.TrimEnd('\r').Split('\t');
                if (entry.Length == 2)
                {
                    RawTextDatabase[entry[0]] = entry[1];
                }
            }
            CurrentlyLoadedCulture = new SmartCultureInfo { languageCode = languageCode };
            if (OnChangeLanguage != null)
            {
                OnChangeLanguage(this);
            }
        }
    }
}

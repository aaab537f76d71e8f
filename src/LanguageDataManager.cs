using System.Collections.Generic;

public enum Language
{
    English,
    Chinese
}

/// <summary>
/// The current language and the texts shown in it.
/// </summary>
public class LanguageDataManager
{
    private static LanguageDataManager sInstance;

    public static LanguageDataManager Instancce
    {
        get
        {
            if (sInstance == null)
            {
                sInstance = new LanguageDataManager();
            }
            return sInstance;
        }
    }

    public Language currentLanguage = Language.Chinese;

    // Each key has its English text, then its Chinese text, in the order of Language.
    private readonly Dictionary<string, string[]> tips = new Dictionary<string, string[]>
    {
        { "totast_micOn", new[] { "Mic on", "麦克风已开启" } },
        { "totast_micOff", new[] { "Mic off", "麦克风已关闭" } },
        { "totast_speakOn", new[] { "Speaker on", "扬声器已开启" } },
        { "totast_speakOff", new[] { "Speaker off", "扬声器已关闭" } },
        { "member_entered", new[] { "have entered", "进入了房间" } },
        { "member_exited", new[] { "have exited", "退出了房间" } }
    };

    public void SetCurrentLanguageValue(Language language)
    {
        currentLanguage = language;
    }

    public string GetTotastTip(string key)
    {
        return tips.TryGetValue(key, out string[] texts) ? texts[(int)currentLanguage] : key;
    }
}

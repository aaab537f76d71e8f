/// <summary>
/// The settings that SettingViewScript.configChangedCallback reports.
/// </summary>
public enum GMEConfigType
{
    Microphone,
    Speaker,
    SpatializerAudio,
    RangeAudio,
    ShowAiRage
}

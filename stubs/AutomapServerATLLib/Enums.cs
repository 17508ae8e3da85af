// Stand-in for the control-surface server's COM interop, not the real server.
namespace AutomapServerATLLib
{
    // The GUI uses 26 (edit mode index) and 27 (edited parameter) by number, so no member
    // may take 26 or 27.
    public enum PreferenceType
    {
        preference_FocusDevice = 0,
        preference_RecordAccel = 1,
        preference_FollowOnScreen = 2,
        preference_PickupFlag = 3,
        preference_DisplayNotifications = 5,
        preference_LaunchAtStartup = 6,
        preference_LearnDisable = 7,
        preference_NotificationLength = 31,
        EnableHUI = 32,
        IgnoreHUIHeartbeat = 33,
        Pref_MinLabel = 40,
        Pref_MinInput = 41,
        Pref_ShowMin = 42,
        Pref_RampFromLabel = 43,
        Pref_From = 44,
        Pref_ShowRamp = 45,
        Pref_PaletteDivisionsLabel = 46,
        Pref_Step = 47,
        Pref_Divisions = 48,
        Pref_ShowPalette = 49,
        Pref_RampToLabel = 50,
        Pref_To = 51,
        Pref_ShowRampTo = 52,
        Pref_MaxLabel = 53,
        Pref_MaxInput = 54,
        Pref_ShowMax = 55,
        Pref_Keystroke = 56,
        Pref_ShowParameterMode = 57
    }

    public enum PluginType
    {
        PluginType_VST = 0,
        PluginType_VST3 = 1,
        PluginType_RTAS = 2,
        Pipeline = 3,
        AAP = 4
    }

    public enum PluginWrapStatus
    {
        SUCCESS = 0,
        PARTIAL = 1,
        FAILED = 2
    }
}

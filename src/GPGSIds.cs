/// <summary>
/// Static class holding five achievement ID string constants, so callers refer to them by name
/// rather than by literal.
/// </summary>
public static class GPGSIds
{
    public const string achievement_achievement_5 = "YOUR_ACHIEVEMENT_ID_5";
    public const string achievement_achievement_1 = "YOUR_ACHIEVEMENT_ID_1";
    public const string achievement_achievement_2 = "YOUR_ACHIEVEMENT_ID_2";
    public const string achievement_achievement_3 = "YOUR_ACHIEVEMENT_ID_3";
    public const string achievement_achievement_4 = "YOUR_ACHIEVEMENT_ID_4";
}

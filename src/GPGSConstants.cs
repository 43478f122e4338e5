/// <summary>
/// Maps each achievement name used in the game to the string ID that Google Play Games services
/// expects. The planet achievements and the credits achievement each have their own constant.
/// </summary>
public static class GPGSConstants {
    #pragma warning disable 1591
    public const string achievement_forest_planet_complete = "ACHIEVEMENT_ID_PLACEHOLDER_1";
    public const string achievement_credits_splitter = "ACHIEVEMENT_ID_PLACEHOLDER_2";
    public const string achievement_ocean_planet_complete = "ACHIEVEMENT_ID_PLACEHOLDER_3";
    public const string achievement_mechanical_planet_complete = "ACHIEVEMENT_ID_PLACEHOLDER_4";
    public const string achievement_desert_planet_complete = "ACHIEVEMENT_ID_PLACEHOLDER_5";
    public const string achievement_technology_planet_complete = "ACHIEVEMENT_ID_PLACEHOLDER_6";
    #pragma warning restore 1591
}

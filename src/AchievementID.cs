/// <summary>
/// Identifiers for in-game achievements: one per planet completed, plus one for the credits.
/// </summary>
public enum AchievementID
{
#pragma warning disable 1591
	CompleteForestPlanet = 0,
	CompleteLavaPlanet = 1,
	CompleteDesertPlanet = 2,
	CompleteWaterPlanet = 3,
	CompleteTechPlanet = 4,
	CreditsGame = 100,
	#pragma warning restore 1591
}

/// <summary>
/// Identifiers for the visual themes that a level or planet can use.
/// </summary>
public enum Biome
{
#pragma warning disable 1591
	Forest = 0,
	Lava = 1,
	Moon = 2,
	Tech = 3,
	Desert = 4,
	Snow = 5,
	Aqua = 6,
	Industrial = 7,
	#pragma warning restore 1591
}

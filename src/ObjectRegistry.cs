/*
 * Keeps shared static lists of scene objects grouped by kind, which other systems read directly;
 * for example, ElectricityManager walks arcSources against arcTargets every frame.
 */
using System.Collections.Generic;

public static class ObjectRegistry
{
	public static List<WalkyDude> allCritters = new List<WalkyDude>();
	public static List<WalkyDude> friendlyCritters = new List<WalkyDude>();
	public static List<WalkyDude> enemyCritters = new List<WalkyDude>();
	public static List<CritterTrackerTarget> trackerTargets = new List<CritterTrackerTarget>();
	public static List<Rope> ropes = new List<Rope>();
	public static List<Wobbler> wobblers = new List<Wobbler>();
	public static List<BeamTurret> lasers = new List<BeamTurret>();
	public static List<LandingBeacon> landingBeacons = new List<LandingBeacon>();
	public static List<CritterCapsule> capsules = new List<CritterCapsule>();
	public static List<PowerWirelessConnection> wirelessPowerNodes = new List<PowerWirelessConnection>();
	public static List<PowerArcSource> arcSources = new List<PowerArcSource>();
	/// <summary>
	/// Typed by interface so any IArcTarget can register; a source that is also a target can appear
	/// in both lists.
	/// </summary>
	public static List<IArcTarget> arcTargets = new List<IArcTarget>();
	public static List<WaterTest> fluids = new List<WaterTest>();
	public static List<EscherPlatform> escherPlatforms = new List<EscherPlatform>();
	public static List<Cablecar> cablecars = new List<Cablecar>();
	public static List<Bullet> bullets = new List<Bullet>();

	/// <summary>
	/// Clears the lists in place, so code holding references to these list objects sees them empty.
	/// </summary>
	public static void Cleanup()
	{
		allCritters.Clear();

		friendlyCritters.Clear();
		enemyCritters.Clear();
		trackerTargets.Clear();
		ropes.Clear();
		wobblers.Clear();
		lasers.Clear();
		landingBeacons.Clear();
		wirelessPowerNodes.Clear();
		arcSources.Clear();
		arcTargets.Clear();
		fluids.Clear();
		escherPlatforms.Clear();
		cablecars.Clear();
		bullets.Clear();
	}
}

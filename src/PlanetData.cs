using UnityEngine;
using System;

[ Serializable ]
public class PlanetData 
{
	public enum PlanetType
	{
		Main,
		Bonus
	}

	public string       name;
	public string		realName;

	public int          id              = 0;

	public string[]     levelIDs;

	public PlanetType   type            = PlanetType.Main;

	public bool         hasAchievement   = false;     // Achievement steps should be hard coded in the Achievements script.
	/// <summary>
	/// Looked up in Achievements when hasAchievement is true, so it needs a registered entry there.
	/// </summary>
	public AchievementID completeAchievement;

	public Color        lineColor;
}

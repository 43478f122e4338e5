// Tuning shared by the level-select planets: camera Z pull while a planet is current.
[System.Serializable]
public class LevelSelectPlanetConfig {
	public SuperSimpleTweenSettings hideCamZTween = new SuperSimpleTweenSettings(1f, GoEaseType.SineInOut);
	public SuperSimpleTweenSettings showCamZTween = new SuperSimpleTweenSettings(1f, GoEaseType.SineInOut);
	public PerPlatformFloat planetPullZ = new PerPlatformFloat(3f);
}

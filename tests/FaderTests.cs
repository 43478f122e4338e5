/*
 * Builds a circle fader on a bare object with its own material, 0.5-second fade tweens and a
 * maximum radius of 100. The tests then step the engine host through a full fade-out and fade-in,
 * and through fades started while time is paused.
 */
using UnityEngine;
using Xunit;

public class FaderTests
{
	static CircleFader Fader()
	{
		CircleFader fader = null;
		EngineHost.Build(() => {
			var go = new GameObject("fader");
			go.AddComponent<MeshRenderer>();
			fader = go.AddComponent<CircleFader>();
			fader.faderMaterial = new Material(Shader.Find("fader"));
			fader.fadeOutTween = new SimpleTweenSettings { duration = 0.5f };
			fader.fadeInTween = new SimpleTweenSettings { duration = 0.5f };
			fader.maxRange = 100f;
		});
		// One frame runs after the build, so the fader has had a frame before any test calls it.
		EngineHost.Frame();
		return fader;
	}

	[Fact]
	public void FadeOutClosesTheCircleOnTheSharedMaterialThenFadeInOpensAndHides()
	{
		EngineHost.Reset();
		var fader = Fader();
		bool done = false;
		fader.FadeOut(true, () => done = true);
		// 0.25 s is half of the 0.5 s fade-out, so the radius must lie strictly between open and
		// closed.
		EngineHost.Run(0.25f);
		Assert.InRange(fader.Radius, 1f, 99f);
		// 0.25 + 0.35 = 0.6 s runs past the 0.5 s duration, so the callback has fired and the
		// shared material reads a closed circle.
		EngineHost.Run(0.35f);
		Assert.True(done);
		Assert.Equal(0f, fader.GetComponent<Renderer>().sharedMaterial.GetFloat("innerRadius"));

		fader.FadeIn();
		EngineHost.Run(0.6f);
		Assert.Equal(100f, fader.Radius);
		Assert.False(fader.gameObject.activeSelf);
		Assert.Empty(EngineHost.Errors);
	}

	[Fact]
	public void OnlyAnUnscaledFadeRunsWhilePaused()
	{
		EngineHost.Reset();
		var fader = Fader();
		Time.timeScale = 0f;
		fader.FadeOut();
		EngineHost.Run(1f);
		Assert.Equal(100f, fader.Radius);

		// With time scale at 0, the default fade-out leaves the radius at 100 after a second, but
		// FadeOut(false) still closes it to 0.
		fader.FadeOut(false);
		EngineHost.Run(1f);
		Assert.Equal(0f, fader.Radius);
	}
}

using UnityEngine;
using Xunit;

public class TwitchTests
{
	static TestChatBubble Bubble(string name)
	{
		var bubble = new GameObject(name).AddComponent<TestChatBubble>();
		var text = new GameObject(name + "Text");
		text.AddComponent<MeshFilter>();
		text.AddComponent<MeshRenderer>();
		bubble.chatBubbText = text.AddComponent<tk2dTextMesh>();
		bubble.bubbSprite = new GameObject(name + "Sprite").AddComponent<tk2dSlicedSprite>();
		return bubble;
	}

	[Fact]
	public void ChatMessageShowsInTheViewersBubbleSizedToTheTextThenHides()
	{
		EngineHost.Reset();
		TwitchIRC irc = null;
		TestChatBubble first = null, second = null;
		EngineHost.Build(() => {
			irc = new GameObject("irc").AddComponent<TwitchIRC>();
			var bubbs = new GameObject("bubbs").AddComponent<TestTwitchChatBubbs>();
			bubbs.twitchIRC = irc;
			bubbs.chatBubble = first = Bubble("first");
			bubbs.chatBubble2 = second = Bubble("second");
		});
		EngineHost.Frame();

		irc.HostReceive("viewer", "hello there");
		Assert.Equal("hello there", second.chatBubbText.text);
		Assert.True(second.bubbSprite.gameObject.activeSelf);
		float width = second.chatBubbText.GetComponent<Renderer>().bounds.size.x;
		Assert.True(width > 0);
		Assert.Equal(width * 50f + second.bubblePaddingX, second.bubbSprite.dimensions.x, 3);
		Assert.NotEqual("hello there", first.chatBubbText.text);

		irc.HostReceive("test_user", "hi");
		Assert.Equal("hi", first.chatBubbText.text);

		EngineHost.Run(second.messageLifetime + 0.1f);
		Assert.False(second.chatBubbText.gameObject.activeSelf);
		Assert.False(second.bubbSprite.gameObject.activeSelf);
		Assert.Empty(EngineHost.Errors);
	}
}

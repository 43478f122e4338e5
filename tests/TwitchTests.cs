using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;
using static Setup;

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

	// The viewer list is fetched from chattersURL with the channel filled in (a local server stands in for the chat
	// host) and read from its chatters' viewers; the tester's command goes out on the IRC client.
	[Fact]
	public void ChattersOfTheChannelAreFetchedAsViewerNames()
	{
		EngineHost.Reset();
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		string host = "http://localhost:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
		probe.Stop();
		using var server = new HttpListener();
		server.Prefixes.Add(host);
		server.Start();
		string asked = null;
		server.GetContextAsync().ContinueWith(t => {
			asked = t.Result.Request.Url.AbsolutePath;
			t.Result.Response.OutputStream.Write(Encoding.UTF8.GetBytes("{\"chatters\":{\"moderators\":[\"mod\"],\"viewers\":[\"alice\",\"Bob_42\"]}}"));
			t.Result.Response.Close();
		});
		var oauth = new GameObject("oauth").AddComponent<TestTwitchOAuth>();
		oauth.chattersURL = host + "group/user/{0}/chatters";
		oauth.ircThing = oauth.gameObject.AddComponent<TwitchIRC>();
		oauth.command = "JOIN #somechannel";
		oauth.sendCommand = true;
		List<string> names = null;
		oauth.GetChatters("somechannel", n => names = n);

		Assert.True(SpinWait.SpinUntil(() => { EngineHost.Frame(); return names != null; }, 5000));
		Assert.Equal("/group/user/somechannel/chatters", asked);
		Assert.Equal(new[] { "alice", "Bob_42" }, names);
		Assert.Equal("JOIN #somechannel", Assert.Single(oauth.ircThing.sentCommands));
		Assert.Empty(EngineHost.Errors);
	}

	// A viewer label as a scene wires it: a follower with its name tag a unit above.
	static TwitchCritterController Label(string name)
	{
		var label = Layouts.Make<TwitchCritterController>(name);
		label.followTarget = label.gameObject.AddComponent<FollowTarget>();
		label.nametag = Layouts.Make<tk2dTextMesh>(name + "Tag", label.transform);
		label.nametag.gameObject.AddComponent<MeshRenderer>();
		label.nametag.transform.localPosition = Vector3.up;
		return label;
	}

	// The name goes up in capitals on a level critter's label, which dims once the intro is over and follows the
	// critter as it walks; labels of critters side by side overlap, and the other one is pushed down below this one.
	[Fact]
	public void ViewerNamesLabelTheCrittersFollowThemAndKeepApart()
	{
		Load();
		TwitchCritterController a = null, b = null;
		EngineHost.Build(() => { a = Label("A"); b = Label("B"); });
		WalkyDude lead = ObjectRegistry.friendlyCritters[2];
		a.SetData(lead, "NightOwlStreamer");
		b.SetData(ObjectRegistry.friendlyCritters[1], "speedrunner_fan");
		Assert.Equal("NIGHTOWLSTREAMER", a.nametag.text);
		float start = lead.xform.position.x;
		EngineHost.Run(7f);
		Assert.True(lead.xform.position.x > start + 3f);
		Assert.InRange(lead.xform.position.x - a.nametag.transform.position.x, 0f, 1.2f);
		Assert.Equal(a.nametagIdleAlpha, a.nametag.Alpha, 3);

		Bounds top = a.nametag.GetComponent<Renderer>().bounds;
		Assert.True(top.Intersects(b.nametag.GetComponent<Renderer>().bounds));
		a.CorrectOverlap();
		Assert.Equal(top.center, a.nametag.GetComponent<Renderer>().bounds.center);
		Assert.Equal(top.min.y - 0.1f, b.nametag.GetComponent<Renderer>().bounds.max.y, 4);
		Assert.Empty(EngineHost.Errors);
	}
}

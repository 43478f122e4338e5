/*
 * Routes each message from twitchIRC to a bubble: senders whose name contains "test"
 * (case-sensitive) use chatBubble, and all others use chatBubble2.
 */
using UnityEngine;

public class TestTwitchChatBubbs : MonoBehaviour
{
    public TwitchIRC twitchIRC;
    public TestChatBubble chatBubble;
    public TestChatBubble chatBubble2;

	// Use this for initialization
	private void Start () 
    {
        twitchIRC.OnReceiveMessage += OnReceiveMessage;
	}

    public void OnReceiveMessage(string name, string msg)
    {
        if (name.Contains("test"))
        {
            chatBubble.SetMessage(msg);
        }
        else
        {
            chatBubble2.SetMessage(msg);
        }
    }
}

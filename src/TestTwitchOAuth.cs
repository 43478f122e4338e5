/*
 * Inspector checkboxes act as one-shot buttons: Update sees a ticked box, runs its action and
 * clears the box, so each tick fires once. One action sends a raw command through the IRC client.
 * Another opens the browser on the chat service's token authorization page, built from clientID,
 * redirectURI and scope. A third fetches the channel's viewer list and logs three randomly picked
 * names, which may repeat.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Networking;
using System.Collections.Generic;
using System;
using System.Linq;
using MiniJSON;

public class TestTwitchOAuth : MonoBehaviour
{
    public TwitchIRC ircThing;
    public string command;
    public bool sendCommand;
    public bool getToken;
    public bool getChatters;

    public string clientID = "YOUR_CLIENT_ID";
    public string redirectURI = "http://localhost/twitch.html";
    public string scope = "chat_login";
    public string channelName = "examplechannel";

    public string chattersURL = "https://tmi.twitch.tv/group/user/{0}/chatters";

    IEnumerator GetTokenSequence()
    {
        yield return new WaitForSeconds(1f);

        // Opening a URL is Unity's only way to communicate with the browser
        string url = string.Concat(
            "https://api.twitch.tv/kraken/oauth2/authorize?response_type=token",
            "&client_id=", clientID,
            "&redirect_uri=", redirectURI,
            "&scope=", scope);

        Application.OpenURL(url);
    }

    void Update()
    {
        if (sendCommand)
        {
            ircThing.SendCommand(command);
            sendCommand = false;
        }

        if (getToken)
        {
            StartCoroutine(GetTokenSequence());
            getToken = false;
        }

        if (getChatters)
        {
            getChatters = false;

            // The callback runs on a later frame, once the request coroutine has finished.
            GetChatters(channelName, chatters =>
            {
                // An empty list (no viewers) logs nothing. The index stays below Count only
                // while Random.value is under 1.
                if (chatters.Count == 0)
                    return;
                // Example: 4 viewers and a Random.value of 0.6 give floor(2.4), which is index 2.
                Debug.Log("Random Viewer: " + chatters[Mathf.FloorToInt(chatters.Count * UnityEngine.Random.value)]);
                Debug.Log("Random Viewer: " + chatters[Mathf.FloorToInt(chatters.Count * UnityEngine.Random.value)]);
                Debug.Log("Random Viewer: " + chatters[Mathf.FloorToInt(chatters.Count * UnityEngine.Random.value)]);
            });
        }
    }

    public void GetChatters(string channelName, Action<List<string>> namesCallback)
    {
        // Starts the request as a coroutine on this component, so the call returns at once.
        StartCoroutine(GetChattersSequence(channelName, namesCallback));
    }

    IEnumerator GetChattersSequence(string channelName, Action<List<string>> namesCallback)
    {
        // The {0} in chattersURL is replaced by the channel name.
        var request = UnityWebRequest.Get(string.Format(chattersURL, channelName));
        yield return request.Send();

        var obj = JsonObject.FromJSON(request.downloadHandler.text);
        // Only the "viewers" list under "chatters" is read; any other groups in the reply are
        // ignored.
        var names = obj.GetObject("chatters").GetList("viewers");

        if (namesCallback != null)
        {
            // Each entry is cast to string before the list reaches the callback; a null callback
            // skips delivery.
            namesCallback.Invoke(names.Cast<string>().ToList());
        }
    }
}

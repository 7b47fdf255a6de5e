/*
 * Checks three chat demo pieces: AppSettings turned into chat settings; a channel selector that
 * labels its child Text and, when clicked, makes the ChatGui show its channel; and an AppId
 * checker whose description warns while the chat app id is empty. The UI tests start from a
 * cleared PlayerLoop and move it on by frames.
 */
using Photon.Chat.Demo;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ChatDemoTests
{
    [Fact]
    public void ChatSettingsKeepAFixedRegionAndServerAndLeaveOutTheDefaults()
    {
        var appSettings = new AppSettings { AppIdChat = "chat-id", FixedRegion = "eu", Server = "localhost", Port = 5055 };
        var chat = appSettings.GetChatSettings();
        Assert.Equal(("chat-id", "eu", "localhost", (ushort)5055), (chat.AppIdChat, chat.FixedRegion, chat.Server, chat.Port));

        // Null region and server come through as null rather than being filled in.
        chat = new AppSettings { FixedRegion = null, Server = null }.GetChatSettings();
        Assert.Null(chat.FixedRegion);
        Assert.Null(chat.Server);
    }

    [Fact]
    public void ChannelSelectorShowsItsChannelInTheChatWindowWhenClicked()
    {
        PlayerLoop.Clear();
        var chatGui = new GameObject("Chat").AddComponent<ChatGui>();
        var selector = new GameObject("Selector").AddComponent<ChannelSelector>();
        var label = new GameObject("Label").AddComponent<Text>();
        label.transform.SetParent(selector.transform, false);

        selector.SetChannel("region");
        Assert.Equal("region", label.text);
        // Click must report that it reached a handler on the selector.
        Assert.True(InputModule.Click(selector.gameObject));
        Assert.Equal("region", chatGui.shownChannel);
    }

    [Fact]
    public void AppIdCheckerWarnsUntilAChatAppIdIsSet()
    {
        PlayerLoop.Clear();
        var checker = new GameObject("Checker").AddComponent<ChatAppIdCheckerUI>();
        checker.Description = new GameObject("Description").AddComponent<Text>();
        var appSettings = PhotonNetwork.PhotonServerSettings.AppSettings;

        appSettings.AppIdChat = "";
        PlayerLoop.Frame(0.1f);
        Assert.Contains("Please setup a Chat AppId", checker.Description.text);

        appSettings.AppIdChat = "chat-id";
        PlayerLoop.Frame(0.1f);
        Assert.Equal("", checker.Description.text);
        // The settings object is shared, so the empty app id is put back for later tests.
        appSettings.AppIdChat = "";
    }
}

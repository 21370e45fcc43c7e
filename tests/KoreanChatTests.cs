/*
 * Drives the game's ChatManager one simulated frame at a time through a stubbed Input, and checks
 * what the Korean chat plugin changes. The checks cover committed Hangul against the IME
 * composition, backspace, spacing, the 50-character limit, paste, the Delete key and the config
 * switch that turns the plugin off. Each test opens chat and feeds typed text and composition
 * through Frame. It then reads either the private message buffer by reflection or the sent
 * message. Whether the plugin is loaded is static state shared across tests, so the test that
 * turns the plugin off resets it.
 */
using System.Reflection;
using HarmonyLib;
using TMPro;
using UnityEngine;
using Xunit;

public class KoreanChatTests : GameFolderTest
{
    /// <summary>
    /// Harmony id the plugin patches under; the test that turns the plugin off unpatches by it and
    /// writes its config under it.
    /// </summary>
    private const string Guid = "lanmetro.Korean_Chat";
    private const string Nbsp = "\u00A0";

    /// <summary>
    /// The plugin is loaded, and so patched, once for the test run, again only after the test
    /// that turns it off.
    /// </summary>
    private static bool _loaded;

    private readonly ChatManager _chat;

    /// <summary>
    /// Every test gets a fresh ChatManager with its own text component; only the plugin load is
    /// skipped after the first time.
    /// </summary>
    public KoreanChatTests()
    {
        if (!_loaded)
        {
            new GameObject().AddComponent<Korean_Chat.KoreanChatPlugin>();
            _loaded = true;
        }

        var chatObject = new GameObject();
        _chat = chatObject.AddComponent<ChatManager>();
        _chat.chatText = chatObject.AddComponent<TextMeshProUGUI>();
    }

    /// <summary>
    /// Private buffer being typed; with the plugin on it begins with a no-break space as soon as
    /// chat opens.
    /// </summary>
    private string Message =>
        (string)typeof(ChatManager).GetField("chatMessage", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(_chat);

    /// <summary>
    /// One frame: sets this frame's committed input and IME composition, runs Update, then clears
    /// keys so a paste or Delete isn't seen again next frame.
    /// </summary>
    private void Frame(string typed = "", string composition = "")
    {
        Input.inputString = typed;
        Input.compositionString = composition;
        _chat.SendMessage("Update");
        Input.keysHeld.Clear();
        Input.keysDown.Clear();
    }

    private void Open()
    {
        _chat.chatState = ChatState.Active;
        Frame();
    }

    /// <summary>
    /// Send state makes Update finish the message; the composition given here is what is still
    /// pending at send time.
    /// </summary>
    private string Send(string composition = "")
    {
        _chat.chatState = ChatState.Send;
        Frame("", composition);
        return _chat.sentMessage;
    }

    private void Paste(string clipboard)
    {
        GUIUtility.systemCopyBuffer = clipboard;
        // Ctrl held with V pressed in the same frame triggers the paste.
        Input.keysHeld.Add(KeyCode.LeftControl);
        Input.keysDown.Add(KeyCode.V);
        Frame();
    }

    [Fact]
    public void TypingAddsCommittedHangulAndKeepsTheCompositionOut()
    {
        Open();
        Assert.Equal(Nbsp, Message);

        // ㅎ and then ㄴ are only compositions, so only the committed 하 reaches the buffer, and the
        // space typed after 나 is stored as a no-break space.
        Frame("", "ㅎ");
        Frame("하", "ㄴ");
        Assert.Equal(Nbsp + "하", Message);
        Frame("나 ");
        Assert.Equal(Nbsp + "하나" + Nbsp, Message);
    }

    [Fact]
    public void BackspaceDeletesOnlyWhenNotComposingAndNotJustAfter()
    {
        Open();
        Frame("가");
        // Backspace in a frame that has a composition belongs to the IME, and the frame right
        // after composing is ignored too, so 가 survives both.
        Frame("\b", "ㄴ");
        Frame("\b");
        Assert.Equal(Nbsp + "가", Message);

        Frame("\b");
        Assert.Equal(Nbsp, Message);
        // Backspace on an empty buffer never removes the leading no-break space.
        Frame("\b\b");
        Assert.Equal(Nbsp, Message);
    }

    [Fact]
    public void SpacesBecomeNbspOnlyWithHangulAndTheMessageKeepsItsFirst50()
    {
        Open();
        Frame("a b");
        Assert.Equal(Nbsp + "a b", Message);
        // Adding Hangul also turns the earlier plain space into a no-break space.
        Frame("가");
        Assert.Equal(Nbsp + "a" + Nbsp + "b가", Message);

        // The 60 x's overflow, and the buffer, lead space included, keeps only its first 50
        // characters.
        Frame(new string('x', 60));
        Assert.Equal((Nbsp + "a" + Nbsp + "b가" + new string('x', 60)).Substring(0, 50), Message);
    }

    [Fact]
    public void OpenChatShowsTheCompositionWithTheImeOnAndClosedChatTurnsItOff()
    {
        Open();
        Frame("가", "ㄴ");
        // The composition is drawn underlined in gold after the committed text, with the caret
        // last, which needs rich text on.
        Assert.Equal("가<u><color=#FFD700>ㄴ</color></u>|", _chat.chatText.text);
        Assert.True(_chat.chatText.richText);
        Assert.Equal(IMECompositionMode.On, Input.imeCompositionMode);

        _chat.chatState = ChatState.Inactive;
        Frame();
        Assert.Equal(IMECompositionMode.Off, Input.imeCompositionMode);
    }

    [Fact]
    public void SendStripsTheNbspAndAppendsTheCompositionLeftPending()
    {
        Open();
        Frame("하", "나");
        // The lead no-break space is dropped and the composition still pending from the last frame
        // is appended.
        Assert.Equal("하나", Send());
    }

    [Fact]
    public void SendAppendsNoCompositionTwiceCutsTo50AndSendsEmptyAsEmpty()
    {
        Open();
        Frame("하나");
        // The sent text stays 하나 while 나 is composing: the same syllable isn't appended a second
        // time.
        Assert.Equal("하나", Send("나"));

        Open();
        Frame(new string('x', 49));
        // 49 x's plus the 가나 composition make 51 characters, and the cut to 50 keeps only 가.
        Assert.Equal(new string('x', 49) + "가", Send("가나"));

        Open();
        // Opening chat and typing nothing sends an empty string, not the lead no-break space.
        Assert.Equal("", Send());
    }

    [Fact]
    public void PasteAddsTheClipboardOnOneLine()
    {
        Open();
        // Line breaks are removed and spaces become no-break spaces, since the pasted text has
        // Hangul.
        Paste("안녕 하세요\r\n반가워");
        Assert.Equal(Nbsp + "안녕" + Nbsp + "하세요반가워", Message);
    }

    [Fact]
    public void PasteCutsTo50AndAnEmptyClipboardChangesNothing()
    {
        Open();
        Paste(new string('x', 60));
        // The lead space counts toward the 50, so only 49 of the 60 x's fit.
        Assert.Equal(Nbsp + new string('x', 49), Message);

        Paste("");
        // A clipboard holding only a line break is empty once the break is stripped, so nothing is
        // added.
        Paste("\r\n");
        Assert.Equal(Nbsp + new string('x', 49), Message);
    }

    [Fact]
    public void DeleteIsBlockedOnlyWhileChatIsOpen()
    {
        Input.keysDown.Add(KeyCode.Delete);
        Assert.True(SemiFunc.InputDown(InputKey.Delete));

        _chat.chatState = ChatState.Active;
        Assert.False(SemiFunc.InputDown(InputKey.Delete));
        Input.keysDown.Clear();
    }

    [Fact]
    public void TurnedOffInTheConfigFileNothingIsPatchedAndChatIsTheGamesOwn()
    {
        // Unpatches what the shared load patched before reloading the plugin with the switch off.
        new Harmony(Guid).UnpatchAll(Guid);
        WriteConfig(Guid, "Korean_Chat_Support = false");
        new GameObject().AddComponent<Korean_Chat.KoreanChatPlugin>();
        // Makes the next test's constructor load and patch the plugin again.
        _loaded = false;

        Assert.False(Harmony.HasAnyPatches(Guid));
        Open();
        Frame("a b");
        Input.keysDown.Add(KeyCode.Delete);
        Assert.True(SemiFunc.InputDown(InputKey.Delete));
        // Unpatched, chat keeps the plain space, adds no lead space and ignores the pending
        // composition.
        Assert.Equal("a b", Send("c"));
    }
}

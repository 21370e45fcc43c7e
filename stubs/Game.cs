// A plain stand-in for the game's chat and input, which cannot be had here. It behaves as the
// game's own chat without the plugin: typed characters are added to the message, and sending hands
// the message on and closes chat. The host opens, closes and sends chat through chatState.
using System;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

public enum InputKey { Delete }

public enum ChatState { Inactive, Active, Send }

public class ChatManager : MonoBehaviour
{
    public static ChatManager instance;

    public TextMeshProUGUI chatText;
    public ChatState chatState;
    /// <summary>
    /// The last chat line that was sent, where the host can read it.
    /// </summary>
    public string sentMessage;

    private string chatMessage = "";

    private void Awake()
    {
        instance = this;
    }

    public bool StateIsActive()
    {
        return chatState == ChatState.Active;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        if (chatState == ChatState.Active)
            StateActive();
        else if (chatState == ChatState.Send)
            StateSend();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void StateActive()
    {
        foreach (char ch in Input.inputString)
        {
            if (ch != '\b')
                chatMessage += ch;
            else if (chatMessage.Length > 0)
                chatMessage = chatMessage.Remove(chatMessage.Length - 1);
        }

        if (chatText != null)
            chatText.text = chatMessage + "|";
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void StateSend()
    {
        sentMessage = chatMessage;
        chatMessage = "";
        chatState = ChatState.Inactive;
    }
}

public static class SemiFunc
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool InputDown(InputKey key)
    {
        return Input.GetKeyDown(Enum.Parse<KeyCode>(key.ToString()));
    }
}

// A short host program that does the game's part through the stand-ins in stubs/: it loads both
// plugins as the plugin loader does, then plays one frame for each line read from standard input.
using System;
using System.IO;
using TMPro;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        Application.dataPath = Path.Combine(Path.GetFullPath(args[0]), "REPO_Data");

        var plugins = new GameObject();
        plugins.AddComponent<RPKP_Translation_Patcher>();
        plugins.AddComponent<Korean_Chat.KoreanChatPlugin>();

        var chatObject = new GameObject();
        ChatManager chat = chatObject.AddComponent<ChatManager>();
        chat.chatText = chatObject.AddComponent<TextMeshProUGUI>();

        string line;
        while ((line = Console.ReadLine()) != null && line != "quit")
        {
            Input.inputString = "";
            Input.compositionString = "";
            Input.keysHeld.Clear();
            Input.keysDown.Clear();
            line = line.Replace("\\b", "\b").Replace("\\n", "\n");

            if (line == "open")
                chat.chatState = ChatState.Active;
            else if (line == "close")
                chat.chatState = ChatState.Inactive;
            else if (line == "send")
                chat.chatState = ChatState.Send;
            else if (line == "delete")
                Input.keysDown.Add(KeyCode.Delete);
            else if (line.StartsWith("paste "))
            {
                GUIUtility.systemCopyBuffer = line.Substring("paste ".Length);
                Input.keysHeld.Add(KeyCode.LeftControl);
                Input.keysDown.Add(KeyCode.V);
            }
            else
            {
                // What follows a "|" is the IME composition shown this frame.
                string[] parts = line.Split('|', 2);
                Input.inputString = parts[0];
                Input.compositionString = parts.Length > 1 ? parts[1] : "";
            }

            chat.SendMessage("Update");

            if (line == "send")
                Console.WriteLine("sent: \"" + chat.sentMessage + "\"");
            if (line == "delete")
                Console.WriteLine("Delete key down: " + SemiFunc.InputDown(InputKey.Delete));
            Console.WriteLine("chat: " + chat.chatText.text + "    IME: " + Input.imeCompositionMode);
        }

        Application.Quit();
    }
}

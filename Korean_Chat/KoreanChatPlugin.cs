/*
 * Adds Korean IME input to the game's chat by Harmony-patching ChatManager and SemiFunc, and
 * applies the patches only when the config switch is on at startup. The StateActive prefix
 * snapshots the private chatMessage field, and its postfix rebuilds the message from Unity's typed
 * input, capping it at 50 characters and storing a non-breaking space when it is empty. The Update
 * postfix turns the IME on or off, draws the pending composition, handles Ctrl+V, and records the
 * latest composition. StateSend reads that composition to strip the placeholder and commit
 * unfinished syllables before sending. The Delete key is suppressed while chat is active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;

using HarmonyLib;

using UnityEngine;

using TMPro;

namespace Korean_Chat
{
    [BepInPlugin("lanmetro.Korean_Chat", "Korean_Chat", "1.0.1")]
    public class KoreanChatPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Assigned only when the plugin is enabled, which is also the only case where the patches
        /// that log through it are applied.
        /// </summary>
        internal static ManualLogSource Log;
        internal static Harmony HarmonyInstance;
        internal static ConfigEntry<bool> cfg_Korean_Chat_Support;

        /// <summary>
        /// Character cap applied after typing, pasting and sending; Remove(50) keeps the first 50
        /// characters.
        /// </summary>
        internal const int MaxChatLength = 50;
        /// <summary>
        /// Reflection handle on ChatManager's chatMessage field; null if no such field exists, in
        /// which case the StateActive and StateSend patches do nothing.
        /// </summary>
        internal static readonly FieldInfo ChatMessageField = typeof(ChatManager).GetField(
            "chatMessage", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance
        );

        /// <summary>
        /// Returns true as soon as one character falls in either range; null or empty text gives
        /// false.
        /// </summary>
        internal static bool ContainsKorean(string text)
        {
            if (string.IsNullOrEmpty(text)) return false;
            foreach (var ch in text)
            {
                // Hangul syllables U+AC00-U+D7A3, Compatibility Jamo U+3131-U+318E
                if ((ch >= 0xAC00 && ch <= 0xD7A3) || (ch >= 0x3131 && ch <= 0x318E))
                    return true;
            }
            return false;
        }

        private void Awake()
        {
            cfg_Korean_Chat_Support = Config.Bind(
                "General",
                "Korean_Chat_Support",
                true,
                "true: 채팅에 한국어 지원을 활성화합니다. 채팅을 연 후 한영 변환키를 누르면 한국어 입력이 가능합니다.\nfalse: 한국어 지원을 비활성화합니다."
            );

            // Returning before PatchAll leaves the game's chat untouched for the whole session.
            if (!cfg_Korean_Chat_Support.Value)
            {
                Logger.LogInfo("Korean_Chat is disabled in the config.");
                return;
            }

            Log = Logger;
            Log.LogInfo("Korean_Chat v1.0.0 loaded.");

            HarmonyInstance = new Harmony("lanmetro.Korean_Chat");
            HarmonyInstance.PatchAll();
        }
    }

    // Rebuild the chat message from typed input, keeping IME composition out of it.
    [HarmonyPatch(typeof(ChatManager), "StateActive")]
    internal static class Patch_ChatManager_StateActive
    {
        /// <summary>
        /// Harmony passes __state from this prefix to the postfix, so the postfix sees the message
        /// as it was before the original StateActive ran.
        /// </summary>
        [HarmonyPrefix]
        private static void Prefix(ChatManager __instance, out string __state)
        {
            __state = null;
            if (!KoreanChatPlugin.cfg_Korean_Chat_Support.Value)
                return;

            if (KoreanChatPlugin.ChatMessageField != null)
                __state = KoreanChatPlugin.ChatMessageField.GetValue(__instance) as string ?? "";
        }

        [HarmonyPostfix]
        private static void Postfix(ChatManager __instance, string __state)
        {
            if (!KoreanChatPlugin.cfg_Korean_Chat_Support.Value)
                return;

            if (KoreanChatPlugin.ChatMessageField == null)
                return;

            // The message is rebuilt from the snapshot, which discards whatever the original
            // StateActive wrote this frame.
            string chatMessage = __state ?? "";
            string composition = UnityEngine.Input.compositionString ?? "";
            string inputString = UnityEngine.Input.inputString ?? "";
            int backspaceCount = inputString.Count(c => c == '\b');

            bool isComposing = !string.IsNullOrEmpty(composition);
            // True on the frame a composition ends, i.e. the previous frame had one and this frame
            // has none.
            bool wasComposing = !string.IsNullOrEmpty(_lastComposition) && string.IsNullOrEmpty(composition);
            // Backspaces are ignored while composing or on the frame a composition ends. For
            // example, with no composition, "abc" plus "\b\bx" loses two characters to "a" and
            // then gains "x" to give "ax".
            int charsToRemove = isComposing || wasComposing ? 0 : backspaceCount;

            for (int i = 0; i < charsToRemove && chatMessage.Length > 0; i++)
                chatMessage = chatMessage.Remove(chatMessage.Length - 1);

            inputString = inputString.Replace("\b", "").Replace("\r", "").Replace("\n", "");
            // When the input holds a space, leading input characters that match the message's last
            // character are dropped. "안녕" with input "녕 " drops "녕", stops at the space, and
            // yields "안녕 ".
            if (inputString.Contains(" "))
            {
                while (inputString.Length > 0 && chatMessage.EndsWith(inputString[0].ToString()))
                    inputString = inputString.Substring(1);
            }

            chatMessage += inputString;

            if (chatMessage.Length > KoreanChatPlugin.MaxChatLength)
                chatMessage = chatMessage.Remove(KoreanChatPlugin.MaxChatLength);

            // Done after truncation, so the length is unchanged; any ordinary space in a message
            // with Hangul becomes U+00A0.
            if (KoreanChatPlugin.ContainsKorean(chatMessage))
                chatMessage = chatMessage.Replace(" ", "\u00A0");

            // An empty field is stored as a single non-breaking space; StateSend and
            // HandleComposition strip one leading U+00A0.
            if (string.IsNullOrEmpty(chatMessage))
                chatMessage = "\u00A0";

            KoreanChatPlugin.ChatMessageField.SetValue(__instance, chatMessage);

            // Kept separately from Patch_ChatManager_Update.LastComposition and updated only by
            // this postfix.
            _lastComposition = composition;
        }

        private static string _lastComposition = "";
    }

    // Strip the leading NBSP and append any pending composition before sending the message
    [HarmonyPatch(typeof(ChatManager), "StateSend")]
    internal static class Patch_ChatManager_StateSend
    {
        [HarmonyPrefix]
        private static void Prefix(ChatManager __instance)
        {
            if (!KoreanChatPlugin.cfg_Korean_Chat_Support.Value)
                return;

            if (KoreanChatPlugin.ChatMessageField == null)
                return;

            string chatMessage = KoreanChatPlugin.ChatMessageField.GetValue(__instance) as string ?? "";
            string composition = UnityEngine.Input.compositionString ?? "";
            string lastComposition = Patch_ChatManager_Update.LastComposition;

            // Removes the empty-field placeholder so it is not sent.
            if (chatMessage.StartsWith("\u00A0"))
                chatMessage = chatMessage.Substring(1);

            // Uses the live composition if there is one, otherwise the composition recorded on the
            // last Update. The EndsWith check avoids appending it twice.
            string remaining = !string.IsNullOrEmpty(composition) ? composition : lastComposition;
            if (!string.IsNullOrEmpty(remaining) && !chatMessage.EndsWith(remaining))
                chatMessage += remaining;

            // An empty message is written back as "" rather than the placeholder.
            if (string.IsNullOrEmpty(chatMessage))
            {
                KoreanChatPlugin.ChatMessageField.SetValue(__instance, "");
                return;
            }

            if (chatMessage.Length > KoreanChatPlugin.MaxChatLength)
                chatMessage = chatMessage.Remove(KoreanChatPlugin.MaxChatLength);

            KoreanChatPlugin.ChatMessageField.SetValue(__instance, chatMessage);
        }
    }

    // IME handling and clipboard paste
    [HarmonyPatch(typeof(ChatManager), "Update")]
    internal static class Patch_ChatManager_Update
    {
        /// <summary>
        /// Read by the StateSend prefix; written at the end of each active Update.
        /// </summary>
        internal static string LastComposition = "";
        private static bool _wasActive;

        [HarmonyPostfix]
        private static void Postfix(ChatManager __instance)
        {
            if (!KoreanChatPlugin.cfg_Korean_Chat_Support.Value)
                return;

            if (__instance == null)
                return;

            bool active = __instance.StateIsActive();

            if (active != _wasActive)
            {
                KoreanChatPlugin.Log.LogDebug($"[Korean_Chat] Chat active state changed: {_wasActive} -> {active}");
                _wasActive = active;
            }

            // Outside chat the IME is forced off, so game key input is not composed.
            if (!active)
            {
                UnityEngine.Input.imeCompositionMode = IMECompositionMode.Off;
                return;
            }

            UnityEngine.Input.imeCompositionMode = IMECompositionMode.On;

            if (__instance.chatText != null)
            {
                // Flips the y coordinate of the chat text's position against the screen height
                // before handing it to the IME as the candidate-window position.
                var pos = __instance.chatText.transform.position;
                UnityEngine.Input.compositionCursorPos =
                    new Vector2(pos.x, UnityEngine.Screen.height - pos.y);

                HandleComposition(__instance);
                HandlePaste(__instance);
            }

            // Stored after drawing, so StateSend on a later frame can still commit a composition
            // that the IME has just cleared.
            LastComposition = UnityEngine.Input.compositionString ?? "";
        }

        private static void HandleComposition(ChatManager chatManager)
        {
            if (KoreanChatPlugin.ChatMessageField == null || chatManager.chatText == null)
                return;

            string composition = UnityEngine.Input.compositionString;
            string baseText = KoreanChatPlugin.ChatMessageField.GetValue(chatManager) as string ?? "";

            if (baseText.StartsWith("\u00A0"))
                baseText = baseText.Substring(1);

            // With no composition, the field text is shown with "|" as a cursor.
            if (string.IsNullOrEmpty(composition))
            {
                chatManager.chatText.text = baseText + "|";
                return;
            }

            // Rich text is enabled so the composition appears underlined in gold between the
            // committed text and the cursor.
            chatManager.chatText.richText = true;
            chatManager.chatText.text =
                baseText + "<u><color=#FFD700>" + composition + "</color></u>|";
        }

        // Ctrl+V paste handling
        private static void HandlePaste(ChatManager chatManager)
        {
            // Acts only on the frame V is pressed while either Control key is held.
            if (!(UnityEngine.Input.GetKey(KeyCode.LeftControl) || UnityEngine.Input.GetKey(KeyCode.RightControl)) ||
                !UnityEngine.Input.GetKeyDown(KeyCode.V))
                return;

            string clipboardText = UnityEngine.GUIUtility.systemCopyBuffer;

            if (string.IsNullOrEmpty(clipboardText))
                return;

            // Line breaks are removed; a clipboard holding only line breaks is ignored.
            clipboardText = clipboardText.Replace("\r\n", "").Replace("\n", "").Replace("\r", "");

            if (clipboardText.Length == 0)
                return;

            // The clipboard text is appended to the field as stored, including any leading
            // placeholder. Then the same space replacement and 50-character cap used for typing
            // are applied.
            string chatMessage = (KoreanChatPlugin.ChatMessageField.GetValue(chatManager) as string ?? "") + clipboardText;

            if (KoreanChatPlugin.ContainsKorean(chatMessage))
                chatMessage = chatMessage.Replace(" ", "\u00A0");

            if (chatMessage.Length > KoreanChatPlugin.MaxChatLength)
                chatMessage = chatMessage.Remove(KoreanChatPlugin.MaxChatLength);

            KoreanChatPlugin.ChatMessageField.SetValue(chatManager, chatMessage);

            // This replaces the display HandleComposition set earlier in the same frame.
            if (chatManager.chatText != null)
                chatManager.chatText.text = chatMessage;

            KoreanChatPlugin.Log.LogDebug($"[Korean_Chat] Pasted: '{chatMessage}'");
        }
    }

    // Block the Delete key while chat is active (backspace is handled in ChatManager.StateActive via inputString).
    [HarmonyPatch(typeof(SemiFunc), "InputDown")]
    internal static class Patch_SemiFunc_InputDown_ChatDelete
    {
        [HarmonyPrefix]
        private static bool Prefix(InputKey key, ref bool __result)
        {
            if (!KoreanChatPlugin.cfg_Korean_Chat_Support.Value)
                return true;
            // Returning false skips the original InputDown, and __result = false makes Delete read
            // as not pressed while chat is active.
            if (key == InputKey.Delete &&
                ChatManager.instance != null &&
                ChatManager.instance.StateIsActive())
            {
                __result = false;
                return false;
            }

            return true;
        }
    }
}

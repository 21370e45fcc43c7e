// A plain stand-in for the TextMeshPro text component, which cannot be had here: the text that
// the chat draws, and whether its rich text tags render.
using UnityEngine;

namespace TMPro
{
    public class TextMeshProUGUI : MonoBehaviour
    {
        public string text = "";
        public bool richText;
    }
}

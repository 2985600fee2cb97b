// Stand-in for TextMesh Pro (TMPro): text components that keep their text and style as plain data (nothing is drawn).
using UnityEngine;

namespace TMPro
{
    public enum FontStyles { Normal = 0 }

    /// <summary>A font asset; plain data.</summary>
    public class TextMeshProFont : Object { }

    public struct TMP_LineInfo
    {
        public float lineLength;
    }

    public class TMP_TextInfo
    {
        public TMP_LineInfo[] lineInfo;
    }

    /// <summary>What the two text components share.</summary>
    public abstract class TMP_Text : MonoBehaviour
    {
        public string text = string.Empty;
        public Color color = Color.white;
        public TextMeshProFont font;
        public FontStyles fontStyle;
        public float fontSize = 36f;
        public float lineSpacing;

        /// <summary>Lays the text out on one line; with no font metrics, each character is half the font size wide.</summary>
        public TMP_TextInfo GetTextInfo(string text) =>
            new TMP_TextInfo { lineInfo = new[] { new TMP_LineInfo { lineLength = (text ?? string.Empty).Length * fontSize * 0.5f } } };
    }

    [BlankPlaceholder] public class TextMeshPro : TMP_Text { }

    [BlankPlaceholder] public class TextMeshProUGUI : TMP_Text { }
}

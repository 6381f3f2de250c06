// Stand-in for TextMesh Pro (TMPro): TMP_Text and TextMeshProUGUI as plain text values (no mesh, no
// font), with the rich-text tags left out of the shown characters — written from the game's callers.
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_TextInfo
    {
        /// <summary>The characters shown: the text without its rich-text tags.</summary>
        public int characterCount;
    }

    public abstract class TMP_Text : Graphic
    {
        static readonly Regex Tag = new Regex("<[^<>]+>");

        [SerializeField] private string m_text = string.Empty;
        [SerializeField] private int m_maxVisibleCharacters = 99999;
        private TMP_TextInfo m_textInfo;

        public string text { get => m_text; set => m_text = value ?? string.Empty; }
        public int maxVisibleCharacters { get => m_maxVisibleCharacters; set => m_maxVisibleCharacters = value; }

        /// <summary>Always in step with the text here (the real one updates with the mesh).</summary>
        public TMP_TextInfo textInfo
        {
            get
            {
                m_textInfo ??= new TMP_TextInfo();
                m_textInfo.characterCount = GetParsedText().Length;
                return m_textInfo;
            }
        }

        public void ForceMeshUpdate() { _ = textInfo; }

        /// <summary>The text as shown, rich-text tags removed.</summary>
        public string GetParsedText() => Tag.Replace(m_text ?? string.Empty, string.Empty);
    }

    public class TextMeshProUGUI : TMP_Text { }
}

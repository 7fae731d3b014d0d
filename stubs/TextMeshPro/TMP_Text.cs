// Stand-in for TextMeshPro's TMP_Text, its text info and TMP_TextUtilities: the text keeps what the
// code sets and reads its <link> tags from it; nothing is laid out or drawn.
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = "";

        public virtual string text { get { return m_text; } set { m_text = value ?? ""; } }

        /// <summary>The links of the current text, in order.</summary>
        public TMP_TextInfo textInfo
        {
            get
            {
                return new TMP_TextInfo
                {
                    linkInfo = Regex.Matches(m_text, "<link=\"?([^\">]*)\"?>(.*?)</link>", RegexOptions.Singleline)
                        .Select(m => new TMP_LinkInfo { linkId = m.Groups[1].Value }).ToArray()
                };
            }
        }
    }

    public class TMP_TextInfo
    {
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
    }

    public struct TMP_LinkInfo
    {
        internal string linkId;

        public string GetLinkID()
        {
            return linkId;
        }
    }

    public static class TMP_TextUtilities
    {
        /// <summary>
        /// No glyph is laid out: a position inside the text's rectangle counts as over its first
        /// link; -1 when the text has no link or the position is outside.
        /// </summary>
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            if (text.textInfo.linkInfo.Length == 0 || !RectTransformUtility.RectangleContainsScreenPoint(text.rectTransform, position, camera))
                return -1;
            return 0;
        }
    }
}

// Stand-in for TextMeshPro (TMPro): not part of the project's own code.
// Texts keep their rich-text tags; links are read from the text's <link=ID> tags.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public struct TMP_LinkInfo
    {
        internal string id;
        public int linkTextfirstCharacterIndex;
        public int linkTextLength;

        public string GetLinkID() => id;
    }

    public class TMP_TextInfo
    {
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
    }

    public class TMP_Text : Graphic
    {
        static readonly Regex tag = new Regex(@"<(/?)(\w+)(?:=([^>]*))?>");
        [SerializeField] string m_text = string.Empty;

        /// <summary>
        /// The width of one visible character in the plain one-line layout, and the line's height.
        /// </summary>
        public const float CharacterWidth = 10f;
        public const float LineHeight = 20f;

        public string text { get => m_text; set => m_text = value ?? string.Empty; }

        /// <summary>
        /// The text as shown: its rich-text tags removed.
        /// </summary>
        public string GetParsedText() => tag.Replace(m_text, string.Empty);
        public void SetText(string sourceText) => text = sourceText;

        public float alpha
        {
            get => color.a;
            set => color = new Color(color.r, color.g, color.b, value);
        }

        /// <summary>
        /// The links and where each link's text starts among the characters shown.
        /// </summary>
        public TMP_TextInfo textInfo
        {
            get
            {
                var links = new List<TMP_LinkInfo>();
                var open = new Stack<TMP_LinkInfo>();
                int visible = 0, last = 0;
                foreach (Match m in tag.Matches(m_text))
                {
                    visible += m.Index - last;
                    last = m.Index + m.Length;
                    if (m.Groups[2].Value != "link") continue;
                    if (m.Groups[1].Value == string.Empty) open.Push(new TMP_LinkInfo { id = m.Groups[3].Value, linkTextfirstCharacterIndex = visible });
                    else if (open.Count > 0)
                    {
                        TMP_LinkInfo link = open.Pop();
                        link.linkTextLength = visible - link.linkTextfirstCharacterIndex;
                        links.Add(link);
                    }
                }
                return new TMP_TextInfo { linkInfo = links.ToArray() };
            }
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public static class TMP_TextUtilities
    {
        /// <summary>
        /// The index of the link under the position in the plain one-line layout, -1 when none.
        /// </summary>
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            Vector3 origin = text.transform.position;
            if (position.y < origin.y - TMP_Text.LineHeight / 2 || position.y > origin.y + TMP_Text.LineHeight / 2) return -1;
            int index = Mathf.RoundToInt(Mathf.Round((position.x - origin.x) / TMP_Text.CharacterWidth - 0.5f));
            TMP_LinkInfo[] links = text.textInfo.linkInfo;
            for (int i = 0; i < links.Length; i++)
            {
                if (index >= links[i].linkTextfirstCharacterIndex && index < links[i].linkTextfirstCharacterIndex + links[i].linkTextLength) return i;
            }
            return -1;
        }
    }

    public class TMP_InputField : Behaviour
    {
        public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] string m_Text = string.Empty;
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public string text
        {
            get => m_Text;
            set
            {
                if (m_Text == (value ?? string.Empty)) return;
                m_Text = value ?? string.Empty;
                m_OnValueChanged.Invoke(m_Text);
            }
        }
    }
}

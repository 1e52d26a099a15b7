// Stand-in for TextMesh Pro: texts and the input field.
using UnityEngine;
using UnityEngine.Events;

namespace TMPro
{
    public class TMP_Text : Behaviour
    {
        [SerializeField] string m_text = "";
        public string text { get => m_text; set => m_text = value ?? ""; }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextMeshPro : TMP_Text
    {
    }

    public class TMP_InputField : Behaviour
    {
        [SerializeField] string m_Text = "";
        public UnityEvent<string> onEndEdit = new UnityEvent<string>();

        /// <summary>Setting the text does not raise onEndEdit.</summary>
        public string text { get => m_Text; set => m_Text = value ?? ""; }

        /// <summary>Host input: the user types the text and ends the edit.</summary>
        public void EndEdit(string typed)
        {
            text = typed;
            onEndEdit.Invoke(text);
        }
    }
}

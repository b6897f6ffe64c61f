// Stand-in of the Unity engine (UnityEngine.UI): the graphics (Text, Image, RawImage, Outline). They hold
// what they show; nothing is drawn. State sits in serialized fields so Instantiate copies it.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;

        public virtual Color color { get => m_Color; set => m_Color = value; }
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Text : Graphic
    {
        [SerializeField] private string m_Text = "";
        [SerializeField] private int m_FontSize = 14;

        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
        public int fontSize { get => m_FontSize; set => m_FontSize = value; }

        // Plain measure, no font metrics and no wrapping: the longest line is lineLength * fontSize * 0.5
        // wide and each line fontSize * 1.2 high.
        public virtual float preferredWidth
        {
            get
            {
                int longest = 0;
                foreach (var line in Lines()) longest = Math.Max(longest, line.Length);
                return longest * fontSize * 0.5f;
            }
        }
        public virtual float preferredHeight => Lines().Length * fontSize * 1.2f;

        string[] Lines() => m_Text.Length == 0 ? Array.Empty<string>() : m_Text.Replace("\r\n", "\n").Split('\n');
    }

    public class Image : Graphic
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private bool m_PreserveAspect;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public bool preserveAspect { get => m_PreserveAspect; set => m_PreserveAspect = value; }
    }

    public class RawImage : Graphic
    {
        [SerializeField] private Texture m_Texture;

        public Texture texture { get => m_Texture; set => m_Texture = value; }
    }

    // Only switched on and off (Behaviour.enabled) by the program.
    public class Outline : UIBehaviour { }
}

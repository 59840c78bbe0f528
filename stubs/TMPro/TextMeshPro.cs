// Stand-in for TextMeshPro's 3D text component (TMPro.TextMeshPro) and TextAlignmentOptions. Plain: it
// keeps the text, colours, size and alignment it is given and draws nothing. Its measures
// (preferredWidth, textBounds) are estimated from the length of the text and the font size.
using UnityEngine;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        Left,
        Center
    }

    public class TextMeshPro : MonoBehaviour
    {
        // Width of one character, in world units per unit of font size: an average glyph is half
        // an em wide, and an em is a tenth of the font size.
        const float charWidthPerFontSize = 0.05f;
        // Height of one line, in world units per unit of font size.
        const float lineHeightPerFontSize = 0.1f;

        public string text;
        public Color color = Color.white;
        public Color outlineColor = Color.black;
        public float fontSize = 36f;
        public TextAlignmentOptions alignment = TextAlignmentOptions.Left;

        // The text is laid out in a rect transform and drawn by a mesh renderer on the same object
        // (its sorting order is set there); both are added with the text when missing.
        void Awake()
        {
            if (!(transform is RectTransform))
                gameObject.AddComponent<RectTransform>();
            if (GetComponent<Renderer>() == null)
                gameObject.AddComponent<MeshRenderer>();
        }

        public RectTransform rectTransform
        {
            get
            {
                if (!(transform is RectTransform))
                    gameObject.AddComponent<RectTransform>();
                return (RectTransform)transform;
            }
        }

        // Width the text needs on one line, in local units.
        public float preferredWidth
        {
            get { return (text == null ? 0 : text.Length) * fontSize * charWidthPerFontSize; }
        }

        // Box around the text in local space: it starts at x = 0 when left-aligned and is centred on
        // x = 0 when centred.
        public Bounds textBounds
        {
            get
            {
                float width = preferredWidth;
                float height = string.IsNullOrEmpty(text) ? 0f : fontSize * lineHeightPerFontSize;
                float centerX = alignment == TextAlignmentOptions.Left ? width * 0.5f : 0f;
                return new Bounds(new Vector3(centerX, 0f, 0f), new Vector3(width, height, 0f));
            }
        }

        // The measures above are always up to date, so there is no mesh to rebuild.
        public void ForceMeshUpdate()
        {
        }
    }
}

// Stand-in for UnityEngine.UI's Image, RawImage and Text: what they show, and the quads they build for it.

namespace UnityEngine.UI
{
    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        [SerializeField] Sprite m_Sprite;
        [SerializeField] Type m_Type = Type.Simple;
        [SerializeField] float m_FillAmount = 1f;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; SetAllDirty(); } }
        public Type type { get { return m_Type; } set { m_Type = value; SetVerticesDirty(); } }
        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); SetVerticesDirty(); } }

        // A Filled image covers fillAmount of its rect, from the left.
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            var r = rectTransform.rect;
            float f = m_Type == Type.Filled ? m_FillAmount : 1f;
            if (f > 0f) AddQuad(vh, new Rect(r.x, r.y, r.width * f, r.height), color, new Rect(0, 0, f, 1));
        }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] Texture m_Texture;
        [SerializeField] Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

        public Texture texture { get { return m_Texture; } set { m_Texture = value; SetAllDirty(); } }
        public Rect uvRect { get { return m_UVRect; } set { m_UVRect = value; SetVerticesDirty(); } }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            AddQuad(vh, rectTransform.rect, color, m_UVRect);
        }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] Font m_Font;
        [SerializeField] string m_Text = "";
        [SerializeField] int m_FontSize = 14;
        [SerializeField] TextAnchor m_Alignment = TextAnchor.UpperLeft;

        public virtual string text { get { return m_Text; } set { value = value ?? ""; if (m_Text == value) return; m_Text = value; SetVerticesDirty(); } }
        public Font font { get { return m_Font; } set { m_Font = value; SetAllDirty(); } }
        public int fontSize { get { return m_FontSize; } set { m_FontSize = value; SetVerticesDirty(); } }
        public TextAnchor alignment { get { return m_Alignment; } set { m_Alignment = value; SetVerticesDirty(); } }

        // Width of a character: half the font size, a full one for wide (CJK) characters; line breaks take none.
        float Advance(char c) { return c == '\n' || c == '\r' ? 0f : c >= 0x2E80 ? m_FontSize : m_FontSize * 0.5f; }

        // One quad (4 vertices, 2 triangles) per character, newlines included, laid left to right in lines
        // fontSize high, placed in the rect by the alignment. Quad corners: upper left, upper right, lower right, lower left.
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            var r = rectTransform.rect;
            var lines = m_Text.Split('\n');
            int a = (int)m_Alignment;
            float h = (a % 3) * 0.5f, v = (a / 3) * 0.5f;
            float top = r.yMax - (r.height - lines.Length * m_FontSize) * v;
            Color32 c = color;
            var quad = new UIVertex[4];
            for (int i = 0; i < lines.Length; i++)
            {
                string line = i < lines.Length - 1 ? lines[i] + "\n" : lines[i];
                float width = 0f;
                foreach (var ch in line) width += Advance(ch);
                float x = r.x + (r.width - width) * h, y = top - i * m_FontSize;
                foreach (var ch in line)
                {
                    float w = Advance(ch);
                    for (int k = 0; k < 4; k++) { quad[k] = UIVertex.simpleVert; quad[k].color = c; }
                    quad[0].position = new Vector3(x, y); quad[1].position = new Vector3(x + w, y);
                    quad[2].position = new Vector3(x + w, y - m_FontSize); quad[3].position = new Vector3(x, y - m_FontSize);
                    vh.AddUIVertexQuad(quad);
                    x += w;
                }
            }
        }
    }
}

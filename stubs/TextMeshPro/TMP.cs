// Stand-in for TextMeshPro: no registry serves it, and text is not rendered, so it holds its text and colour.
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : Graphic
    {
        public string text = "";
    }

    public class TextMeshProUGUI : TMP_Text { }
}

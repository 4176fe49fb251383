// Stand-in for the TextMeshPro engine add-on's TMP_Text: a UI graphic that shows a text.
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        public virtual string text { get; set; } = string.Empty;
    }
}

// Stand-in for the TextMeshPro engine add-on's TextMeshProUGUI: a text drawn on the UI canvas.
namespace TMPro
{
    public class TextMeshProUGUI : TMP_Text
    {
    }
}

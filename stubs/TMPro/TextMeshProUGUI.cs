// Stand-in for TMPro.TextMeshProUGUI (TextMeshPro package): the UI text component; everything is in TMP_Text.
namespace TMPro
{
    public class TextMeshProUGUI : TMP_Text
    {
    }
}

// Stand-in for TextMeshPro: the input field's text.
namespace TMPro
{
    public class TMP_InputField : UnityEngine.MonoBehaviour
    {
        public string text { get; set; } = "";
    }
}

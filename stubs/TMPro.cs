// A stand-in for the Unity engine's TextMeshPro text, not the real package: it only holds the text.
namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Behaviour
    {
        public string text = "";
    }
}

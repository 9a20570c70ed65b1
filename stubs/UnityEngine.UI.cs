// A stand-in for the Unity engine's UI image, not the engine: it only holds the fill amount.
namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public float fillAmount = 1;
    }
}

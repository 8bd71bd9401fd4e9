// Stand-in for Unity's UI components (UnityEngine.UI, UnityEngine.EventSystems) and TextMesh Pro's
// TextMeshProUGUI: plain components holding the values the mod reads.
namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text { get; set; } = "";
    }

    public class Toggle : MonoBehaviour
    {
        public bool isOn { get; set; }
    }

    public class Slider : MonoBehaviour
    {
        /// <summary>
        /// The value is not clamped to the range from minValue to maxValue here, unlike Unity's
        /// Slider.
        /// </summary>
        public float value { get; set; }
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1f;
    }

    public class Image : MonoBehaviour
    {
        public Texture mainTexture { get; set; }
    }

    public class RawImage : MonoBehaviour
    {
        public Texture texture { get; set; }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }

        public GameObject currentSelectedGameObject { get; set; }
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.MonoBehaviour
    {
        public string text { get; set; } = "";
    }
}

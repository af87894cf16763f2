// 替身(stand-in)：代替 Unity 的 UnityEngine.UI，只含本專案呼叫的 Image.sprite，不會繪圖。
namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public Sprite sprite { get; set; }
    }
}

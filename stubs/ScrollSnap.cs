// Stand-in for Unity UI Extensions' ScrollSnap (not the real package): it counts the pages under
// its object and goes to the first.
namespace UnityEngine.UI.Extensions
{
    public class ScrollSnap : MonoBehaviour
    {
        public int pageCount { get; private set; }
        public int currentPage { get; private set; }

        public void Awake()
        {
            pageCount = transform.childCount;
            currentPage = 0;
        }
    }
}

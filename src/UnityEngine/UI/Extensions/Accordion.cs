/*
 * Serialized settings for an accordion group: a transition mode and a duration, which are exposed
 * through properties and need a vertical layout group, a content size fitter and a toggle group on
 * the same object.
 */
namespace UnityEngine.UI.Extensions
{
    [RequireComponent(typeof(VerticalLayoutGroup))]
    [RequireComponent(typeof(ContentSizeFitter))]
    [RequireComponent(typeof(ToggleGroup))]
    [AddComponentMenu("UI/Extensions/Accordion/Accordion Group")]
    public class Accordion : MonoBehaviour //used on the parent of accordion element
    {
        [SerializeField]
        private Transition m_Transition;

        [SerializeField]
        private float m_TransitionDuration = 0.3f;
        // state names and transitions
        public Transition transition { get { return m_Transition; } set { m_Transition = value; } }
        public float transitionDuration { get { return m_TransitionDuration; } set { m_TransitionDuration = value; } }

        /// <summary>
        /// The transition defaults to Instant, the enum's first value, and the duration defaults to
        /// 0.3 seconds.
        /// </summary>
        public enum Transition
        {
            Instant,
            Tween,
        }
    }
}

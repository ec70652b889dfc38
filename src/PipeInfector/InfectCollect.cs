/*
 * Moves a UI token toward a target once its animation reports completion. Until then it only
 * tracks its own motion each LateUpdate. After AnimationComplete, each frame steps it toward
 * target, shrinks it and fades it. On the first faded frame it plays the target's "Activate"
 * animation, scores once and schedules DestroyIt.
 */
using UnityEngine;
using Spine.Unity;
using UnityEngine.UI;

namespace Mivalix.PipeInfector
{
    public class InfectCollect : MonoBehaviour
    {
        public RectTransform target;
        public GameManager gameManager;

        private float timeLast;
        private Vector3 velocity;
        private bool toFinal, done;
        private RectTransform rt;
        private Vector3 lastPosition = Vector3.zero;
        private Image image;

        protected void Start()
        {
            rt = GetComponent<RectTransform>();
            image = GetComponent<Image>();
        }
        public void AnimationComplete()
        {
            toFinal = true;
        }

        protected void LateUpdate()
        {
            if (Time.timeScale > 0f)
            {
                // Real time is used, capped at 0.06 s, so a hitch of 0.5 s counts as 0.06 and
                // cannot blow up the per-frame values below.
                float deltaTime = Mathf.Min(0.06f, Time.realtimeSinceStartup - timeLast);
                timeLast = Time.realtimeSinceStartup;

                if (!toFinal)
                {
                    // Position change per second, scaled down by 5000.
                    velocity = ((rt.position - lastPosition) / deltaTime) / 5000f;                    
                    lastPosition = rt.position;
                }
                else
                {                
                    var direction = target.position - rt.position;
                    // Step length is Time.deltaTime × Screen.width × 3, clamped to the remaining
                    // distance so it never overshoots; at 1080 wide and 1/60 s that is 54 units
                    // per frame.
                    var pos = Vector3.ClampMagnitude(direction.normalized * Time.deltaTime * Screen.width * 3f, direction.magnitude);
                    rt.position += pos;
                    // Uses the vector magnitude, so a uniform scale s counts as s×√3 ≈ 1.73s;
                    // starting from scale 1 the result is capped at 0.6.
                    transform.localScale = Mathf.Min(0.6f, transform.localScale.magnitude * Mathf.Max(0.95f, 1f - deltaTime * 2f)) * Vector3.one;
                    // Fully opaque while more than 2 units away, fading to transparent within the
                    // last unit.
                    var alpha = Mathf.Clamp01(direction.magnitude - 1);
                    image.color = new Color(1f, 1f, 1f, alpha);
                    // The done flag keeps the animation, the score and the scheduled destroy to a
                    // single run, since alpha stays below 1 on later frames.
                    if (alpha < 1f && !done)
                    {
                        done = true;
                        target.parent.GetComponent<SkeletonGraphic>().AnimationState.SetAnimation(0, "Activate", false);
                        gameManager.Score();
                        Invoke("DestroyIt", 1.5f);
                    }
                }
            }
        }

        private void DestroyIt()
        {
            // Returns the target's skeleton to looping Idle, then removes the token's whole parent
            // object.
            target.parent.GetComponent<SkeletonGraphic>().AnimationState.SetAnimation(0,"Idle", true);            
            Destroy(transform.parent.gameObject);
        }
    }
}

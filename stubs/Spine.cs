// Stand-in for the Spine runtime (Esoteric Software's Spine-Unity): skeletal animation state, no rendering.
using System.Collections.Generic;

namespace Spine
{
    /// <summary>The animation set on one track.</summary>
    public class TrackEntry
    {
        public int TrackIndex { get; }
        public string Animation { get; }
        public bool Loop { get; }

        public TrackEntry(int trackIndex, string animation, bool loop)
        {
            TrackIndex = trackIndex;
            Animation = animation;
            Loop = loop;
        }
    }

    /// <summary>Keeps the current animation of each track.</summary>
    public class AnimationState
    {
        private readonly Dictionary<int, TrackEntry> tracks = new Dictionary<int, TrackEntry>();

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            var entry = new TrackEntry(trackIndex, animationName, loop);
            tracks[trackIndex] = entry;
            return entry;
        }

        /// <summary>The entry last set on the track, or null if none.</summary>
        public TrackEntry GetCurrent(int trackIndex)
        {
            TrackEntry entry;
            return tracks.TryGetValue(trackIndex, out entry) ? entry : null;
        }
    }

    public class Skeleton
    {
        public bool flipX;
    }
}

namespace Spine.Unity
{
    public class SkeletonAnimation : UnityEngine.MonoBehaviour
    {
        public Spine.AnimationState state = new Spine.AnimationState();
        public float timeScale = 1;

        private readonly Spine.Skeleton skeleton = new Spine.Skeleton();

        public Spine.Skeleton Skeleton
        {
            get { return skeleton; }
        }
    }

    public class SkeletonGraphic : UnityEngine.UI.MaskableGraphic
    {
        private readonly Spine.AnimationState animationState = new Spine.AnimationState();

        public Spine.AnimationState AnimationState
        {
            get { return animationState; }
        }
    }
}

// Stand-in for the Spine runtime (Spine.Unity.SkeletonAnimation and SkeletonDataAsset,
// Spine.AnimationState, TrackEntry, Skeleton): the members the game's scripts call. The skeleton
// data is not here, so every animation lasts one second; tracks play, queue and raise Complete.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Spine
{
    public class TrackEntry
    {
        public int TrackIndex;
        public string Animation;
        public bool Loop;
        public float Delay;
        public float Time;
        public float Duration = 1f;
    }

    public class Skeleton
    {
        public float a = 1f;
    }

    public class AnimationState
    {
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);

        /// <summary>Raised when a non-looping animation ends, and at the end of each loop.</summary>
        public event TrackEntryDelegate Complete;

        internal string owner = "";
        Dictionary<int, TrackEntry> tracks = new Dictionary<int, TrackEntry>();
        Dictionary<int, Queue<TrackEntry>> queued = new Dictionary<int, Queue<TrackEntry>>();

        /// <summary>
        /// Any animation name is accepted here and only logged, where the Spine runtime throws
        /// ArgumentException for a name the skeleton data does not have.
        /// </summary>
        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            Queue(trackIndex).Clear();
            return Begin(new TrackEntry { TrackIndex = trackIndex, Animation = animationName, Loop = loop });
        }

        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
        {
            TrackEntry entry = new TrackEntry { TrackIndex = trackIndex, Animation = animationName, Loop = loop, Delay = delay };
            if (!tracks.ContainsKey(trackIndex))
            {
                return Begin(entry);
            }
            Queue(trackIndex).Enqueue(entry);
            return entry;
        }

        Queue<TrackEntry> Queue(int trackIndex)
        {
            if (!queued.ContainsKey(trackIndex))
            {
                queued[trackIndex] = new Queue<TrackEntry>();
            }
            return queued[trackIndex];
        }

        TrackEntry Begin(TrackEntry entry)
        {
            tracks[entry.TrackIndex] = entry;
            Debug.Log("[spine] " + owner + " track " + entry.TrackIndex + ": " + entry.Animation + (entry.Loop ? " (loop)" : ""));
            return entry;
        }

        public TrackEntry GetCurrent(int trackIndex)
        {
            TrackEntry entry;
            return tracks.TryGetValue(trackIndex, out entry) ? entry : null;
        }

        /// <summary>The animations playing now, by track.</summary>
        public IEnumerable<TrackEntry> Current
        {
            get { return tracks.Values.OrderBy(t => t.TrackIndex); }
        }

        public void Update(float delta)
        {
            foreach (TrackEntry entry in tracks.Values.ToList())
            {
                float before = entry.Time;
                entry.Time += delta;
                Queue<TrackEntry> next = Queue(entry.TrackIndex);
                float start = next.Count == 0 ? -1 : next.Peek().Delay > 0 ? next.Peek().Delay : entry.Duration + next.Peek().Delay;
                if (next.Count > 0 && entry.Time >= start)
                {
                    Begin(next.Dequeue());
                }
                bool ended = entry.Loop ? (int)(entry.Time / entry.Duration) > (int)(before / entry.Duration) : before < entry.Duration && entry.Time >= entry.Duration;
                if (ended && Complete != null)
                {
                    Complete(entry);
                }
            }
        }
    }
}

namespace Spine.Unity
{
    public class SkeletonDataAsset : Object { }

    public class SkeletonAnimation : MonoBehaviour
    {
        public SkeletonDataAsset skeletonDataAsset;
        public bool loop;
        public Skeleton skeleton = new Skeleton();
        AnimationState animationState;
        string animationName;

        public AnimationState state
        {
            get
            {
                if (animationState == null)
                {
                    Initialize(true);
                }
                return animationState;
            }
        }

        /// <summary>The animation playing on track 0; setting it plays that one, looping as the loop field says.</summary>
        public string AnimationName
        {
            get
            {
                TrackEntry entry = state.GetCurrent(0);
                return entry == null ? null : entry.Animation;
            }
            // A null or empty name still starts a track-0 entry here, where spine-unity clears
            // track 0 instead.
            set
            {
                // The state is made first, so a first set starts the animation once, not twice.
                AnimationState current = state;
                animationName = value;
                current.SetAnimation(0, value, loop);
            }
        }

        /// <summary>
        /// The overwrite argument is ignored: the state is always rebuilt, keeping only the last
        /// name set on track 0. Spine-unity instead returns early when the skeleton is already
        /// initialized and overwrite is false.
        /// </summary>
        public void Initialize(bool overwrite)
        {
            animationState = new AnimationState { owner = gameObject.name };
            skeleton = new Skeleton();
            if (animationName != null)
            {
                animationState.SetAnimation(0, animationName, loop);
            }
        }

        void Update()
        {
            state.Update(Time.deltaTime);
        }
    }
}

// Stand-in of the Spine runtimes (Spine21 ... Spine42): the animation state. Tracks hold an animation each and
// advance by the time given to Update; Complete is raised whenever a track passes the end of its animation
// (each loop for looping tracks). The animations' timelines are not applied: the skeleton keeps its setup pose.
using System;
using System.Collections.Generic;

#if SPINE21
namespace Spine21
#elif SPINE30
namespace Spine30
#elif SPINE34
namespace Spine34
#elif SPINE35
namespace Spine35
#elif SPINE36
namespace Spine36
#elif SPINE37
namespace Spine37
#elif SPINE38
namespace Spine
#elif SPINE40
namespace Spine40
#elif SPINE41
namespace Spine41
#elif SPINE42
namespace Spine42
#endif
{
    public class AnimationStateData
    {
#if SPINE21
        public readonly SkeletonData skeletonData;
#else
        internal readonly SkeletonData skeletonData;
#endif

        public AnimationStateData(SkeletonData skeletonData)
        {
            this.skeletonData = skeletonData ?? throw new ArgumentNullException(nameof(skeletonData), "skeletonData cannot be null.");
        }

        public SkeletonData SkeletonData => skeletonData;
    }

    public class TrackEntry
    {
        internal readonly AnimationState state;
        internal readonly int trackIndex;
        internal readonly Animation animation;
        internal readonly bool empty;
        internal float trackTime;
        internal bool completed;

        internal TrackEntry(AnimationState state, int trackIndex, Animation animation, bool loop, bool empty)
        {
            this.state = state;
            this.trackIndex = trackIndex;
            this.animation = animation;
            this.empty = empty;
            Loop = loop;
        }

        public int TrackIndex => trackIndex;
        public Animation Animation => animation;
        public bool Loop { get; set; }
        public float TimeScale { get; set; } = 1;
#if SPINE_GE35
        public float TrackTime { get => trackTime; set => trackTime = value; }
        public float MixDuration { get; set; }
        public float Alpha { get; set; } = 1;
        public event AnimationState.TrackEntryDelegate Complete;
        internal void OnComplete() => Complete?.Invoke(this);
#else
        public float Time { get => trackTime; set => trackTime = value; }
        public float EndTime => animation.Duration;
#endif

        /// <summary>The time within the animation: wraps for looping tracks, stops at the end otherwise.</summary>
        public float AnimationTime
        {
            get
            {
                float duration = animation.Duration;
                if (duration <= 0) return 0;
                return Loop ? trackTime % duration : Math.Min(trackTime, duration);
            }
        }

        public bool IsComplete => trackTime >= animation.Duration;

        public override string ToString() => animation.Name;
    }

    public class AnimationState
    {
#if SPINE_GE35
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);
        public event TrackEntryDelegate Complete;
#else
        public delegate void CompleteDelegate(AnimationState state, int trackIndex, int loopCount);
        public event CompleteDelegate Complete;
#endif
        static readonly Animation EmptyAnimation = new Animation("<empty>", 0);
        readonly AnimationStateData data;
        readonly List<TrackEntry> tracks = new List<TrackEntry>();

        public AnimationState(AnimationStateData data)
        {
            this.data = data ?? throw new ArgumentNullException(nameof(data), "data cannot be null.");
        }

        public AnimationStateData Data => data;
        public float TimeScale { get; set; } = 1;

        // Advances every track by delta seconds (times the state's and the track's time scale), then
        // raises Complete for the tracks that passed the end of their animation.
        public void Update(float delta)
        {
            delta *= TimeScale;
            List<(TrackEntry entry, int loops)> completions = null;
            foreach (var entry in tracks.ToArray())
            {
                if (entry == null) continue;
                float before = entry.trackTime;
                entry.trackTime += delta * entry.TimeScale;
                if (entry.empty) continue;
                float duration = entry.animation.Duration;
                int loops = 0;
                if (duration <= 0)
                {
                    if (!entry.completed || (entry.Loop && delta > 0)) loops = 1;
                }
                else if (entry.Loop)
                {
                    int passed = (int)Math.Floor(entry.trackTime / duration);
                    if (passed > (int)Math.Floor(before / duration)) loops = passed;
                }
                else if (!entry.completed && entry.trackTime >= duration) loops = 1;
                if (loops == 0) continue;
                entry.completed = true;
                (completions ??= new List<(TrackEntry, int)>()).Add((entry, loops));
            }
            if (completions == null) return;
            foreach (var (entry, loops) in completions)
            {
#if SPINE_GE35
                entry.OnComplete();
                Complete?.Invoke(entry);
#else
                Complete?.Invoke(this, entry.trackIndex, loops);
#endif
            }
        }

        // Poses the skeleton for the tracks' current times. In this stand-in the skeleton stays in its
        // setup pose, so there is nothing to apply.
        public void Apply(Skeleton skeleton)
        {
            if (skeleton == null) throw new ArgumentNullException(nameof(skeleton), "skeleton cannot be null.");
        }

        // Plays the named animation from its start on the track. An unknown (or empty) name throws.
        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            var animation = data.skeletonData.FindAnimation(animationName);
            if (animation == null) throw new ArgumentException("Animation not found: " + animationName, nameof(animationName));
            return SetAnimation(trackIndex, animation, loop);
        }

        public TrackEntry SetAnimation(int trackIndex, Animation animation, bool loop)
        {
            if (animation == null) throw new ArgumentNullException(nameof(animation), "animation cannot be null.");
            return SetEntry(new TrackEntry(this, trackIndex, animation, loop, false));
        }

#if SPINE_GE35
        /// <summary>Puts an empty animation on the track (its previous animation mixes out over mixDuration).</summary>
        public TrackEntry SetEmptyAnimation(int trackIndex, float mixDuration)
        {
            var entry = SetEntry(new TrackEntry(this, trackIndex, EmptyAnimation, false, true));
            entry.MixDuration = mixDuration;
            return entry;
        }
#endif

        TrackEntry SetEntry(TrackEntry entry)
        {
            if (entry.trackIndex < 0) throw new ArgumentOutOfRangeException("trackIndex", "trackIndex must be >= 0.");
            while (tracks.Count <= entry.trackIndex) tracks.Add(null);
            tracks[entry.trackIndex] = entry;
            return entry;
        }

        public TrackEntry GetCurrent(int trackIndex) => trackIndex >= 0 && trackIndex < tracks.Count ? tracks[trackIndex] : null;

        public void ClearTrack(int trackIndex)
        {
            if (trackIndex >= 0 && trackIndex < tracks.Count) tracks[trackIndex] = null;
        }

        public void ClearTracks() => tracks.Clear();
    }
}

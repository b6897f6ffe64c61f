// Stand-in of the Live2D Cubism 2 framework (live2d.framework): plays motions over time by priority;
// a motion that is replaced fades out while the new one fades in.
using System;
using System.Collections.Generic;

namespace live2d.framework
{
    public class L2DMotionManager
    {
        class Entry
        {
            public Live2DMotion motion;
            public long startMSec;
            public long fadeOutEndMSec = -1;
            public int fadeOutMSec;
        }

        readonly List<Entry> entries = new List<Entry>();
        int currentPriority;

        /// <summary>True when no motion is playing.</summary>
        public bool isFinished()
        {
            return entries.Count == 0;
        }

        /// <summary>Starts the motion unless one of higher priority is playing; playing motions fade
        /// out. Returns whether it started.</summary>
        public bool startMotionPrio(Live2DMotion motion, int priority)
        {
            if (motion == null) return false;
            if (!isFinished() && priority < currentPriority) return false;
            long now = UtSystem.getUserTimeMSec();
            foreach (Entry e in entries)
            {
                if (e.fadeOutEndMSec >= 0) continue;
                e.fadeOutMSec = e.motion.getFadeOut();
                e.fadeOutEndMSec = now + e.fadeOutMSec;
            }
            entries.Add(new Entry { motion = motion, startMSec = now });
            currentPriority = priority;
            return true;
        }

        /// <summary>Applies the playing motions to the model, drops the finished ones, and returns
        /// whether any motion was applied.</summary>
        public bool updateParam(live2d.Live2DModelUnity model)
        {
            long now = UtSystem.getUserTimeMSec();
            bool updated = false;
            foreach (Entry e in entries.ToArray())
            {
                long t = now - e.startMSec;
                int duration = e.motion.getDurationMSec();
                if (t >= duration || (e.fadeOutEndMSec >= 0 && now >= e.fadeOutEndMSec))
                {
                    entries.Remove(e);
                    continue;
                }
                int fadeIn = e.motion.getFadeIn();
                float weight = fadeIn > 0 ? Math.Min(1f, (float)t / fadeIn) : 1f;
                int fadeOut = e.motion.getFadeOut();
                if (fadeOut > 0)
                    weight *= Math.Min(1f, (float)(duration - t) / fadeOut);
                if (e.fadeOutEndMSec >= 0 && e.fadeOutMSec > 0)
                    weight *= Math.Min(1f, (float)(e.fadeOutEndMSec - now) / e.fadeOutMSec);
                e.motion.updateParam(model, t, weight);
                updated = true;
            }
            if (entries.Count == 0) currentPriority = 0;
            return updated;
        }
    }
}

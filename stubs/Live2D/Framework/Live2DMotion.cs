// Stand-in of the Live2D Cubism 2 framework (live2d.framework): motions read from .mtn text files.
// A .mtn file holds one line per setting or parameter: "$fps=30", "$fadein=ms", "$fadeout=ms",
// "PARAM_ID=v0,v1,..." (one value per frame); "#" starts a comment line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace live2d.framework
{
    /// <summary>A motion: parameter values over time, with fade-in and fade-out times.</summary>
    public class Live2DMotion
    {
        int fadeInMsec;
        int fadeOutMsec;
        float fps = 30f;
        readonly List<KeyValuePair<string, float[]>> tracks = new List<KeyValuePair<string, float[]>>();
        int frameCount;

        /// <summary>Reads a .mtn file; lines that are not settings or value lists are skipped.</summary>
        public static Live2DMotion loadMotion(byte[] buf)
        {
            Live2DMotion motion = new Live2DMotion();
            string text = Encoding.UTF8.GetString(buf);
            foreach (string raw in text.Split('\n'))
            {
                string line = raw.Trim().TrimStart((char)0xFEFF);
                if (line.Length == 0 || line.StartsWith("#")) continue;
                int eq = line.IndexOf('=');
                if (eq <= 0) continue;
                string key = line.Substring(0, eq).Trim();
                string value = line.Substring(eq + 1).Trim();
                if (key.StartsWith("$"))
                {
                    if (!float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float f)) continue;
                    switch (key)
                    {
                        case "$fps": if (f > 0) motion.fps = f; break;
                        case "$fadein": motion.setFadeIn((int)f); break;
                        case "$fadeout": motion.setFadeOut((int)f); break;
                    }
                    continue;
                }
                List<float> values = new List<float>();
                bool ok = true;
                foreach (string token in value.Split(','))
                {
                    string t = token.Trim();
                    if (t.Length == 0) continue;
                    if (!float.TryParse(t, NumberStyles.Float, CultureInfo.InvariantCulture, out float v)) { ok = false; break; }
                    values.Add(v);
                }
                if (!ok || values.Count == 0) continue;
                motion.tracks.Add(new KeyValuePair<string, float[]>(key, values.ToArray()));
                motion.frameCount = Math.Max(motion.frameCount, values.Count);
            }
            return motion;
        }

        public int getFadeIn() => fadeInMsec;
        public int getFadeOut() => fadeOutMsec;
        public void setFadeIn(int msec) => fadeInMsec = Math.Max(0, msec);
        public void setFadeOut(int msec) => fadeOutMsec = Math.Max(0, msec);

        /// <summary>Length in milliseconds.</summary>
        public int getDurationMSec()
        {
            return (int)Math.Round(frameCount * 1000f / fps);
        }

        /// <summary>Applies the values at timeMSec after the start, blended by weight.</summary>
        public void updateParam(live2d.Live2DModelUnity model, long timeMSec, float weight)
        {
            float frame = timeMSec * fps / 1000f;
            int i = (int)Math.Floor(frame);
            float frac = frame - i;
            foreach (KeyValuePair<string, float[]> track in tracks)
            {
                float[] v = track.Value;
                int a = Math.Min(Math.Max(i, 0), v.Length - 1);
                int b = Math.Min(a + 1, v.Length - 1);
                float value = v[a] + (v[b] - v[a]) * (a == b ? 0f : frac);
                model.setParamFloat(track.Key, value, weight);
            }
        }
    }
}

// Stand-in of the Live2D Cubism 2 framework (live2d.framework): pose groups from a pose JSON
// ("parts_visible": [{"group": [{"id": ..., "link": [...]}]}]). In each group one part is shown and
// the others fade to 0; linked parts follow their part. A motion switches the shown part by setting
// the parameter "VISIBLE:" + part id to a non-zero value.
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json.Linq;

namespace live2d.framework
{
    public class L2DPose
    {
        const int FADE_MSEC = 500;

        class Part
        {
            public string id;
            public string[] link;
        }

        readonly List<Part[]> groups = new List<Part[]>();
        readonly List<int> shown = new List<int>();
        long lastMSec = -1;

        public static L2DPose load(byte[] buf)
        {
            L2DPose pose = new L2DPose();
            JObject root = JObject.Parse(Encoding.UTF8.GetString(buf).TrimStart((char)0xFEFF));
            if (root["parts_visible"] is JArray list)
            {
                foreach (JToken entry in list)
                {
                    if (!(entry["group"] is JArray group)) continue;
                    List<Part> parts = new List<Part>();
                    foreach (JToken p in group)
                    {
                        string id = (string)p["id"];
                        if (string.IsNullOrEmpty(id)) continue;
                        List<string> link = new List<string>();
                        if (p["link"] is JArray links)
                            foreach (JToken l in links) link.Add((string)l);
                        parts.Add(new Part { id = id, link = link.ToArray() });
                    }
                    if (parts.Count == 0) continue;
                    pose.groups.Add(parts.ToArray());
                    pose.shown.Add(0);
                }
            }
            return pose;
        }

        /// <summary>Sets the part opacities of every group: the first update shows the chosen part at
        /// once, later ones fade over FADE_MSEC.</summary>
        public void updateParam(live2d.Live2DModelUnity model)
        {
            long now = UtSystem.getUserTimeMSec();
            float step = lastMSec < 0 ? 1f : Math.Max(0f, (now - lastMSec) / (float)FADE_MSEC);
            lastMSec = now;
            for (int g = 0; g < groups.Count; g++)
            {
                Part[] parts = groups[g];
                for (int i = 0; i < parts.Length; i++)
                {
                    if (model.getParamFloat("VISIBLE:" + parts[i].id) != 0f)
                    {
                        shown[g] = i;
                        break;
                    }
                }
                for (int i = 0; i < parts.Length; i++)
                {
                    float cur = model.getPartsOpacity(parts[i].id);
                    float target = i == shown[g] ? 1f : 0f;
                    float next = cur < target ? Math.Min(target, cur + step) : Math.Max(target, cur - step);
                    model.setPartsOpacity(parts[i].id, next);
                    foreach (string l in parts[i].link)
                        model.setPartsOpacity(l, next);
                }
            }
        }
    }
}

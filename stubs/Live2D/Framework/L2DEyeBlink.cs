// Stand-in of the Live2D Cubism 2 framework (live2d.framework): eye blink, a timed close and open of
// the eye-open parameters every few seconds.
using System;

namespace live2d.framework
{
    public class L2DEyeBlink
    {
        const string PARAM_EYE_L_OPEN = "PARAM_EYE_L_OPEN";
        const string PARAM_EYE_R_OPEN = "PARAM_EYE_R_OPEN";
        const int BLINK_INTERVAL_MSEC = 4000;
        const int CLOSING_MSEC = 100;
        const int CLOSED_MSEC = 50;
        const int OPENING_MSEC = 150;

        readonly Random random = new Random();
        long nextBlinkMSec = -1;

        /// <summary>Sets both eye-open parameters: 1 open, 0 closed, in between while blinking.</summary>
        public void updateParam(live2d.Live2DModelUnity model)
        {
            long now = UtSystem.getUserTimeMSec();
            if (nextBlinkMSec < 0) nextBlinkMSec = now + NextInterval();
            float open = 1f;
            long t = now - nextBlinkMSec;
            if (t >= 0)
            {
                if (t < CLOSING_MSEC) open = 1f - (float)t / CLOSING_MSEC;
                else if (t < CLOSING_MSEC + CLOSED_MSEC) open = 0f;
                else if (t < CLOSING_MSEC + CLOSED_MSEC + OPENING_MSEC) open = (float)(t - CLOSING_MSEC - CLOSED_MSEC) / OPENING_MSEC;
                else nextBlinkMSec = now + NextInterval();
            }
            model.setParamFloat(PARAM_EYE_L_OPEN, open);
            model.setParamFloat(PARAM_EYE_R_OPEN, open);
        }

        // Between half and one and a half times the base interval, so blinks do not look mechanical.
        long NextInterval()
        {
            return BLINK_INTERVAL_MSEC / 2 + random.Next(BLINK_INTERVAL_MSEC);
        }
    }
}

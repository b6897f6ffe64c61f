// Stand-in of the Live2D Cubism 2 core (live2d): the library entry point and its clock.
using System;
using UnityEngine;

namespace live2d
{
    public static class Live2D
    {
        /// <summary>Starts the library: the plain core has nothing to set up.</summary>
        public static void init()
        {
        }
    }

    public static class UtSystem
    {
        /// <summary>The user time in milliseconds: the game clock (Time.time), so the host's frame
        /// loop drives motions and blinks.</summary>
        public static long getUserTimeMSec()
        {
            return (long)Math.Round(Time.time * 1000.0);
        }
    }
}

// Stand-in for the audio output device: every sound that starts is printed and kept by clip name.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace StandIn
{
    /// <summary>The speaker: prints "♪ clip name" for each sound that starts.</summary>
    public static class Speaker
    {
        /// <summary>Clip names of the sounds started since the last reset, in order.</summary>
        public static readonly List<string> Played = new List<string>();

        internal static void Play(AudioClip clip)
        {
            Played.Add(clip.name);
            Console.WriteLine("♪ " + clip.name);
        }
    }
}

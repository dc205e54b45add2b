// Stand-in for Unity's UnityEngine.Audio.AudioMixer: exposed parameters kept by name.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    /// <summary>A mixer: exposed float parameters (volumes in dB) stored by name.</summary>
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            parameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => parameters.TryGetValue(name, out value);
    }
}

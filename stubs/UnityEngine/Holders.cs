// Stand-in for Unity's rendering and audio components: no registry serves Unity, and the renderer
// and audio device are not rebuilt, so these hold their values. AudioSource plays for its clip's
// length and records what it played, for the host to print what was heard.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Sprite : Object { }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool enabled = true;
    }

    public class Camera : Behaviour
    {
        public Color backgroundColor;
    }

    public class LineRenderer : Component
    {
        public bool useWorldSpace = true;
        public Vector3[] positions = new Vector3[0];

        public int positionCount
        {
            set => System.Array.Resize(ref positions, value);
        }

        public void SetPosition(int index, Vector3 position) => positions[index] = position;
    }

    public class ParticleSystem : Component
    {
        public MinMaxGradient startColor;
        public MainModule main => new(this);
        public void Play() { }

        public struct MainModule
        {
            readonly ParticleSystem _system;
            internal MainModule(ParticleSystem system) => _system = system;

            public MinMaxGradient startColor
            {
                get => _system.startColor;
                set => _system.startColor = value;
            }
        }

        public struct MinMaxGradient
        {
            public Color colorMin;
            public MinMaxGradient(Color min, Color max) => colorMin = min;
        }
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new() { name = name, length = (float)lengthSamples / frequency };
    }

    public class AudioSource : Behaviour
    {
        /// <summary>Every clip started, for the host to print; the host clears it.</summary>
        public static readonly List<string> Heard = new();
        public AudioClip clip;
        public float volume = 1f, pitch = 1f, spatialBlend;
        public bool loop;
        bool _playing;
        float _end;

        public bool isPlaying => _playing && (loop || Time.time < _end);

        public void Play()
        {
            _playing = true;
            _end = Time.time + (clip == null ? 0f : clip.length / Mathf.Abs(pitch));
            Heard.Add(clip == null ? "(none)" : clip.name);
        }

        public void Stop() => _playing = false;
    }
}

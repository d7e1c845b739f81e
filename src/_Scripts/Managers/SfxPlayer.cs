using System.Collections.Generic;
using _Scripts.Scriptable_Objects.Configs;
using UnityEngine;

namespace _Scripts.Managers
{
    /// <summary>
    /// Plays the named sounds of the SfxConfig on reused copies of its SfxObject source.
    /// </summary>
    public class SfxPlayer
    {
        private readonly SfxConfig _config;
        private readonly Dictionary<string, Sound> _sounds = new();
        private readonly List<AudioSource> _sources = new();

        public SfxPlayer(SfxConfig config)
        {
            _config = config;
        }

        public void Initialize()
        {
            // A later sound with the same name replaces an earlier one.
            _sounds.Clear();
            foreach (var sound in _config.Sounds)
                _sounds[sound.name] = sound;
        }

        /// <summary>
        /// Plays as a 2D sound.
        /// </summary>
        public void Play(string name) => Play(name, null, 1f);

        public void Play(string name, float volume) => Play(name, null, volume);

        /// <summary>
        /// Plays at a world position with the config's global spatial blend.
        /// </summary>
        public void Play(string name, Vector3 position) => Play(name, position, 1f);

        private void Play(string name, Vector3? position, float volume)
        {
            if (!_sounds.TryGetValue(name, out var sound))
            {
                Debug.LogWarning($"Sound '{name}' not found");
                return;
            }

            // Every layer plays at once, each a random clip of its own at its own volume and pitch.
            foreach (var layer in sound.layers)
            {
                if (layer.clips.Length == 0) continue;

                var source = GetFreeSource();
                source.clip = layer.clips[Random.Range(0, layer.clips.Length)];
                source.volume = layer.volume * volume;
                source.pitch = layer.pitch;
                source.spatialBlend = position.HasValue ? _config.GlobalSpatialBlend : 0f;
                if (position.HasValue)
                    source.transform.position = position.Value;
                source.Play();
            }
        }

        private AudioSource GetFreeSource()
        {
            // A source that finished its clip is reused, so a long run does not pile them up.
            foreach (var source in _sources)
                if (source != null && !source.isPlaying)
                    return source;

            var created = Object.Instantiate(_config.SfxObject);
            _sources.Add(created);
            return created;
        }
    }
}

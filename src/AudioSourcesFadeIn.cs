/*
 * Silences a set of audio sources on load and records their inspector volumes. When the mission
 * briefing completes, it starts them all and tweens each back up to its recorded volume, and it
 * kills any tweens still alive on destroy.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using VContainer;
using VContainer.Unity;

public class AudioSourcesFadeIn : MonoBehaviour
{
    [SerializeField] AudioSource[] _audioSources;
    [SerializeField] float _fadeDuration = 1.5f;
    [SerializeField] Ease _ease = Ease.OutQuad;

    float[] _targetVolumes;

    readonly List<Tween> _tweens = new();

    void Awake()
    {
        _targetVolumes = new float[_audioSources.Length];

        for (var i = 0; i < _audioSources.Length; i++)
        {
            var src = _audioSources[i];
            // The inspector volume becomes the fade target, so it must be read before it is
            // zeroed.
            _targetVolumes[i] = src.volume;
            src.volume = 0f;
            src.Stop();
        }
    }

    void Start()
    {
        MissionBriefingView.OnBriefingCompleted += PlayAndFadeIn;
    }

    void OnDestroy()
    {
        MissionBriefingView.OnBriefingCompleted -= PlayAndFadeIn;

        foreach (var tween in _tweens)
            tween?.Kill();
    }

    void PlayAndFadeIn()
    {
        for (var i = 0; i < _audioSources.Length; i++)
        {
            var src = _audioSources[i];
            src.Play();

            // SetUpdate(true) runs the fade on unscaled time, so it still completes while
            // Time.timeScale is zero.
            var tween = src.DOFade(_targetVolumes[i], _fadeDuration)
                .SetEase(_ease)
                .SetUpdate(true);

            _tweens.Add(tween);
        }
    }
}

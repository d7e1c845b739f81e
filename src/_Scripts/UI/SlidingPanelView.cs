/*
 * Slides a UI panel in from, or out to, one canvas edge with DOTween and toggles its CanvasGroup
 * to match. The rect's anchored position at first use is stored as the shown position. The hidden
 * position is recomputed from it through GetHiddenPosition on every call. Each show or hide first
 * kills the rect's running tween, so a new call takes over mid-animation. SetUpdate(true) runs the
 * tweens on unscaled time, so they still play while Time.timeScale is zero.
 */
using System;
using _Scripts.Managers;
using _Scripts.Utility.Extensions;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UnityEngine;
using VContainer;

namespace _Scripts.UI
{
    public class SlidingPanelView : MonoBehaviour
    {
        [SerializeField] private bool _startsHidden = true;
        
        [Header("Show")]
        [SerializeField] private float _showTime = 0.5f;
        [SerializeField] private Ease _showEase = Ease.OutCubic;

        [Header("Hide")]
        [SerializeField] private float _hideTime = 0.5f;
        [SerializeField] private Ease _hideEase = Ease.OutCubic;
        
        [Header("Slide Animation")]
        [SerializeField] private SlideDirection _direction;
        [SerializeField] private RectTransform _rect;
        [SerializeField] private CanvasGroup _cg;
        
        [Header("FX")]
        [SerializeField] private string _openSfx = "WindowOpen";
        
        private Vector2 _shownPos;
        private bool _isInitialized;
        
        private SfxPlayer _sfxPlayer;

        /// <summary>
        /// Method injection supplies the player that ShowAsync uses, so it must run before any
        /// show.
        /// </summary>
        [Inject]
        public void Construct(SfxPlayer sfxPlayer)
        {
            _sfxPlayer = sfxPlayer;
        }
        
        private void Awake()
        {
            EnsureInitialized();

            if (_startsHidden)
            {
                HideInstant();
            }
        }
        
        public async UniTask ShowAsync()
        {
            EnsureInitialized();
            _rect.DOKill();

            _sfxPlayer.Play(_openSfx, 1f);
            
            // Snapping to the hidden spot first makes every show start off-screen, even if a hide
            // was interrupted halfway.
            _rect.anchoredPosition = _rect.GetHiddenPosition(_direction, _shownPos);
            // The group is revealed before the slide so the panel is visible while it moves in.
            _cg.Show();

            await _rect.DOAnchorPos(_shownPos, _showTime)
                .SetEase(_showEase)
                .SetUpdate(true);
        }

        public async UniTask HideAsync()
        {
            EnsureInitialized();
            _rect.DOKill();

            Vector2 hiddenPos = _rect.GetHiddenPosition(_direction, _shownPos);

            await _rect.DOAnchorPos(hiddenPos, _hideTime)
                .SetEase(_hideEase)
                .SetUpdate(true);

            // Hiding the group only after the tween finishes keeps the panel visible while it
            // slides out.
            _cg.Hide();
        }

        public void HideInstant()
        {
            EnsureInitialized();
            _rect.DOKill();
            _rect.anchoredPosition = _rect.GetHiddenPosition(_direction, _shownPos);
            _cg.Hide();
        }

        /// <summary>
        /// Awake and every public method call this, so the shown position is captured before
        /// anything moves the rect. If it were captured after HideInstant, the off-screen position
        /// would be stored as the shown one.
        /// </summary>
        private void EnsureInitialized()
        {
            if (_isInitialized) return;
            _shownPos = _rect.anchoredPosition;
            _isInitialized = true;
        }
    }
}

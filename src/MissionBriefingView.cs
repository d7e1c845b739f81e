/*
 * Runs a paged briefing when the scene starts. It docks the drill and the spark system, slides the
 * panel in over a backdrop, and lets the button, Enter or Space step through the pages. Each page
 * shows either its custom content object or the shared header and body text. After the last page
 * the panel hides, both systems are undocked and the static OnBriefingCompleted event fires.
 * _isTransitioning blocks input during a page fade, and _isCompleted blocks it after the briefing
 * ends.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using VContainer;
using _Scripts.UI;

public class MissionBriefingView : MonoBehaviour
{
    /// <summary>
    /// One page of the briefing. When CustomContent is set, it replaces the text block, and Header,
    /// HeaderColor and Body are ignored.
    /// </summary>
    [System.Serializable]
    public struct BriefingPage
    {
        public string Header;
        public Color HeaderColor;
        [TextArea] public string Body;
        public GameObject CustomContent;
    }

    [Header("Panel & Controls")]
    [SerializeField] private SlidingPanelView _panel;
    [SerializeField] private BackdropView _backdrop;
    [SerializeField] private Button _actionButton;
    [SerializeField] private TMP_Text _buttonLabel;

    [Header("Content")]
    [SerializeField] private CanvasGroup _contentGroup;
    [SerializeField] private GameObject _textContainer;
    [SerializeField] private TMP_Text _headerText;
    [SerializeField] private TMP_Text _bodyText;
    [SerializeField] private BriefingPage[] _pages;

    [Header("Labels")]
    [SerializeField] private string _nextLabel = "-> next";
    [SerializeField] private string _beginLabel = "-> begin";

    private int _currentPageIndex;
    /// <summary>
    /// True while a page cross-fade runs, so any press during the fade is dropped.
    /// </summary>
    private bool _isTransitioning;
    private bool _isCompleted;
    private DrillController _drill;
    private SparkSystem _sparkSystem;

    public static event System.Action OnBriefingCompleted;

    [Inject]
    public void Construct(DrillController drill, SparkSystem sparkSystem)
    {
        _drill = drill;
        _sparkSystem = sparkSystem;
    }

    private void Start()
    {
        _drill.SetDocked(true);
        _sparkSystem.SetDocked(true);

        // Showing page 0 needs at least one entry in _pages.
        ApplyPage(0);

        _actionButton.onClick.AddListener(OnActionClicked);

        _backdrop.Show();
        _panel.ShowAsync().Forget();
    }

    private void OnDestroy()
    {
        _actionButton.onClick.RemoveListener(OnActionClicked);
    }

    private void Update()
    {
        if (_isCompleted || _isTransitioning) return;

        var keyboard = Keyboard.current;
        if (keyboard != null)
        {
            if (keyboard.enterKey.wasPressedThisFrame || keyboard.spaceKey.wasPressedThisFrame)
            {
                OnActionClicked();
            }
        }
    }

    private void OnActionClicked()
    {
        if (_isCompleted || _isTransitioning) return;

        // Every page before the last one advances, and the last page starts the mission. With
        // three pages, indices 0 and 1 advance and index 2 begins.
        if (_currentPageIndex < _pages.Length - 1)
        {
            SwitchPageAsync(_currentPageIndex + 1).Forget();
        }
        else
        {
            BeginMissionAsync().Forget();
        }
    }

    private async UniTaskVoid SwitchPageAsync(int nextIndex)
    {
        _isTransitioning = true;

        // The content fades out over 0.2s and is swapped while invisible. It then fades back in
        // over 0.3s.
        await _contentGroup.DOFade(0f, 0.2f).ToUniTask();
        ApplyPage(nextIndex);
        await _contentGroup.DOFade(1f, 0.3f).ToUniTask();

        _isTransitioning = false;
    }

    private async UniTaskVoid BeginMissionAsync()
    {
        _isCompleted = true;
        _actionButton.interactable = false;

        _backdrop.Hide();
        // Both systems stay docked until the panel has finished sliding out, so play does not
        // start behind the panel.
        await _panel.HideAsync();

        _drill.SetDocked(false);
        _sparkSystem.SetDocked(false);
        OnBriefingCompleted?.Invoke();
    }

    private void ApplyPage(int index)
    {
        _currentPageIndex = index;

        // Every page's custom object is toggled here, so only the current page's object stays
        // active.
        for (int i = 0; i < _pages.Length; i++)
            if (_pages[i].CustomContent != null)
                _pages[i].CustomContent.SetActive(i == index);

        var page = _pages[index];
        bool hasCustomContent = page.CustomContent != null;

        _textContainer.SetActive(!hasCustomContent);

        if (!hasCustomContent)
        {
            _headerText.text = page.Header;
            _headerText.color = page.HeaderColor;
            _bodyText.text = page.Body;
        }

        // The label reads "next" on every page except the last, which reads "begin".
        _buttonLabel.text = index < _pages.Length - 1 ? _nextLabel : _beginLabel;
    }
}

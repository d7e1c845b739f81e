/*
 * Shows the player's gold through a format string and pops the label's scale on every change. The
 * initial value written in Start also pops.
 */
using UnityEngine;
using TMPro;
using _Scripts.Utility.Extensions;
using VContainer;

public class GoldView : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI _goldText;
    [SerializeField] private string _format = "{0}";

    private CurrencyService _currencyService;

    [Inject]
    public void Construct(CurrencyService currencyService) => _currencyService = currencyService;

    private void Start()
    {
        UpdateText(_currencyService.Gold);
        _currencyService.OnGoldChanged += UpdateText;
    }

    private void OnDestroy() => _currencyService.OnGoldChanged -= UpdateText;

    private void UpdateText(int amount)
    {
        // The amount is argument 0 of _format, so a format of "{0} g" turns 25 into "25 g".
        _goldText.text = string.Format(_format, amount);

        _goldText.transform.DoScalePop(scaleMult: 1.3f, inTime: 0.07f);
    }
}

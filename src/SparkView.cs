/*
 * Keeps a slider in step with the spark system's normalized charge. It sets the value on enable
 * and then on every charge change until the object is disabled.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VContainer;

public class SparkView : MonoBehaviour
{
    [SerializeField] private Slider _chargeSlider;

    private SparkSystem _sparkSystem;

    [Inject]
    public void Construct(SparkSystem sparkSystem)
    {
        _sparkSystem = sparkSystem;
    }

    private void OnEnable()
    {
        _sparkSystem.OnChargeChanged += UpdateView;
        UpdateView(_sparkSystem.ChargeNormalized);
    }

    private void OnDisable() 
    {
        _sparkSystem.OnChargeChanged -= UpdateView;
    }

    private void UpdateView(float normalizedCharge) 
    {
        // The value is assigned as it comes, so the slider's own min and max decide how it is
        // clamped.
        _chargeSlider.value = normalizedCharge;
    }
}

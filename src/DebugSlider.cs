/*
 * Keeps a UI slider and a text field showing the same clamped float. It raises onValueChanged when
 * either control is edited or the value is set from code. A suppress flag stops programmatic
 * updates from echoing back through the controls' own callbacks.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DebugSlider : MonoBehaviour
{
    [SerializeField] private Slider slider;
    [SerializeField] private TextMeshProUGUI label;
    [SerializeField] private TMP_InputField inputField;

    public event Action<float> onValueChanged;

    public float value
    {
        get => slider.value;
        // Setting the value from code clamps it, updates both controls and notifies listeners.
        set => SetValue(value, true);
    }

    private bool _suppress;

    private void Awake()
    {
        slider.onValueChanged.AddListener(OnSliderChanged);
        inputField.onEndEdit.AddListener(OnInputChanged);
    }

    public void Setup(string labelText, float min, float max, float initial)
    {
        if (label) label.text = labelText;
        slider.minValue = min;
        slider.maxValue = max;
        // The initial value is applied silently, so no listener is called for it.
        SetValue(initial, false);
    }

    private void SetValue(float v, bool notify)
    {
        // For example, with a range of 0–2, 5 becomes 2. The text shows at most three decimals, so
        // 1.23456 appears as "1.235".
        v = Mathf.Clamp(v, slider.minValue, slider.maxValue);
        // The slider's own onValueChanged fires during the assignment below; this flag makes
        // OnSliderChanged ignore it.
        _suppress = true;
        slider.value = v;
        inputField.text = v.ToString("0.###");
        _suppress = false;

        if (notify) onValueChanged?.Invoke(v);
    }

    private void OnSliderChanged(float v)
    {
        if (_suppress) return;
        inputField.text = v.ToString("0.###");
        onValueChanged?.Invoke(v);
    }

    private void OnInputChanged(string s)
    {
        if (_suppress) return;
        // Parsed input goes through SetValue, so an out-of-range entry is clamped and rewritten in
        // the field.
        if (float.TryParse(s, out float v))
            SetValue(v, true);
        else // вернуть прошлое значение если ошибка
            inputField.text = slider.value.ToString("0.###");
    }
}

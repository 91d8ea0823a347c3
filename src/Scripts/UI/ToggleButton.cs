using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Base of the settings toggles: a UI Toggle on the same object; each change of its value is passed
/// to OnValueChanged, and SetToggle sets the value from code.
/// </summary>
[RequireComponent(typeof(Toggle))]
public abstract class ToggleButton : MonoBehaviour
{
    private Toggle _toggle;

    protected virtual void Awake()
    {
        _toggle = GetComponent<Toggle>();
        _toggle.onValueChanged.AddListener(OnValueChanged);
    }

    protected void SetToggle(bool isOn)
    {
        if (_toggle.isOn == isOn)
            OnValueChanged(isOn);
        else
            _toggle.isOn = isOn;
    }

    protected abstract void OnValueChanged(bool param);
}

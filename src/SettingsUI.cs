/*
 * Settings panel whose Init stores the Root and MenuUI references. It also wires the close,
 * language and to-menu buttons and the three sliders to their handlers. Closing deactivates the
 * panel's GameObject.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SettingsUI : MonoBehaviour
{
    Root _root;
    MenuUI _menuUi;
    public Button closeButton, languageButton, toMenuButton;
    public Slider sfxSlider, musicSlider, sensetivitySlider;

    public GameObject EnFlag, RuFlag;
    [HideInInspector] public float sens;

    public void Init(Root root, MenuUI menuUi)
    {
        _root = root;
        _menuUi = menuUi;
        closeButton.onClick.AddListener(CloseButtonPress);
        languageButton.onClick.AddListener(LanguageButtonPress);
        toMenuButton.onClick.AddListener(ToMenuButtonPress);

        sfxSlider.onValueChanged.AddListener(SfxSliderChange);
        musicSlider.onValueChanged.AddListener(MusicSliderChange);
        sensetivitySlider.onValueChanged.AddListener(SensitivitySliderChange);
    }

    void CloseButtonPress()
    {
        gameObject.SetActive(false);
    }

    void LanguageButtonPress()
    {
    }

    void SfxSliderChange(float value)
    {
    }

    void MusicSliderChange(float value)
    {
    }

    void SensitivitySliderChange(float value)
    {
    }

    public void AsyncInit()
    {
    }

    void ToMenuButtonPress()
    {
        // Loads build index 0 synchronously, replacing the current scene.
        SceneManager.LoadScene(0);
    }
}

/*
 * Button entry that holds a MenuUI reference and a Steam user ID. Init wires its button to a press
 * handler, and all its listeners are removed on destroy.
 */
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayerRecordButtonUi : MonoBehaviour
{
    MenuUI _menuUi;
    public Button button;
    public TextMeshProUGUI nameText;
    public Image avatar;
    public Image background;

    public CSteamID friendUser;

    public void Init(MenuUI menuUi)
    {
        _menuUi = menuUi;
        button.onClick.AddListener(OnPressed);
    }

    void OnPressed()
    {
    }


    private void OnDestroy()
    {
        button.onClick.RemoveAllListeners();
    }
}

/*
 * Runs the loading screen flow. Open shows the screen, LoadingReady reveals the start button, and
 * pressing the button hides both and spawns the local player through the active Boot. Init must
 * run first to store the Root and wire the button.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingUI : MonoBehaviour
{
    Root _root;
    public GameObject loadingScreen;
    public Button startButton;
    public void Init(Root root)
    {
        _root = root;
        startButton.onClick.AddListener(() => OnStartButtonPress());
    }

    void RootOnOnBootActivated(Boot boot)
    {
        Debug.Log(boot == null);
    }

    public void OnStartButtonPress()
    {
        startButton.gameObject.SetActive(false);
        loadingScreen.SetActive(false);
        // In local test mode the screen closes, but no player is spawned here.
        if (_root.localTestMode)
            return;
        _root.activeBoot.playersFactory.SpawnMyPlayer();
    }

    public void Open()
    {
        loadingScreen.SetActive(true);
        startButton.gameObject.SetActive(false);
    }

    public void LoadingReady()
    {
        startButton.gameObject.SetActive(true);
    }

    private void OnDestroy()
    {
        startButton.onClick.RemoveAllListeners();
    }
}

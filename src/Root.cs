using UnityEngine;

/// <summary>
/// Root of the bootstrap scene: kept across scenes, it starts the menu, loading screen, settings and
/// Steam adapter, and hands itself to each scene's Boot through the SceneBootChannel.
/// </summary>
public class Root : MonoBehaviour
{
    public SceneBootChannel bootChannel;
    public MenuUI menuUI;
    public LoadingUI loadingUI;
    public SettingsUI settingsUI;
    public SteamAdapter steamAdapter;
    public bool localTestMode;
    public Boot activeBoot;

    private void Awake()
    {
        // Returning to the menu loads the bootstrap scene again, so a newer Root replaces the older
        // one, as SceneLoader does.
        if (bootChannel.root && bootChannel.root != this)
            DestroyImmediate(bootChannel.root.gameObject);

        DontDestroyOnLoad(gameObject);
        bootChannel.root = this;

        steamAdapter.Init(this);
        menuUI.Init(this);
        loadingUI.Init(this);
        settingsUI.Init(this, menuUI);
    }

    private void Update()
    {
        steamAdapter.ManualUpdate();
    }

    public void OnBootCreated(Boot boot)
    {
        activeBoot = boot;
        boot.Init(this);
    }
}

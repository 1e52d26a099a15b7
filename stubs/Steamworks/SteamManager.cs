// Stand-in for the platform service's bootstrap behaviour (SteamManager): inits the Steam stand-in once and runs its callbacks each frame.
using Steamworks;
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    static SteamManager s_instance;
    static bool s_initialized;

    /// <summary>Reading it makes the manager (a kept "SteamManager" object) when there is none.</summary>
    public static bool Initialized
    {
        get
        {
            if (!s_instance)
                new GameObject("SteamManager").AddComponent<SteamManager>().InitOnce();
            return s_initialized;
        }
    }

    void Awake()
    {
        if (s_instance && s_instance != this)
        {
            Destroy(gameObject);
            return;
        }
        InitOnce();
    }

    void InitOnce()
    {
        if (s_instance == this)
            return;
        s_instance = this;
        DontDestroyOnLoad(gameObject);
        s_initialized = SteamAPI.Init();
    }

    void Update()
    {
        if (s_initialized)
            SteamAPI.RunCallbacks();
    }

    void OnDestroy()
    {
        if (s_instance != this)
            return;
        s_instance = null;
        s_initialized = false;
        SteamAPI.Shutdown();
    }

    internal static void ResetState()
    {
        s_instance = null;
        s_initialized = false;
    }
}

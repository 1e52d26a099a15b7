/*
 * Persistent singleton that plays an EasyTransition screen transition and then loads the main
 * scene asynchronously. The wait before loading is derived from the same transition settings the
 * transition itself uses.
 */
using System.Collections;
using System.Collections.Generic;
using EasyTransition;
using PurrNet;
using PurrNet.Logging;
using UnityEngine;
using UnityEngine.SceneManagement;
using Logger = PurrNet.Logging.PurrLogger;

public class SceneLoader : MonoBehaviour
{
    [SerializeField, PurrScene]
    private List<string> sceneNames;

    [Header("Transition")]
    [SerializeField] private TransitionSettings transition;
    [SerializeField] private float extraDelay = 0f;

    private int currentScene;

    public int CurrentSceneIndex => currentScene;
    public static SceneLoader Instance { get; private set; }

    void Awake()
    {
        // A newer loader replaces the existing one by destroying the old object immediately, so
        // the last loader to wake wins.
        if (Instance != null)
        {
            DestroyImmediate(Instance.gameObject);
        }

        Instance = this;
        // Keeps the loader alive across scene loads, so Instance stays valid after MainScene
        // loads.
        DontDestroyOnLoad(this);
    }

    public void RequestSceneChange(int index)
    {
        if (sceneNames == null || sceneNames.Count == 0)
        {
            Debug.LogWarning("SceneLoader: sceneNames list is empty.");
            return;
        }

        index = Mathf.Clamp(index, 0, sceneNames.Count - 1);
    }

    public void StartSceneChange()
    {
        TransitionManager transitionManager = TransitionManager.Instance();
        // Without a transition manager or settings nothing happens, including the scene load.
        if (transitionManager == null || transition == null)
        {
            Debug.LogWarning("SceneLoader: TransitionManager or TransitionSettings is null.");
            return;
        }

        // Play the transition before/with the load
        transitionManager.TransitionExternalLoad(transition, extraDelay);

        // Load after transition out finishes
        StartCoroutine(LoadSceneAfterTransition());
    }

    private IEnumerator LoadSceneAfterTransition()
    {
        // Total = delay + transitionTime
        float total = GetTransitionStartDelay() + GetEffectiveTransitionTime();

        // A realtime wait ignores Time.timeScale, so a paused or slowed game still loads on
        // schedule.
        yield return new WaitForSecondsRealtime(total);

        // Loads by the fixed name "MainScene", not from sceneNames.
        SceneManager.LoadSceneAsync("MainScene");
    }

    private float GetTransitionStartDelay()
    {
        // A negative delay counts as zero.
        return Mathf.Max(0f, extraDelay);
    }

    private float GetEffectiveTransitionTime()
    {
        if (transition == null) return 0f;
        float t = transition.transitionTime;
        // For example, transitionTime 1 at speed 2 with auto-adjust gives 0.5 s, and with
        // extraDelay 0.25 the load waits 0.75 s in total. A speed of zero or less leaves the time
        // unscaled.
        if (transition.autoAdjustTransitionTime && transition.transitionSpeed > 0f)
            t /= transition.transitionSpeed;
        return Mathf.Max(0f, t);
    }
}

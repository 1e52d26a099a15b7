using UnityEngine;
using UnityEngine.UI;

public class UI : MonoBehaviour
{
    public Button spawnButton;

    Boot _boot;
    
    public void Init(Boot boot)
    {
        _boot = boot;
        // Spawning and then hiding the button means a single click spawns at most once.
        spawnButton.onClick.AddListener(() =>
        {
            _boot.playersFactory.SpawnMyPlayer();
            spawnButton.gameObject.SetActive(false);
        });
    }
}

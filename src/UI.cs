/*
 * Root of the in-game UI. Init hands the Boot to the health and console panels and wires the spawn
 * button.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI : MonoBehaviour
{
    public Button spawnButton;
    public HealthUi healthUi;
    public ConsoleUI consoleUI;

    Boot _boot;
    
    public void Init(Boot boot)
    {
        _boot = boot;
        healthUi.Init(boot, this);
        consoleUI.Init(boot, this);
        // Spawns the local player through the Boot's factory, then hides the button.
        spawnButton.onClick.AddListener(() =>
        {
            _boot.playersFactory.SpawnMyPlayer();
            spawnButton.gameObject.SetActive(false);
        });
    }
}

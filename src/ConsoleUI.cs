using UnityEngine;
using TMPro;

public class ConsoleUI : MonoBehaviour
{
    private Boot _boot;
    private UI _ui;
    public void Init(Boot boot, UI ui)
    {
        _boot = boot;
        _ui = ui;
    }

    public TextMeshProUGUI consoleText;
    public void AddToConsole(string message)
    {
        // Prepends, so the newest message is shown at the top.
        consoleText.text = $"{message}\n{consoleText.text}";
    }
}

/*
 * Shows up to three heart images for the health value passed to Refresh; Init only stores the Boot
 * and UI references.
 */
using UnityEngine;
using UnityEngine.UI;

public class HealthUi : MonoBehaviour
{
    Boot _boot;

    UI _ui;

    public Image[] heartImages;

    public void Init(Boot boot, UI ui)
    {
        _boot = boot;
        _ui = ui;
    }

    public void Refresh(int value)
    {
        // For example, 5 shows three hearts, 2 shows the first two, and a negative value shows
        // none. heartImages needs at least three entries.
        value = Mathf.Clamp(value, 0, 3);

        heartImages[0].enabled = value >= 1;
        heartImages[1].enabled = value >= 2;
        heartImages[2].enabled = value >= 3;
    }
}

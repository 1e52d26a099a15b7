/*
 * Receives the boot reference and provides session start, end and win-check entry points.
 */
using UnityEngine;

public class Session : MonoBehaviour
{
    Boot _boot;

    public void Init(Boot boot)
    {
        _boot = boot;
    }

    public void SessionStart()
    {
    }

    public void SessionEnd()
    {
    }

    public void WinCheck()
    {

    }
}

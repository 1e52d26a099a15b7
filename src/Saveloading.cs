/*
 * Stores the boot reference and calls Load as part of Init.
 */
using UnityEngine;
using PurrNet.Modules;

public class Saveloading : MonoBehaviour
{
    Boot _boot;

    public void Init(Boot boot)
    {
        _boot = boot;
        Load();
    }

    public void Save()
    {
    }

    public void Load()
    {
    }
}

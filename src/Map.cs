/*
 * Map root that lists the BuildingItem and Tool components in its hierarchy. The editor refreshes
 * the lists whenever OnValidate runs, and BuildingsFactory reads the buildings list during host
 * setup.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Map : MonoBehaviour
{
    public List<BuildingItem> buildings;
    public List<Tool> tools;

    private void OnValidate()
    {
        buildings = GetComponentsInChildren<BuildingItem>().ToList();
        tools = GetComponentsInChildren<Tool>().ToList();
    }
}

/*
 * Keeps the list of live buildings and initializes each one once. Host map setup takes Boot's map
 * and registers its buildings. Network-spawned buildings arrive through the spawn channel into the
 * same RegisterBuilding path. When a building is destroyed, it is dropped from the list, and the
 * local player's spring lets go of it if it was hooked.
 */
using System.Collections.Generic;
using PurrNet;
using UnityEngine;

public class BuildingsFactory : MonoBehaviour
{
    private Boot _boot;
    
    public List<BuildingItem> buildings;
    public Map mapPrefab;
    public Map map;

    public List<BuildingItem> spawnablePrefabs;

    public void Init(Boot boot)
    {
        _boot = boot;
        buildings = new List<BuildingItem>();
    }

    public void SpawnMap()
    {
        map = _boot.map;
        foreach (var building in map.buildings)
        {
            RegisterBuilding(building);
        }
    }

    public void RegisterBuilding(BuildingItem building)
    {
        // Duplicates are ignored, so Init and its scale subscription run only once per building.
        if (buildings.Contains(building))
            return;
        
        buildings.Add(building);
        building.Init(_boot, this);
    }
    
    public void DestroyBuilding(BuildingItem building)
    {
        buildings.Remove(building);
        Destroy(building.gameObject);
    }

    public BuildingItem GetSpawnablePrefab(BuildingItem oldInstance)
    {
        foreach (var spawnablePrefab in spawnablePrefabs)
        {
            // This matches by substring of the instance name. For example, an instance
            // "Beam(Clone)" matches a prefab "Beam". The first match in list order wins, and with
            // no match the instance itself is returned.
            if (oldInstance.name.Contains(spawnablePrefab.name))
            {
                return spawnablePrefab;
            }   
        }
        
        return oldInstance;
    }

    public void OnBuildingDestroy(BuildingItem building)
    {
        if (buildings.Contains(building))
            buildings.Remove(building);

        if (_boot.playersFactory.myPlayer && _boot.playersFactory.myPlayer.spring.hookedBuilding == building)
        {
            _boot.playersFactory.myPlayer.spring.TryDropBuilding();
        }
    }
}

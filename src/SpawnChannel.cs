/*
 * Shared asset that routes spawn reports from networked players, tools and buildings to the
 * matching factory on Boot. The boot field must be set before any report arrives, because every
 * method dereferences it.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Channels/SpawnChannel", fileName = "SpawnChannel")]
public class SpawnChannel : ScriptableObject
{
    [HideInInspector] public Boot boot;
    
    public void ReportPlayerSpawn(Player player)
    {
        boot.playersFactory.OnPlayerSpawned(player);
    }    
    
    public void ReportToolSpawn(ToolNet toolNet)
    {
        boot.toolsFactory.RegisterTool(toolNet);
    }  
    
    public void ReportBuildingSpawn(BuildingItem building)
    {
        boot.buildingsFactory.RegisterBuilding(building);
    } 
}

using System.Collections.Generic;
using System.Linq;
using PurrNet;
using UnityEngine;

public class ToolsFactory : MonoBehaviour
{
    private Boot _boot;
    
    public List<Tool> tools;
    
    public List<Nail> nails;
    public Nail nailPrefab;
    public void Init(Boot boot)
    {
        _boot = boot;
        
        // Only the tool list is reset here. The nails list keeps its contents.
        tools = new List<Tool>();
    }

    public void SpawnMap()
    {
        foreach (Tool t in _boot.map.tools)
        {
            RegisterTool(t.toolNet);
        }
    }
    
    public void RegisterTool(ToolNet toolNet)
    {
        // A duplicate registration is ignored, so each tool's Init runs once.
        if (tools.Contains(toolNet._tool))
            return;
        
        tools.Add(toolNet._tool);
        
        toolNet._tool.Init(_boot, this);
    }

    public void DestroyTool(Tool tool)
    {
        tools.Remove(tool);
        
        Destroy(tool.gameObject);
    }

    public void SpawnNail(BuildingItem buildingA, BuildingItem buildingB, HingeJoint joint)
    {
        Nail n = Instantiate(nailPrefab);
        n.Init(_boot, this);
        n.SetupNail(buildingA, buildingB, joint);
        nails.Add(n);
    }

    public void DestroyNail(Nail nail)
    {
        nails.Remove(nail);
        
        // The joint is on a building's GameObject, not the nail's, so destroying the nail object
        // alone would leave it in place.
        Destroy(nail.joint);
        Destroy(nail.gameObject);
    }

    public void ManualFixedUpdate(float fixedDeltaTime)
    {
        foreach (Tool tool in tools)
        {
            tool.ManualFixedUpdate(fixedDeltaTime);
        }
    }

    /// <summary>
    /// Replaces every nail on the cut item with a new nail and joint on whichever piece holds the
    /// nail's position.
    /// </summary>
    public void MigrateNails(BuildingItem originalBuilding, BuildingItem partA, BuildingItem partB, Vector3 cutPoint, Vector3 cuttableAxis)
    {
        // This is a snapshot, because SpawnNail adds to nails during the loop.
        List<Nail> nailsToMigrate = nails.Where(nail => nail.connectedBuildings.Contains(originalBuilding)).ToList();
        List<Nail> nailsToDestroy = new List<Nail>();

        foreach (var nail in nailsToMigrate)
        {
            // Wyznacz strony (index 0 lub 1 w tablicy łączonych obiektów)
            int oldBuildingIndex = nail.connectedBuildings[0] == originalBuilding ? 0 : 1;
            int remoteBuildingIndex = 1 - oldBuildingIndex;
            
            // Obiekt połączony (podłoże)
            BuildingItem remoteBuilding = nail.connectedBuildings[remoteBuildingIndex];
            
            // Zachowane stare pozycje gwoździa oraz orientacja
            Vector3 nailWorldPoint = nail.transform.position;
            Vector3 nailWorldRotationAxis = nail.transform.forward; // Nail trzyma oś Z (forward) dla zawiasu obrotowego
            
            // Oś cięcia przekonwertowana we współrzędnych świata przez rotację oryginału
            // Dzięki temu działanie jest poprawne niezależnie od obrotu podłogi
            Vector3 cuttingLineWorldAxis = originalBuilding.transform.TransformDirection(cuttableAxis.normalized);
            
            // [Opcjonalnie do debugowania] Zaznacz na żywo
            Debug.DrawLine(nailWorldPoint, nailWorldPoint + cuttingLineWorldAxis * 100f, Color.magenta, 10f);

            // Rzut do kierunku nórki (czy jest po lewej lub prawej stronie cięcia w skali globalnej)
            float side = Vector3.Dot(nailWorldPoint - cutPoint, cuttingLineWorldAxis);
            
            // Wybierz nowego klocka, do którego będzie należeć hak gwoździa
            BuildingItem newOwnerForThisSide = side < 0 ? partA : partB;
            
            // Przenieś ją precyzyjnie, ale usuń po skończonej serii!
            nailsToDestroy.Add(nail);

            // Spawnuj czysty (świeży) wpięty wklejając do odpowiedniego klocka
            HingeJoint newJoint = newOwnerForThisSide.gameObject.AddComponent<HingeJoint>();
            
            // Turned off before the anchors are set so the connectedAnchor set below is kept.
            newJoint.autoConfigureConnectedAnchor = false;
            newJoint.connectedBody = remoteBuilding.buildingRigidbody;
            
            newJoint.anchor = newOwnerForThisSide.transform.InverseTransformPoint(nailWorldPoint);
            newJoint.axis = newOwnerForThisSide.transform.InverseTransformDirection(nailWorldRotationAxis);
            
            newJoint.connectedAnchor = remoteBuilding.transform.InverseTransformPoint(nailWorldPoint);

            SpawnNail(newOwnerForThisSide, remoteBuilding, newJoint); 
        }

        // Eliminacja wadliwych hingeów i nórek
        while (nailsToDestroy.Count > 0)
        {
            Nail n = nailsToDestroy[0];
            nailsToDestroy.Remove(n);
            DestroyNail(n);
        }
    }
}

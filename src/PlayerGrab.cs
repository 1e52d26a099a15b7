/*
 * Finds what the player is aiming at and grabs it when take is pressed. On each fixed step a ray
 * from the camera holder picks the nearest non-Player hit within maxGrabDist. If that hit carries
 * a Tool or BuildingItem, a marker is placed there and the hit is stored in savedHit. A take press
 * then acts on savedHit and clears it. The host grabs directly and notifies observers, while a
 * client sends its request over the network. The OnGrabBuilding and OnGrabTool events let the HUD
 * react.
 */
using System;
using UnityEngine;

public class PlayerGrab : MonoBehaviour
{
    private Boot _boot;
    private Player _player;

    public GameObject grabMarker;
    public float maxGrabDist = 10f;

    private RaycastHit savedHit;
    
    public event Action OnGrabBuilding;
    public event Action<Tool> OnGrabTool;
    
    public void Init(Boot boot, Player player)
    {
        _boot = boot;
        _player = player;
    }

    public void ManualUpdate(float deltaTime)
    {
    }

    public void ManualFixedUpdate(float fixedDeltaTime)
    {
        GrabMarkerUpdate();
        
        if (_player.input.takeWasPressedThisFrame)
        {
            TryGrab();
            // Clearing here means a later press only grabs if the next marker update stores a new
            // hit.
            savedHit = default;
        }
    }
    
    private void GrabMarkerUpdate()
    {
        // While a building is hooked, this returns before savedHit is written, so it stays cleared
        // from the grab press and further take presses find no collider.
        if (_player.spring.hookedBuilding != null)
        {
            return;
        }
        
        Ray ray = new Ray(_player.movement.cameraHolderTransform.position, _player.movement.cameraHolderTransform.forward);
        // RaycastAll results are not sorted by distance, so the loop below searches for the
        // nearest hit itself.
        RaycastHit[] hits = Physics.RaycastAll(ray);

        savedHit = default;

        if (hits.Length == 0)
        {
            ReturnMarker();
            return;
        }

        float minDist = Mathf.Infinity;
        RaycastHit hit = hits[0];
        
        foreach (RaycastHit hit1 in hits)
        {
            if (hit1.collider.CompareTag("Player"))
            {
                continue;
            }
            
            // The distance is measured from the main camera, even though the ray starts at the
            // camera holder.
            float testDistance = Vector3.Distance(_boot.mainCameraTransform.position, hit1.point);
            if (testDistance > maxGrabDist)
            {
                continue;
            }

            if (testDistance < minDist)
            {
                minDist = testDistance;
                hit = hit1;
            }
        }

        // Still infinite means every hit was tagged Player or lay beyond maxGrabDist.
        if (minDist == Mathf.Infinity)
        {
            ReturnMarker();
            return;
        }

        // The marker needs the component on the hit collider itself, while TryGrab also searches
        // the parents.
        Tool tool = hit.collider.GetComponent<Tool>();
        BuildingItem building = hit.collider.GetComponent<BuildingItem>();
        if (!tool && !building)
        {
            ReturnMarker();
            return;
        }

        grabMarker.SetActive(true);
        grabMarker.transform.position = hit.point;
        grabMarker.transform.rotation = Quaternion.LookRotation(hit.normal);
        
        savedHit = hit;
    }

    private void ReturnMarker()
    {
        // Parks the marker back under this object at zero offset before hiding it.
        grabMarker.transform.SetParent(transform);
        grabMarker.transform.localPosition = Vector3.zero;
        grabMarker.transform.localRotation = Quaternion.identity;
        grabMarker.SetActive(false);
    }

    private void TryGrab()
    {
        if (savedHit.collider == null)
        {
            return;
        }
        
        BuildingItem building = savedHit.collider.GetComponentInParent<BuildingItem>();
        if (building)
        {
            // Static buildings are skipped, so nothing is grabbed.
            if (building.isStatic)
            {
                return;
            }
            
            TryGrabBuilding(building);
            return;
        }
        
        Tool tool = savedHit.collider.GetComponentInParent<Tool>();
        if (tool)
        {
            TryGrabTool(tool);
            return;
        }
    }

    private void TryGrabBuilding(BuildingItem building)
    {
        // The replicated flag allows only one building to be held at a time.
        if (_player.netIdentity.isGrabbingBuilding.value)
        {
            return;
        }
        
        if (!building)
        {
            return;
        }
        
        grabMarker.SetActive(false);
        
        if (_boot.netManager.isHost)
        {
            // Нужно синхронизировать только позицию
            _player.spring.StartSpring(savedHit, building);
            
            // The grab point goes to observers in the building's local space, so it stays valid
            // wherever the building sits on their side.
            _player.netIdentity.StartGrabObservers(building, building.transform.InverseTransformPoint(savedHit.point), savedHit.normal);
            
            OnGrabBuilding?.Invoke();
        }
        else
        {
            // A client asks the host through netIdentity to run the spring and only sets the
            // anchor locally.
            _player.netIdentity.DelegateSpring(building.transform.InverseTransformPoint(savedHit.point), building);
            _player.spring.SetLocalAnchor(savedHit, building);
            
            _player.netIdentity.StartGrabObservers(building, building.transform.InverseTransformPoint(savedHit.point), savedHit.normal);

            OnGrabBuilding?.Invoke();
        }
    }

    private void TryGrabTool(Tool tool)
    {
        if (!tool)
        {
            return;
        }
        
        // Only one tool can be held; a second grab is ignored while one is equipped.
        if (_player.inventory.equiptedTool)
        {
            return;
        }
        
        if (_boot.netManager.isHost)
        {
            GrabTool(tool);
            tool.toolNet.GrabObservers(_player.netIdentity);
            OnGrabTool?.Invoke(tool);
        }
        else
        {
            // A client only requests the grab through toolNet; the equip itself happens elsewhere.
            tool.toolNet.Grab(_player.netIdentity);
            OnGrabTool?.Invoke(tool);
        }
    }

    public void GrabTool(Tool tool)
    {
        _player.inventory.GrabTool(tool);
    }
}

/*
 * Joins two building pieces with a hinge joint, or pulls out a nail, depending on where the player
 * aims. UseTool takes the two nearest non-Player hits: key 1 removes a Nail found at either hit,
 * and key 0 joins two close, distinct, not-both-static pieces of allowed materials. Each fixed
 * tick, only on the owning client, a preview nail is hidden and then shown again wherever the aim
 * could join two pieces.
 */
using System;
using System.Linq;
using PurrNet;
using UnityEngine;

public class NailHammer : Tool
{
    public override void Init(Boot boot, ToolsFactory toolsFactory)
    {
        _boot = boot;
        _toolsFactory = toolsFactory;
        toolNet.Init(_boot, this);
        toolDamager?.Init(boot, this);
    }

    public ToolDamager toolDamager;

    public Nail nailSadow;
    public BuildingItem.BuildingMaterial[] validMaterials;

    public float maxNailLength = 0.2f;

    public override void UseTool(Ray ray, int useKeyId)
    {
        // RaycastAll returns hits in no set order, so they are sorted by distance and the nearest
        // two (up to 100 units) are kept.
        RaycastHit[] hits = Physics.RaycastAll(ray, 100)
            .Where(h => h.collider.tag != "Player")
            .OrderBy(h => h.distance)
            .Take(2)
            .ToArray();

        if (hits.Length < 2)
            return;

        // With key 1 and no nail at either hit, the checks below still run and may hide the
        // preview, but no joint is made.
        if (useKeyId == 1)
        {
            //extract nail
            Nail n;
            if (hits[0].collider.TryGetComponent(out n) || hits[1].collider.TryGetComponent(out n))
            {
                ExtractNail(n);
                return;
            }
        }
        
        // For example, with maxNailLength 0.2, hit points 0.15 apart pass and points 0.25 apart
        // are rejected.
        if (Vector3.Distance(hits[0].point, hits[1].point) > maxNailLength)
            return;
        
        BuildingItem buildingA = hits[0].collider.GetComponent<BuildingItem>();
        BuildingItem buildingB = hits[1].collider.GetComponent<BuildingItem>();
         
        if (!buildingA || !buildingB)
        {
            nailSadow.gameObject.SetActive(false);
            return;
        }

        if (!validMaterials.Contains(buildingA.buildingMaterial) || !validMaterials.Contains(buildingB.buildingMaterial))
        {
            nailSadow.gameObject.SetActive(false);
            return;
        }

        // Because && binds tighter than ||, this rejects two static pieces, or both hits landing
        // on the same piece.
        if (buildingA.isStatic && buildingB.isStatic || buildingA == buildingB)
        {
            nailSadow.gameObject.SetActive(false);
            return;
        }

        //nail building
        if (useKeyId == 0)
        {
            // The joint sits at the first surface hit and turns about the normal of the second
            // surface.
            CreateHingeJoint(buildingA, buildingB, hits[0].point, hits[1].normal);
        }
    }

    private void ExtractNail(Nail nail)
    {
        _boot.toolsFactory.DestroyNail(nail);
    }

    private void CreateHingeJoint(BuildingItem buildingA, BuildingItem buildingB, Vector3 point, Vector3 axis)
    {
        HingeJoint joint = buildingA.gameObject.AddComponent<HingeJoint>();

        joint.connectedBody = buildingB.buildingRigidbody;

        // The same world point is stored in each body's local space, so both anchors start at the
        // same spot.
        joint.anchor = buildingA.transform.InverseTransformPoint(point);

        // Auto-configure is turned off first, otherwise Unity would recompute the connected anchor
        // and overwrite the value set below.
        joint.autoConfigureConnectedAnchor = false;
        joint.connectedAnchor = buildingB.transform.InverseTransformPoint(point);

        // Infinite limits mean physics load never breaks this joint; it only goes away when the
        // nail is destroyed.
        joint.breakForce = Mathf.Infinity;
        joint.breakTorque = Mathf.Infinity;

        // HingeJoint.axis is read in the local space of the body that owns the joint, so the world
        // normal is converted.
        joint.axis = buildingA.transform.InverseTransformDirection(axis);

        // ToolsFactory.SpawnNail creates the visible Nail and adds it to the factory's nail list.
        _toolsFactory.SpawnNail(buildingA, buildingB, joint);
    }

    public override void ManualFixedUpdate(float fixedDeltaTime)
    {
        ShadowNailUpdate();
    }

    private void ShadowNailUpdate()
    {
        // Exits when nobody holds the tool, when there is no local player, or when the holder is
        // another player.
        if (toolNet.toolOwner.value == null || !_boot.playersFactory.myPlayer
            || toolNet.toolOwner.value != _boot.playersFactory.myPlayer.netIdentity)
            return;

        var hits = Physics.RaycastAll(
                new Ray(_boot.mainCameraTransform.position, _boot.mainCameraTransform.forward), 100)
            .Where(h => h.collider.tag != "Player")
            .OrderBy(h => h.distance)
            .Take(2)
            .ToArray();

        // The preview is hidden first and only turned back on if every check below passes.
        nailSadow.gameObject.SetActive(false);

        Nail n;
        // Any nail in front of the camera is highlighted, even when no preview is shown.
        if (hits.Length >= 1 && hits[0].collider.TryGetComponent(out n))
        {
            n.RefreshHighlight();
        }

        if (hits.Length < 2 || Vector3.Distance(hits[0].point, hits[1].point) > maxNailLength)
            return;

        BuildingItem buildingA = hits[0].collider.GetComponent<BuildingItem>();
        BuildingItem buildingB = hits[1].collider.GetComponent<BuildingItem>();
        
        if (buildingA == null || buildingB == null || buildingA == buildingB)
            return;
        
        if (!validMaterials.Contains(buildingA.buildingMaterial) ||
            !validMaterials.Contains(buildingB.buildingMaterial))
            return;

        nailSadow.SetupNail(buildingA, buildingB, hits[0].point, hits[1].normal);
        nailSadow.gameObject.SetActive(true);
    }

    public override void UseStart(Player user, int useKeyId = 0)
    {
        user.animator.OnHammerUse((int)toolType);
    }
}

/*
 * Shows a nail that joins two building items and highlights it in pulses. Either SetupNail
 * overload stores both buildings, points the nail's forward along the joint axis and parents it to
 * the second building, so the nail follows that building. The highlight stays on only while
 * RefreshHighlight keeps being called. FixedUpdate turns it off once highlightDelay has passed
 * since the last refresh.
 */
using System.Collections.Generic;
using UnityEngine;

public class Nail : MonoBehaviour
{
    Boot _boot;
    ToolsFactory _factory;

    public BuildingItem[] connectedBuildings;
    public HingeJoint joint;

    public List<BuildingItem.BuildingMaterial> validMaterials;

    public Renderer nailRenderer;
    public Material defaultMaterial;
    public Material highlightedMaterial;
    public float highlightDelay = 0.1f;
    private float lastRefreshTime;
    private bool isHighlighted;

    public void Init(Boot boot, ToolsFactory factory)
    {
        _boot = boot;
        _factory = factory;
    }

    public void SetupNail(BuildingItem buildingA, BuildingItem buildingB, HingeJoint joint)
    {
        connectedBuildings = new BuildingItem[]{buildingA, buildingB};

        this.joint = joint;
        // joint.axis is expressed in buildingA's local space, so it is turned into a world
        // direction before the nail is aimed along it.
        var axis = buildingA.transform.TransformDirection(joint.axis);
        transform.rotation = Quaternion.LookRotation(axis);

        transform.SetParent(buildingB.transform);
        // connectedAnchor is used directly as a position local to buildingB, which is the new
        // parent.
        transform.localPosition = joint.connectedAnchor;
    }

    public void SetupNail(BuildingItem buildingA, BuildingItem buildingB, Vector3 point, Vector3 axis)
    {
        connectedBuildings = new BuildingItem[]{buildingA, buildingB};

        transform.rotation = Quaternion.LookRotation(axis);
        // Unparenting first means localScale is world scale, so setting it to one and then
        // reparenting keeps the nail at unit size whatever buildingB's scale is.
        transform.SetParent(null);
        transform.localScale = Vector3.one;
        transform.SetParent(buildingB.transform);
        transform.position = point;
    }

    public void SwitchHighlight(bool shouldHighlight)
    {
        nailRenderer.material = shouldHighlight ? highlightedMaterial : defaultMaterial;
        isHighlighted = shouldHighlight;
    }

    public void RefreshHighlight()
    {
        lastRefreshTime = Time.time;
        SwitchHighlight(true);
    }

    private void FixedUpdate()
    {
        if (!isHighlighted)
            return;

        // Example: with highlightDelay 0.1 and a refresh at time 5.00, the first fixed step after
        // 5.10 switches back to the default material.
        if(Time.time > highlightDelay + lastRefreshTime)
        {
            SwitchHighlight(false);
        }
    }
}

/*
 * Networked building piece that can be thrown, cut along one axis, and linked to anchor
 * transforms. A factory registers it through Init. Init subscribes to the synced target scale, so
 * each change reshapes both the view and the box collider. When a network spawn happens before any
 * Boot is set, the piece reports itself through the spawn channel so the factory can register it.
 * On destroy it hides its anchors, notifies the factory and unsubscribes.
 */
using System;
using System.Collections.Generic;
using PurrNet;
using UnityEngine;
using UnityEngine.Scripting;

[Preserve]
public class BuildingItem : NetworkBehaviour, IThrowable
{
    [Serializable]
    public enum BuildingMaterial { wood, iron,unSawableWood}
    
    private Boot _boot;
    private BuildingsFactory _factory;

    public ThrowabeDamager throwabeDamager;
    public SpawnChannel spawnChannel;
    public Vector3 cuttableAxis = Vector3.forward;
    public SyncVar<float> tartgetScale = new (1f);
    public Rigidbody buildingRigidbody;
    public Collider buildingCollider;
    public bool isStatic;
    public BuildingMaterial buildingMaterial = BuildingMaterial.iron;
    public Transform viewTransform;
    public BoxCollider boxCollider;
    public List<Transform> connectedAncors = new ();

    public void Init(Boot boot, BuildingsFactory factory)
    {
        _boot = boot;
        _factory = factory;
        tartgetScale.onChanged +=Rescale;
        // A synced value that already differs from 1 when Init runs is applied once here directly,
        // instead of waiting for a change event.
        if (tartgetScale.value != 1)
            Rescale(tartgetScale.value);
        throwabeDamager?.Init(this);
    }

    protected override void OnSpawned()
    {
        base.OnSpawned();
        // If a Boot is set, Init has already run through the factory, so no report is sent.
        if (_boot)
            return;

        if(!spawnChannel)
            return;
        
        spawnChannel.ReportBuildingSpawn(this);
    }

    public void Rescale(float newValue)
    {
        var col = boxCollider.size;
        // Divides out the absolute world x scale while the cut is applied; it is multiplied back on
        // store, so the collider keeps the view's size.
        col /= Mathf.Abs(transform.localScale.x);

        var viewScale = viewTransform.localScale;

        // Only the cut axis shrinks, by the absolute new value. For example, cuttableAxis (0,0,1)
        // with newValue 0.5 gives myAxis (1,1,0.5), so a collider size of (2,2,4) at x scale 1
        // becomes (2,2,2). The current sizes are multiplied, so successive calls compound.
        var myAxis = Vector3.one - cuttableAxis * (1f - Mathf.Abs(newValue));
        col = Vector3.Scale(col, myAxis);
        viewScale = Vector3.Scale(viewScale, myAxis);
        
        boxCollider.size = col * Mathf.Abs(transform.localScale.x);
        viewTransform.localScale = viewScale;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        
        foreach (var anchor in connectedAncors)
        {
            // The Unity null check skips anchors that are already destroyed. Each live anchor is
            // unparented before being deactivated.
            if (anchor)
            {
                anchor.SetParent(null);
                anchor.gameObject.SetActive(false);
            }
        }
        
        _factory?.OnBuildingDestroy(this);

        tartgetScale.onChanged -= Rescale;
    }

    public Rigidbody GetRigidbody()
    {
        return buildingRigidbody;
    }

    public Collider GetCollider()
    {
        return buildingCollider;
    }

    public ThrowabeDamager GetThrowabeDamager()
    {
        return throwabeDamager;
    }
    
    public bool CanDamage(Player player)
    {
        // A building cannot damage the player whose spring currently holds it.
        return this != player.spring.hookedBuilding;
    }
}

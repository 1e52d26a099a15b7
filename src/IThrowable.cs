/*
 * Contract for thrown objects: exposes the physics body, collider and damage timer, plus a
 * per-player damage check.
 */
using UnityEngine;

public interface IThrowable
{
    public Rigidbody rigidbody => GetRigidbody();
    public Collider collider => GetCollider();
    public Rigidbody GetRigidbody();
    public Collider GetCollider();
    public ThrowabeDamager GetThrowabeDamager();
    public bool CanDamage(Player player);
}

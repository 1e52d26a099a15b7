/*
 * Contract for objects that can take non-lethal damage, die, and resurrect.
 */
using UnityEngine;

public interface IHealthy
{
    void NonLetalDamage();
    void Death();
    void Resurrect();
}

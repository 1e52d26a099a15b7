/*
 * Times the damage window for a thrown object: IsInDamageTime is true until throwDamageActiveTime
 * seconds after the latest Throw. Example: a throw at time 10 with 3 gives damage until 13.
 */
using UnityEngine;

public class ThrowabeDamager : MonoBehaviour
{
    private IThrowable _owner;

    public IThrowable owner => _owner;
    public float damageModifier = 1;
    public float lastThrowTime;
    public float throwDamageActiveTime = 3;

    public void Init(IThrowable owner)
    {
        _owner = owner;
    }

    public void Throw()
    {
        lastThrowTime = Time.time;
    }

    public bool IsInDamageTime()
    {
        return Time.time < lastThrowTime + throwDamageActiveTime;
    }
}

using System.Collections;
using UnityEngine;

/// <summary>
/// A player's hit points: hammer hits and thrown objects lower them, at zero the player ragdolls and
/// after resurrectDelay comes back with full health. The local player's health shows as hearts.
/// </summary>
public class Health : MonoBehaviour
{
    private Boot _boot;
    private Player _player;

    public float maxHealth = 30f;
    public float health = 30f;
    /// <summary>Damage per metre a second of a thrown object's hit speed.</summary>
    public float collisionDamage = 1f;
    public float resurrectDelay = 3f;
    public Vector3 savedHitPoint;
    public Vector3 savedHitImpulse;

    public void Init(Boot boot, Player player)
    {
        _boot = boot;
        _player = player;
        health = maxHealth;
        RefreshUi();
    }

    /// <summary>
    /// A thrown building or tool hurts the player while its damager is in its damage time.
    /// </summary>
    public void OnCollision(Collision collision)
    {
        var throwable = collision.collider.GetComponentInParent<IThrowable>();
        if (throwable == null)
            return;

        var damager = throwable.GetThrowabeDamager();
        if (!damager || !damager.IsInDamageTime() || !throwable.CanDamage(_player))
            return;

        float damage = collision.relativeVelocity.magnitude * collisionDamage * damager.damageModifier;
        Damage(damage, collision.GetContact(0).point, collision.impulse);
    }

    public void Damage(float value, Vector3 point, Vector3 impulse)
    {
        // A ragdolled player waits for its resurrection and takes no more hits.
        if (health <= 0)
            return;

        savedHitPoint = point;
        savedHitImpulse = impulse;
        health -= value;
        RefreshUi();

        if (health > 0)
        {
            _player.NonLetalDamage();
            return;
        }

        _player.Death();
        StartCoroutine(ResurrectLater());
    }

    private IEnumerator ResurrectLater()
    {
        yield return new WaitForSeconds(resurrectDelay);
        health = maxHealth;
        RefreshUi();
        _player.Resurrect();
    }

    private void RefreshUi()
    {
        // Full health is three hearts.
        if (_player == _boot.playersFactory.myPlayer)
            _boot.ui.healthUi.Refresh(Mathf.CeilToInt(3 * health / maxHealth));
    }
}

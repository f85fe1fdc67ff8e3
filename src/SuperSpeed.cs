/*
 * A bonus that multiplies the owner ship's max speed by 1.5 and its tail particle lifetime by 2.
 * It caches both originals and restores them on removal, then unlists itself and destroys its
 * object.
 */
using UnityEngine;

public class SuperSpeed : BonusBase {

    private ShipFunctions _owner;
    private float _cachedSpeed;
    private float _cachedLength;
    private float _multiplier = 1.5f;
    private float _tailLenghtMultiplier = 2;

    private void Start()
    {
        _type = BonusType.SuperSpeed;
    }

    public override void ApplyEffect(ShipFunctions sf)
    {
        _activated = true;
        // Originals are cached before scaling; for example, max speed 10 becomes 15 and goes back
        // to 10 on removal.
        _cachedSpeed = sf.maxSpeed;
        _cachedLength = sf.tailParticles.startLifetime;
        sf.maxSpeed *= _multiplier;
        sf.tailParticles.startLifetime *= _tailLenghtMultiplier;
        _owner = sf;
    }

    public override void UnapplyEffect()
    {
        // Restoring writes the cached values back, replacing any change made to them while the
        // bonus was active.
        _owner.maxSpeed = _cachedSpeed;
        _owner.tailParticles.startLifetime = _cachedLength;
        _owner.appliedBonuses.Remove(this);
        Destroy(this.gameObject);
    }

}

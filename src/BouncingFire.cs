/*
 * A bonus that turns on the owner ship's bouncing fire when applied. On removal it turns the fire
 * off, drops itself from the ship's applied list and destroys its object.
 */
using UnityEngine;

public class BouncingFire : BonusBase {

    private ShipFunctions _owner;

    private void Start()
    {
        _type = BonusType.BouncingFire;
    }

    public override void ApplyEffect(ShipFunctions sf)
    {
        _activated = true;
        sf.bouncingFire = true;
        _owner = sf;
    }

    public override void UnapplyEffect()
    {
        // _owner is set only in ApplyEffect, so this needs ApplyEffect to have run first.
        _owner.bouncingFire = false;
        _owner.appliedBonuses.Remove(this);
        Destroy(this.gameObject);
    }

}

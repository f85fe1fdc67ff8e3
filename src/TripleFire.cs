/*
 * A bonus that sets the owner ship to triple fire when applied. On removal it sets simple fire
 * again, unlists itself and destroys its object.
 */
using UnityEngine;

public class TripleFire : BonusBase {

    private ShipFunctions _owner;

    private void Start()
    {
        _type = BonusType.TripleFire;
    }

    public override void ApplyEffect(ShipFunctions sf)
    {
        _activated = true;
        sf.fireMode = FireMode.Triple;
        _owner = sf;
    }

    public override void UnapplyEffect()
    {
        _owner.fireMode = FireMode.Simple;
        _owner.appliedBonuses.Remove(this);
        Destroy(this.gameObject);
    }

}

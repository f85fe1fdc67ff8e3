/*
 * A bonus that sets the owner ship to double fire when applied. On removal it sets the ship back
 * to simple fire, unlists itself and destroys its object.
 */
using UnityEngine;

public class DoubleFire : BonusBase {

    private ShipFunctions _owner;

    private void Start()
    {
        _type = BonusType.DoubleFire;
    }

    public override void ApplyEffect(ShipFunctions sf)
    {
        _activated = true;
        sf.fireMode = FireMode.Double;
        _owner = sf;
    }

    public override void UnapplyEffect()
    {
        // Always resets to Simple, not to whatever mode was active before the bonus.
        _owner.fireMode = FireMode.Simple;
        _owner.appliedBonuses.Remove(this);
        Destroy(this.gameObject);
    }
}

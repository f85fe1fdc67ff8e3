/*
 * A bonus that puts the owner ship into laser fire when applied. On removal it sets simple fire
 * again, unlists itself and destroys its object. Its tuning values are static, so they are shared
 * by every instance.
 */
using UnityEngine;

public class GigaLaser : BonusBase {

    public static float shiverTime = 1.5f;
    public static float speed = 20;
    public static float duration = 3.5f;
    public static float timeout = 1;

    private ShipFunctions _owner;

    private void Start()
    {
        // _time takes the static duration, 3.5 by default, when the component starts.
        _time = duration;
        _type = BonusType.GigaLaser;
    }

    public override void ApplyEffect(ShipFunctions sf)
    {
        _activated = true;
        sf.fireMode = FireMode.Laser;
        _owner = sf;
    }

    public override void UnapplyEffect()
    {
        _owner.fireMode = FireMode.Simple;
        _owner.appliedBonuses.Remove(this);
        Destroy(this.gameObject);
    }
}

/// <summary>
/// Names the six bonus kinds, stored in a single byte each.
/// </summary>
public enum BonusType : byte
{
    BouncingFire,
    DoubleFire,
    GigaLaser,
    Mine,
    SuperSpeed,
    TripleFire
}

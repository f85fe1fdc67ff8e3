/// <summary>
/// Names the four fire modes: simple, double, triple and laser.
/// </summary>
public enum FireMode
{
    Simple,
    Double,
    Triple,
    Laser
}

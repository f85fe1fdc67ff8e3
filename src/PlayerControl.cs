/// <summary>
/// What drives a player's ship: gamepads 0 to 3, or the keyboard and mouse.
/// </summary>
public enum PlayerControl
{
    Pad1 = 0,
    Pad2 = 1,
    Pad3 = 2,
    Pad4 = 3,
    Keyboard = 4
}

/// <summary>
/// Names the three GUI control kinds: button, left-right selector and text field.
/// </summary>
public enum GUIControlType
{
    Button,
    LeftRightSelector,
    TextField
}

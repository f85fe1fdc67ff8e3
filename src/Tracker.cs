/*
 * Shows a marker on the screen border pointing toward this object while the object is off screen.
 * Start spawns the marker from the assigned base prefab. The visibility callbacks hide it when the
 * renderer becomes visible and show it when the renderer leaves view. While the marker is active,
 * Update moves it to where the line from the screen centre to the object crosses a border inset by
 * _borderOffset, scaled into screen fractions.
 */
using UnityEngine;

/* 
 * Class defining methods to track a target on the screen's borders
*/ 
public class Tracker : MonoBehaviour
{
    [SerializeField]
    protected GameObject _playerTrackerBase;

    [SerializeField]
    protected Color _color;

    /// <summary>
    /// This is created in Start and is null before then, which is why Update and both callbacks
    /// check it.
    /// </summary>
    protected GameObject _tracker;

    // True if a color was specified, false if the color of the target needs to be used
    protected bool _colorSet = false;

	[SerializeField]
	protected int _borderOffset = 24;

    public Color color
    {
        set
        {
            _color = value;
        }
    }

    public GameObject playerTrackerBase
    {
        set
        {
            _playerTrackerBase = value;
        }
    }

    protected void Start()
    {
        _tracker = Instantiate<GameObject>(_playerTrackerBase);

        // If the color was not specified, then the tracker becomes the color of the object
        if (!_colorSet)
        {
            _tracker.transform.FindChild("Glow").GetComponent<GUITexture>().color = _color;
        }
    }

    protected void Update()
    {
        if (_tracker != null && _tracker.activeInHierarchy)
        {
            Vector2 position = GetPosition();
            // Pixels become fractions of the screen size; for example x = 24 on an 800 wide screen
            // gives 0.03.
            position.x /= Screen.width;
            position.y /= Screen.height;

            _tracker.transform.position = position;
        }
    }

    private void OnBecameVisible()
    {
        if (_tracker != null)
        {
            _tracker.SetActive(false);
        }
    }

    private void OnBecameInvisible()
    {
        if (_tracker != null)
        {
            _tracker.SetActive(true);
        }
    }

    private Vector2 GetPosition()
    {
        Vector2 pos1 = Camera.main.WorldToScreenPoint(transform.position);
        Vector2 pos2 = new Vector2(Screen.width/2f, Screen.height/2f);
		Vector2 intersectionPoint;
		Rect screenRect = new Rect(0, 0, Screen.width, Screen.height);

		// Horizontal up
		intersectionPoint = GetIntersection(pos1, pos2, new Vector2(0, _borderOffset), new Vector2(Screen.width, _borderOffset));
		// Screen y grows upward, so this border is used only for targets below the centre. A
		// horizontal line of sight is parallel to it, gives an infinite point, and Contains
		// rejects that point.
		if(screenRect.Contains(intersectionPoint) && pos1.y < pos2.y)
		{
			return intersectionPoint;
		}
		
		// Vertical left
		intersectionPoint = GetIntersection(pos1, pos2, new Vector2(_borderOffset, 0), new Vector2(_borderOffset, Screen.height));
		if(screenRect.Contains(intersectionPoint) && pos1.x < pos2.x)
		{
			return intersectionPoint;
		}
		
		// Horizontal down
		intersectionPoint = GetIntersection(pos1, pos2, new Vector2(0, Screen.height - _borderOffset), new Vector2(Screen.width, Screen.height - _borderOffset));
		// The last two borders have no side check and act as fallbacks; if no border matches, zero
		// is returned.
		if(screenRect.Contains(intersectionPoint))
		{
			return intersectionPoint;
		}
		
		// Vertical right
		intersectionPoint = GetIntersection(pos1, pos2, new Vector2(Screen.width - _borderOffset, 0), new Vector2(Screen.width - _borderOffset, Screen.height));
		if(screenRect.Contains(intersectionPoint))
		{
			return intersectionPoint;
		}

		return Vector2.zero;
    }

    private Vector2 GetIntersection(Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p4)
    {
        // Line-line intersection built from 2x2 determinants. For example, on an 800x600 screen
        // with an offset of 24, a target at (-100,300) and the centre (400,300) meet x = 24 at
        // (24,300).
        float x = ((p1.x * p2.y - p1.y * p2.x) * (p3.x - p4.x) - (p1.x - p2.x) * (p3.x * p4.y - p3.y * p4.x)) / ((p1.x - p2.x) * (p3.y - p4.y) - (p1.y - p2.y) * (p3.x - p4.x));
        float y = ((p1.x * p2.y - p1.y * p2.x) * (p3.y - p4.y) - (p1.y - p2.y) * (p3.x * p4.y - p3.y * p4.x)) / ((p1.x - p2.x) * (p3.y - p4.y) - (p1.y - p2.y) * (p3.x - p4.x));

        return new Vector2(x, y);
    }
}

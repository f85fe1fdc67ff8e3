/*
 * An on-screen touch stick drawn with a GUITexture. Its centre is its viewport position times the
 * screen size, and any touch within _maxRadius pixels of that centre claims the stick. The
 * texture's inset then shifts toward the touch by at most _maxRadius, and position reports that
 * offset scaled to length at most 1. When the touch count changes, a stick that holds a touch
 * re-picks the untaken touch nearest its last point, checking the other sticks through a shared
 * array. No touches, or an ended or cancelled touch, returns the stick to centre.
 */
using UnityEngine;

[RequireComponent(typeof(GUITexture))]
public class Joystick : MonoBehaviour
{
    [SerializeField]
    private int _maxRadius = 20;

    /// <summary>
    /// Shared by every stick so they do not take the same finger; filled again by each one to start.
    /// </summary>
    private static Joystick[] _joysticks;
    private GUITexture _texture;
    private Rect _defaultRect;
    /// <summary>
    /// Touch count seen last frame; a change makes the stick re-pick its touch, since _fingerId is
    /// an Input.GetTouch index and not a touch's fingerId.
    /// </summary>
    private int _lastCount;

    private Vector2 _position = Vector2.zero;
    /// <summary>
    /// -1 means the stick holds no touch.
    /// </summary>
    private int _fingerId = -1;
    private Vector2 _lastPosition = Vector2.zero;

    public Vector2 position { get { return _position; } }

    void Start()
    {
        _texture = GetComponent<GUITexture>();
        _defaultRect = _texture.pixelInset;

        // Each stick overwrites the shared array with the list found at its own Start.
        _joysticks = FindObjectsOfType<Joystick>();
    }

    void Update()
    {
        int count = Input.touchCount;

        if (count == 0)
        {
            Reset();
        }
        else
        {
            if (count != _lastCount)
            {
                // GetClosestFinger can return -1 when every touch is held by another stick, which
                // frees this one.
                if (_fingerId != -1)
                    _fingerId = GetClosestFinger();
            }

            // This runs every frame, so a touch inside the circle overrides the re-picked one;
            // among several inside, the highest index wins.
            for (int i = 0; i < count; i++)
            {
                Touch touch = Input.GetTouch(i);

                if (IsInCircle(touch.position))
                {
                    _fingerId = i;
                }
            }

            if (_fingerId != -1)
            {
                Touch touch = Input.GetTouch(_fingerId);

                if (touch.phase == TouchPhase.Canceled || touch.phase == TouchPhase.Ended)
                {
                    Reset();
                }
                else
                {
                    _lastPosition = touch.position;

                    // Example: centre at viewport (0.1, 0.1) on a 1000x800 screen is (100, 80). A
                    // touch at (130, 80) gives (30, 0), clamped to (20, 0), so position becomes
                    // (1, 0).
                    Vector2 position = Vector2.ClampMagnitude(new Vector2(
                        touch.position.x - transform.position.x * Screen.width,
                        touch.position.y - transform.position.y * Screen.height),
                        _maxRadius);

                    // Starts from the default rect each frame so the shift does not build up.
                    Rect rect = _defaultRect;
                    rect.x += position.x;
                    rect.y += position.y;

                    _texture.pixelInset = rect;
                    _position = position / _maxRadius;
                }
            }
        }

        _lastCount = count;
    }

    private bool IsInCircle(Vector2 position)
    {
        Vector2 diff = new Vector2(position.x - transform.position.x * Screen.width,
            position.y - transform.position.y * Screen.height);

        // Strict comparison: a touch exactly _maxRadius away is outside.
        return diff.sqrMagnitude < _maxRadius * _maxRadius;
    }

    private void Reset()
    {
        _texture.pixelInset = _defaultRect;
        _position = Vector2.zero;
        _fingerId = -1;
    }

    private void LockedFinger(int fingerId)
    {
        foreach (Joystick other in _joysticks)
        {
            if (!object.ReferenceEquals(other, this) && fingerId == other._fingerId)
                other.Reset();
        }
    }

    private int GetClosestFinger()
    {
        int count = Input.touchCount;

        // Starting at infinity lets the first untaken touch always win; the result stays -1 if
        // every touch is taken.
        float minSqrDistance = float.PositiveInfinity;
        float sqrDistance;
        int closestTouch = -1;

        for (int i = 0; i < count; i++)
        {
            Touch touch = Input.GetTouch(i);

            if (!IsFingerTaken(i))
            {
                if ((sqrDistance = (touch.position - _lastPosition).sqrMagnitude) < minSqrDistance)
                {
                    minSqrDistance = sqrDistance;
                    closestTouch = i;
                }
            }
        }

        return closestTouch;
    }

    private bool IsFingerTaken(int fingerId)
    {
        foreach (Joystick other in _joysticks)
        {
            // Only other sticks count, so the touch this stick already holds is treated as free.
            if (!object.ReferenceEquals(other, this) && other._fingerId == fingerId)
                return true;
        }

        return false;
    }
}

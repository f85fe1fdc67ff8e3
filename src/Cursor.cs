/*
 * Moves a virtual position by the mouse axes each frame, clamps it to a 10 by 10 square centred on
 * the origin and exposes it through the static self.
 */
using UnityEngine;

public class Cursor : MonoBehaviour
{
	// Innards
	private Vector3 _position;
	private Rect _limit;
	private Rect _limit2;
	// Static
	public static Cursor self;
	// Shortcuts
	public Vector3 position
	{
		get { return _position; }
	}

	private void Awake()
	{
		// Static
		self = this;
	}

	//
	// Set up
	//
	private void Start()
	{
		UnityEngine.Cursor.visible = false;

		// Spans -5 to 5 on both axes.
		_limit = new Rect(-5f, -5f, 10f, 10f);
	}

	// 
	// Update
	//
	private void Update()
	{
		// Test limit
		Vector2 position = new Vector2(_position.x + Input.GetAxis("Mouse X"), _position.y + Input.GetAxis("Mouse Y"));
		position.x = Mathf.Clamp(position.x, _limit.xMin, _limit.xMax);
		position.y = Mathf.Clamp(position.y, _limit.yMin, _limit.yMax);

		if (position.sqrMagnitude < 25f)
		{
			position = Vector2.ClampMagnitude(position, 7f);
		}

		this._position = position;
	}
}

/*
 * Clickable text button. It shows a "GUI Ball" marker while focused, and when validated by gamepad
 * A, Return or a mouse click it sends its _onClick message to the parent object. Colour and text
 * are applied to a 3D text child.
 */
using UnityEngine;
using XInputDotNetPure;

public class GUIButton : GUIControl
{
	[SerializeField]
	private string _text = "button";
	[SerializeField]
	private string _onClick = string.Empty;
	// Innards
	[SerializeField]
	private Color _color = Color.red;
	private my3DText _value;
	private GameObject _ball;
	private bool _firstFrame = true;

	// Shortcut
	public string text
	{
		get { return _text; }
		set
		{
			_text = value;
			_value.Text = _text;
		}
	}
	public Color color
	{
		get { return _color; }
		set
		{
			_color = value;
			_value.TextColor = _color;
		}
	}
	public string onClick
	{
		get { return _onClick; }
	}

	// Awake
	private void Awake()
	{
		// Set up the parameters
		_type = GUIControlType.Button;
		// Some shortcuts
		_value = GetComponentInChildren<my3DText>();
		_ball = transform.FindChild("GUI Ball").gameObject;
		// Initializations
		_value.Text = _text;
		_value.TextColor = _color;
		// The material is copied before tinting, so buttons sharing it keep their own colours.
		// Next, the box collider is sized at two units per character: "button" gives width 12
		// centred at x=5.
		_ball.GetComponent<Renderer>().sharedMaterial = new Material(_ball.GetComponent<Renderer>().sharedMaterial);
		_ball.GetComponent<Renderer>().sharedMaterial.color = _color;
		((BoxCollider)GetComponent<Collider>()).center = new Vector3(_text.Length - 1, 0f, 0f);
		((BoxCollider)GetComponent<Collider>()).size = new Vector3(_text.Length * 2, 2f, 1f);
		// Common Awake
		base.Awake();
	}

	private void Update()
	{
		// Input is ignored during the first Update after the component starts.
		if (!_firstFrame && _isFocused)
		{
			// Select Button
			if (_gamepadControl)
			{
				GamePadState state = GamePadManager.self.GetState(0);
				if (state.buttons.a == ButtonState.Pushed)
					Validate();
			}
			if (_keyboardControl)
				if (Input.GetKeyDown(KeyCode.Return))
					Validate();
		}
		_firstFrame = false;
	}
	private void OnMouseEnter()
	{
		// Hovering focuses without force, so a control that keeps focus holds it.
		Focus(false);
	}
	private void OnMouseDown()
	{
		Validate();
	}
	protected override void OnFocus()
	{
		// Looks up the ball again if Focus arrives before Awake has cached it.
		if (_ball == null)
			_ball = transform.FindChild("GUI Ball").gameObject;
		_ball.GetComponent<Renderer>().enabled = true;
	}
	protected override void OnUnFocus()
	{
		_ball.GetComponent<Renderer>().enabled = false;
	}
	protected override void OnEnter()
	{
		// With an empty message name, a click does nothing.
		if (_onClick != string.Empty)
			_parent.SendMessage(_onClick);
	}
	protected override void OnGUIEnable()
	{
		_value.TextColor = _color;
	}
	protected override void OnGUIDisable()
	{
		// Looks up the text again if Disable runs before Awake.
		if (_value == null)
			_value = GetComponentInChildren<my3DText>();
		_value.TextColor = Color.white;
	}
}

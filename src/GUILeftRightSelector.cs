/*
 * Control that cycles through a list of strings with left and right input and shows the current
 * one in a 3D text child. Its two arrow children sit just beyond the longest value and are visible
 * only while it is focused. Clicking an arrow reaches Left or Right through the arrow's parent.
 * Left and Right send the _onChange message to the parent; setting values, selected or
 * selectedValue does not send it. Each text change also resizes the box collider to 0.8 units per
 * character.
 */
using UnityEngine;
using System.Collections.Generic;
using XInputDotNetPure;

public class GUILeftRightSelector : GUIControl
{
	[SerializeField]
	private List<string> _values = new List<string>(new string[] { "value", "value2" });
	[SerializeField]
	private int _selected = 0;
	[SerializeField]
	private string _onChange;
	// Innards
	[SerializeField]
	private Color _color = Color.red;
	private my3DText _text;
	private GUILeftRightSelectorArrow _leftArrow;
	private GUILeftRightSelectorArrow _rightArrow;
	private bool _firstFrame = true;

	// Shortcut
	public List<string> values
	{
		get { return _values; }
		set {
			_values = value;
			// Keeps the index inside a shorter list: index 3 with a two-value list becomes 1. An
			// empty list throws DivideByZeroException.
			_selected = _selected % value.Count;
			_text.Text = _values[_selected];
			((BoxCollider)GetComponent<Collider>()).size = new Vector3(_text.Text.Length, 1f, 1f) * 0.8f;
			ReplaceArrows();
		}
	}
	public int selected
	{
		get { return _selected; }
		set {
			_selected = value;
			// The value must be a valid index into values; it is not range-checked.
			_text.Text = _values[_selected];
			((BoxCollider)GetComponent<Collider>()).size = new Vector3(_text.Text.Length, 1f, 1f) * 0.8f;
		}
	}
	public string selectedValue
	{
		get { return _values[_selected]; }
		set {
			// The value must be in the list; otherwise IndexOf gives -1 and the next line throws.
			_selected = values.IndexOf(value);
			_text.Text = _values[_selected];
			((BoxCollider)GetComponent<Collider>()).size = new Vector3(_text.Text.Length, 1f, 1f) * 0.8f;
		}
	}
	//
	// Awake
	//
	private void Awake()
	{
		// Set up the parameters
		_type = GUIControlType.LeftRightSelector;
		// Some shortcuts
		_text = GetComponentInChildren<my3DText>();
		_text.TextColor = _color;
		_text.Text = _values[_selected];
		_leftArrow = transform.FindChild("LeftArrow").GetComponent<GUILeftRightSelectorArrow>();
		_rightArrow = transform.FindChild("RightArrow").GetComponent<GUILeftRightSelectorArrow>();
		// Initializations
		_leftArrow.GetComponent<Renderer>().sharedMaterial = new Material(_leftArrow.GetComponent<Renderer>().sharedMaterial);
		_leftArrow.GetComponent<Renderer>().sharedMaterial.color = _color;
		_rightArrow.GetComponent<Renderer>().sharedMaterial = new Material(_rightArrow.GetComponent<Renderer>().sharedMaterial);
		_rightArrow.GetComponent<Renderer>().sharedMaterial.color = _color;
		// Arrow clicks send Left or Right to this object.
		_leftArrow.parent = gameObject;
		_rightArrow.parent = gameObject;
		ReplaceArrows();
		((BoxCollider)GetComponent<Collider>()).center = Vector3.zero;
		((BoxCollider)GetComponent<Collider>()).size = new Vector3(_text.Text.Length, 1f, 1f) * 0.8f;
		// Common Awake
		base.Awake();
	}

	//
	// Change the control with the left stick
	//
	private void Update()
	{
		// Input is ignored during the first Update after the component starts.
		if (!_firstFrame && _isFocused)
		{
			// Modify the selection
			if (_gamepadControl)
			{
				GamePadState state = GamePadManager.self.GetState(0);
				// Gamepad and keyboard are read separately, so both can change the value in the
				// same frame.
				if (state.thumbSticks.left.x.state == ButtonState.Pushed || state.dPad.left == ButtonState.Pushed || state.dPad.right == ButtonState.Pushed)
				{
					if (state.thumbSticks.left.x.value > 0f || state.dPad.right == ButtonState.Pushed)
					{
						Right();
					}
					else
					{
						Left();
					}
				}
			}
			if (_keyboardControl)
			{
				if (Input.GetButtonDown("HorizontalGUI"))
				{
					if (Input.GetAxisRaw("HorizontalGUI") > 0f)
						Right();
					else
						Left();
				}
			}
		}
		_firstFrame = false;
	}
	private void OnMouseEnter()
	{
		Focus(false);
	}
	//
	// Select the previous value
	//
	public void Left()
	{
		// Wraps backwards: with 3 values, left from 0 gives 2.
		_selected = (_selected - 1 + _values.Count) % _values.Count;
		_text.Text = _values[_selected];
		// Nothing is sent without a parent or with an empty message name.
		if (_parent != null)
			if (_onChange != string.Empty)
				_parent.SendMessage(_onChange);
	}
	//
	// Select the next value
	//
	public void Right()
	{
		_selected = (_selected + 1) % _values.Count;
		_text.Text = _values[_selected];
		if (_parent != null)
			if (_onChange != string.Empty)
				_parent.SendMessage(_onChange);
	}
	//
	// Replace the left and right selector
	//
	private void ReplaceArrows()
	{
		// Arrow spacing follows the longest value: 5 characters give 5*0.8+1=5, so the arrows sit
		// at -2.5 and 2.5.
		float longestWordPower = 0f;
		foreach (string word in _values)
		{
			if (word.Length > longestWordPower)
				longestWordPower = word.Length;
		}
		longestWordPower *= 0.8f;
		longestWordPower++;

		_leftArrow.transform.localPosition = new Vector3(-longestWordPower / 2f, 0f, 0f);
		_rightArrow.transform.localPosition = new Vector3(longestWordPower / 2f, 0f, 0f);
	}
	//
	// Inherited Functions
	//
	protected override void OnFocus()
	{
		// The arrows are looked up again if focus arrives before Awake has cached them.
		if (_rightArrow == null)
			_rightArrow = transform.FindChild("RightArrow").GetComponent<GUILeftRightSelectorArrow>();
		if (_leftArrow == null)
			_leftArrow = transform.FindChild("LeftArrow").GetComponent<GUILeftRightSelectorArrow>();
		_rightArrow.gameObject.SetActive(true);
		_leftArrow.gameObject.SetActive(true);
	}
	protected override void OnUnFocus()
	{
		_rightArrow.gameObject.SetActive(false);
		_leftArrow.gameObject.SetActive(false);
	}
	/// <summary>
	/// Validating this control has no effect.
	/// </summary>
	protected override void OnEnter()
	{

	}
	protected override void OnGUIEnable()
	{

	}
	protected override void OnGUIDisable()
	{

	}
}

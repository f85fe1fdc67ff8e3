/*
 * Implements a single-line text input built from child objects: four borders, a background, a
 * my3DText label and a cursor, all sized and placed in Awake from _fieldSize and _fontSize.
 * Hovering the mouse focuses the field, and Return, gamepad A or a mouse click starts editing,
 * with a click also placing the cursor. While editing, Update polls the keyboard every frame and
 * routes letters, digits, Backspace, Delete and the arrows to helpers. Those helpers change _text
 * at _cursorIndex, refresh the label and move the cursor. Return, Escape or losing focus end
 * editing.
 */
using UnityEngine;
using XInputDotNetPure;

public class GUITextField : GUIControl
{
	// List of characters this instance can write.
	private static KeyPair[] _possibleKeys;
	/// <summary>
	/// When set, the label shows one '0' per character instead of the text, while _text keeps the
	/// real characters.
	/// </summary>
	[SerializeField] private bool _passwordMode;
	private GameObject _leftBorder;
	private GameObject _rightBorder;
	private GameObject _topBorder;
	private GameObject _bottomBorder;
	private GameObject _background;
	private my3DText _displayedText;
	// Displayed border when the control is focused.
	private Material _focusedBorder;
	// Displayed border when the control is not focused.
	private Material _unfocusedBorder;
	// Displayed cursor when the control is edited.
	private GameObject _cursor;
	// Cursor position.
	private int _cursorIndex;
	// True if its in edit mode.
	private bool _editMode;

	[SerializeField] private Vector2 _fieldSize = new Vector2(9, 1); // Size of the control.
	[SerializeField] private float _fontSize = 1;
	/// <summary>
	/// The default text is exactly 9 characters, so with these defaults the field starts full and
	/// accepts typing only after a deletion.
	/// </summary>
	[SerializeField] private int _maxLength = 9; // Maximum character count.
	[SerializeField] private string _text = "textfield"; // Text initially displayed.

	// Getter.
	public string text
	{
		get{ return _text; }
		// Replaces the whole text without checking _maxLength, refreshes the label (masked in
		// password mode) and puts the cursor after the last character; Awake must have run first
		// so _displayedText and _cursor are set.
		set
		{
			_text = value;
			if (_passwordMode)
				_displayedText.Text = new string('0', value.Length);
			else
				_displayedText.Text = value;
			SetCursorIndex (value.Length);
		}
	}

	/// <summary>
	/// Borders are scaled to 110% of the side they run along, e.g. a field 9 wide gets top and
	/// bottom borders scaled to 9.9 along x.
	/// </summary>
	private static float _borderMultiplier = 1.1f; // Border width.

	void Awake()
	{
		_type = GUIControlType.TextField;
		// Fill possibleKeys
		if (_possibleKeys == null)
			_possibleKeys = new KeyPair[]
			{
				new KeyPair(){keycode = KeyCode.A, character = "a"},
				new KeyPair(){keycode = KeyCode.B, character = "b"},
				new KeyPair(){keycode = KeyCode.C, character = "c"},
				new KeyPair(){keycode = KeyCode.D, character = "d"},
				new KeyPair(){keycode = KeyCode.E, character = "e"},
				new KeyPair(){keycode = KeyCode.F, character = "f"},
				new KeyPair(){keycode = KeyCode.G, character = "g"},
				new KeyPair(){keycode = KeyCode.H, character = "h"},
				new KeyPair(){keycode = KeyCode.I, character = "i"},
				new KeyPair(){keycode = KeyCode.J, character = "j"},
				new KeyPair(){keycode = KeyCode.K, character = "k"},
				new KeyPair(){keycode = KeyCode.L, character = "l"},
				new KeyPair(){keycode = KeyCode.M, character = "m"},
				new KeyPair(){keycode = KeyCode.N, character = "n"},
				new KeyPair(){keycode = KeyCode.O, character = "o"},
				new KeyPair(){keycode = KeyCode.P, character = "p"},
				new KeyPair(){keycode = KeyCode.Q, character = "q"},
				new KeyPair(){keycode = KeyCode.R, character = "r"},
				new KeyPair(){keycode = KeyCode.S, character = "s"},
				new KeyPair(){keycode = KeyCode.T, character = "t"},
				new KeyPair(){keycode = KeyCode.U, character = "u"},
				new KeyPair(){keycode = KeyCode.V, character = "v"},
				new KeyPair(){keycode = KeyCode.W, character = "w"},
				new KeyPair(){keycode = KeyCode.X, character = "x"},
				new KeyPair(){keycode = KeyCode.Y, character = "y"},
				new KeyPair(){keycode = KeyCode.Z, character = "z"},
				new KeyPair(){keycode = KeyCode.Alpha0, character = "0"},
				new KeyPair(){keycode = KeyCode.Alpha1, character = "1"},
				new KeyPair(){keycode = KeyCode.Alpha2, character = "2"},
				new KeyPair(){keycode = KeyCode.Alpha3, character = "3"},
				new KeyPair(){keycode = KeyCode.Alpha4, character = "4"},
				new KeyPair(){keycode = KeyCode.Alpha5, character = "5"},
				new KeyPair(){keycode = KeyCode.Alpha6, character = "6"},
				new KeyPair(){keycode = KeyCode.Alpha7, character = "7"},
				new KeyPair(){keycode = KeyCode.Alpha8, character = "8"},
				new KeyPair(){keycode = KeyCode.Alpha9, character = "9"}
			};
		// These child names must exist under the field; for a missing one FindChild returns null
		// and reading .gameObject throws.
		_leftBorder = transform.FindChild ("Left").gameObject;
		_rightBorder = transform.FindChild ("Right").gameObject;
		_topBorder = transform.FindChild ("Top").gameObject;
		_bottomBorder = transform.FindChild ("Bottom").gameObject;
		_background =transform.FindChild ("Background").gameObject;
		_displayedText = GetComponentInChildren<my3DText> ();
		_cursor = transform.FindChild ("Cursor").gameObject;
		if (_passwordMode)
			_displayedText.Text = new string('0', _text.Length);
		else
			_displayedText.Text = _text;
		// Update borders
		_leftBorder.transform.localPosition = new Vector3 (0, -_fieldSize.y/2, 0);
		_leftBorder.transform.localScale = new Vector3 (_fieldSize.y * _borderMultiplier, 1, 0);
		// The field is anchored at its top-left corner: it spans x from 0 to _fieldSize.x and y
		// from 0 down to -_fieldSize.y, so the side borders sit at the two x ends and the top and
		// bottom borders at y 0 and -_fieldSize.y.
		_rightBorder.transform.localPosition = new Vector3 (_fieldSize.x, -_fieldSize.y/2, 0);
		_rightBorder.transform.localScale = new Vector3 (_fieldSize.y * _borderMultiplier, 1, 0);
		_topBorder.transform.localPosition = new Vector3 (_fieldSize.x / 2, 0, 0);
		_topBorder.transform.localScale = new Vector3 (_fieldSize.x * _borderMultiplier, 1, 1);
		_bottomBorder.transform.localPosition = new Vector3 (_fieldSize.x / 2, -_fieldSize.y, 0);
		_bottomBorder.transform.localScale = new Vector3 (_fieldSize.x  * _borderMultiplier, 1, 1);
		// Update background
		_background.transform.localPosition = new Vector3 (_fieldSize.x/2, -_fieldSize.y/2, 0);
		// Background and collider are centered in that same rectangle at full size, so mouse
		// events register over the whole field.
		_background.transform.localScale = new Vector3 (_fieldSize.x, _fieldSize.y, 1);
		// Update collider
		((BoxCollider)GetComponent<Collider>()).center = new Vector3 (_fieldSize.x / 2, -_fieldSize.y / 2, 0);
		((BoxCollider)GetComponent<Collider>()).size = new Vector3 (_fieldSize.x, _fieldSize.y, 1);
		// Update text
		_displayedText.transform.localPosition = new Vector3 (_fontSize/2, - _fontSize/2, 0);
		_displayedText.transform.localScale = Vector3.one * (_fontSize/2);
		// Update cursor
		_cursor.transform.localPosition = new Vector3 (0, -_fieldSize.y/2, 0);
		// The cursor starts at the left edge, centered vertically and as tall as the field;
		// SetCursorIndex later changes only its x.
		_cursor.transform.localScale = new Vector3 (1, _fieldSize.y, 1);
		// Fill border materials
		_focusedBorder = new Material (_leftBorder.GetComponent<Renderer>().sharedMaterial);
		_unfocusedBorder = new Material (_focusedBorder);
		_unfocusedBorder.SetFloat ("_Cutoff", 0.13f);
		// Set directly rather than through SetCursorIndex, so the cursor object stays at x 0 until
		// editing starts; every path into StartEditing calls SetCursorIndex first.
		_cursorIndex = _text.Length;
		// base.Awake runs last, after every child and border material is set, so any of the
		// overrides below that it may reach find them ready.
		base.Awake ();
	}

	void Update()
	{
		// If we're in edit mode.
		if (_editMode) {
			// Write if the user typed a character.
			for (int i = 0; i < _possibleKeys.Length; i++) {
				// Every listed key pressed this frame is inserted in array order, so two keys hit
				// in the same frame both type, letters before digits.
				if (Input.GetKeyDown (_possibleKeys [i].keycode))
					AddCharacter (_possibleKeys [i].character);
			}
			// Remove if the user wants.
			if (Input.GetKeyDown (KeyCode.Backspace))
				RemoveCharacter ();
			// Delete removes the character at the cursor and leaves the cursor in place; each
			// removal does nothing at its matching end of the text.
			if (Input.GetKeyDown (KeyCode.Delete))
				RemoveCharacterAfter ();
			// Move the cursor if the player asks.
			if (Input.GetKeyDown (KeyCode.LeftArrow) && _cursorIndex != 0)
				SetCursorIndex (_cursorIndex - 1);
			// The guards keep _cursorIndex within 0 to _text.Length, the valid insertion points of
			// a string of that length.
			if (Input.GetKeyDown (KeyCode.RightArrow) && _cursorIndex != _text.Length)
				SetCursorIndex (_cursorIndex + 1);
			// Exit edit mode by validating or quiting.
			if (Input.GetKeyDown (KeyCode.Return) || Input.GetKeyDown (KeyCode.Escape))
				StopEditing ();
		} else if (_isFocused) {
			// Entry is checked only outside edit mode, so the Return that just ended editing is
			// not seen again here in the same frame.
			GamePadState gps = GamePadManager.self.GetState (0);
			// Enter edit mode by pressing enter or the gamepad's A button.
			if (Input.GetKeyDown (KeyCode.Return) || gps.buttons.a == ButtonState.Pushed) {
				// _keepFocus stays set until StopEditing clears it; the cursor is placed after the
				// last character before editing starts.
				_keepFocus = true;
				SetCursorIndex (_text.Length);
				StartEditing ();
			}
		}
	}

	// Focus with the mouse.
	void OnMouseEnter()
	{
		Focus(false);
	}

	// Enter edit mode with the mouse.
	void OnMouseDown()
	{
		// A disabled field refuses the focus and is not edited; an edited one keeps the focus.
		if (!_isFocused && !Focus (true))
			return;
		_keepFocus = true;
		// The z passed is the camera's distance to the z = 0 plane when the camera sits at
		// negative z, so the click is projected onto that plane; subtracting the field's position
		// gives the offset from its top-left corner.
		Vector3 gPos = Camera.main.ScreenToWorldPoint (new Vector3 (Input.mousePosition.x, Input.mousePosition.y, -Camera.main.transform.position.z));
		gPos -= transform.position;
		// The x offset is rounded to the nearest index and clamped: with text "abc", a click 1.7
		// units right of the origin gives (int)2.2 = 2, between b and c, and any click past the
		// end gives 3.
		SetCursorIndex (Mathf.Clamp ((int)(gPos.x + 0.5f), 0, _text.Length));
		StartEditing ();
	}

	// Display the cursor and enter edit mode.
	private void StartEditing()
	{
		_cursor.SetActive (true);
		_editMode = true;
	}

	// Adds a character to the text and display it.
	private void AddCharacter(string character)
	{
		// When the text already holds _maxLength characters the keystroke is dropped silently;
		// otherwise the character goes in at the cursor and the cursor advances, so typing runs
		// left to right.
		if (_text.Length < _maxLength) {
			_text = _text.Insert (_cursorIndex, character);
			SetCursorIndex (_cursorIndex + 1);
			if (_passwordMode)
				_displayedText.Text = new string('0', _text.Length);
			else
				_displayedText.Text = _text;
		}
	}

	// Removes the character before the cursor and update text display.
	private void RemoveCharacter()
	{
		if (_cursorIndex != 0) {
			// Removes the character just left of the cursor: with "abc" and cursor 2, "b" goes,
			// leaving "ac" with cursor 1.
			_text = _text.Remove (_cursorIndex - 1, 1);
			SetCursorIndex (_cursorIndex - 1);
			if (_passwordMode)
				_displayedText.Text = new string('0', _text.Length);
			else
				_displayedText.Text = _text;
		}
	}

	// Removes character after the cursor.
	private void RemoveCharacterAfter()
	{
		if (_cursorIndex != _text.Length) {
			_text = _text.Remove (_cursorIndex, 1);
			if (_passwordMode)
				_displayedText.Text = new string('0', _text.Length);
			else
				_displayedText.Text = _text;
		}
	}

	// Updates cursor display.
	private void SetCursorIndex(int index)
	{
		_cursorIndex = index;
		// Each index is _fontSize units further right, e.g. index 3 with _fontSize 0.5 gives x
		// 1.5; y is kept from Awake.
		_cursor.transform.localPosition = new Vector3 (_cursorIndex * _fontSize, _cursor.transform.localPosition.y, 0);
	}

	// Hides cursor and quits edit mode.
	private void StopEditing()
	{
		// Clears the _keepFocus flag set when editing began; OnUnFocus also calls this, so losing
		// focus always ends editing.
		_keepFocus = false;
		_cursor.SetActive (false);
		_editMode = false;
	}

	protected override void OnEnter()
	{

	}

	protected override void OnFocus()
	{
		// Focused borders use the copy without the raised _Cutoff.
		_leftBorder.GetComponent<Renderer> ().sharedMaterial = _focusedBorder;
		_rightBorder.GetComponent<Renderer> ().sharedMaterial = _focusedBorder;
		_topBorder.GetComponent<Renderer> ().sharedMaterial = _focusedBorder;
		_bottomBorder.GetComponent<Renderer> ().sharedMaterial = _focusedBorder;
	}

	protected override void OnGUIDisable()
	{
		// Only the borders are hidden; background, label and collider stay active.
		_leftBorder.SetActive (false);
		_rightBorder.SetActive (false);
		_topBorder.SetActive (false);
		_bottomBorder.SetActive (false);
	}

	protected override void OnGUIEnable()
	{
		_leftBorder.SetActive (true);
		_rightBorder.SetActive (true);
		_topBorder.SetActive (true);
		_bottomBorder.SetActive (true);
	}

	protected override void OnUnFocus()
	{
		// Editing ends before the borders switch to the material with the raised _Cutoff.
		StopEditing ();
		_leftBorder.GetComponent<Renderer> ().sharedMaterial = _unfocusedBorder;
		_rightBorder.GetComponent<Renderer> ().sharedMaterial = _unfocusedBorder;
		_topBorder.GetComponent<Renderer> ().sharedMaterial = _unfocusedBorder;
		_bottomBorder.GetComponent<Renderer> ().sharedMaterial = _unfocusedBorder;
	}

	/// <summary>
	/// Pairs a polled key with the string AddCharacter inserts for it.
	/// </summary>
	private struct KeyPair
	{
		public KeyCode keycode;
		public string character;
	}
}

/*
 * Room creation menu: a vertical list of controls moved by gamepad 0 or keyboard, with wraparound
 * that skips disabled entries. Launch passes the text of the first two controls to
 * OnlineManager.CreateRoom. When the manager reports that the server is initialized, the room menu
 * replaces this one. B or Escape returns to online play unless the focused control keeps focus.
 */
using UnityEngine;
using System.Collections.Generic;
using XInputDotNetPure;

public class CreateRoom : MonoBehaviour
{
	[SerializeField]
	private List<GUIControl> _controls = new List<GUIControl>();
	[SerializeField]
	private GameObject _roomMenu;
	[SerializeField]
	private GameObject _onlinePlay;
	private bool _firstFrame = true;
	private OnlineManager _onlineManager;

	private void OnEnable()
	{

		// Each time the menu opens, focus goes to the third control.
		_controls[2].Focus();
	}
	private void Start()
	{
		_onlineManager = FindObjectOfType<OnlineManager>();
		// Subscribed once and removed only in OnDestroy, so the callback stays hooked while the
		// menu is hidden.
		_onlineManager.serverInitializedCallback += ServerInitialized;

		UnityEngine.Cursor.visible = true;
		// Prepare cursor
		foreach (GUIControl control in _controls)
			control.parent = gameObject;
		// Default parameters
		((GUITextField)_controls[0]).text = "test";
		((GUITextField)_controls[1]).text = "test";
	}
	private void Update()
	{
		// Select previous control
		GamePadState state = GamePadManager.self.GetState(0);
		if (state.thumbSticks.left.y.state == ButtonState.Pushed || state.dPad.up == ButtonState.Pushed || state.dPad.down == ButtonState.Pushed || Input.GetButtonDown("VerticalGUI"))
		{
			int pos = GetFocused();
			if (pos != -1)
			{
				// Up
				if (state.thumbSticks.left.y.value > 0f || state.dPad.up == ButtonState.Pushed || Input.GetAxisRaw("VerticalGUI") > 0f)
				{
					// Steps back with wraparound and skips disabled controls: with 4 controls, up
					// from 0 gives 3, or 2 if 3 is disabled.
					pos = (pos - 1 + _controls.Count) % _controls.Count;
					while (!_controls[pos].isGUIEnabled)
						pos = (pos - 1 + _controls.Count) % _controls.Count;
				}
				// Down
				else
				{
					pos = (pos + 1) % _controls.Count;
					while (!_controls[pos].isGUIEnabled)
						pos = (pos + 1) % _controls.Count;
				}
				_controls[pos].Focus();
			}
			else
				_controls[0].Focus();
		}
		// Back
		if (GetFocused() == -1 || !_controls[GetFocused()].keepFocus)
			if (state.buttons.b == ButtonState.Pushed || Input.GetKeyDown(KeyCode.Escape))
				Back();
	}
	private void OnDestroy()
	{
		_onlineManager.serverInitializedCallback -= ServerInitialized;
	}
	private int GetFocused()
	{
		// Searches the static list of every control, then maps the result into this menu's list,
		// giving -1 when nothing or another menu's control is focused.
		return _controls.IndexOf(GUIControl.controls.Find(x => x.isFocused));
	}

	//
	// Create a room
	//
	private void Launch()
	{
		// The first two controls must be GUITextField, or these casts throw.
		_onlineManager.CreateRoom(((GUITextField)_controls[0]).text, ((GUITextField)_controls[1]).text);
	}
	private void ServerInitialized()
	{
		// Other menus 
		gameObject.SetActive(false);
		_roomMenu.SetActive(true);
	}
	private void Back()
	{
		gameObject.SetActive(false);
		_onlinePlay.SetActive(true);
	}
}

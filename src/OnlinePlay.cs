/*
 * A menu panel that moves keyboard and gamepad focus among its GUI controls and hands off to
 * another panel by deactivating itself and activating a target object. Each frame Update reads pad
 * 0: vertical input steps focus up or down with wrap-around and skips disabled controls, while B
 * or Escape returns to the first menu. CreateRoom, BrowseRooms and Matchmaking each swap this
 * panel for its matching target in the same way.
 */
using UnityEngine;
using System.Collections.Generic;
using XInputDotNetPure;

public class OnlinePlay : MonoBehaviour {

	[SerializeField]
	List<GUIControl> _controls = new List<GUIControl>();

	[SerializeField]
	GameObject _createRoom;

	[SerializeField]
	GameObject _browseRooms;

	[SerializeField]
	GameObject _matchmaking;

	[SerializeField]
	GameObject _firstMenu;

	bool _firstFrame = true;
	void OnEnable()
	{
		// Focus resets to the first control every time the panel is shown.
		_controls [0].Focus (false);
	}

	void Start () {
        UnityEngine.Cursor.visible = true;
		foreach(GUIControl ctrl in _controls)
		{
			ctrl.parent = gameObject;
		}
	}
	
	// Update is called once per frame
	void Update () {
		GamePadState state = GamePadManager.self.GetState(0);
		if(state.thumbSticks.left.y.state == ButtonState.Pushed ||
		   state.dPad.up == ButtonState.Pushed ||
		   state.dPad.down == ButtonState.Pushed ||
		   Input.GetButtonDown ("VerticalGUI"))
		{
			int focused = GetFocused ();
			// When nothing is focused, or the focused control is not in this panel's list, focus
			// falls back to the first control.
			if(focused != -1)
			{
				if(state.thumbSticks.left.y.value > 0.0f ||
				   state.dPad.up == ButtonState.Pushed ||
				    Input.GetAxisRaw ("VerticalGUI") > 0.0f)
				{
					// Adding Count before the modulo keeps the index non-negative: with focused 0
					// and four controls, (0 - 1 + 4) % 4 = 3.
					focused = (focused - 1 + _controls.Count) % _controls.Count;
					// At least one control must be enabled, or this skip loop never ends.
					for(;!_controls[focused].isGUIEnabled;
					    focused = (focused - 1 + _controls.Count) % _controls.Count);
				}
				else
				{
					focused = (focused + 1) % _controls.Count;
					for(;!_controls[focused].isGUIEnabled;
					    focused = (focused + 1) % _controls.Count);
				}
				_controls[focused].Focus(false);

			}
			else
			{
				_controls[0].Focus(false);
			}
		}

		if(state.buttons.b == ButtonState.Pushed ||
		   Input.GetKeyDown (KeyCode.Escape))
		{
			Back();
		}
	}

	int GetFocused()
	{
		// Finds the focused control in the global GUIControl.controls list, then maps it to its
		// index here; IndexOf gives -1 when it is null or belongs to another panel.
		return _controls.IndexOf (GUIControl.controls.Find (x => x.isFocused));
	}

	void CreateRoom()
	{
		gameObject.SetActive (false);
		_createRoom.SetActive (true);
	}

	void BrowseRooms()
	{
		gameObject.SetActive (false);
		_browseRooms.SetActive (true);
	}

	void Matchmaking()
	{
		gameObject.SetActive (false);
		_matchmaking.SetActive (true);
	}
	void Back()
	{
		gameObject.SetActive (false);
		_firstMenu.SetActive (true);
	}
}

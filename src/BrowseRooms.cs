/*
 * Shows the rooms listed in OnlineManager.roomList as a grid of controls, three per row, and lets
 * gamepad 0 or the keyboard move focus across it. While the menu is enabled it asks the manager
 * for a fresh host list every five seconds. When the master server answers, RefreshRoomList adds
 * or destroys controls to match the list and copies each host's details into them. Choosing a
 * protected room switches the screen to password, enter and cancel controls; an open room is
 * joined at once. The manager's connectedToServer callback then swaps this menu for the room menu.
 */
using UnityEngine;
using System.Collections.Generic;
using XInputDotNetPure;

public class BrowseRooms : MonoBehaviour
{
	[SerializeField]
	private GameObject _roomGUIPrefab;
	// Controls //
	[SerializeField]
	private GUIControl _back;
	[SerializeField]
	private GUIControl _password;
	[SerializeField]
	private GameObject _passwordObject;
	[SerializeField]
	private GUIControl _enter;
	[SerializeField]
	private GUIControl _cancel;
	// Other menus //
	[SerializeField]
	private GameObject _onlinePlay;
	[SerializeField]
	private GameObject _roomMenu;
	// Innards //
	private OnlineManager _onlineManager;
	/// <summary>
	/// Each control sits at the same index as its host in roomList, so the focused control's index
	/// is also the host index RoomChoose reads.
	/// </summary>
	private List<GUIControl> _rooms = new List<GUIControl>();
	/// <summary>
	/// Host waiting for a password; RoomChoose sets it and Enter connects to it.
	/// </summary>
	private HostData _choosedRoom;
	private GameObject _roomContainer;
	/// <summary>
	/// While true, Update cycles only through password, enter and cancel, and B or Escape does not
	/// leave the menu.
	/// </summary>
	private bool _passwordTypingMode;

	// Awake
	private void Awake()
	{
		// Innards
		_onlineManager = FindObjectOfType<OnlineManager>();
		// Room controls created by RefreshRoomList are parented under this child, so hiding it
		// hides the whole grid.
		_roomContainer = transform.FindChild("Rooms").gameObject;
		// Controls
		_back.parent = gameObject;
		_cancel.parent = gameObject;
		_enter.parent = gameObject;
		_password.parent = gameObject;
	}

	//
	// Enable and Disable
	//
	private void OnEnable()
	{
		// Controls
		_back.gameObject.SetActive(true);
		// Focus starts on Back, and Update's Back branch is what moves it into the grid.
		_back.Focus();
		// Controls
		_passwordObject.SetActive(false);
		_cancel.gameObject.SetActive(false);
		_enter.gameObject.SetActive(false);
		// Other menus
		_roomContainer.SetActive(true);
		// Innards
		InvokeRepeating("RefreshHostList", 0f, 5f);
		// Events
		_onlineManager.connectedToServerCallback += ConnectedToServer;
	}
	private void OnDisable()
	{
		// Events
		_onlineManager.connectedToServerCallback -= ConnectedToServer;
		// Innards
		CancelInvoke("RefreshHostList");
	}

	//
	// Input
	//
	private void Update()
	{
		// Only gamepad 0 is read; keyboard axes are checked alongside it.
		GamePadState state = GamePadManager.self.GetState(0);
		if (_passwordTypingMode)
		{
			// First element selection
			if (state.thumbSticks.left.y.state == ButtonState.Pushed || state.dPad.up == ButtonState.Pushed || state.dPad.down == ButtonState.Pushed || Input.GetButtonDown("VerticalGUI"))
			{
				// Positive stick y, d-pad up or a positive raw keyboard axis counts as up;
				// anything else counts as down.
				if (state.thumbSticks.left.y.value > 0f || state.dPad.up == ButtonState.Pushed || Input.GetAxisRaw("VerticalGUI") > 0f)
				{
					// Up
					if (_password.isFocused)
						_cancel.Focus();
					else if (_enter.isFocused)
						_password.Focus();
					else
						_enter.Focus();
				}
				else
				{
					// Down
					if (_password.isFocused)
						_enter.Focus();
					else if (_enter.isFocused)
						_cancel.Focus();
					else
						_password.Focus();
				}
			}
		}
		else
		{
			if (_back.isFocused)
			{
				// First element selection
				if (state.thumbSticks.left.y.state == ButtonState.Pushed || state.dPad.up == ButtonState.Pushed || state.dPad.down == ButtonState.Pushed || Input.GetButtonDown("VerticalGUI"))
				{
					if (state.thumbSticks.left.y.value > 0f || state.dPad.up == ButtonState.Pushed || Input.GetAxisRaw("VerticalGUI") > 0f)
					{
						// Up from Back goes to the first room of the last row: with 7 rooms
						// (6)/3*3 is 6, and with 6 rooms 5/3*3 is 3.
						if (_rooms.Count != 0)
							_rooms[(_rooms.Count - 1) / 3 * 3].Focus();
					}
					else if (_rooms.Count != 0)
						_rooms[0].Focus();
				}
			}
			else
			{
				// Vertical changement
				if (state.thumbSticks.left.y.state == ButtonState.Pushed || state.dPad.up == ButtonState.Pushed || state.dPad.down == ButtonState.Pushed || Input.GetButtonDown("VerticalGUI"))
				{
					// A row holds three rooms, so up and down step by 3; leaving the grid at the
					// top or bottom returns to Back. With 8 rooms, down from 4 gives 7, and down
					// from 5 gives 8, which is out of range, so Back.
					int pos = _rooms.IndexOf(_rooms.Find(x => x.isFocused));
					if (state.thumbSticks.left.y.value > 0f || state.dPad.up == ButtonState.Pushed || Input.GetAxisRaw("VerticalGUI") > 0f)
					{
						// Up
						if ((pos -= 3) >= 0)
							_rooms[pos].Focus();
						else
							_back.Focus();
					}
					else
					{
						// Down
						if ((pos += 3) < _rooms.Count)
							_rooms[pos].Focus();
						else
							_back.Focus();
					}
				}
				// Horizontal changement
				else if (_rooms.Count != 0 && (state.thumbSticks.left.x.state == ButtonState.Pushed || state.dPad.left == ButtonState.Pushed || state.dPad.right == ButtonState.Pushed || Input.GetButtonDown("HorizontalGUI")))
				{
					// Left and right wrap over the whole list rather than one row: right from
					// index 2 goes to 3, the start of the next row, and right from the last room
					// goes to 0.
					int pos = _rooms.IndexOf(_rooms.Find(x => x.isFocused));
					if (state.thumbSticks.left.x.value > 0f || state.dPad.right == ButtonState.Pushed || Input.GetAxisRaw("HorizontalGUI") > 0f)
					{
						// Right
						_rooms[(pos + 1) % _rooms.Count].Focus();
					}
					else
					{
						// Left
						_rooms[((pos - 1 + _rooms.Count) % _rooms.Count)].Focus();
					}
				}
			}
			// Back
			if (state.buttons.b == ButtonState.Pushed || Input.GetKeyDown(KeyCode.Escape))
				Back();
		}
	}

	/// <summary>
	/// Unity's master server message; only a received host list triggers a rebuild.
	/// </summary>
	private void OnMasterServerEvent(MasterServerEvent msEvent)
	{
		if (msEvent == MasterServerEvent.HostListReceived)
			RefreshRoomList();
	}
	//
	// Show available rooms and there infos
	//
	private void RefreshRoomList()
	{
		// The count is saved first because the loop below shrinks the list; it always removes
		// index start. With 5 controls and 2 hosts it removes index 2 three times, leaving 2.
		int currentCount = _rooms.Count;
		// The setup loop casts each control to RoomGUI and reads the host comment as the maximum
		// player count; int.Parse throws if that text is not an integer.
		if (_rooms.Count > _onlineManager.roomList.Length)
		{
			// Destroy the exceeding rooms
			int start = _onlineManager.roomList.Length;
			for (int j = start; j < currentCount; ++j)
			{
				Destroy(_rooms[start].gameObject);
				_rooms.RemoveAt(start);
			}
		}
		else if (_rooms.Count < _onlineManager.roomList.Length)
		{
			// Create more rooms
			for (int j = _rooms.Count; j < _onlineManager.roomList.Length; j++)
			{
				// Column j%3 gives x of -10, 1 or 12, and row j/3 drops y by 6. For j=4:
				// x=1*11-10=1 and y=-1*6+5.75=-0.25.
				GameObject newRoom = Instantiate(_roomGUIPrefab, new Vector3(j % 3 * 11 - 10, -j / 3 * 6 + 5.75f, 0), Quaternion.identity) as GameObject;
				newRoom.transform.parent = _roomContainer.transform;
				GUIControl ctrl = newRoom.GetComponent<GUIControl>();
				// Without this parent, a room control's message would have no menu to reach.
				ctrl.parent = gameObject;
				_rooms.Add(ctrl);
			}
		}

		// Set up the rooms
		for (int i = 0; i < _onlineManager.roomList.Length; ++i)
		{
			((RoomGUI)_rooms[i]).gameName = _onlineManager.roomList[i].gameName;
			((RoomGUI)_rooms[i]).currentPlayers = _onlineManager.roomList[i].connectedPlayers;
			((RoomGUI)_rooms[i]).maxPlayers = int.Parse(_onlineManager.roomList[i].comment);
			((RoomGUI)_rooms[i]).password = _onlineManager.roomList[i].passwordProtected;
		}
	}
	/// <summary>
	/// Wraps the manager call in a method of this component so InvokeRepeating can call it by name.
	/// </summary>
	private void RefreshHostList()
	{
		_onlineManager.RefreshHostList();
	}
	//
	// Room choosed
	//
	private void RoomChoose()
	{
		// A room must be focused here; its index in _rooms picks the host.
		HostData room = _onlineManager.roomList[_rooms.IndexOf(_rooms.Find(x => x.isFocused))];
		if (room.passwordProtected)
		{
			// With a password
			_choosedRoom = room;
			// Controls
			_passwordTypingMode = true;
			// Hides Back and the grid, so the password-mode branch of Update has only these three
			// controls to move between.
			_cancel.gameObject.SetActive(true);
			_enter.gameObject.SetActive(true);
			_passwordObject.SetActive(true);
			((GUITextField)_password).text = string.Empty;
			_back.gameObject.SetActive(false);
			// Other menus 
			_roomContainer.SetActive(false);
			// Controls
			_password.Focus();
		}
		else
		{
			// No password
			_onlineManager.ConnectToRoom(room, string.Empty);
		}
	}
	//
	// Abort to type a password
	//
	private void CancelTyping()
	{
		// Controls
		_passwordTypingMode = false;
		_cancel.gameObject.SetActive(false);
		_enter.gameObject.SetActive(false);
		_passwordObject.SetActive(false);
		_back.gameObject.SetActive(true);
		// Other menus 
		_roomContainer.SetActive(true);
		// Controls
		_back.Focus();
	}
	//
	// Try to connect to a server with the typed password
	//
	private void Enter()
	{
		_passwordTypingMode = false;
		// Typing mode ends before the connection attempt; the menu changes only when
		// ConnectedToServer runs.
		_onlineManager.ConnectToRoom(_choosedRoom, ((GUITextField)_password).text);
	}
	//
	// Connected, go to the server lobby menu
	//
	private void ConnectedToServer()
	{
		// Other menus 
		gameObject.SetActive(false);
		// Deactivating this object runs OnDisable, which unsubscribes the callback and stops the
		// refresh.
		_roomMenu.SetActive(true);
	}
	private void Back()
	{
		// Deactivating also stops the repeating refresh through OnDisable.
		gameObject.SetActive(false);
		_onlinePlay.SetActive(true);
	}
}

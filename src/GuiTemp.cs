/*
 * Drives the online lobby of a Unity game with the legacy networking and master server API: an
 * immediate-mode GUI state machine that lets a player host a room, browse or auto-pick one, then
 * chat, pick ship and team, and start the match. OnGUI runs the drawing function stored in
 * _functions for the current _guiLevel, and buttons, network callbacks and RPCs move _guiLevel
 * between levels. The host keeps the authoritative Room roster and forwards joins, leaves, ship
 * and team choices to the other peers through RPCs on the attached NetworkView, while each client
 * mirrors that roster locally. At launch the roster is copied into the shared MatchInfo player
 * slots, the slots are balanced into teams, and every peer loads the match level. Most menus also
 * accept gamepad navigation through named controls and the first pad's state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using XInputDotNetPure;

public class GuiTemp : MonoBehaviour
{
	/// <summary>
	/// Each value keys one drawing function in _functions; while FirstMenu is current the separate
	/// _firstMenu object is shown instead (see Update and the Back button).
	/// </summary>
	private enum GuiLevel { FirstMenu, OnlinePlay, BrowseRoom, MatchMaking, RoomMenu };
	private delegate void GuiFunction();
	/// <summary>
	/// Roster of one lobby: the first maxPlayers joiners become players and later ones become
	/// spectators. The host and each client hold one and keep it in step through the AddPlayer and
	/// RemovePlayer RPCs.
	/// </summary>
	private class Room
	{
		public string name = "test";
		public string password = "test";
		public int maxPlayers = 10;
		public List<PlayerInfo> players = new List<PlayerInfo>();
		public List<NetworkPlayer> spectators = new List<NetworkPlayer>();

		public void AddPlayer(NetworkPlayer player)
		{
			// Example with maxPlayers 2: the host and the first client become players 0 and 1, and
			// the next joiner goes to spectators. A player leaving does not promote a spectator.
			if (players.Count < maxPlayers)
			{
				PlayerInfo info = new PlayerInfo();
				info.networkPlayer = player;
				players.Add(info);
			}
			else spectators.Add(player);
		}

		public void RemovePlayer(NetworkPlayer player)
		{
			// Players are searched first; if the player is absent there, it is removed from
			// spectators, which does nothing when it is in neither list.
			int idx = players.FindIndex(x => x.networkPlayer == player);
			if (idx == -1) spectators.Remove(player);
			else players.RemoveAt(idx);
		}
		
		public int PlayerIndex(NetworkPlayer player)
		{
			return players.FindIndex(x => x.networkPlayer == player);
		}

		public int SpectatorIndex(NetworkPlayer player)
		{
			return spectators.IndexOf(player);
		}

		public void Clear()
		{
			// Restores the same defaults as the field initializers, so a cleared room matches a
			// new one.
			name = "test";
			password = "test";
			maxPlayers = 10;
			players.Clear();
			spectators.Clear();
		}
	}

	[SerializeField]
	private Texture _keyboardModel;
	[SerializeField]
	private Texture _gamePadModel;
	[SerializeField]
	private Texture[] _numbers;
	[SerializeField]
	private GameObject _firstMenu;

	/// <summary>
	/// Game type sent to the master server; RefreshHostList only gets hosts registered under this
	/// same string.
	/// </summary>
	private string _typeName = "G.O.D.S_Beta";
	/// <summary>
	/// Password passed to Network.Connect; edited by the password dialog and kept between attempts.
	/// </summary>
	private string _gamePass = "test";

	/// <summary>
	/// Room picked in the browser, remembered so the password dialog can connect to it.
	/// </summary>
	private HostData _currentRoom;
	private HostData[] _roomList = new HostData[0];
	/// <summary>
	/// Outcome of the last DecideMatchMaking run; null means no suitable room was found.
	/// </summary>
	private HostData _matchMakingResult = null;
	private bool _createRoomMode = false;
	private bool _connectionFailed = false;
	private bool _serverCreationFailed = false;
	private bool _enterPassMode = false;
	private string _lastError = string.Empty;
	
	private NetworkView _networkView;
	/// <summary>
	/// Shared match settings object found in the scene at Start; it must exist there, since nearly
	/// every method reads it.
	/// </summary>
	private MatchInfo _infos;

	/// <summary>
	/// Player cap chosen in the create dialog, kept within 2 to 10 by the slider and the stick
	/// code, and registered as the host's comment.
	/// </summary>
	private int _maxOnlinePlayer = 10;
	private Room _room = new Room();
	/// <summary>
	/// True while a matchmaking host list request is pending; OnMasterServerEvent uses it to run
	/// DecideMatchMaking.
	/// </summary>
	private bool _inSearch = false;

	private Dictionary<GuiLevel, GuiFunction> _functions = new Dictionary<GuiLevel, GuiFunction>();
	private GuiLevel _guiLevel;
	private bool _modifyingGameTime = false;
	
	/// <summary>
	/// Chat history, capped at 50 messages by BroadcastMessage.
	/// </summary>
	private Queue<ChatMessage> _chatMessages = new Queue<ChatMessage>();
	private string _nextMessage = string.Empty;
	private int _localPlayerNumber = 1;
	private int _qualityIndex = 0;

	private Vector2 _scrollPosition = Vector2.zero;
	private Vector2 _scrollPositionChat = Vector2.zero;
	
	/// <summary>
	/// Ship indices the local player has unlocked; BalanceTeam draws random ships from it for slots
	/// with neither flag.
	/// </summary>
	private List<int> _unlockedShipsIndex;

	private void Start()
	{
		// Time scale is reset because every way back from a match leaves it at 0, and the host
		// list refresh of the menus runs on scaled time.
		Time.timeScale = 1;
		_networkView = GetComponent<NetworkView>();
		_infos = FindObjectOfType(typeof(MatchInfo)) as MatchInfo;

		_functions.Add(GuiLevel.FirstMenu, delegate { });
		_functions.Add(GuiLevel.OnlinePlay, OnlinePlay);
		_functions.Add(GuiLevel.BrowseRoom, BrowseRoom);
		_functions.Add(GuiLevel.MatchMaking, MatchMaking);
		_functions.Add(GuiLevel.RoomMenu, RoomMenu);

		// When MatchInfo still flags a network match, the lobby opens straight in RoomMenu instead
		// of the first menu.
		if (_infos.networkMatch) _guiLevel = GuiLevel.RoomMenu;
		_unlockedShipsIndex = ShipList.self.unlocked;
		// Clears the local and remote flags on every MatchInfo slot so flags from an earlier match
		// do not carry into team building.
		ResetTeam();
	}

	private void Update()
	{
		// Only from the main menu, so an O typed in a text field or the room chat stays there.
		if (_firstMenu.activeSelf && Input.GetKeyDown(KeyCode.O))
		{
			_guiLevel = GuiLevel.OnlinePlay;
			_firstMenu.SetActive(false);
		}
	}
	
	private void OnGUI()
	{
		// Every GuiLevel value gets an entry in Start, so this lookup cannot miss once Start has
		// run.
		_functions[_guiLevel]();
	}

	#region Network Events

	private void OnServerInitialized()
	{
		_infos.networkMatch = true;
		// Lobby traffic uses level prefix 1; LoadGame switches to 2 before loading the match
		// level.
		Network.SetLevelPrefix(1);
		// Host player is player 0
		_room.AddPlayer(Network.player);
		Debug.Log("Server Initializied");
	}
	
	private void OnPlayerConnected(NetworkPlayer player)
	{
		// Advertise new network player on every
		foreach (PlayerInfo info in _room.players)
		{
			// The host's own entry is skipped; only remote players are told.
			if(info.networkPlayer != Network.player)
				_networkView.RPC("AddPlayer", info.networkPlayer, player);
		}
		foreach(NetworkPlayer spectator in _room.spectators)
			_networkView.RPC("AddPlayer", spectator, player);
		
		// The newcomer learns of every existing player, host included, but not of spectators.
		foreach (PlayerInfo info in _room.players)
			_networkView.RPC("AddPlayer", player, info.networkPlayer);
		// Added last, so the loops above neither announce the newcomer to itself nor send it its
		// own entry. Whether it becomes a player or a spectator depends on how full the room is at
		// this point.
		_room.AddPlayer(player);
	}

	private void OnPlayerDisconnected(NetworkPlayer player)
	{
		_room.RemovePlayer(player);
		// Clients mirror the removal through the RemovePlayer RPC.
		_networkView.RPC("RemovePlayer", RPCMode.Others, player);
	}

	private void OnConnectedToServer()
	{
		// Every client starts as a spectator; SetNetworkIndex gives it a slot index when the host
		// launches the game.
		_infos.networkPlayerIndex = -1; // Spectator
		_scrollPosition = Vector2.zero;
		_scrollPositionChat = Vector2.zero;
		_chatMessages = new Queue<ChatMessage>();
		// The client adds itself to its local roster; the host's AddPlayer RPCs fill in the
		// others.
		_room.AddPlayer(Network.player);
		_enterPassMode = false;
		_guiLevel = GuiLevel.RoomMenu;
		_infos.networkMatch = true;
	}

	private void OnDisconnectedFromServer()
	{
		_infos.networkMatch = false;
		_guiLevel = GuiLevel.OnlinePlay;
		ResetTeam();
	}

	private void OnFailedToConnect(NetworkConnectionError error)
	{
		// A plain ConnectionFailed sets no flag and no message, so no error dialog appears for it.
		// InvalidPassword gets readable text, and any other error shows its enum name.
		if (error != NetworkConnectionError.ConnectionFailed)
			_connectionFailed = true;
		if (error == NetworkConnectionError.InvalidPassword)
			_lastError = "The password is wrong.";
		else if (error != NetworkConnectionError.ConnectionFailed)
			_lastError = error.ToString();
	}

	private void OnMasterServerEvent(MasterServerEvent msEvent)
	{
		Debug.Log(msEvent);
		if (msEvent == MasterServerEvent.HostListReceived)
		{
			// Replaces the room list drawn by BrowseRoom, which refreshes it every 5 seconds while
			// open.
			_roomList = MasterServer.PollHostList();
			// Matchmaking process
			if (_inSearch)
				DecideMatchMaking();
		}
	}

	#endregion

	#region Gui functions

	private void OnlinePlay()
	{
		// Read once up front so every button test and the navigation switch below use the same
		// focused control.
		string focused = GUI.GetNameOfFocusedControl();

		GamePadState state = GamePadManager.self.GetState(0);

		GUI.SetNextControlName("CreateRoom");
		// A button fires on a mouse click or, for the gamepad, when it is focused and A is pushed.
		// The pad test runs only on Repaint, so the other events OnGUI receives in the same frame
		// do not fire it again.
		if (GUI.Button(new Rect(Screen.width / 4 - 50, 3 * Screen.height / 4 - 25, 100, 50), "Create Room") ||
			(Event.current.type == EventType.Repaint && focused == "CreateRoom" && state.buttons.a == ButtonState.Pushed))
		{		
			_createRoomMode = true;
		}

		if(_createRoomMode)
		{
			// The window draws through CreateRoom while _createRoomMode holds; Launch and Cancel
			// clear it.
			GUI.ModalWindow(0, new Rect(Screen.width/2 - 250, Screen.height/2-250, 500, 250), CreateRoom, "Create your game");
		}

		GUI.SetNextControlName("BrowseRooms");
		if (GUI.Button(new Rect(Screen.width / 2 - 50, 3 * Screen.height / 4 - 25, 100, 50), "Browse Rooms") ||
			(Event.current.type == EventType.Repaint && focused == "BrowseRooms" && state.buttons.a == ButtonState.Pushed))
		{
			_scrollPosition = Vector2.zero;
			// Starts polling the master server at once and then every 5 seconds; BrowseRoom's Back
			// button and the connect paths cancel it.
			InvokeRepeating("RefreshHostList", 0, 5);
			_guiLevel = GuiLevel.BrowseRoom;
		}

		GUI.SetNextControlName("MatchMaking");
		if (GUI.Button(new Rect(3 * Screen.width / 4 - 50, 3 * Screen.height / 4 - 25, 100, 50), "MatchMaking") ||
			(Event.current.type == EventType.Repaint && focused == "MatchMaking" && state.buttons.a == ButtonState.Pushed))
		{
			_guiLevel = GuiLevel.MatchMaking;
			// _inSearch is set before the request so that OnMasterServerEvent hands the reply to
			// DecideMatchMaking.
			_inSearch = true;
			RefreshHostList();
		}

		GUI.SetNextControlName("Back");
		if (GUI.Button(new Rect(Screen.width / 2 - 50, Screen.height - 50, 100, 50), "Back") ||
			(Event.current.type == EventType.Repaint && focused == "Back" && state.buttons.a == ButtonState.Pushed))
		{
			_firstMenu.SetActive(true);
			_guiLevel = GuiLevel.FirstMenu;
		}

		// Thumbstick navigation is skipped while the create window is open, so the window keeps
		// focus. Example: from CreateRoom, stick right focuses BrowseRooms and stick down focuses
		// Back. With no named control focused, focus goes to CreateRoom.
		if (Event.current.type == EventType.Repaint && !_createRoomMode)
		{
			switch (focused)
			{
				case "Back":
					// From Back, a horizontal push jumps to either end of the button row and an
					// upward push goes to the middle button.
					if (state.thumbSticks.left.x.state == ButtonState.Pushed) GUI.FocusControl(state.thumbSticks.left.x.value > 0 ? "MatchMaking" : "CreateRoom");
					else if (state.thumbSticks.left.y.state == ButtonState.Pushed && state.thumbSticks.left.y.value > 0) GUI.FocusControl("BrowseRooms");
					break;
				case "CreateRoom":
					if (state.thumbSticks.left.x.state == ButtonState.Pushed) GUI.FocusControl(state.thumbSticks.left.x.value > 0 ? "BrowseRooms" : "CreateRoom");
					else if (state.thumbSticks.left.y.state == ButtonState.Pushed && state.thumbSticks.left.y.value < 0) GUI.FocusControl("Back");
					break;
				case "BrowseRooms":
					if (state.thumbSticks.left.x.state == ButtonState.Pushed) GUI.FocusControl(state.thumbSticks.left.x.value > 0 ? "MatchMaking" : "CreateRoom");
					else if (state.thumbSticks.left.y.state == ButtonState.Pushed && state.thumbSticks.left.y.value < 0) GUI.FocusControl("Back");
					break;
				case "MatchMaking":
					if (state.thumbSticks.left.x.state == ButtonState.Pushed) GUI.FocusControl(state.thumbSticks.left.x.value > 0 ? "MatchMaking" : "BrowseRooms");
					else if (state.thumbSticks.left.y.state == ButtonState.Pushed && state.thumbSticks.left.y.value < 0) GUI.FocusControl("Back");
					break;
				default:
					GUI.FocusControl("CreateRoom");
					break;
			}
		}
	}

	private void CreateRoom(int id)
	{
		string focused = GUI.GetNameOfFocusedControl();

		GamePadState state = GamePadManager.self.GetState(0);

		GUI.Label(new Rect(3, 25, 94, 25), "Room name :", GUI.skin.box);
		GUI.SetNextControlName("RoomName");
		_room.name = GUI.TextField(new Rect(100, 25, 397, 25), _room.name, 24);
		GUI.Label(new Rect(3, 75, 94, 25), "Password :", GUI.skin.box);
		GUI.SetNextControlName("Password");
		_room.password = GUI.PasswordField(new Rect(100, 75, 397, 25), _room.password, '*', 24);
		GUI.Label(new Rect(3, 125, 94, 25), "Max player :", GUI.skin.box);
		GUI.SetNextControlName("MaxPlayer");
		// Slider range is 2 to 10; the cast truncates the float value.
		_maxOnlinePlayer = (int)GUI.HorizontalSlider(new Rect(100, 130, 347, 25), _maxOnlinePlayer, 2, 10);
		GUI.skin.label.alignment = TextAnchor.UpperCenter;
		GUI.Label(new Rect(450, 125, 47, 25), _maxOnlinePlayer.ToString(), GUI.skin.box);

		GUI.skin.label.alignment = TextAnchor.UpperLeft;

		GUI.Box(new Rect(150, 197, 200, 50), string.Empty);
		// Launch is greyed out until CheckRoom passes. GUI.enabled is restored before Cancel is
		// drawn, so Cancel stays usable.
		if (!CheckRoom())
			GUI.enabled = false;
		GUI.SetNextControlName("Launch");
		if (GUI.Button(new Rect(150, 197, 100, 50), "Launch") ||
			(Event.current.type == EventType.Repaint && focused == "Launch" && state.buttons.a == ButtonState.Pushed))
		{
			// Passwords shorter than 4 characters, the empty one included, leave the server open.
			if (_room.password.Length >= 4)
				Network.incomingPassword = _room.password;
			else
				Network.incomingPassword = string.Empty;

			ResetTeam();

			// StartServer must run before Clear, because it registers _room.name, which Clear
			// resets. _room.maxPlayers then takes the chosen cap, and the lobby opens only if the
			// server started.
			StartServer();
			_room.Clear();
			_room.maxPlayers = _maxOnlinePlayer;
			_createRoomMode = false;
			_scrollPosition = Vector2.zero;
			_scrollPositionChat = Vector2.zero;
			_chatMessages = new Queue<ChatMessage>();
			if (!_serverCreationFailed)
				_guiLevel = GuiLevel.RoomMenu;
		}
		GUI.enabled = true;
		GUI.SetNextControlName("Cancel");
		if (GUI.Button(new Rect(250, 197, 100, 50), "Cancel") ||
			(Event.current.type == EventType.Repaint && focused == "Cancel" && state.buttons.a == ButtonState.Pushed))
		{
			_createRoomMode = false;
		}

		// Same Repaint-only navigation as OnlinePlay. Up and down cycle through RoomName,
		// Password, MaxPlayer and Launch, left and right switch between Launch and Cancel, and an
		// unnamed focus goes to Cancel.
		if (Event.current.type == EventType.Repaint)
		{
			switch (focused)
			{
				case "RoomName":
					if (state.thumbSticks.left.y.state == ButtonState.Pushed) GUI.FocusControl(state.thumbSticks.left.y.value > 0 ? "Launch" : "Password");
					break;
				case "Password":
					if (state.thumbSticks.left.y.state == ButtonState.Pushed) GUI.FocusControl(state.thumbSticks.left.y.value > 0 ? "RoomName" : "MaxPlayer");
					break;
				case "MaxPlayer":
					if (state.thumbSticks.left.x.state == ButtonState.Pushed)
					{
						// On MaxPlayer the stick's x axis steps the count by one, clamped to the
						// slider's range of 2 to 10.
						if (state.thumbSticks.left.x.value > 0 && _maxOnlinePlayer < 10) _maxOnlinePlayer++;
						if (state.thumbSticks.left.x.value < 0 && _maxOnlinePlayer > 2) _maxOnlinePlayer--;
					}
					else if (state.thumbSticks.left.y.state == ButtonState.Pushed) GUI.FocusControl(state.thumbSticks.left.y.value > 0 ? "Password" : "Launch");
					break;
				case "Launch":
					if (state.thumbSticks.left.x.state == ButtonState.Pushed) GUI.FocusControl("Cancel");
					else if (state.thumbSticks.left.y.state == ButtonState.Pushed) GUI.FocusControl(state.thumbSticks.left.y.value > 0 ? "MaxPlayer" : "RoomName");
					break;
				case "Cancel":
					if (state.thumbSticks.left.x.state == ButtonState.Pushed) GUI.FocusControl("Launch");
					else if (state.thumbSticks.left.y.state == ButtonState.Pushed) GUI.FocusControl(state.thumbSticks.left.y.value > 0 ? "MaxPlayer" : "RoomName");
					break;
				default:
					GUI.FocusControl("Cancel");
					break;
			}
		}
	}

	private void BrowseRoom()
	{
		GUI.skin.label.fontSize = 32;
		GUI.skin.label.alignment = TextAnchor.MiddleLeft;
		GUI.Label(new Rect(3, 0, 300, 50), "Current Rooms");
		GUI.skin.label.alignment = TextAnchor.UpperLeft;
		GUI.skin.label.fontSize = 0;

		GUI.Box(new Rect(0, 50, 3 * Screen.width / 4, Screen.height - 100), "Rooms", GUI.skin.window);
		// Inner area of the window box: 3 px margins at the sides and bottom and 19 px for the
		// title. The group and the scroll view both use it.
		Vector2 sizes = new Vector2(3 * Screen.width / 4 - 6, Screen.height - 122);

		GUI.BeginGroup(new Rect(3, 69, sizes.x, sizes.y));
		{
			// Content is laid out as 4 rooms per row at 75 px high, with 16 px left for the
			// scrollbar. Example: 5 rooms give 5 / 4 + 1 = 2 rows, or 150 px.
			_scrollPosition = GUI.BeginScrollView(new Rect(0, 0, sizes.x, sizes.y),
				_scrollPosition,
				new Rect(0, 0, sizes.x - 16, (_roomList.Length / 4 + 1) * 75));

			int i = 0;
			GUI.skin.button.wordWrap = true;
			foreach (HostData room in _roomList)
			{
				// Full rooms are tinted red and the others green; a full room can still be
				// clicked.
				if (room.connectedPlayers == room.playerLimit)
					GUI.backgroundColor = Color.red;
				else
					GUI.backgroundColor = Color.green;
				GUI.skin.button.alignment = TextAnchor.MiddleLeft;
				// Example: room i = 5 sits in column 5 % 4 = 1 and row 5 / 4 = 1, so at y 75.
				if (GUI.Button(new Rect(i % 4 * ((sizes.x - 16) / 4), i / 4 * 75, (sizes.x - 16) / 4, 75),
					room.gameName + " :\n" +
					"Max non spectator players : " + room.comment + "\n" +
					"Players : " + room.connectedPlayers + "/" + room.playerLimit + "\n" +
					"Password : " + (room.passwordProtected ? "Yes" : "No")))
				{
					// Protected rooms only open the password dialog here; EnterPassword does the
					// connecting, using _currentRoom.
					if (room.passwordProtected)
					{
						// Show the field for password
						_enterPassMode = true;
					}
					else
					{
						ResetTeam();
						_room.Clear();
						// Open rooms connect with the current _gamePass, and the host list refresh
						// stops while connecting.
						Network.Connect(room, _gamePass);
						CancelInvoke("RefreshHostList");
					}

					_currentRoom = room;
				}
				GUI.skin.button.alignment = TextAnchor.MiddleCenter;
				GUI.backgroundColor = Color.white;

				i++;
			}
			GUI.skin.button.wordWrap = false;

			GUI.EndScrollView();
		}
		GUI.EndGroup();

		GUI.Box(new Rect(3 * Screen.width / 4, 0, Screen.width / 4, Screen.height - 50), "Options", GUI.skin.window);
		if (GUI.Button(new Rect(Screen.width / 2 - 50, Screen.height - 50, 100, 50), "Back"))
		{
			CancelInvoke("RefreshHostList");
			_guiLevel = GuiLevel.OnlinePlay;
		}

		// The error dialog takes precedence over the password dialog. Both use window id 0, and
		// only one of them is drawn.
		if(_connectionFailed)
		{
			GUI.ModalWindow(0, new Rect(Screen.width / 2 - 100, Screen.height / 2 - 50, 200, 100), DisplayErrorDialog, "Error");
		}
		else if(_enterPassMode)
		{
			GUI.ModalWindow(0, new Rect(Screen.width / 2 - 100, Screen.height / 2 - 25, 200, 50), EnterPassword, "Enter Password");
		}
	}

	private void EnterPassword(int id)
	{
		_gamePass = GUI.PasswordField(new Rect(3, 25, 147, 22), _gamePass, '*');
		// Connects on the Enter button or on Return key-up; a failure comes back through
		// OnFailedToConnect.
		if (GUI.Button(new Rect(153, 25, 44, 22), "Enter") ||
			(Event.current.type == EventType.KeyUp && Event.current.keyCode == KeyCode.Return))
		{
			ResetTeam();
			_room.Clear();
			Network.Connect(_currentRoom, _gamePass);
			CancelInvoke("RefreshHostList");
		}
	}

	private void DisplayErrorDialog(int id)
	{
		Color saveColor = GUI.backgroundColor;
		GUI.backgroundColor = Color.red;
		GUI.Label(new Rect(3, 25, 194, 50), _lastError, GUI.skin.box);

		if(GUI.Button(new Rect(78, 75, 44, 22), "OK"))
		{
			// Closing the error also closes the password dialog, so the room has to be picked
			// again.
			_connectionFailed = false;
			_enterPassMode = false;
		}
		GUI.backgroundColor = saveColor;
	}

	/// <summary>
	/// Shows one of three states: search pending; nothing found, with a Retry that restarts the
	/// request; or room found, which DecideMatchMaking has already started connecting to.
	/// </summary>
	private void MatchMaking()
	{
		if (_inSearch)
		{
			GUI.skin.label.alignment = TextAnchor.MiddleCenter;
			GUI.Label(new Rect(Screen.width / 2 - 100, Screen.height / 2 - 100, 200, 200), "Searching for rooms...");
			GUI.skin.label.alignment = TextAnchor.UpperLeft;
		}
		else if (_matchMakingResult == null)
		{
			GUI.skin.label.alignment = TextAnchor.MiddleCenter;
			GUI.Label(new Rect(Screen.width / 2 - 100, Screen.height / 2 - 100, 200, 200), "No room found :'(");
			GUI.skin.label.alignment = TextAnchor.UpperLeft;
			if (GUI.Button(new Rect(Screen.width / 2 - 50, Screen.height - 100, 100, 50), "Retry"))
			{
				_inSearch = true;
				RefreshHostList();
			}
		}
		else
		{
			GUI.skin.label.alignment = TextAnchor.MiddleCenter;
			GUI.Label(new Rect(Screen.width / 2 - 100, Screen.height / 2 - 100, 200, 200), "Room found");
			GUI.skin.label.alignment = TextAnchor.UpperLeft;
		}

		if (GUI.Button(new Rect(Screen.width / 2 - 50, Screen.height - 50, 100, 50), "Cancel"))
			_guiLevel = GuiLevel.OnlinePlay;
	}

	private void RoomMenu()
	{
		GUI.skin.label.fontSize = 32;
		GUI.skin.label.alignment = TextAnchor.MiddleLeft;
		GUI.Label(new Rect(3, 0, 300, 50), "Online Room" + (_infos.networkPlayerIndex == -1 ? " (Spectator)" : string.Empty));
		GUI.skin.label.alignment = TextAnchor.UpperLeft;
		GUI.skin.label.fontSize = 0;

		if (Network.isServer)
		{
			// The event type is saved before the slider runs, because the slider can consume the
			// mouse event and change Event.current.type. A drag therefore sends the new time to
			// the clients once, on release.
			EventType eType = Event.current.type;
			GUI.Box(new Rect(2 * Screen.width / 3 - 300, 0, 300, 50), "Game time (seconds)", GUI.skin.window);
			// Only the host edits the match time, from 30 to 600 seconds; clients receive it
			// through SetGameTime and show it read-only.
			_infos.matchTime = (int)GUI.HorizontalSlider(new Rect(2 * Screen.width / 3 - 297, 25, 244, 22), _infos.matchTime, 30, 600);
			GUI.skin.label.alignment = TextAnchor.UpperCenter;
			GUI.Label(new Rect(2 * Screen.width / 3 - 50, 20, 50, 22), _infos.matchTime.ToString());
			GUI.skin.label.alignment = TextAnchor.UpperLeft;

			if (eType == EventType.MouseUp)
				_networkView.RPC("SetGameTime", RPCMode.Others, _infos.matchTime);
		}
		else
		{
			GUI.skin.label.alignment = TextAnchor.MiddleRight;
			GUI.Label(new Rect(2 * Screen.width / 3 - 200, 0, 194, 50), "Game time : " + _infos.matchTime);
			GUI.skin.label.alignment = TextAnchor.UpperLeft;
		}

		GUI.Box(new Rect(0, 50, 2 * Screen.width / 3, Screen.height - 100), "Players", GUI.skin.window);

		Vector2 sizes = new Vector2(2 * Screen.width / 3 - 6, Screen.height - 122);

		GUI.BeginGroup(new Rect(3, 69, sizes.x, sizes.y));
		{
			_scrollPosition = GUI.BeginScrollView(new Rect(0, 0, sizes.x, sizes.y),
				_scrollPosition,
				new Rect(0, 0, sizes.x - 16, 1000),
				false, true);

			// Draws one 100 px row per roster entry. Row 0 gets the editable controls and is
			// labelled Me, and the other rows show the peer's IP address.
			for (int i = 0; i < _room.players.Count; i++)
			{
				PlayerInfo player = _room.players[i];

				// ShipList.self is indexed by the entry's ship number; SetShip rejects
				// out-of-range values arriving from the network.
				Ship ship = ShipList.self[player.ship];

				GUI.backgroundColor = _infos.teamColors[player.teamId];
				GUI.Box(new Rect(0, 100 * i, sizes.x - 16, 100), string.Empty);
				Vector2 size = new Vector2(sizes.x - 22, 94);
				GUI.BeginGroup(new Rect(3, 100 * i + 3, size.x, size.y), string.Empty);
				{
					if (i == 0)
					{
						if (GUI.Button(new Rect(0, 0, size.y, size.y), string.Empty))
						{
							if (Event.current.button == 0)
							{
								// A left click cycles forward and a right click backward, wrapping
								// around. With 5 ships, ship 0 goes back to (0 + 5 - 1) % 5 = 4.
								// The edited entry is written back into the list before the choice
								// is sent to the others.
								player.ship = (player.ship + 1) % ShipList.self.Length;
								_room.players[i] = player;
							}
							else if (Event.current.button == 1)
							{
								player.ship = (player.ship + ShipList.self.Length - 1) % ShipList.self.Length;
								_room.players[i] = player;
							}
							_networkView.RPC("SetShip", RPCMode.Others, player.networkPlayer, player.ship);
						}
						// Rotates the GUI around the icon centre to draw the ship at its rotation,
						// then resets the matrix so later controls are not rotated.
						GUIUtility.RotateAroundPivot(-(float)ship.rotation, new Vector2(size.y / 2, size.y / 2));
						GUI.DrawTexture(new Rect(0, 0, size.y, size.y), ship.texture);
						GUI.matrix = Matrix4x4.identity;
						GUI.skin.label.alignment = TextAnchor.MiddleLeft;
						GUI.color = _infos.teamColors[player.teamId];
						GUI.Label(new Rect(size.y + 2, 0, size.x - size.y - 2, size.y), "Me");
						GUI.color = Color.white;
						GUI.skin.label.alignment = TextAnchor.UpperLeft;
						if (GUI.Button(new Rect(size.x - 200, 0, 200, size.y / 2), "Switch Team"))
						{
							// Teams are only 0 and 1, so this toggles between them, matching the
							// range SetTeam accepts.
							player.teamId = (player.teamId + 1) % 2;
							_room.players[i] = player;
							_networkView.RPC("SetTeam", RPCMode.Others, player.networkPlayer, player.teamId);
						}
						if (GUI.Button(new Rect(size.x - 200, size.y / 2, 200, size.y / 2), "Control : " + player.control))
						{
							// Cycles through the first 5 PlayerControl values.
							player.control = (PlayerControl)(((int)player.control + 1) % 5);
							_room.players[i] = player;
						}
					}
					else
					{
						GUI.Box(new Rect(0, 0, size.y, size.y), string.Empty, GUI.skin.textArea);
						GUIUtility.RotateAroundPivot(-(float)ship.rotation, new Vector2(size.y / 2, size.y / 2));
						GUI.DrawTexture(new Rect(0, 0, size.y, size.y), ship.texture);
						GUI.matrix = Matrix4x4.identity;
						GUI.skin.label.alignment = TextAnchor.MiddleLeft;
						GUI.Label(new Rect(size.y + 2, 0, size.x - size.y - 2, size.y), player.networkPlayer.ipAddress + (i == 0 ? " (Host)" : string.Empty));
						GUI.skin.label.alignment = TextAnchor.UpperLeft;
					}
				}
				GUI.EndGroup();
				GUI.backgroundColor = Color.white;
			}

			GUI.EndScrollView();
		}
		GUI.EndGroup();

		GUI.Box(new Rect(2 * Screen.width / 3, 0, Screen.width / 3, Screen.height - 50), "Chat", GUI.skin.window);
		sizes = new Vector2(Screen.width / 3 - 6, Screen.height - 72);
		GUI.BeginGroup(new Rect(2 * Screen.width / 3 + 3, 22, sizes.x, sizes.y));
		{
			// 16 px is reserved for the vertical scrollbar. Each message's height is measured at
			// that width on every OnGUI call, and the sum sizes the scroll content so that wrapped
			// lines fit.
			int width = (int)(sizes.x - 16);
			int totalHeight = 0;
			GUI.skin.box.wordWrap = true;
			foreach (ChatMessage msg in _chatMessages)
			{
				msg.height = (int)GUI.skin.box.CalcHeight(new GUIContent(msg.formatedMessage), width);
				totalHeight += msg.height;
			}

			_scrollPositionChat = GUI.BeginScrollView(new Rect(0, 0, sizes.x, sizes.y),
				_scrollPositionChat,
				new Rect(0, 0, width, totalHeight));

			int pos = 0;
			GUI.skin.box.alignment = TextAnchor.UpperLeft;
			foreach (ChatMessage msg in _chatMessages)
			{
				GUI.Label(new Rect(0, pos, width, msg.height), msg.formatedMessage, GUI.skin.box);
				pos += msg.height;
			}
			GUI.skin.box.wordWrap = false;

			GUI.EndScrollView();
		}
		GUI.EndGroup();
		// The text area is left out on a Return event unless Shift is held. A plain Return
		// therefore sends the message instead of inserting a newline, while Shift+Return still
		// types one.
		if (Event.current.keyCode != KeyCode.Return && (Event.current.character != '\n' || Event.current.modifiers == EventModifiers.Shift))
			_nextMessage = GUI.TextArea(new Rect(2 * Screen.width / 3, Screen.height - 50, Screen.width / 3 - 50, 50), _nextMessage);
		if (GUI.Button(new Rect(Screen.width - 50, Screen.height - 50, 50, 50), "Send") || (Event.current.keyCode == KeyCode.Return && Event.current.modifiers != EventModifiers.Shift))
		{
			// Empty messages are ignored. The host handles the message locally; clients send it to
			// the host, which tags and relays it.
			if (_nextMessage.Length > 0)
			{
				if (Network.isServer)
				{
					NewMessage(Network.player, _nextMessage);
				}
				else
				{
					_networkView.RPC("NewMessage", RPCMode.Server, Network.player, _nextMessage);
				}
				_nextMessage = string.Empty;
			}
		}

		// Only the host launches: the roster goes into the MatchInfo slots, the slots are
		// balanced, then every peer, host included, runs LoadGame.
		if (Network.isServer && GUI.Button(new Rect(Screen.width / 2 - 100, Screen.height - 50, 100, 50), "Launch Game"))
		{
			MakeTeam();
			BalanceTeam();
			_networkView.RPC("LoadGame", RPCMode.All);
		}

		// The host unregisters and disconnects; a client only disconnects.
		if (GUI.Button(new Rect(Screen.width / 2, Screen.height - 50, 100, 50), Network.isServer ? "Destroy room" : "Quit room"))
		{
			if (Network.isServer)
				StopServer();
			else
				Network.Disconnect();
		}
	}

	[RPC]
	private void AddPlayer(NetworkPlayer player)
	{
		_room.AddPlayer(player);
	}

	[RPC]
	private void RemovePlayer(NetworkPlayer player)
	{
		_room.RemovePlayer(player);
	}

	#endregion

	#region MatchMaking - Network functions

	/// <summary>
	/// Picks the room with the most connected players among rooms that have no password and are
	/// below their registered cap. Example: rooms at 3 of 5 and 4 of 4 give the 3 of 5 room,
	/// because the other is full. The count must exceed nbBestPlayer, which starts at 0, so empty
	/// rooms are never picked, and on a tie the first room wins.
	/// </summary>
	private void DecideMatchMaking()
	{
		HostData bestMatch = null;
		int nbBestPlayer = 0;

		_matchMakingResult = null;
		foreach (HostData data in _roomList)
		{
			// comment holds the player cap that StartServer registered, parsed back to an int.
			if (!data.passwordProtected && data.connectedPlayers < int.Parse(data.comment) && data.connectedPlayers > nbBestPlayer)
			{
				bestMatch = data;
				nbBestPlayer = data.connectedPlayers;
			}
		}

		_matchMakingResult = bestMatch;
		_inSearch = false;
		if (_matchMakingResult != null)
		{
			ResetTeam();
			_room.Clear();
			// Connects without a password, since only unprotected rooms qualify.
			Network.Connect(_matchMakingResult);
		}
	}

	private bool CheckRoom()
	{
		// Example: the name "abc" fails because 3 is not more than 3; "arena" passes with an empty
		// password or one of 4 or more characters.
		return _room.name.Length > 3 && (_room.password.Length == 0 || _room.password.Length > 3);
	}

	private void MakeTeam()
	{
		// Slot i of MatchInfo takes room entry i. Entry 0 is flagged as the local player and the
		// rest as remote, while slots past the roster keep neither flag after ResetTeam.
		_infos.players[0] = _room.players[0];
		_infos.players[0].isPlayer = true;
		for (int i = 1; i < _room.players.Count; i++)
		{
			_infos.players[i] = _room.players[i];
			_infos.players[i].isDistant = true;
			// The host tells each remote peer its slot index, replacing the -1 spectator index set
			// on connect.
			if (Network.isServer)
				_networkView.RPC("SetNetworkIndex", _infos.players[i].networkPlayer, i);
		}
	}

	/// <summary>
	/// Counts teams over all MatchInfo slots, flagged ones included, but gives random unlocked
	/// ships only to slots with neither flag and moves only those. Half the gap is moved: 7 red
	/// against 3 blue gives (7 - 3) / 2 = 2 moves, for 5 against 5. An odd gap leaves one extra,
	/// and flagged slots are never moved, so the teams stay uneven when the larger side has too few
	/// unflagged slots.
	/// </summary>
	private void BalanceTeam()
	{
		int teamRedCount = 0, teamBlueCount = 0;
		for (int i = 0; i < _infos.players.Length; i++)
		{
			if (_infos.players[i].teamId == 0) teamRedCount++;
			else teamBlueCount++;

			if (!_infos.players[i].isPlayer && !_infos.players[i].isDistant)
				_infos.players[i].ship = _unlockedShipsIndex[UnityEngine.Random.Range(0, _unlockedShipsIndex.Count)];
		}

		if (teamRedCount > teamBlueCount)
		{
			int toGive = (teamRedCount - teamBlueCount) / 2;
			for (int i = 0; i < _infos.players.Length && toGive > 0; i++)
			{
				if (!_infos.players[i].isPlayer && !_infos.players[i].isDistant && _infos.players[i].teamId == 0)
				{
					_infos.players[i].teamId = 1;
					toGive--;
				}
			}
		}
		else if (teamBlueCount > teamRedCount)
		{
			int toGive = (teamBlueCount - teamRedCount) / 2;
			for (int i = 0; i < _infos.players.Length && toGive > 0; i++)
			{
				if (!_infos.players[i].isPlayer && !_infos.players[i].isDistant && _infos.players[i].teamId == 1)
				{
					_infos.players[i].teamId = 0;
					toGive--;
				}
			}
		}
	}

	/// <summary>
	/// Clears both flags on every MatchInfo slot. It runs at Start and before each new room or
	/// connection, so only MakeTeam sets the flags.
	/// </summary>
	private void ResetTeam()
	{
		for (int i = 0; i < _infos.players.Length; i++)
		{
			_infos.players[i].isDistant = false;
			_infos.players[i].isPlayer = false;
		}
	}
	#endregion

	#region RPC

	[RPC]
	private void NewMessage(NetworkPlayer sender, string message)
	{
		string pseudo = string.Empty;
		// Runs on the host: the sender is labelled by whether it is in the players list, then the
		// message is relayed to every peer, the host included.
		if (_room.PlayerIndex(sender) != -1)
			pseudo = "Player " + sender.ipAddress;
		else
			pseudo = "Spectator " + sender.ipAddress;
		
		_networkView.RPC("BroadcastMessage", RPCMode.All, pseudo, message);
	}

	[RPC]
	private void BroadcastMessage(string pseudo, string message)
	{
		ChatMessage msg = new ChatMessage();
		msg.pseudo = pseudo;
		msg.message = message;
		msg.time = DateTime.Now;
		// The timestamp shows the hour, a literal h, then the minutes without padding; 9:05 shows
		// as 9h5.
		msg.formatedMessage = "[" + msg.time.ToString("H\\hm") + "] " + pseudo + " : " + message;
		msg.height = 0;
		_chatMessages.Enqueue(msg);
		// Keeps at most 50 messages by dropping the oldest.
		if (_chatMessages.Count > 50)
			_chatMessages.Dequeue();
		else
			_scrollPositionChat.y += msg.height;
	}

	[RPC]
	private void SetNetworkIndex(int index)
	{
		// Sent to a client by the host at launch; RoomMenu's title drops the Spectator tag once
		// this is no longer -1.
		_infos.networkPlayerIndex = index;
	}

	[RPC]
	private void SetShip(NetworkPlayer sender, int shipIndex)
	{
		// Ignores out-of-range ship numbers and senders missing from the players list, so
		// spectators and bad values leave the roster unchanged.
		if (shipIndex < 0 || shipIndex >= ShipList.self.Length)
			return;
		int idx = _room.PlayerIndex(sender);
		if (idx < 0)
			return;
		PlayerInfo info = _room.players[idx];
		info.ship = shipIndex;
		_room.players[idx] = info;
	}

	[RPC]
	private void SetTeam(NetworkPlayer sender, int teamId)
	{
		// Same guards as SetShip: only teams 0 and 1 from a listed player are accepted.
		if (teamId < 0 || teamId > 1)
			return;
		int idx = _room.PlayerIndex(sender);
		if (idx < 0)
			return;
		PlayerInfo info = _room.players[idx];
		info.teamId = teamId;
		_room.players[idx] = info;
	}

	[RPC]
	private void SetGameTime(int gameTime)
	{
		_infos.matchTime = gameTime;
	}

	[RPC]
	private void LoadGame()
	{
		// We need to desactivate when loading level
		if (Network.isServer)
			Network.SetSendingEnabled(0, false);
		else
		{
			// Clients build their MatchInfo slots here from their mirrored roster; the host
			// already did so in RoomMenu before sending this RPC.
			MakeTeam();
			// On a client, connections[0] is the connection to the host.
			Network.SetReceivingEnabled(Network.connections[0], 0, false);
		}
		// Level prefix 2 separates match traffic from the lobby's prefix 1.
		Network.SetLevelPrefix(2);
		Application.LoadLevel("game2");
		// Be sure that the group is track after level loading
		if (Network.isServer)
			Network.SetSendingEnabled(0, true);
		else
			Network.SetReceivingEnabled(Network.connections[0], 0, true);
	}

	#endregion

	#region Network functions

	private void StartServer()
	{
		// Allows 14 connections on port 4242 and uses NAT punchthrough when the machine has no
		// public address. Connections beyond the room's player cap join as spectators.
		NetworkConnectionError nce = Network.InitializeServer(14, 4242, !Network.HavePublicAddress());
		_serverCreationFailed = nce != NetworkConnectionError.NoError;
		// Registers only on success. The comment field carries the player cap, which
		// DecideMatchMaking and the room browser read back.
		if (!_serverCreationFailed)
			MasterServer.RegisterHost(_typeName, _room.name, _maxOnlinePlayer.ToString());
	}

	private void StopServer()
	{
		// Unregisters before disconnecting, so the master server stops listing the room.
		MasterServer.UnregisterHost();
		Network.Disconnect();
	}

	private void RefreshHostList()
	{
		MasterServer.RequestHostList(_typeName);
	}
	#endregion
}

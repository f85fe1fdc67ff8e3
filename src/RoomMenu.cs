/*
 * Drives the room lobby: the local player is entry 0 of the room's player list, and each other
 * player gets an instantiated row in _players. It subscribes to OnlineManager callbacks in
 * OnEnable and removes them in OnDisable. Selector changes are written to room.players[0] and sent
 * through UpdateShip and UpdateTeam. When the local player plays, row i shows room.players[i + 1];
 * as a spectator it shows room.players[i]. Back destroys the rows, stops the server or
 * disconnects, and returns to the online play panel.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using XInputDotNetPure;

public class RoomMenu : MonoBehaviour {
	class OnlinePlayer
	{
		public Renderer ship;
		public my3DText text;
	}

	[SerializeField]
	List<GUIControl> _controls = new List<GUIControl> ();

	List<OnlinePlayer> _players = new List<OnlinePlayer> ();

	[SerializeField]
	GameObject _me;

	[SerializeField]
	GameObject _onlinePlay;

	[SerializeField]
	GameObject _firstMenu;

	[SerializeField]
	GameObject _onlineShipGUI;

	bool _isSpectator;
	/// <summary>
	/// Starts true because Awake already subscribes PlayerTypeSetted, so the first OnEnable does
	/// not add it twice; OnDisable clears it so later enables subscribe again.
	/// </summary>
	bool _playerTypeCallbackAdded = true;

	OnlineManager _onlineManager;
	GameObject _meShip;
	my3DText _meText;
	MatchInfo _infos;
	int _connected;

	void Awake () {
		_onlineManager = FindObjectOfType<OnlineManager> ();
		_onlineManager.setPlayerTypeCallback += PlayerTypeSetted;
		_meShip = _me.transform.FindChild ("Ship").gameObject;
		_meText = _me.GetComponentInChildren<my3DText> ();
		_infos = FindObjectOfType<MatchInfo> ();
		// In a network match, rows are built for players already in the room; otherwise the panel
		// hides itself.
		if (_infos.networkMatch)
		{
			_firstMenu.SetActive(false);
			// Starts at 1 because entry 0 is the local player.
			for(int i = 1; i < _onlineManager.room.players.Count; ++i)
			{
				PlayerConnected(_onlineManager.room.players[i].networkPlayer,
				                OnlineManager.Room.PlayerType.Player);
			}
		}
		else
		{
			gameObject.SetActive(false);
		}
	}

	void OnEnable()
	{
		_connected = 0;
		if(!_playerTypeCallbackAdded)
		{
			_onlineManager.setPlayerTypeCallback += PlayerTypeSetted;
		}
		_onlineManager.playerConnectedCallback += PlayerConnected;
		_onlineManager.playerDisconnectedCallback += PlayerDisconnected;
		_onlineManager.setShipCallback += UpdateShip;
		_onlineManager.setTeamCallback += UpdateTeam;
		if (gameObject.activeSelf)
		{
			// Until Start applies the saved choices, the local ship shows the first unlocked ship
			// in red with team 0's color.
			_meShip.GetComponent<Renderer>().sharedMaterial = ShipList.self.redShips[ShipList.self.unlocked[0]];
			_meText.TextColor = _infos.teamColors[0];
			_meShip.transform.rotation = Quaternion.Euler(new Vector3(0.0f, 0.0f, (int)ShipList.self[ShipList.self.unlocked[0]].rotation));
			_controls[0].Focus(false);
			// Clients have control 3 disabled; the server keeps it.
			if(Network.isClient)
			{
				_controls[3].Disable();
			}
		}
	}

	// Use this for initialization
	void Start () {
		UnityEngine.Cursor.visible = true;
		foreach (GUIControl ctrl in _controls)
		{
			ctrl.parent = gameObject;
		}
		List<string> ships = new List<string> ();
		// Selector position equals position in the unlocked list, which UpdateMeShip maps back
		// through unlocked[selected].
		foreach(int index in ShipList.self.unlocked)
		{
			ships.Add(ShipList.self[index].name.ToLower());
		}
		((GUILeftRightSelector)_controls [0]).values = ships;
		((GUILeftRightSelector)_controls [0]).selected = _onlineManager.room.players [0].unlockedIndex;
		((GUILeftRightSelector)_controls [1]).selected = _onlineManager.room.players [0].teamId;
		List<string> controlValues = new List<string> ();
		// Lists PlayerControl values 0 to 4, so the selector index equals the enum value that
		// UpdateControl casts back.
		for(int i = 0; i < 5; ++i)
		{
			controlValues.Add(((PlayerControl)i).ToString ().ToLower());
		}
		((GUILeftRightSelector)_controls [2]).values = controlValues;
		((GUILeftRightSelector)_controls [2]).selected = (int)_onlineManager.room.players [0].control;
		// Pushes the initial ship and team to the room and the local visuals.
		UpdateMeShip ();
		UpdateMeTeam ();
	}

	void Update () {
		GamePadState state = GamePadManager.self.GetState(0);
		if(state.thumbSticks.left.y.state == ButtonState.Pushed ||
		   state.dPad.up == ButtonState.Pushed ||
		   state.dPad.down == ButtonState.Pushed ||
		   Input.GetButtonDown ("VerticalGUI"))
		{
			int focused = GetFocused ();
			if(focused != -1)
			{
				if(state.thumbSticks.left.y.value > 0.0f ||
				   state.dPad.up == ButtonState.Pushed ||
				   Input.GetAxisRaw ("VerticalGUI") > 0.0f)
				{
					// Same wrap-around and disabled-control skip as in the other menus.
					focused = (focused - 1 + _controls.Count) % _controls.Count;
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

	void OnDisable()
	{
		_onlineManager.setPlayerTypeCallback -= PlayerTypeSetted;
		_onlineManager.playerConnectedCallback -= PlayerConnected;
		_onlineManager.playerDisconnectedCallback -= PlayerDisconnected;
		_onlineManager.setShipCallback -= UpdateShip;
		_onlineManager.setTeamCallback -= UpdateTeam;
		_connected = 0;
		// Lets the next OnEnable subscribe PlayerTypeSetted again.
		_playerTypeCallbackAdded = false;
	}

	int GetFocused()
	{
		return _controls.IndexOf (GUIControl.controls.Find (x => x.isFocused));
	}

	void UpdateMeShip()
	{
		if (!_isSpectator)
		{
			PlayerInfo me = _onlineManager.room.players[0];
			// For example, selected 2 picks unlocked[2] as the ship index and keeps 2 as
			// unlockedIndex for the selector.
			me.ship = ShipList.self.unlocked[((GUILeftRightSelector)_controls [0]).selected];
			me.unlockedIndex = ((GUILeftRightSelector)_controls [0]).selected;
			// The edited entry is stored back into the list before the change is sent to the
			// network.
			_onlineManager.room.players[0] = me;
			_onlineManager.UpdateShip(me.ship);
			_meShip.transform.rotation = Quaternion.Euler(new Vector3(0.0f, 0.0f, (int)ShipList.self[me.ship].rotation));
			// Team 0 uses the red ship materials; any other team uses blue.
			if(me.teamId == 0)
			{
				_meShip.GetComponent<Renderer>().sharedMaterial = ShipList.self.redShips[me.ship];
			}
			else
			{
				_meShip.GetComponent<Renderer>().sharedMaterial = ShipList.self.blueShips[me.ship];
			}
		}

	}

	void UpdateMeTeam()
	{
		if(!_isSpectator)
		{
			PlayerInfo me = _onlineManager.room.players[0];
			me.teamId = ((GUILeftRightSelector)_controls [1]).selected;
			_onlineManager.room.players[0] = me;
			_onlineManager.UpdateTeam(me.teamId);
			_meText.TextColor = _infos.teamColors[me.teamId];
			if(me.teamId == 0)
			{
				_meShip.GetComponent<Renderer>().sharedMaterial = ShipList.self.redShips[me.ship];
			}
			else
			{
				_meShip.GetComponent<Renderer>().sharedMaterial = ShipList.self.blueShips[me.ship];
			}
		}
	}

	void UpdateControl()
	{
		PlayerInfo me = _onlineManager.room.players[0];
		me.control = (PlayerControl)((GUILeftRightSelector)_controls [2]).selected;
		_onlineManager.room.players [0] = me;
	}

	/// <summary>
	/// Each new row goes one unit below the previous one, at y = 3.75, 2.75, 1.75 and so on, and
	/// shows "login" until RefreshPlayerList sets its address.
	/// </summary>
	void PlayerConnected(NetworkPlayer player, OnlineManager.Room.PlayerType playerType)
	{
		if (playerType == OnlineManager.Room.PlayerType.Player)
		{
			PlayerInfo pinfo = _onlineManager.room.players[_onlineManager.room.PlayerIndex(player)];

			GameObject go = Instantiate(_onlineShipGUI, new Vector3(-8.75f, 3.75f - _players.Count, 0.0f),
			                            Quaternion.identity) as GameObject;
			go.transform.parent = transform;
			OnlinePlayer onlinePlayer = new OnlinePlayer();
			onlinePlayer.ship = go.transform.FindChild("Ship").GetComponent<Renderer>();
			onlinePlayer.text = go.GetComponentInChildren<my3DText>();
			onlinePlayer.ship.transform.rotation = Quaternion.Euler(new Vector3(0.0f, 0.0f, (int)ShipList.self[pinfo.ship].rotation));
			if(pinfo.teamId == 0)
			{
				onlinePlayer.ship.sharedMaterial = ShipList.self.redShips[pinfo.ship];
			}
			else
			{
				onlinePlayer.ship.sharedMaterial = ShipList.self.blueShips[pinfo.ship];
			}
			onlinePlayer.text.Text = "login";
			onlinePlayer.text.TextColor = _infos.teamColors[pinfo.teamId];
			_connected++;
			_players.Add(onlinePlayer);
		}
	}
	void PlayerDisconnected(NetworkPlayer player, OnlineManager.Room.PlayerType playerType)
	{
		if (playerType == OnlineManager.Room.PlayerType.Player)
		{
			// The last row is removed whichever player left; RefreshPlayerList then repaints every
			// remaining row by position from room.players.
			Destroy(_players[_players.Count - 1].ship.transform.parent.gameObject);
			_players.RemoveAt(_players.Count - 1);
			RefreshPlayerList();
			_connected--;
		}
	}

	void PlayerTypeSetted(OnlineManager.Room.PlayerType playerType)
	{
		// A spectator has ship, team and control selectors disabled, focus moved to control 4 and
		// the ship hidden.
		_isSpectator = playerType == OnlineManager.Room.PlayerType.Spectator;
		_infos.isSpectator = _isSpectator;
		if(_isSpectator)
		{
			_meText.Text = "spectator";
			_controls[0].Disable();
			_controls[1].Disable();
			_controls[2].Disable();
			_controls[4].Focus(false);
			_meShip.SetActive(false);
		}
		else
		{
			_meText.Text = "me";
			_controls[0].Enable();
			_controls[1].Enable();
			_controls[2].Enable();
			_meShip.SetActive(true);
		}
	}

	void RefreshPlayerList()
	{
		// Applies the row-to-room offset: i + 1 when the local player takes entry 0, i as a
		// spectator.
		for(int i = 0; i < _players.Count; ++i)
		{
			PlayerInfo player;
			if(_isSpectator)
			{
				player = _onlineManager.room.players[i];
			}
			else
			{
				player = _onlineManager.room.players[i + 1];
			}
			_players[i].ship.transform.rotation = Quaternion.Euler(new Vector3(0.0f, 0.0f, (int)ShipList.self[player.ship].rotation));
			if(player.teamId == 0)
			{
				_players[i].ship.sharedMaterial = ShipList.self.redShips[player.ship];
			}
			else
			{
				_players[i].ship.sharedMaterial = ShipList.self.blueShips[player.ship];
			}
			// The row label becomes the player's IP address.
			_players[i].text.Text = player.networkPlayer.ipAddress;
			_players[i].text.TextColor = _infos.teamColors[player.teamId];
		}
	}

	void UpdateShip(NetworkPlayer p)
	{
		if (_isSpectator)
		{
			int playerIndex = _onlineManager.room.PlayerIndex(p);
			_players[playerIndex].ship.transform.rotation = Quaternion.Euler(new Vector3(0.0f, 0.0f, (int)ShipList.self[_onlineManager.room.players[playerIndex].ship].rotation));
			if(_onlineManager.room.players[playerIndex].teamId == 0)
			{
				_players[playerIndex].ship.sharedMaterial = ShipList.self.redShips[_onlineManager.room.players[playerIndex].ship];
			}
			else
			{
				_players[playerIndex].ship.sharedMaterial = ShipList.self.blueShips[_onlineManager.room.players[playerIndex].ship];
			}
		}
		else
		{
			// Skips entry 0: a player at room index 3 maps to row 2.
			int playerIndex = _onlineManager.room.PlayerIndex(p) - 1;
			_players[playerIndex].ship.transform.rotation = Quaternion.Euler(new Vector3(0.0f, 0.0f, (int)ShipList.self[_onlineManager.room.players[playerIndex + 1].ship].rotation));
			if(_onlineManager.room.players[playerIndex + 1].teamId == 0)
			{
				_players[playerIndex].ship.sharedMaterial = ShipList.self.redShips[_onlineManager.room.players[playerIndex + 1].ship];
			}
			else
			{
				_players[playerIndex].ship.sharedMaterial = ShipList.self.blueShips[_onlineManager.room.players[playerIndex + 1].ship];
			}
		}
	}

	void UpdateTeam(NetworkPlayer p)
	{
		if (_isSpectator)
		{
			int playerIndex = _onlineManager.room.PlayerIndex(p);
			_players[playerIndex].text.TextColor = _infos.teamColors[_onlineManager.room.players[playerIndex].teamId];
			if(_onlineManager.room.players[playerIndex].teamId == 0)
			{
				_players[playerIndex].ship.sharedMaterial = ShipList.self.redShips[_onlineManager.room.players[playerIndex].ship];
			}
			else
			{
				_players[playerIndex].ship.sharedMaterial = ShipList.self.blueShips[_onlineManager.room.players[playerIndex].ship];
			}
		}
		else
		{
			int playerIndex = _onlineManager.room.PlayerIndex(p) - 1;
			_players[playerIndex].text.TextColor = _infos.teamColors[_onlineManager.room.players[playerIndex + 1].teamId];
			if(_onlineManager.room.players[playerIndex + 1].teamId == 0)
			{
				_players[playerIndex].ship.sharedMaterial = ShipList.self.redShips[_onlineManager.room.players[playerIndex + 1].ship];
			}
			else
			{
				_players[playerIndex].ship.sharedMaterial = ShipList.self.blueShips[_onlineManager.room.players[playerIndex + 1].ship];
			}
		}
	}

	void Launch()
	{
		_onlineManager.LaunchGame ();
	}

	void Back()
	{
		foreach (OnlinePlayer onP in _players)
		{
			// The row root is the ship's parent, so destroying it removes the whole row.
			Destroy(onP.ship.transform.parent.gameObject);
		}
		_players.Clear();
		if (Network.isServer) {
			_onlineManager.StopServer ();
		} else if (Network.isClient) {
			// A client clears networkMatch before disconnecting; a server stops through
			// OnlineManager.
			_infos.networkMatch = false;
			Network.Disconnect();
		}
		gameObject.SetActive (false);
		_onlinePlay.SetActive (true);
	}
}

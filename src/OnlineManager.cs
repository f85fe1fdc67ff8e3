using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/**
 * \class OnlineManager
 * This script manage global networkable online environment
 *
 * Game architecture, multiplayer mode based on FPS mode :
 * One player is server and the others are connected.
 * - When a client connects to the server, server send all informations about
 *	players to him
 * - Players connecting to a full room are spectators
 * - Players send to the server what's essential and the server broadcast
 *	that to everyone
 * - PlayerInfo and ChatMessage are always sended from the server (broadcast)
 * - When the server send the order to start the game, he sends also the team
 *	configuration and the server itself create distant character controller
 *	(copy of real players with distant player in the IsLocalPlayer script)
 * - When a player spawn, the registered character controller decide who it
 *	will be: a local player (normal one), distant player (all computed by
 *	other players) or local distant player (for instance an item is launch
 *	by another player).
 * - For each prefab : the local version can disable all content for distant,
 *	or all script needed for distant.
 */
public class OnlineManager : MonoBehaviour {
	[SerializeField] string _typeName = "G.O.D.S_Beta";
	bool _connectionFailed = false;
	HostData[] _roomList = new HostData[0];
	string _lastError = String.Empty;
	int _maxOnlinePlayer = 10;

	MatchInfo _infos; // script with public infos
	bool _modifyingGameTime = false;

	public delegate void PlayerConnectedCallback(NetworkPlayer player, Room.PlayerType playerType);
	public event PlayerConnectedCallback playerConnectedCallback;
	public delegate void PlayerDisconnectedCallback(NetworkPlayer player, Room.PlayerType playerType);
	public event PlayerDisconnectedCallback playerDisconnectedCallback;
	public delegate void ServerInitializedCallback();
	public event ServerInitializedCallback serverInitializedCallback;
	public delegate void ConnectedToServerCallback();
	public event ConnectedToServerCallback connectedToServerCallback;
	public delegate void SetShipCallback(NetworkPlayer p);
	public event SetShipCallback setShipCallback;
	public delegate void SetTeamCallback(NetworkPlayer p);
	public event SetTeamCallback setTeamCallback;
	public delegate void SetPlayerTypeCallback(Room.PlayerType playerType);
	public event SetPlayerTypeCallback setPlayerTypeCallback;

	List<int> _unlockedShipsIndex;

	// Networking
	NetworkView _networkView = null;

	Room _room = new Room();
	public HostData[] roomList { get { return _roomList; } }
	public Room room { get { return _room; } }

	// Chat
	Queue<ChatMessage> _chatMessages = new Queue<ChatMessage>();
	string _nextMessage = String.Empty;

	// ===========================
	// Singleton
	// ===========================
	void Awake () {
		// A second copy destroys itself before it initializes, so only the first keeps its state
		// across level loads.
		if (FindObjectsOfType<OnlineManager>().Length > 1) {
			Destroy(gameObject);
		} else {
			_infos = FindObjectOfType<MatchInfo>();
			DontDestroyOnLoad(this);
			_networkView = GetComponent<NetworkView>();
		}
	}

	// Use this for initialization
	void Start () {
		_unlockedShipsIndex = ShipList.self.unlocked;
		ResetTeam();
	}

	// Update is called once per frame
	void Update () {
	}

	// ===========================
	// FUNCTIONS TO SERVER
	// Callbacks are declared to make this class easy to understand
	// ===========================
	void OnServerInitialized() {
		_room.AddPlayer(Network.player, Room.PlayerType.Player);
		_infos.networkMatch = true;
		// Prefix 1 marks lobby traffic, and LoadGame switches to 2.
		Network.SetLevelPrefix(1);
		Debug.Log("Server Initializied");
		if (serverInitializedCallback != null)
			serverInitializedCallback();
	}

	void OnPlayerConnected(NetworkPlayer player) {
		Room.PlayerType playerType;
		// Once the player count reaches maxPlayers, everyone who joins later is a spectator.
		if (_room.players.Count == _room.maxPlayers)
			playerType = Room.PlayerType.Spectator;
		else
			playerType = Room.PlayerType.Player;
		
		_networkView.RPC("SetPlayerType", player, (int)playerType);

		// Add new player to others and reverse
		foreach (PlayerInfo pi in _room.players) {
			// The server updates its own list directly below, so it skips itself here.
			if (pi.networkPlayer != Network.player)
				_networkView.RPC("AddPlayer", pi.networkPlayer, player, (int)playerType);
		}
		foreach (NetworkPlayer p in _room.spectators) {
			_networkView.RPC("AddPlayer", p, player, (int)playerType);
		}
		// The newcomer gets every existing player as type 0 with its ship and team. Spectators are
		// not sent to it.
		foreach (PlayerInfo pi in _room.players) {
			_networkView.RPC("AddPlayer", player, pi.networkPlayer, 0);
			_networkView.RPC("SetShip", player, pi.networkPlayer, pi.ship);
			_networkView.RPC("SetTeam", player, pi.networkPlayer, pi.teamId);
		}

		// Update server list
		_room.AddPlayer(player, playerType);

		if (playerConnectedCallback != null)
			playerConnectedCallback(player, playerType);
	}

	void OnPlayerDisconnected(NetworkPlayer player) {
		// The type must be read before removal, because after it PlayerIndex returns -1 and
		// everyone would look like a spectator.
		Room.PlayerType pt = _room.PlayerIndex(player) != -1 ? Room.PlayerType.Player : Room.PlayerType.Spectator;
		_room.RemovePlayer(player);

		_networkView.RPC("RemovePlayer", RPCMode.Others, player, (int)pt);
		if (playerDisconnectedCallback != null)
			playerDisconnectedCallback(player, pt);
	}

	// ===========================
	// FUNCTIONS FOR CLIENT
	// ===========================
	void OnConnectedToServer() {
		_infos.networkPlayerIndex = -1;
		_chatMessages = new Queue<ChatMessage>();
		if (connectedToServerCallback != null)
			connectedToServerCallback();
	}

	void OnDisconnectedFromServer() {
		_infos.networkMatch = false; // We don't want to come back from menu
		ResetTeam();
	}

	void OnFailedToConnect(NetworkConnectionError error) {
		// A plain ConnectionFailed leaves both the flag and the message untouched.
		if (error != NetworkConnectionError.ConnectionFailed)
			_connectionFailed = true;
		// Message to show at the user
		if (error == NetworkConnectionError.InvalidPassword)
			_lastError = "The password is wrong.";
		else if (error != NetworkConnectionError.ConnectionFailed)
			_lastError = error.ToString();
	}

	// ===========================
	// MASTER SERVER FUNCTIONS
	// ===========================
	void OnMasterServerEvent(MasterServerEvent msEvent) {
		Debug.Log(msEvent);
		if (msEvent == MasterServerEvent.HostListReceived)
			_roomList = MasterServer.PollHostList();
	}

	// ===========================
	// ONLINE ROOM MANAGEMENT
	// ===========================
	public void StartServer() {
		// The room's capacity goes out as text in the comment field, where DecideMatchMaking
		// parses it back. NAT is used when there is no public address.
		NetworkConnectionError e = Network.InitializeServer(14, 4242, !Network.HavePublicAddress());
		if (e == NetworkConnectionError.NoError)
			MasterServer.RegisterHost(_typeName, _room.name, _room.maxPlayers.ToString());
	}

	public void StopServer() {
		MasterServer.UnregisterHost();
		Network.Disconnect();
	}

	public void RefreshHostList() {
		MasterServer.RequestHostList(_typeName);
	}

	public void CreateRoom(string name, string password = "") {
		_room.Clear();
		_room.maxPlayers = _maxOnlinePlayer;
		_room.name = name;
		_room.password = password;

		if (CheckRoom()) {
			// CheckRoom has already rejected passwords of 1 to 3 characters, so this only tells
			// empty from set.
			if (password.Length > 3)
				Network.incomingPassword = password;
			else
				Network.incomingPassword = String.Empty;

			ResetTeam();
			StartServer();
		}
	}

	public void ConnectToRoom(HostData hd, string password = "") {
		ResetTeam();
		_room.Clear();
		Network.Connect(hd, password);
	}

	// Server
	public void LaunchGame() {
		MakeTeam();
		BalanceTeam();
		// RPCMode.All makes the server load the game too. The teams must already be made and
		// balanced.
		_networkView.RPC("LoadGame", RPCMode.All);
	}

	public void UpdateShip(int ship) {
		// This machine's own room entry is not updated here.
		_networkView.RPC("SetShip", RPCMode.Others, Network.player, ship);
	}

	public void UpdateTeam(int teamId) {
		_networkView.RPC("SetTeam", RPCMode.Others, Network.player, teamId);
	}

	/**
	 * Method to choose automatilly the best server
	 * Server is good if he is not password protected, not full or with the max players
	 */
	public HostData DecideMatchMaking() {
		HostData hd = null;
		int maxPlayer = 0;
		foreach (HostData h in _roomList) {
			// Picks the fullest room that is open and not full, reading its capacity back from the
			// comment text. With rooms at 3/10, 5/10 and 10/10 it returns the 5/10 one. Empty
			// rooms are never chosen because the count must beat 0. It returns null if nothing
			// matches, and Int32.Parse throws if the comment is not a number.
			if (!h.passwordProtected && h.connectedPlayers < Int32.Parse(h.comment) && h.connectedPlayers > maxPlayer) {
				hd = h;
				maxPlayer = h.connectedPlayers;
			}
		}
		return hd;
	}

	// ===========================
	// RPC
	// Server means other clients, if it's clients it means that server will see it
	// If called on server RPC buffered are not buffered
	// ===========================
	[RPC]
	void AddPlayer(NetworkPlayer player, int playerType) {
		_room.AddPlayer(player, (Room.PlayerType)playerType);
		if (playerConnectedCallback != null)
			playerConnectedCallback(player, (Room.PlayerType)playerType);
	}

	[RPC]
	void RemovePlayer(NetworkPlayer player, int playerType) {
		_room.RemovePlayer(player);
		if (playerDisconnectedCallback != null)
			playerDisconnectedCallback(player, (Room.PlayerType)playerType);
	}

	// ===========================
	// PRIVATE METHODS :
	// ===========================

	bool CheckRoom() {
		// The name needs at least 4 characters, and the password is either empty or at least 4
		// characters. "abc" is rejected.
		return _room.name.Length > 3 && (_room.password.Length == 0 || _room.password.Length > 3);
	}

	void MakeTeam() {
		// Slot 0 is always the local machine and the others are distant. _infos.players must have
		// at least as many slots as the room has players.
		_infos.players[0] = _room.players[0];
		_infos.players[0].isPlayer = true;

		for (int i = 1; i < _room.players.Count; ++i) {
			_infos.players[i] = _room.players[i];
			_infos.players[i].isDistant = true;

			if (Network.isServer) {
				// Each client learns its slot, replacing the -1 set on connect.
				_networkView.RPC("SetNetworkIndex", _infos.players[i].networkPlayer, i);
			}
		}
	}

	void BalanceTeam() {
		int teamAlpha = 0;
		int teamBeta = 0;

		for (int i = 0; i < _infos.players.Length; ++i) {
			if (_infos.players[i].teamId == 0)
				teamAlpha++;
			else
				teamBeta++;

			// Slots not taken by a room player get a random unlocked ship.
			if (!_infos.players[i].isPlayer && !_infos.players[i].isDistant)
				_infos.players[i].ship = _unlockedShipsIndex[UnityEngine.Random.Range(0, _unlockedShipsIndex.Count)];
		}

		// Team balance
		if (teamAlpha > teamBeta) {
			// Moves half the gap, and only from slots that are neither the local player nor
			// distant. Alpha 7 and beta 3 gives (7-3)/2 = 2 moves, so 5 and 5. A gap of 1 moves
			// nobody.
			for (int i = (teamAlpha - teamBeta) / 2, j = 0; j < _infos.players.Length && i > 0; j++) {
				if (!_infos.players[j].isPlayer && !_infos.players[j].isDistant && _infos.players[j].teamId == 0) {
					_infos.players[j].teamId = 1;
					i--;
				}
			}
		} else if (teamBeta > teamAlpha) {
			for (int i = (teamBeta - teamAlpha) / 2, j = 0; j < _infos.players.Length && i > 0; j++) {
				if (!_infos.players[j].isPlayer && !_infos.players[j].isDistant && _infos.players[j].teamId == 1) {
					_infos.players[j].teamId = 0;
					i--;
				}
			}
		}
	}

	void ResetTeam() {
		// The flags are cleared so the next MakeTeam starts from a blank table.
		for (int i = 0; i < _infos.players.Length; ++i) {
			_infos.players[i].isDistant = false;
			_infos.players[i].isPlayer = false;
		}
	}

	// ===========================
	// CHAT
	// ===========================
	[RPC]
	void NewMessage(NetworkPlayer sender, string message) {
		string pseudo = String.Empty;
		if (_room.PlayerIndex(sender) != -1) {
			pseudo = "Player " + sender.ipAddress;
		} else {
			pseudo = "Spectator " + sender.ipAddress;
		}
		_networkView.RPC("BroadcastMessage", RPCMode.All, pseudo, message);
	}

	[RPC]
	void BroadcastMessage(string pseudo, string message) {
		ChatMessage chatMessage = new ChatMessage();
		chatMessage.pseudo = pseudo;
		chatMessage.message = message;
		chatMessage.time = DateTime.Now;
		// The time has no leading zeros, so 14:05 shows as "14h5".
		chatMessage.formatedMessage = "[" + chatMessage.time.ToString(@"H\hm") + "] " + pseudo + " : " + message;
		chatMessage.height = 0;
		_chatMessages.Enqueue(chatMessage);
		// Only the newest 50 messages are kept, and the oldest is dropped first.
		if (_chatMessages.Count > 50)
			_chatMessages.Dequeue();
	}

	// ===========================
	// OTHERS (RPC)
	// ===========================
	[RPC]
	void SetPlayerType(int playerType) {
		_room.AddPlayer(Network.player, (Room.PlayerType)playerType);
		_infos.networkMatch = true;
		if (setPlayerTypeCallback != null)
			setPlayerTypeCallback((Room.PlayerType)playerType);
	}

	[RPC]
	void SetNetworkIndex(int index) {
		_infos.networkPlayerIndex = index;
	}

	[RPC]
	void SetShip(NetworkPlayer player, int shipIndex) {
		// The player must already be in players. For a spectator or unknown player the index is -1
		// and the list access throws.
		int pIndex = _room.PlayerIndex(player);
		PlayerInfo pi = _room.players[pIndex];
		pi.ship = shipIndex;
		// The result is -1 when this machine has not unlocked that ship.
		pi.unlockedIndex = ShipList.self.unlocked.IndexOf(shipIndex);
		// The entry is written back so the list holds the change.
		_room.players[pIndex] = pi;

		if (setShipCallback != null)
			setShipCallback(player);
	}

	[RPC]
	void SetTeam(NetworkPlayer sender, int teamId) {
		int pIndex = _room.PlayerIndex(sender);
		PlayerInfo pi = _room.players[pIndex];
		pi.teamId = teamId;
		_room.players[pIndex] = pi;

		if (setTeamCallback != null)
			setTeamCallback(sender);
	}

	[RPC]
	void SetGameTime(int gameTime) {
		_infos.matchTime = gameTime;
	}

	// ===========================
	// LOAD GAME
	// ===========================
	[RPC]
	IEnumerator LoadGame() {
		if (Network.isServer) {
			// Group 0 traffic is paused on both sides while the level loads, so no message lands
			// in the old scene. Prefix 2 marks what belongs to the new one.
			Network.SetSendingEnabled(0, false);
		} else {
			// LaunchGame's MakeTeam runs only on the server, so each client builds its own table
			// here.
			MakeTeam();
			// On a client, the only connection is the server.
			Network.SetReceivingEnabled(Network.connections[0], 0, false);
		}

		Network.SetLevelPrefix(2);
		Application.LoadLevel("game2");
		// The level loads at the end of this frame; the group starts again once it is in.
		yield return null;

		if (Network.isServer) {
			Network.SetSendingEnabled(0, true);
		} else {
			Network.SetReceivingEnabled(Network.connections[0], 0, true);
		}
	}

	// ===========================
	// Internal Class
	// ===========================
	public class Room {
		public enum PlayerType {
			Player = 0,
			Spectator = 1
		}

		public string name = "test";
		public string password = "test";
		public int maxPlayers = 1;
		public List<PlayerInfo> players = new List<PlayerInfo>();
		public List<NetworkPlayer> spectators = new List<NetworkPlayer>();

		// Players
		public void AddPlayer(NetworkPlayer player, PlayerType playerType) {
			if (playerType == PlayerType.Player) {
				PlayerInfo pi = new PlayerInfo();
				pi.networkPlayer = player;
				players.Add(pi);
			} else {
				spectators.Add(player);
			}
		}

		public void RemovePlayer(NetworkPlayer player) {
			int pIndex;
			if ((pIndex = players.FindIndex(x => x.networkPlayer == player)) != -1) {
				players.RemoveAt(pIndex);
			} else {
				spectators.Remove(player);
			}
		}

		public int PlayerIndex(NetworkPlayer player) {
			return players.FindIndex(x => x.networkPlayer == player);
		}

		public int SpectatorIndex(NetworkPlayer player) {
			return spectators.IndexOf(player);
		}

		public void Clear() {
			name = "test";
			password = "test";
			maxPlayers = 1;
			players.Clear();
			spectators.Clear();
		}
	}
}

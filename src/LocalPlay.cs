/*
 * Local lobby in which four gamepad slots and one extra slot each pick a ship and a side before a
 * match. Awake lays a row of ship displays across the view and builds five selectors and stat
 * panels, one per slot. Slots 0 to 3 are polled every frame in SelectionControl, while slot 4
 * changes only through the public ShipClicked, Left and Right methods. Choices stay in
 * _tempPlayers until LaunchGame copies the confirmed ones into the shared MatchInfo, evens out and
 * fills the other entries, then loads the game scene.
 */
using UnityEngine;
using System.Collections.Generic;

public class LocalPlay : MonoBehaviour {
	[SerializeField] private GameObject _shipDisplayPrefab;
	[SerializeField] private Texture _interogationMark;
	[SerializeField] private GameObject _selectorPrefab;
	[SerializeField] private GameObject _firstMenu;
	/// <summary>
	/// Shared match settings found in the scene; MakeTeam writes slot i into players[i], so players
	/// needs at least five entries.
	/// </summary>
	private MatchInfo _infos;
	/// <summary>
	/// World-space size of the visible area on the z = 0 plane; its x sets the width of the column
	/// each ship display and selector sits in.
	/// </summary>
	private Vector3 _screenLimit;
	/// <summary>
	/// All per-slot arrays hold five entries: indices 0 to 3 follow gamepads, and index 4 is the
	/// slot that is always shown.
	/// </summary>
	[SerializeField] private Color[] _playerColors = new Color[5];
	[SerializeField] private GameObject[] _playerStats = new GameObject[5];
	private PlayerInfo[] _tempPlayers = new PlayerInfo[5];
	private GameObject[] _selectors = new GameObject[5];
	private List<GameObject> _displayedShips = new List<GameObject>();
	private ShipStat[] _stats = new ShipStat[5];
	private int _focus = -1;

	/// <summary>
	/// References into one slot's stat panel, found by child name once in Awake so later updates
	/// skip the lookups.
	/// </summary>
	private struct ShipStat{
		public my3DText name;
		public GameObject shipVisual;
		public GameObject ok;
		public Renderer life;
		public Renderer speed;
		public Renderer rate;
		public Renderer damages;
		public GameObject teamLeft;
		public GameObject teamRight;
		public my3DText select;
	}

	void Awake(){
		_infos = FindObjectOfType<MatchInfo>();
		// Projects the top-right and bottom-left screen corners at the camera's distance from z =
		// 0; their difference is the width and height of the view on that plane.
		_screenLimit = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width,Screen.height,-Camera.main.transform.position.z))-Camera.main.ScreenToWorldPoint(new Vector3(0,0,-Camera.main.transform.position.z));

		for(int i=0; i<ShipList.self.Length; i++){
			Ship ship = ShipList.self[i];
			GameObject g;
			if(ship.isUnlocked){
				// Ship i is centred in the i-th of Length equal columns across the view: with a
				// width of 10 and 5 ships, i = 0 lands at 0.5*2-5 = -4 and i = 4 at 4.
				g = Instantiate(_shipDisplayPrefab,new Vector3((i+0.5f)*(_screenLimit.x/ShipList.self.Length)-_screenLimit.x/2,0,0), Quaternion.Euler(new Vector3(0,0,(int)ship.rotation))) as GameObject;
				Renderer r = g.GetComponent<Renderer>();
				r.material.mainTexture = ship.texture;
				Color c = new Color(Random.value,Random.value,Random.value,1);
				// Reading material above gave this renderer its own copy, so this tint and _Color2
				// change only this display.
				r.sharedMaterial.color = c;
				r.sharedMaterial.SetColor("_Color2",Color.Lerp(c,Color.white,0.5f));
				// Only unlocked ships get a ShipSelector, set up with this lobby and the ship's
				// index in the full list.
				ShipSelector ss = g.AddComponent<ShipSelector>();
				ss.parent = this;
				ss.index = i;
			}
			else{
				// Locked ships show the question-mark texture in red, unrotated and without a
				// ShipSelector.
				g = Instantiate(_shipDisplayPrefab,new Vector3((i+0.5f)*(_screenLimit.x/ShipList.self.Length)-_screenLimit.x/2,0,0), Quaternion.identity) as GameObject;
				Renderer r = g.GetComponent<Renderer>();
				r.material.mainTexture = _interogationMark;
				r.sharedMaterial.color = Color.red;
				r.sharedMaterial.SetColor("_Color2",Color.Lerp(Color.red,Color.white,0.5f));
			}
			g.transform.parent = this.transform;
			_displayedShips.Add(g);

		}
		int unlockedIndex = 0;

		// Removed again in OnDestroy.
		GamePadManager.self.onGamePadConnected += OnGamePadConnected;
		GamePadManager.self.onGamePadDisconnected += OnGamePadDisconnected;



		// Marks every MatchInfo entry as neither player nor distant, so entries that MakeTeam does
		// not overwrite are handled as filler by BalanceTeam.
		ResetTeam ();
		for(int i=0;i<5;i++){
			// Slot i starts on unlocked[i], so at least five ships must be unlocked.
			_tempPlayers[i].ship = ShipList.self.unlocked[unlockedIndex];
			_tempPlayers[i].unlockedIndex = unlockedIndex;
			Ship ship = ShipList.self[_tempPlayers[i].ship];
			_selectors[i] = Instantiate(_selectorPrefab,new Vector3((ShipList.self.unlocked[unlockedIndex]+0.5f)*(_screenLimit.x/ShipList.self.Length)-_screenLimit.x/2,0,-0.01f), Quaternion.identity) as GameObject;
			_selectors[i].transform.parent = this.transform;
			// The clone lets each selector carry its own colour and _MinPlayer value instead of
			// sharing one material.
			_selectors[i].GetComponent<Renderer>().sharedMaterial = new Material(_selectors[i].GetComponent<Renderer>().sharedMaterial);
			_selectors[i].GetComponent<Renderer>().sharedMaterial.SetColor("_MainColor",_playerColors[i]);
			_selectors[i].GetComponent<Renderer>().sharedMaterial.SetFloat("_MinPlayer",i+1);
			// Panel parts are found by fixed child names; renaming a child in the panel objects
			// breaks these lookups.
			_stats[i].name = _playerStats[i].transform.FindChild("ShipName").GetComponent<my3DText>();
			_stats[i].shipVisual = _playerStats[i].transform.FindChild("Ship").gameObject;
			_stats[i].life = _playerStats[i].transform.FindChild("Life").FindChild("Value").GetComponent<Renderer>();
			_stats[i].speed = _playerStats[i].transform.FindChild("Speed").FindChild("Value").GetComponent<Renderer>();
			_stats[i].rate = _playerStats[i].transform.FindChild("Rate").FindChild("Value").GetComponent<Renderer>();
			_stats[i].damages = _playerStats[i].transform.FindChild("Dmg").FindChild("Value").GetComponent<Renderer>();
			_stats[i].teamLeft = _playerStats[i].transform.FindChild("TeamLeft").gameObject;
			_stats[i].teamRight = _playerStats[i].transform.FindChild("TeamRight").gameObject;
			_stats[i].ok = _playerStats[i].transform.FindChild("OK").gameObject;
			_stats[i].select = _playerStats[i].transform.FindChild("Select").GetComponent<my3DText>();

			// Bar materials are cloned per slot so the _Power set by UpdateShip stays on its own
			// panel.
			_stats[i].life.sharedMaterial = new Material(_stats[i].life.sharedMaterial);
			_stats[i].speed.sharedMaterial = new Material(_stats[i].speed.sharedMaterial);
			_stats[i].rate.sharedMaterial = new Material(_stats[i].rate.sharedMaterial);
			_stats[i].damages.sharedMaterial = new Material(_stats[i].damages.sharedMaterial);
			_stats[i].name.TextColor = _playerColors[i];
			_stats[i].select.TextColor = _playerColors[i];
			_stats[i].shipVisual.GetComponent<Renderer>().sharedMaterial = new Material(_stats[i].shipVisual.GetComponent<Renderer>().sharedMaterial);
			_stats[i].shipVisual.GetComponent<Renderer>().sharedMaterial.color = _playerColors[i];
			_stats[i].shipVisual.GetComponent<Renderer>().sharedMaterial.SetColor("_Color2",Color.Lerp(_playerColors[i],Color.white,0.5f));
			_stats[i].teamLeft.GetComponent<Renderer>().sharedMaterial = new Material(_stats[i].teamLeft.GetComponent<Renderer>().sharedMaterial);
			_stats[i].teamLeft.GetComponent<Renderer>().sharedMaterial.color = _playerColors[i];
			_stats[i].teamRight.GetComponent<Renderer>().sharedMaterial = new Material(_stats[i].teamRight.GetComponent<Renderer>().sharedMaterial);
			_stats[i].teamRight.GetComponent<Renderer>().sharedMaterial.color = _playerColors[i];
			_playerStats[i].transform.FindChild("Life").GetComponentInChildren<my3DText>().TextColor = _playerColors[i];
			_playerStats[i].transform.FindChild("Speed").GetComponentInChildren<my3DText>().TextColor = _playerColors[i];
			_playerStats[i].transform.FindChild("Rate").GetComponentInChildren<my3DText>().TextColor = _playerColors[i];
			_playerStats[i].transform.FindChild("Dmg").GetComponentInChildren<my3DText>().TextColor = _playerColors[i];

			UpdateShip(i);
			// Slot 4 asks for ship and team together, as ResetPlayer puts it at team level from
			// the start.
			if(i == 4){
				_stats[4].select.Text = "select ship and team";
			}

			// Slot 4 is always shown and is tested first, so no pad state is read for it; a pad
			// slot is shown only if its pad is already connected, otherwise it waits for
			// onGamePadConnected.
			if(i == 4 || GamePadManager.self.GetState(i).isConnected){
				OnGamePadConnected(i);
			}
			else{
				_playerStats[i].SetActive(false);
				_selectors[i].SetActive(false);
			}
			unlockedIndex++;
		}
		// Only slot 4's team arrows are given this object as parent.
		_stats[4].teamLeft.GetComponent<GUILeftRightSelectorArrow>().parent = this.gameObject;
		_stats[4].teamRight.GetComponent<GUILeftRightSelectorArrow>().parent = this.gameObject;
	}

	/// <summary>
	/// Runs after Awake on first activation and again on each reactivation, so coming back to this
	/// menu restarts every slot's selection.
	/// </summary>
	void OnEnable(){
		ResetPlayers ();
	}
	
	void Update(){
		// Only pad slots 0 to 3 are polled here; slot 4 changes through the public methods.
		for(int i=0;i<4;i++){
			SelectionControl(i);
		}

		if(Input.GetKeyDown(KeyCode.Return)){
			LaunchGame();
		}

		if(Input.GetKeyDown(KeyCode.Escape)){
			Back();
		}
	}

	/// <summary>
	/// Detaches from GamePadManager.self so it no longer calls into this destroyed component.
	/// </summary>
	void OnDestroy(){
		GamePadManager.self.onGamePadConnected -= OnGamePadConnected;
		GamePadManager.self.onGamePadDisconnected -= OnGamePadDisconnected;
	}

	/// <summary>
	/// Sets slot 4 to a full-list ship index and looks up its position in the unlocked list to keep
	/// unlockedIndex in step; IndexOf gives -1 for an index that is not unlocked.
	/// </summary>
	public void ShipClicked(int index){
		_tempPlayers[4].ship = index;
		_tempPlayers[4].unlockedIndex = ShipList.self.unlocked.IndexOf(index);
		_selectors[4].transform.localPosition = new Vector3((index+0.5f)*(_screenLimit.x/ShipList.self.Length)-_screenLimit.x/2,0,-0.01f);
		UpdateShip(4);
	}

	/// <summary>
	/// Slot 4's team runs through three states, 0, -1 (none) and 1; Left steps one state toward 0
	/// and does nothing at 0. Reaching -1 greys the ship, shows both arrows and hides OK; reaching
	/// a team hides the arrow that would go further, shows OK and paints the team colours.
	/// </summary>
	public void Left(){
		if(_tempPlayers[4].teamId == 1){
			_stats[4].select.Text = "select ship and team";
			_stats[4].teamRight.SetActive(true);
			_stats[4].ok.SetActive(false);
			_tempPlayers[4].teamId = -1;
			Renderer r = _stats[4].shipVisual.GetComponent<Renderer>();
			r.sharedMaterial.color = Color.grey;
			r.sharedMaterial.SetColor("_Color2",Color.white);
		}
		else if(_tempPlayers[4].teamId == -1){
			_stats[4].select.Text = string.Empty;
			_stats[4].teamLeft.SetActive(false);
			_stats[4].ok.SetActive(true);
			_tempPlayers[4].teamId = 0;
			Renderer r = _stats[4].shipVisual.GetComponent<Renderer>();
			r.sharedMaterial.color = _infos.teamColors[0];
			r.sharedMaterial.SetColor("_Color2",_infos.teamColorsInner[0]);
		}
	}

	/// <summary>
	/// Mirror of Left: 0 steps to -1, -1 steps to 1, and 1 is the end.
	/// </summary>
	public void Right(){
		if(_tempPlayers[4].teamId == 0){
			_stats[4].select.Text = "select ship and team";
			_stats[4].teamLeft.SetActive(true);
			_stats[4].ok.SetActive(false);
			_tempPlayers[4].teamId = -1;
			Renderer r = _stats[4].shipVisual.GetComponent<Renderer>();
			r.sharedMaterial.color = Color.grey;
			r.sharedMaterial.SetColor("_Color2",Color.white);
		}
		else if(_tempPlayers[4].teamId == -1){
			_stats[4].select.Text = string.Empty;
			_stats[4].teamRight.SetActive(false);
			_stats[4].ok.SetActive(true);
			_tempPlayers[4].teamId = 1;
			Renderer r = _stats[4].shipVisual.GetComponent<Renderer>();
			r.sharedMaterial.color = _infos.teamColors[1];
			r.sharedMaterial.SetColor("_Color2",_infos.teamColorsInner[1]);
		}
	}

	/// <summary>
	/// Order matters: MakeTeam must copy the confirmed picks in before BalanceTeam counts teams and
	/// hands out the remaining ships.
	/// </summary>
	public void LaunchGame(){
		MakeTeam ();

		BalanceTeam ();

		Application.LoadLevel("game2");
	}
	/// <summary>
	/// Returning here later runs OnEnable, which resets all slots.
	/// </summary>
	public void Back(){
		this.gameObject.SetActive(false);
		_firstMenu.SetActive(true);
	}

	//events
	private void OnGamePadConnected(int index){
		// The pad's control mapping follows the slot number and the team starts undecided; the
		// ship and selection level are left as they were.
		_tempPlayers[index].control = (PlayerControl)index;
		_tempPlayers[index].isPlayer = true;
		_tempPlayers[index].teamId = -1;
		_selectors[index].SetActive(true);
		_playerStats[index].SetActive(true);
	}

	/// <summary>
	/// Hides the slot and puts it back to its default ship with isPlayer cleared.
	/// </summary>
	private void OnGamePadDisconnected(int index){
		_playerStats[index].SetActive(false);
		_selectors[index].SetActive(false);
		ResetPlayer(index);
	}
	/// <summary>
	/// Two-level state per pad: at Ship level the stick or d-pad cycles unlocked ships, A moves on
	/// to Team and B leaves the lobby; at Team level left and right step through 0, -1 and 1, and B
	/// returns to Ship with the team cleared. Start on any polled pad launches, whatever level each
	/// slot is at.
	/// </summary>
	private void SelectionControl(int i){
		XInputDotNetPure.GamePadState state = GamePadManager.self.GetState(i);
		PlayerInfo pi = _tempPlayers[i];
		switch(pi.selectionLevel){
		case PlayerInfo.SelectionLevel.Ship:

			if(state.thumbSticks.left.x.state == XInputDotNetPure.ButtonState.Pushed
			   || state.dPad.left == XInputDotNetPure.ButtonState.Pushed
			   || state.dPad.right == XInputDotNetPure.ButtonState.Pushed){
				if(state.thumbSticks.left.x.value > 0 || state.dPad.right == XInputDotNetPure.ButtonState.Pushed){
					// Wraps around the unlocked list: with 6 unlocked, going right from 5 gives 0,
					// and going left from 0 gives (0-1+6)%6 = 5.
					_tempPlayers[i].unlockedIndex = (_tempPlayers[i].unlockedIndex+1) % ShipList.self.unlocked.Count;
				}
				else{
					_tempPlayers[i].unlockedIndex = (_tempPlayers[i].unlockedIndex-1+ShipList.self.unlocked.Count) % ShipList.self.unlocked.Count;
				}
				// Maps the cycle position to a full-list index, which also picks the selector's
				// column.
				_tempPlayers[i].ship = ShipList.self.unlocked[_tempPlayers[i].unlockedIndex];
				_selectors[i].transform.localPosition = new Vector3((_tempPlayers[i].ship+0.5f)*(_screenLimit.x/ShipList.self.Length)-_screenLimit.x/2,0,-0.01f);

				UpdateShip(i);
			}

			// Confirming the ship hides the selector; with no team both arrows show and the ship
			// turns grey, otherwise only the arrow away from the current team shows.
			if(state.buttons.a == XInputDotNetPure.ButtonState.Pushed){
				_selectors[i].SetActive(false);
				if(pi.teamId == -1){
					_stats[i].teamLeft.SetActive(true);
					_stats[i].teamRight.SetActive(true);
					Renderer r = _stats[i].shipVisual.GetComponent<Renderer>();
					r.sharedMaterial.color = Color.grey;
					r.sharedMaterial.SetColor("_Color2",Color.white);
				}
				else{
					if(pi.teamId == 0){
						_stats[i].teamRight.SetActive(true);
					}
					else{
						_stats[i].teamLeft.SetActive(true);
					}
					_stats[i].shipVisual.GetComponent<Renderer>().sharedMaterial.color = _infos.teamColors[pi.teamId];
				}
				_stats[i].select.Text = "select team";
				_tempPlayers[i].selectionLevel = PlayerInfo.SelectionLevel.Team;
			}

			// B at ship level leaves the whole lobby, not just this slot.
			if(state.buttons.b == XInputDotNetPure.ButtonState.Pushed){
				Back();
			}
			break;
		case PlayerInfo.SelectionLevel.Team:

			if(state.thumbSticks.left.x.state == XInputDotNetPure.ButtonState.Pushed
			   || state.dPad.left == XInputDotNetPure.ButtonState.Pushed
			   || state.dPad.right == XInputDotNetPure.ButtonState.Pushed){
				if(state.thumbSticks.left.x.value > 0 || state.dPad.right == XInputDotNetPure.ButtonState.Pushed){
					// Right moves 0 to -1 and -1 to 1; the else-if keeps one push to one step.
					if(pi.teamId == 0){
						_stats[i].select.Text = "select team";
						_stats[i].teamLeft.SetActive(true);
						_stats[i].ok.SetActive(false);
						_tempPlayers[i].teamId = -1;
						Renderer r = _stats[i].shipVisual.GetComponent<Renderer>();
						r.sharedMaterial.color = Color.grey;
						r.sharedMaterial.SetColor("_Color2",Color.white);
					}
					else if(pi.teamId == -1){
						_stats[i].select.Text = string.Empty;
						_stats[i].teamRight.SetActive(false);
						_stats[i].ok.SetActive(true);
						_tempPlayers[i].teamId = 1;
						Renderer r = _stats[i].shipVisual.GetComponent<Renderer>();
						r.sharedMaterial.color = _infos.teamColors[1];
						r.sharedMaterial.SetColor("_Color2",_infos.teamColorsInner[1]);
					}
				}
				else{
					// Left moves 1 to -1 and -1 to 0.
					if(pi.teamId == 1){
						_stats[i].select.Text = "select team";
						_stats[i].teamRight.SetActive(true);
						_stats[i].ok.SetActive(false);
						_tempPlayers[i].teamId = -1;
						Renderer r = _stats[i].shipVisual.GetComponent<Renderer>();
						r.sharedMaterial.color = Color.grey;
						r.sharedMaterial.SetColor("_Color2",Color.white);
					}
					else if(pi.teamId == -1){
						_stats[i].select.Text = string.Empty;
						_stats[i].teamLeft.SetActive(false);
						_stats[i].ok.SetActive(true);
						_tempPlayers[i].teamId = 0;
						Renderer r = _stats[i].shipVisual.GetComponent<Renderer>();
						r.sharedMaterial.color = _infos.teamColors[0];
						r.sharedMaterial.SetColor("_Color2",_infos.teamColorsInner[0]);
					}
				}
			}
			
			// Backing out restores the player colours, shows the selector again and clears the
			// team and the OK mark.
			if(state.buttons.b == XInputDotNetPure.ButtonState.Pushed){
				_stats[i].teamLeft.SetActive(false);
				_stats[i].teamRight.SetActive(false);
				_stats[i].shipVisual.GetComponent<Renderer>().sharedMaterial.color = _playerColors[i];
				_stats[i].shipVisual.GetComponent<Renderer>().sharedMaterial.SetColor("_Color2",Color.Lerp(_playerColors[i],Color.white,0.5f));
				_selectors[i].SetActive(true);
				_tempPlayers[i].selectionLevel = PlayerInfo.SelectionLevel.Ship;
				_tempPlayers[i].teamId = -1;
				_stats[i].select.Text = "select ship";
				_stats[i].ok.SetActive(false);
			}
			break;
		}
		
		if(state.buttons.start == XInputDotNetPure.ButtonState.Pushed){
			LaunchGame ();
		}
	}
	
	
	/// <summary>
	/// Resets all five slots, then reclaims slot 4 and each pad slot whose pad is connected; pad
	/// state is only read for indices 0 to 3.
	/// </summary>
	private void ResetPlayers(){
		for(int i=0; i<_tempPlayers.Length; i++){
			ResetPlayer(i);
			if(i == 4 || (i < 4 && GamePadManager.self.GetState(i).isConnected)){
				_tempPlayers[i].control = (PlayerControl)i;
				_tempPlayers[i].isPlayer = true;
				_tempPlayers[i].teamId = -1;
				_selectors[i].SetActive(true);
				_playerStats[i].SetActive(true);
			}
			else{
				_tempPlayers[i].isPlayer = false;
				_playerStats[i].SetActive(false);
				_selectors[i].SetActive(false);
			}
		}
	}

	/// <summary>
	/// A slot's default ship is unlocked[index], as in Awake. Pad slots go back to ship level with
	/// arrows hidden and player colours; slot 4 goes to team level with both arrows and a grey
	/// ship, since its ship is set through ShipClicked at any level.
	/// </summary>
	private void ResetPlayer(int index){
		Ship ship = ShipList.self[ShipList.self.unlocked[index]];
		_stats[index].ok.SetActive(false);
		if(index != 4){
			_stats[index].select.Text = "select ship";
			_stats[index].teamLeft.SetActive(false);
			_stats[index].teamRight.SetActive(false);
			_stats[index].shipVisual.GetComponent<Renderer>().sharedMaterial.color = _playerColors[index];
			_stats[index].shipVisual.GetComponent<Renderer>().sharedMaterial.SetColor("_Color2",Color.Lerp(_playerColors[index],Color.white,0.5f));
		}
		else{
			_stats[index].select.Text = "select ship and team";
			_stats[index].teamLeft.SetActive(true);
			_stats[index].teamRight.SetActive(true);
			_stats[index].shipVisual.GetComponent<Renderer>().sharedMaterial.color = Color.grey;
			_stats[index].shipVisual.GetComponent<Renderer>().sharedMaterial.SetColor("_Color2",Color.white);
		}
		_stats[index].shipVisual.GetComponent<Renderer>().sharedMaterial.mainTexture = ship.texture;
		_stats[index].shipVisual.transform.localRotation = Quaternion.Euler(0,0,(int)ship.rotation);
		_selectors[index].transform.position = new Vector3((ShipList.self.unlocked[index]+0.5f)*(_screenLimit.x/ShipList.self.Length)-_screenLimit.x/2,0,-0.01f);
		// Cleared here; callers that keep the slot active set it back to true.
		_tempPlayers[index].isPlayer = false;
		if(index != 4){
			_tempPlayers[index].selectionLevel = PlayerInfo.SelectionLevel.Ship;
		}
		else{
			_tempPlayers[index].selectionLevel = PlayerInfo.SelectionLevel.Team;
		}
		_tempPlayers[index].ship = ShipList.self.unlocked[index];
		_tempPlayers[index].unlockedIndex = index;
		_tempPlayers[index].teamId = -1;
		UpdateShip(index);
	}
	/// <summary>
	/// Leaves team and ship values in place; only the two flags are cleared.
	/// </summary>
	private void ResetTeam(){
		for(int i=0; i<_infos.players.Length; i++){
			_infos.players[i].isDistant = false;
			_infos.players[i].isPlayer = false;
		}
	}

	/// <summary>
	/// Copies a slot into the same MatchInfo index only if it is an active player at team level
	/// with a team chosen; any other slot leaves that entry as it was.
	/// </summary>
	private void MakeTeam(){
		for(int i=0; i<_tempPlayers.Length; i++){
			if(_tempPlayers[i].isPlayer && _tempPlayers[i].selectionLevel == PlayerInfo.SelectionLevel.Team && _tempPlayers[i].teamId != -1){
				_infos.players[i] = _tempPlayers[i];
			}
		}
	}

	/// <summary>
	/// Counts both sides, moves filler entries from the larger side to the smaller, then gives
	/// every non-player entry a ship from its team's pool.
	/// </summary>
	private void BalanceTeam(){
		int team0 = 0;
		int team1 = 0;
		for(int i=0; i<_infos.players.Length; i++){
			// Any entry not on team 0 is counted for team 1, including one whose teamId is -1.
			if(_infos.players[i].teamId == 0){
				team0++;
			}
			else{
				team1++;
			}
			if(!_infos.players[i].isPlayer && !_infos.players[i].isDistant){
				_infos.players[i].ship = ShipList.self.unlocked[Random.Range(0,ShipList.self.unlocked.Count)];
			}
		}

		// Half the gap moves across, and only entries that are neither player nor distant can
		// move: 4 against 2 gives dif 1 and ends 3 against 3, while 5 against 0 gives dif 2 and
		// ends 3 against 2. With too few movable entries on the larger side, part of the gap
		// remains.
		if(team0>team1){
			int dif = (team0-team1)/2;
			for(int i=0;i<_infos.players.Length && dif>0; i++){
				if(!_infos.players[i].isPlayer && !_infos.players[i].isDistant && _infos.players[i].teamId == 0){
					_infos.players[i].teamId = 1;
					dif--;
				}
			}
		}
		else if(team1>team0){
			int dif = (team1-team0)/2;
			for(int i=0;i<_infos.players.Length && dif>0; i++){
				if(!_infos.players[i].isPlayer && !_infos.players[i].isDistant && _infos.players[i].teamId == 1){
					_infos.players[i].teamId = 0;
					dif--;
				}
			}
		}

		// Each team has its own pool of unlocked ships minus the ships its human players hold, so
		// a team's bots repeat neither a teammate's ship nor each other's, while the two teams may
		// share ships.
		List<int> available0 = new List<int>(ShipList.self.unlocked);
		List<int> available1 = new List<int>(ShipList.self.unlocked);
		foreach(PlayerInfo info in _infos.players){
			if(info.teamId == 0){
				if(info.isPlayer && available0.Contains(info.ship)){
					available0.Remove (info.ship);
				}
			}
			else{
				if(info.isPlayer && available1.Contains(info.ship)){
					available1.Remove (info.ship);
				}
			}
		}
		// Every non-player entry, distant or not, draws from its team's pool without replacement.
		for(int i=0; i<_infos.players.Length; i++){
			if(_infos.players[i].teamId == 0){
				if(!_infos.players[i].isPlayer){
					_infos.players[i].ship = available0[Random.Range(0,available0.Count)];
					available0.Remove(_infos.players[i].ship);
				}
			}
			else{
				if(!_infos.players[i].isPlayer){
					_infos.players[i].ship = available1[Random.Range(0,available1.Count)];
					available1.Remove(_infos.players[i].ship);
				}
			}
		}
	}

	/// <summary>
	/// Refreshes one slot's panel from its current ship; each bar's _Power is the stat over its
	/// maximum, with speed measured above a floor of 2: speed 5 with a maximum of 8 gives
	/// (5-2)/(8-2) = 0.5.
	/// </summary>
	private void UpdateShip(int index){
		Ship ship = ShipList.self[_tempPlayers[index].ship];
		_stats[index].name.Text = ship.name.ToLower();
		_stats[index].shipVisual.transform.localRotation = Quaternion.Euler(0,0,(int)ship.rotation);
		_stats[index].shipVisual.GetComponent<Renderer>().sharedMaterial.mainTexture = ship.texture;
		// Casting to float before dividing avoids integer division when stat and maximum are both
		// integers.
		_stats[index].life.sharedMaterial.SetFloat("_Power",(float)ship.resistance/Ship.resistanceMax);
		_stats[index].speed.sharedMaterial.SetFloat("_Power",(ship.speed-2)/(Ship.speedMax-2));
		_stats[index].rate.sharedMaterial.SetFloat("_Power",(float)ship.shotsBySecond/Ship.shotbySecondMax);
		_stats[index].damages.sharedMaterial.SetFloat("_Power",(float)ship.shotPower/Ship.shotPowerMax);
	}
}

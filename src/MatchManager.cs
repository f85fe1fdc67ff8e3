/*
 * Runs one match from scene start to its end: Start spawns the ships in one of three ways
 * (offline, network server or network client), then Update counts down the match clock, handles
 * pause and ends the match when time runs out. OnGUI draws a pause window whose buttons and
 * gamepad navigation live in PauseWindow. Goals reach Score, respawning ships ask GetNextSpawn for
 * a position, and a network view keeps the clock and scores in step on clients through
 * OnSerializeNetworkView. Other scripts reach the running instance through the static self, which
 * is set in Awake.
 */
using UnityEngine;
using System.Collections.Generic;
using XInputDotNetPure;

/**
 * La class MatchManager est un Singleton qui gère la partie en cours. C'est
 * le point d'entrée des autres classes pour connaître un peu tous les paramètres
 * de la partie, consulter les informations concernant les équipes ou encore indiquer
 * un goal.
 **/
public class MatchManager : MonoBehaviour {
    [SerializeField] private my3DText[] _scoresText;
    [SerializeField] private my3DText _endText;
    [SerializeField] private my3DText _timerText;

    [SerializeField] private GameObject _ball;
    [SerializeField] private GameObject[] _goals;

    [SerializeField] private List<ShipSpawn> _teamOneAttack = new List<ShipSpawn>();
    [SerializeField] private List<ShipSpawn> _teamOneDefense = new List<ShipSpawn>();
    [SerializeField] private List<ShipSpawn> _teamTwoAttack = new List<ShipSpawn>();
    [SerializeField] private List<ShipSpawn> _teamTwoDefense = new List<ShipSpawn>();

    /// <summary>
    /// A spawn slot; used marks slots already handed out by GetNextSpawn so that later calls prefer
    /// fresh ones.
    /// </summary>
    [System.Serializable] private class ShipSpawn {
        public Transform position;
        public bool used;
    }

    private SpawnPoint[] _spawnPoints;

    private MatchInfo _infos;
    private ShipManager _shipManager;
    private BonusCombinationMatrix _bonusCombination;

    private int[] _scores = new int[]{ 0, 0 };
    private int _lastTimerValue;
    private int _currentTimerValue;

    private bool _gamePaused;
    private PlayerControl _pausedBy;

    /// <summary>
    /// Seconds left before the "To room" action fires on its own once a network match has ended. It
    /// counts down with unscaled time, so it keeps running while timeScale is 0.
    /// </summary>
    private float _returnTimer = 10f;

    private bool _spawnEnd;

    private List<ShipSpawn> _teamOneAll;
    private List<ShipSpawn> _teamTwoAll;

    /** La balle du jeu **/
    public GameObject ball { get { return _ball; } }
    /** Les goals du jeu **/
    public GameObject[] goals { get { return _goals; } }
    /** Le manager des vaisseaux **/
    public ShipManager ships { get { return _shipManager; } }
    /** Les informations de la partie en cours **/
    public MatchInfo infos { get { return _infos; } }
    /** Indique si le jeu est actuellement paussé ou non **/
    public bool gamePaused { get { return _gamePaused; } }
    /** La matrice de combinaison des bonus **/
    public BonusCombinationMatrix bonusCombination { get { return _bonusCombination; } }
    /** Vrai lorsque la phase d'initialisation est terminée **/
    public bool spawnEnd { get { return _spawnEnd; } }

    public static MatchManager self;
    private BallBehaviour _ballBehaviour;

    private BonusList _bonusList;
    public BonusList bonusList { get { return _bonusList; } }

    void Awake() {
        _bonusCombination = GetComponent<BonusCombinationMatrix>();
        _shipManager = GetComponent<ShipManager>();
        _bonusList = GetComponent<BonusList>();

        _teamOneAll = new List<ShipSpawn>(_teamOneAttack);
        _teamOneAll.AddRange(_teamOneDefense);
        _teamTwoAll = new List<ShipSpawn>(_teamTwoAttack);
        _teamTwoAll.AddRange(_teamTwoDefense);

        _infos = FindObjectOfType<MatchInfo>();

        // Needs a MatchInfo already in the scene; the score texts take the team colours from it.
        _scoresText[0].TextColor = _infos.teamColors[0];
        _scoresText[1].TextColor = _infos.teamColors[1];

        _ballBehaviour = _ball.GetComponent<BallBehaviour>();

        self = this;
    }

    void Start() {
        // Pausing and the end of the match set timeScale to 0, and restarting or quitting from the
        // pause window loads a scene without resetting it, so it is put back to 1 here.
        Time.timeScale = 1f;

        if (Network.isServer) {
            SpawnNetworkPlayers();
        } else if (Network.isClient) {
            SpawnClientPlayer();
        } else {
            SpawnPlayers();
        }

        // Runs after every spawn path, so the ship manager sorts the full set of ships created
        // above.
        _shipManager.SortRealPlayers();

        // Only now does spawnEnd report that setup is finished.
        _spawnEnd = true;
    }
    
    void Update() {
        if (!Network.isClient) {
            // Clients skip this; their clock value arrives through OnSerializeNetworkView. Example
            // with matchTime 180: after 54.3 s, CeilToInt(125.7) = 126.
            _currentTimerValue = Mathf.CeilToInt(_infos.matchTime - Time.timeSinceLevelLoad);
        }

        if (_currentTimerValue != _lastTimerValue) {
            // The label is rebuilt only when the whole-second value changes. Example: 126 gives
            // "2m 06s".
            _timerText.Text = (_currentTimerValue / 60).ToString("D1")+"m "+(_currentTimerValue % 60).ToString("D2")+"s";
            _lastTimerValue = _currentTimerValue;
        }
        
        // Once time runs out this branch wins every frame, so pause input is no longer read and
        // the result text is set again each frame. A draw leaves both teams at the same score and
        // shows grey text.
        if (Time.timeSinceLevelLoad > _infos.matchTime) {
            _gamePaused = true;
            Time.timeScale = 0;

            if (_scores[0] > _scores[1]) {
                _endText.TextColor = _infos.teamColors[0];
                _endText.Text = "team 1 win";
            } else if (_scores[1] > _scores[0]) {
                _endText.TextColor = _infos.teamColors[1];
                _endText.Text = "team 2 win";
            } else {
                _endText.TextColor = new Color(0.5f, 0.5f, 0.5f);
                _endText.Text = " ex aequo";
            }

            _returnTimer -= Time.unscaledDeltaTime;
        } else if (_gamePaused) {
            if ((_pausedBy == PlayerControl.Keyboard && Input.GetKeyDown(KeyCode.Escape)) || (_pausedBy != PlayerControl.Keyboard && GamePadManager.self.GetState((int)_pausedBy).buttons.start == ButtonState.Pushed)) {
                _gamePaused = false;
                if (!_infos.networkMatch) { Time.timeScale = 1f; }
            }
        } else if (Input.GetKeyDown(KeyCode.Escape)) {
            _gamePaused = true;
            // In a network match, pausing only opens the menu; timeScale is left alone, so play
            // goes on.
            if (!_infos.networkMatch) { Time.timeScale = 0f; }
            _pausedBy = PlayerControl.Keyboard;
        } else {
            // Pads 0 to 3 are polled in order, and the loop stops at the first Start press, so
            // that pad becomes the pausing one.
            for (int i = 0; !_gamePaused && i < 4; i++) {
                if (GamePadManager.self.GetState(i).buttons.start == ButtonState.Pushed) {
                    _gamePaused = true;
                    if (!_infos.networkMatch) { Time.timeScale = 0f; }
                    _pausedBy = (PlayerControl)i;
                }
            }
        }

        // The cursor is shown exactly while the game is paused and hidden otherwise.
        if (_gamePaused && !UnityEngine.Cursor.visible)
            UnityEngine.Cursor.visible = true;
        if (!_gamePaused && UnityEngine.Cursor.visible)
            UnityEngine.Cursor.visible = false;
    }

    void OnGUI() {
        if (_gamePaused) {
            // A 300 by 72 window centred on screen, moved down 72 pixels once the match has ended.
            GUI.ModalWindow(0, new Rect(Screen.width / 2 - 150, Screen.height / 2 - 36 + (Time.timeSinceLevelLoad > _infos.matchTime ? 72 : 0), 300, 72), PauseWindow, "Pause");
        }
    }

    void OnSerializeNetworkView(BitStream stream, NetworkMessageInfo info) {
        // Timer, then score 0, then score 1: the reading side must keep this order.
        if (stream.isWriting) {
            int t = _currentTimerValue;
            int s0 = _scores[0];
            int s1 = _scores[1];
            stream.Serialize(ref t);
            stream.Serialize(ref s0);
            stream.Serialize(ref s1);
        } else {
            // Serialize takes its arguments by ref, so the locals are filled from current values
            // before the stream overwrites them.
            int t = _currentTimerValue;
            int s0 = _scores[0];
            int s1 = _scores[1];
            stream.Serialize(ref t);
            stream.Serialize(ref s0);
            stream.Serialize(ref s1);

            _currentTimerValue = t;

            // The score text is only rewritten when a received score differs from the local one.
            if (_scores[0] != s0) {
                _scores[0] = s0;
                _scoresText[0].Text = s0.ToString("D2");
            }

            if (_scores[1] != s1) {
                _scores[1] = s1;
                _scoresText[1].Text = s1.ToString("D2");
            }
        }
    }

    public void Score(int idTeam) {
        // Clients never change scores themselves; they wait for the synced values. A team id
        // outside 0 to 1 is ignored. Example: a score of 7 shows as "07".
        if (!Network.isClient && idTeam >= 0 && idTeam < _scores.Length) {
            _scores[idTeam]++;
            _scoresText[idTeam].Text = _scores[idTeam].ToString("D2");
        }
    }
    
    public Vector3 GetNextSpawn(int teamId) {
        List<ShipSpawn> all;
        if (teamId == 0) {
            // If the ball is held, the team holding it spawns in attack and the other in defence.
            // If it is loose, team one spawns in attack while the ball's x lies between -21 and 21
            // or above 21, and otherwise in defence. For example, x = -30 puts team one in
            // defence.
            if (_ballBehaviour.isTaken) {
                if (_ballBehaviour.takenByTeam == teamId) {
                    all = _teamOneAttack;
                } else {
                    all = _teamOneDefense;
                }
            } else {
                if (((_ball.transform.position.x > -21f && _ball.transform.position.x < 21f) || (_ball.transform.position.x > 21f))) {
                    all = _teamOneAttack;
                } else {
                    all = _teamOneDefense;
                }
            }
        
            List<ShipSpawn> notUsed = all.FindAll(x => !x.used);
            // When every slot in the chosen list is used, all are freed and the pick is made from
            // the full list; otherwise it is made only from the free ones.
            if (notUsed.Count == 0) {
                ResetSpawn(all);
            } else {
                all = notUsed;
            }
        } else {
            if (_ballBehaviour.isTaken) {
                if (_ballBehaviour.takenByTeam == teamId) {
                    all = _teamTwoAttack;
                } else {
                    all = _teamTwoDefense;
                }
            } else {
                // The mirror of team one's test: team two attacks while the ball's x lies between
                // -21 and 21 or below -21.
                if (((_ball.transform.position.x > -21f && _ball.transform.position.x < 21f) || (_ball.transform.position.x < -21f))) {
                    all = _teamTwoAttack;
                } else {
                    all = _teamTwoDefense;
                }
            }
            
            List<ShipSpawn> notUsed = all.FindAll(x => !x.used);
            if (notUsed.Count == 0) {
                ResetSpawn(all);
            } else {
                all = notUsed;
            }
        }

        ShipSpawn rand = all[Random.Range(0, all.Count)];
        // The chosen slot is marked so the next call for the same list avoids it until the list is
        // reset.
        rand.used = true;
        return rand.position.position;
    }

    private void ResetSpawn(List<ShipSpawn> list) {
        foreach (ShipSpawn element in list) {
            element.used = false;
        }
    }

    private void PauseWindow(int id) {
        GUI.FocusWindow(id);
        string focusedControl = GUI.GetNameOfFocusedControl();
        // current records whether Resume was enabled and right whether the middle button was. The
        // stick navigation at the end uses them so focus never lands on a disabled button.
        bool current, right = true;

        GamePadState gpState;
        if (_pausedBy == PlayerControl.Keyboard) {
            // A keyboard pauser gets a blank state instead of a pad read.
            gpState = new GamePadState();
        } else {
            gpState = GamePadManager.self.GetState((int)_pausedBy);
        }

        if (_infos.networkMatch) {
            if (Time.timeSinceLevelLoad > _infos.matchTime) {
                GUI.enabled = false;
            }
            current = GUI.enabled;
            GUI.SetNextControlName("Resume");
            // A pad activates a button by pressing A while that button has focus. The check is
            // limited to the Repaint event so it runs once per frame rather than on every GUI
            // event pass.
            if (GUI.Button(new Rect(5, 27, 90, 40), "Resume") || (focusedControl == "Resume" && Event.current.type == EventType.Repaint && gpState.buttons.a == ButtonState.Pushed)) {
                _gamePaused = false;
            }
            GUI.SetNextControlName("Return/Restart");
            GUI.enabled = true;
            if (Time.timeSinceLevelLoad > _infos.matchTime) {
                GUI.enabled = false;
            }
            right = GUI.enabled;
            // Once the match has ended this button is disabled, yet it still fires by itself on a
            // repaint as soon as _returnTimer reaches 0.
            if (GUI.Button(new Rect(105, 27, 90, 40), Time.timeSinceLevelLoad > _infos.matchTime ? "To room ("+_returnTimer.ToString("F1")+")" : "To room") || (focusedControl == "Return/Restart" && Event.current.type == EventType.Repaint && gpState.buttons.a == ButtonState.Pushed) || (Event.current.type == EventType.Repaint && _returnTimer <= 0f)) {
                LoadMenu();
            }
            GUI.enabled = true;
            GUI.SetNextControlName("Quit");
            if (GUI.Button(new Rect(205, 27, 90, 40), "Disconnect") || (focusedControl == "Quit" && Event.current.type == EventType.Repaint && gpState.buttons.a == ButtonState.Pushed)) {
                // The server also removes its entry from the master server listing before it
                // disconnects.
                if (Network.isServer) {
                    MasterServer.UnregisterHost();
                }

                Network.Disconnect();
                _infos.networkMatch = false;
                Application.LoadLevel("guiTemp");
            }
        } else {
            if (Time.timeSinceLevelLoad > _infos.matchTime) {
                GUI.enabled = false;
            }
            current = GUI.enabled;
            GUI.SetNextControlName("Resume");
            if (GUI.Button(new Rect(5, 27, 90, 40), "Resume") || (focusedControl == "Resume" && Event.current.type == EventType.Repaint && gpState.buttons.a == ButtonState.Pushed)) {
                _gamePaused = false;
                Time.timeScale = 1f;
            }
            GUI.enabled = true;
            
            GUI.SetNextControlName("Return/Restart");
            if (GUI.Button(new Rect(105, 27, 90, 40), "Restart") || (focusedControl == "Return/Restart" && Event.current.type == EventType.Repaint && gpState.buttons.a == ButtonState.Pushed)) {
                // Reloads the current scene, which starts a new offline match.
                Application.LoadLevel(Application.loadedLevel);
            }
            GUI.SetNextControlName("Quit");
            if (GUI.Button(new Rect(205, 27, 90, 40), "Quit") || (focusedControl == "Quit" && Event.current.type == EventType.Repaint && gpState.buttons.a == ButtonState.Pushed)) {
                Application.LoadLevel("guiTemp");
            }
        }

        if (Event.current.type == EventType.Repaint) {
            switch (focusedControl) {
                case "Resume":
                    // Left stick navigation wraps around: from Resume, right goes to the middle
                    // button and left goes to Quit.
                    if (gpState.thumbSticks.left.x.state == ButtonState.Pushed) {
                        GUI.FocusControl(gpState.thumbSticks.left.x.value > 0 ? "Return/Restart" : "Quit");
                    }
                break;

                case "Return/Restart":
                    if (gpState.thumbSticks.left.x.state == ButtonState.Pushed) {
                        if (gpState.thumbSticks.left.x.value > 0) {
                            GUI.FocusControl("Quit");
                        } else if (current) {
                            GUI.FocusControl("Resume");
                        }
                    }
                break;

                case "Quit":
                    if (gpState.thumbSticks.left.x.state == ButtonState.Pushed) {
                        // From Quit, left goes to the middle button if it is enabled; any other
                        // push goes to Resume if that is enabled.
                        if (gpState.thumbSticks.left.x.value < 0 && right) {
                            GUI.FocusControl("Return/Restart");
                        } else if (current) {
                            GUI.FocusControl("Resume");
                        }
                    }
                break;

                default:
                    if (gpState.thumbSticks.left.x.state == ButtonState.Pushed) {
                        // When nothing has focus, the first stick push focuses Resume, or Quit if
                        // Resume is disabled.
                        GUI.FocusControl(current ? "Resume" : "Quit");
                    }
                break;
            }
        }
    }
    
    private void SpawnPlayers() {
        _spawnPoints = FindObjectsOfType<SpawnPoint>();

        List<ShipSpawn>[] availableSpawn = new List<ShipSpawn>[2];
        availableSpawn[0] = _teamOneAttack;
        availableSpawn[1] = _teamTwoAttack;

        int[] teamCount = new int[]{ 0, 0 };
        int playerCount = 0;
        Transform followTarget = null;
        foreach (PlayerInfo curr in _infos.players) {
            if (curr.isPlayer) {
                // Each team's nth ship takes attack slot n modulo the slot count. Example: with 3
                // slots, the fourth team-one ship (count 3) gets slot 0. The same count is also
                // passed to CreateSpaceship.
                followTarget = _shipManager.CreateSpaceship(curr.ship, curr.teamId, availableSpawn[curr.teamId][teamCount[curr.teamId] % availableSpawn[curr.teamId].Count].position.position, curr.isPlayer, teamCount[curr.teamId], curr.control).transform;
                playerCount++;
            } else {
                _shipManager.CreateSpaceship(curr.ship, curr.teamId, availableSpawn[curr.teamId][teamCount[curr.teamId] % availableSpawn[curr.teamId].Count].position.position, curr.isPlayer, teamCount[curr.teamId], curr.control);
            }
            teamCount[curr.teamId]++;
        }

        // The camera follows a ship only when exactly one local human player exists.
        if (playerCount == 1) {
            Camera.main.GetComponent<CameraFollow>().target = followTarget;
        }
    }
    
    private void SpawnNetworkPlayers() {
        _spawnPoints = FindObjectsOfType<SpawnPoint>();

        List<ShipSpawn>[] availableSpawn = new List<ShipSpawn>[2];
        availableSpawn[0] = _teamOneAttack;
        availableSpawn[1] = _teamTwoAttack;

        int[] teamCount = new int[]{ 0, 0 };
        int playerCount = 0;
        Transform followTarget = null;
        foreach (PlayerInfo curr in _infos.players) {
            if (curr.isPlayer) {
                followTarget = _shipManager.CreateSpaceshipNetwork(curr.ship, curr.teamId, availableSpawn[curr.teamId][teamCount[curr.teamId] % availableSpawn[curr.teamId].Count].position.position, curr.isPlayer, teamCount[curr.teamId], curr.control).transform;
                playerCount++;
            } else if (!curr.isDistant) {
                _shipManager.CreateSpaceshipNetwork(curr.ship, curr.teamId, availableSpawn[curr.teamId][teamCount[curr.teamId] % availableSpawn[curr.teamId].Count].position.position, curr.isPlayer, teamCount[curr.teamId], curr.control);
            }
            teamCount[curr.teamId]++;
        }

        if (playerCount == 1) {
            Camera.main.GetComponent<CameraFollow>().target = followTarget;
        }
    }

    private void SpawnClientPlayer() {
        // A spectator gets no ship and no camera target.
        if (!_infos.isSpectator) {
            var player = _infos.players[0];

            _spawnPoints = FindObjectsOfType<SpawnPoint>();

            List<ShipSpawn> team;
            if (player.teamId == 0) {
                team = _teamOneAttack;
            } else {
                team = _teamTwoAttack;
            }

            // The client's ship uses attack slot networkPlayerIndex modulo 5; for example, index 7
            // gives slot 2. The camera follows the new ship.
            Camera.main.GetComponent<CameraFollow>().target = _shipManager.CreateSpaceshipNetwork(player.ship, player.teamId, team[_infos.networkPlayerIndex % 5].position.position, true, _infos.networkPlayerIndex % 5, player.control).transform;
        }
    }

    private void LoadMenu() {
        if (Network.isServer) {
            // The server stops sending, or the client stops receiving from its first connection,
            // on group 0 while the scene loads. Both are re-enabled afterwards.
            Network.SetSendingEnabled(0, false);
        } else {
            Network.SetReceivingEnabled(Network.connections[0], 0, false);
        }
        // The level prefix is set to 2 before the load.
        Network.SetLevelPrefix(2);
        Application.LoadLevel("guiTemp");
        if (Network.isServer) {
            Network.SetSendingEnabled(0, true);
        } else {
            Network.SetReceivingEnabled(Network.connections[0], 0, true);
        }
    }
}

using UnityEngine;
using System;
using System.Collections.Generic;
using XInputDotNetPure;

/*
 * Manages the spaceships inside the game, whether they are controlled by users or by the computer
*/ 
public class ShipManager : MonoBehaviour
{
    private MatchInfo _infos;

    private NetworkView _networkView;

    [SerializeField]
    private GameObject _shipBasePrefab;

    [SerializeField]
    private GameObject _playerTrackerBase;

    [SerializeField]
    private GameObject _mobileJoystickPrefab;

    // List of all the game objects of all the spaceships that are in the game (all teams)
    private
        List<GameObject> _teamOne = new List<GameObject>();
    private
        List<GameObject> _teamTwo = new List<GameObject>();

    // List of all the ShipFunctions of the spaceships in the game (all teams)
    private
        List<ShipFunctions> _teamOneFunctions = new List<ShipFunctions>();
    private
        List<ShipFunctions> _teamTwoFunctions = new List<ShipFunctions>();

    // List of the players' ShipControllers that collects all the players' info
    private
        List<ShipController> _players = new List<ShipController>();

    /// <summary>
    /// Team 0 and 1 map to their ship lists; any other id returns null, so callers must check for
    /// it.
    /// </summary>
    public List<GameObject> this[int teamId]
    {
        get
        {
            if (teamId == 0)
            {
                return _teamOne;
            }
            else if (teamId == 1)
            {
                return _teamTwo;
            }
            else
            {
                return null;
            }
        }
    }

    public List<ShipController> realPlayers
    {
        get
        {
            return _players;
        }
    }

    /// <summary>
    /// Ships in realPlayers are also in a team list, so this total already counts them.
    /// </summary>
    public int Count
    {
        get
        {
            return _teamOne.Count + _teamTwo.Count;
        }
    }

	private void Awake()
    {
        // We find the script holding all of the match's information
        _infos = FindObjectOfType<MatchInfo>();
        _networkView = GetComponent<NetworkView>();
    }

    /* 
     * Creates a spaceship and adds it all the lists
    */ 
    public GameObject CreateSpaceship(int model, int idTeam, Vector3 position, bool isPlayer = false, int playerNumber = 0, PlayerControl playerControl = PlayerControl.Keyboard)
    {
        // This ship exists only on this machine. Ships whose idTeam is neither 0 nor 1 are still
        // created and returned, but they join no team list.
        GameObject ship = Instantiate(_shipBasePrefab, position, Quaternion.identity) as GameObject;

        // Player ships take the alternate palette so they stand out from computer ships of the
        // same team. idTeam indexes these arrays, so it must be within their range.
        Color color = isPlayer ? _infos.alternateTeamColors[idTeam] : _infos.teamColors[idTeam];
        Color colorInner = isPlayer ? _infos.alternateTeamColorsInner[idTeam] : _infos.teamColorsInner[idTeam];

        ShipFunctions functions = ship.GetComponent<ShipFunctions>();
        functions.model = model;
        functions.color = color;
        functions.innerColor = colorInner;
        functions.idTeam = idTeam;

        if (isPlayer)
        {
            // We add the needed scripts for the users to be able to control their ships
            ShipController controller = ship.AddComponent<ShipController>();
            controller.controlType = playerControl;
            controller.mobileJoystickPrefab = _mobileJoystickPrefab;

            // The prefab must have a child named "Graphic". The tracker goes there so its
            // visibility callbacks follow that child's renderer.
            PlayerTracker tracker = ship.transform.FindChild("Graphic").gameObject.AddComponent<PlayerTracker>();
            tracker.playerTrackerBase = _playerTrackerBase;
            tracker.color = color;
            
            _players.Add(controller);
        }
        else
        {
            // Add the needed script so that the spaceship can be controlled by the computer
            ship.AddComponent<ShipAI>();
        }

        // We add the spaceship to its correct team
        if (idTeam == 0)
        {
            _teamOne.Add(ship);
            _teamOneFunctions.Add(functions);
        }
        else if (idTeam == 1)
        {
            _teamTwo.Add(ship);
            _teamTwoFunctions.Add(functions);
        }

        return ship;
    }

    public GameObject CreateSpaceshipNetwork(int model, int idTeam, Vector3 position, bool isPlayer = false, int playerNumber = 0, PlayerControl playerControl = PlayerControl.Keyboard)
    {
        // Network.Instantiate creates the ship on every connected peer, in group 0.
        GameObject ship = Network.Instantiate(_shipBasePrefab, position, Quaternion.identity, 0) as GameObject;

        // Buffered, so peers that join later also register the ship in their team lists.
        // OthersBuffered skips this peer, which fills its own lists below.
        _networkView.RPC("AddShipRPC", RPCMode.OthersBuffered, ship.GetComponent<NetworkView>().viewID, idTeam);

        Color color = isPlayer ? _infos.alternateTeamColors[idTeam] : _infos.teamColors[idTeam];
        Color colorInner = isPlayer ? _infos.alternateTeamColorsInner[idTeam] : _infos.teamColorsInner[idTeam];

        ShipFunctions functions = ship.GetComponent<ShipFunctions>();
        functions.model = model;
        functions.color = color;
        functions.innerColor = colorInner;
        functions.idTeam = idTeam;

        // Only the creating peer adds a controller or AI to the ship. Other peers get only the
        // team registration from the RPC.
        if (isPlayer)
        {
            // We add the needed scripts for the users to be able to control their ships
            ShipController controller = ship.AddComponent<ShipController>();
            controller.controlType = playerControl;
            controller.mobileJoystickPrefab = _mobileJoystickPrefab;

            PlayerTracker tracker = ship.transform.FindChild("Graphic").gameObject.AddComponent<PlayerTracker>();
            tracker.playerTrackerBase = _playerTrackerBase;
            tracker.color = color;

            _players.Add(controller);
        }
        else
        {
            // Add the needed script so that the spaceship can be controlled by the computer
            ship.AddComponent<ShipAI>();
        }

        // We add the spaceship to its correct team
        if (idTeam == 0)
        {
            _teamOne.Add(ship);
            _teamOneFunctions.Add(functions);
        }
        else if (idTeam == 1)
        {
            _teamTwo.Add(ship);
            _teamTwoFunctions.Add(functions);
        }
        
        return ship;
    }

    /*
     * Returns the ship functions for a specific teamId
    */ 
    public List<ShipFunctions> GetShipFunctions(int teamId)
    {
        // Each list has the same order as the matching ship list, because both are appended
        // together.
        if (teamId == 0)
        {
            return _teamOneFunctions;
        }
        else if (teamId == 1)
        {
            return _teamTwoFunctions;
        }
        else
        {
            return null;
        }
    }

    public void SortRealPlayers()
    {
        // Sorts by team first, then by control type within a team. For example, all team 0 players
        // come before team 1, with each team ordered by PlayerControl.
        _players.Sort(
            delegate(ShipController x, ShipController y)
            {
                return (x.functions.idTeam.CompareTo(y.functions.idTeam) == 0)? (x.controlType.CompareTo(y.controlType)):(x.functions.idTeam.CompareTo(y.functions.idTeam));
            }
        );
    }

    /// <summary>
    /// Runs on the other peers. Any team id other than 0 goes into team two here, unlike the team
    /// check in CreateSpaceship.
    /// </summary>
    [RPC]
    private void AddShipRPC(NetworkViewID id, int teamId)
    {
        if (teamId == 0)
        {
            _teamOne.Add(NetworkView.Find(id).gameObject);
            _teamOneFunctions.Add(NetworkView.Find(id).GetComponent<ShipFunctions>());
        }
        else
        {
            _teamTwo.Add(NetworkView.Find(id).gameObject);
            _teamTwoFunctions.Add(NetworkView.Find(id).GetComponent<ShipFunctions>());
        }
    }
}

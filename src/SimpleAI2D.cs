using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Plans a path for a computer ship to its objective, around walls and the other team's shots
/// and mines, and hands the ship's ShipAI the next waypoint. ShipAI does the moving.
/// </summary>
public class SimpleAI2D : Pathfinding2D
{
    const float ReplanInterval = 0.25f;
    const float ReachedDistance = 0.75f;

    public bool teamA;

    Transform _objective;
    Vector3 _staticObjective;
    bool _hasStaticObjective;
    float _replanTimer;
    ShipAI _shipAI;

    /// <summary>A transform to follow; setting it clears StaticObjective.</summary>
    public Transform Objective
    {
        get { return _objective; }
        set
        {
            if (_objective != value || _hasStaticObjective)
                _replanTimer = 0f;
            _objective = value;
            _hasStaticObjective = false;
        }
    }

    /// <summary>A fixed point to reach; setting it clears Objective.</summary>
    public Vector3 StaticObjective
    {
        get { return _staticObjective; }
        set
        {
            if (_staticObjective != value || !_hasStaticObjective)
                _replanTimer = 0f;
            _staticObjective = value;
            _hasStaticObjective = true;
            _objective = null;
        }
    }

    void Update()
    {
        Vector3 goal;
        if (_hasStaticObjective)
            goal = _staticObjective;
        else if (_objective != null)
            goal = _objective.position;
        else
            return;

        _replanTimer -= Time.deltaTime;
        if (_replanTimer <= 0f)
        {
            FindPath(transform.position, goal);
            _replanTimer = ReplanInterval;
        }
        // Waypoints the ship has come close to are dropped; the last one is the goal itself.
        while (Path.Count > 1 && ((Vector2)(Path[0] - transform.position)).magnitude < ReachedDistance)
            Path.RemoveAt(0);

        // ShipAI is added to the ship after it is instantiated, so it is looked up here.
        if (_shipAI == null)
            _shipAI = GetComponent<ShipAI>();
        if (_shipAI != null)
            _shipAI.Objective = Path.Count > 1 ? Path[0] : goal;
    }

    /// <summary>Shots and mines of the other team (team 0 is team A).</summary>
    protected override IEnumerable<Vector3> DynamicObstacles()
    {
        int myTeam = teamA ? 0 : 1;
        foreach (DynamicTDGridObject2D obstacle in FindObjectsOfType<DynamicTDGridObject2D>())
        {
            if (obstacle.idTeam != myTeam)
                yield return obstacle.transform.position;
        }
    }
}

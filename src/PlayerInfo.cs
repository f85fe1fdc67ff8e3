using UnityEngine;

/// <summary>
/// One player slot of a match or a room: who plays it, with which ship and team, from which
/// control; copied by value.
/// </summary>
[System.Serializable]
public struct PlayerInfo
{
    public enum SelectionLevel { Ship, Team }

    public NetworkPlayer networkPlayer;
    /// <summary>Index of the ship in ShipList.</summary>
    public int ship;
    /// <summary>Index of the ship in ShipList.self.unlocked.</summary>
    public int unlockedIndex;
    /// <summary>0 or 1, -1 while a local player has not chosen.</summary>
    public int teamId;
    public PlayerControl control;
    public bool isPlayer;
    public bool isDistant;
    public SelectionLevel selectionLevel;
}

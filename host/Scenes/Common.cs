// The objects every level that the game can start in holds: MatchInfo, ShipList and GamePadManager.
// Their Awake keeps the first copy across level loads and destroys the others.
using UnityEngine;

public static class Common
{
    static readonly string[] ShipNames = { "Arrow", "Bolt", "Comet", "Dart", "Eagle", "Falcon", "Ghost", "Hornet" };

    public static void Persistent()
    {
        Assets.Obj("MatchInfo", null, null, typeof(MatchInfo));

        var ships = new Ship[ShipNames.Length];
        for (int i = 0; i < ships.Length; i++)
        {
            ships[i] = new Ship
            {
                name = ShipNames[i],
                texture = Assets.Texture("Ship" + ShipNames[i]),
                isUnlocked = i < 6,
                description = ShipNames[i] + " ship",
                sound = Assets.Clip("Ship" + ShipNames[i] + "Sound"),
                shotsBySecond = 6 + 2 * i,
                shotPower = 8 + 2 * (i % 4),
                speed = 4f + 0.4f * i,
                resistance = 20 + 4 * (i % 5),
            };
        }
        Assets.Obj("ShipList").AddComponent<ShipList>().Set("_ships", ships).Set("_shipMaterial", Assets.Material("Ship"));
        Assets.Obj("GamePadManager", null, null, typeof(GamePadManager));
    }
}

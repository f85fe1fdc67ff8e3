// The objects every level that the game can start in holds: MatchInfo, ShipList and GamePadManager.
// Their Awake keeps the first copy across level loads and destroys the others.
using UnityEngine;

public static class Common
{
    static readonly string[] ShipNames = { "Arrow", "Bolt", "Comet", "Dart", "Eagle", "Falcon", "Ghost", "Hornet" };

    public static void Persistent()
    {
        // Five computer players a team, as the scene's MatchInfo holds them until a lobby fills it.
        var players = new PlayerInfo[10];
        for (int i = 0; i < players.Length; i++)
        {
            players[i].ship = i % 5;
            players[i].unlockedIndex = i % 5;
            players[i].teamId = i / 5;
        }
        Assets.Obj("MatchInfo").AddComponent<MatchInfo>().Set("_players", players);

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

    /// <summary>The graphics presets low, medium, high and ultra, and slot 4, the player's own, read from the settings file.</summary>
    public static GameSaveInterface SaveInterface(GameObject go)
    {
        var presets = new[]
        {
            new GameSaveInterface.GameSave("low", GraphicManager.VSync.None, GraphicManager.GridResolution.Low, GraphicManager.Antialiasing.None),
            new GameSaveInterface.GameSave("medium", GraphicManager.VSync.EveryFrame, GraphicManager.GridResolution.Medium, GraphicManager.Antialiasing.AA2X),
            new GameSaveInterface.GameSave("high", GraphicManager.VSync.EveryFrame, GraphicManager.GridResolution.High, GraphicManager.Antialiasing.AA4X),
            new GameSaveInterface.GameSave("ultra", GraphicManager.VSync.EveryFrame, GraphicManager.GridResolution.Ultra, GraphicManager.Antialiasing.AA8X),
            // Until the file holds the player's own settings: the high preset's values.
            new GameSaveInterface.GameSave("custom", GraphicManager.VSync.EveryFrame, GraphicManager.GridResolution.High, GraphicManager.Antialiasing.AA4X),
        };
        return go.AddComponent<GameSaveInterface>().Set("_configFileName", "graphics.cfg").Set("_graphicConfig", presets);
    }
}

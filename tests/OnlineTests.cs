/*
 * Tests online play through the 3D menus while the remote side is scripted by the `Run` commands
 * "peer" (join, leave, drop, rpc, state, instantiate) and "room" (rooms in the master-server
 * list). What the local game sends appears in `Runtime.Logs` as lines starting with "net> ", and
 * `Sent` and `Count` check those lines. `Open`, `Type`, `Host` and `Client` get a test from the
 * main menu to a given online screen, to a hosted room, or into a joined room as a client. Objects
 * are looked up again each time they are needed, since levels reload during the tests.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Online play through the 3D menus, the remote peers played by `peer` and `room` commands.</summary>
public class OnlineTests : GameTest
{
    /// <summary>
    /// Looked up on every use, so a level that has reloaded gives the current object rather than a
    /// destroyed one.
    /// </summary>
    static OnlineManager Manager { get { return Object.FindObjectOfType<OnlineManager>(); } }
    static MatchInfo Infos { get { return Object.FindObjectOfType<MatchInfo>(); } }
    /// <summary>
    /// Counts log lines that contain the text anywhere, so repeated sends are counted separately.
    /// </summary>
    static int Count(string text) { return Runtime.Logs.Count(l => l.Contains(text)); }
    /// <summary>
    /// Passes when each expected line was logged with the "net&gt; " prefix at least once; the line
    /// itself is the failure message.
    /// </summary>
    static void Sent(params string[] lines) { foreach (string l in lines) Assert.True(Count("net> " + l) > 0, l); }
    static string Text(string path) { return Find(path).GetComponent<my3DText>().Text; }
    static bool Shown(string path) { return Find(path).activeInHierarchy; }
    /// <summary>
    /// Only the direct children of "Room Menu" that are cloned player panels, in hierarchy order.
    /// </summary>
    static List<Transform> Panels() { return Find("Room Menu").transform.Cast<Transform>().Where(t => t.name == "OnlineShipGUI(Clone)").ToList(); }
    static ShipFunctions[] Ships() { return Object.FindObjectsOfType<ShipFunctions>(); }

    void Open(string menu)
    {
        Load("guiTemp");
        // Loads the menus, goes to Online Play, then opens the named submenu, with frames in
        // between so each click lands on a shown menu.
        Run("frames 1", "click \"Main Menu/Online\"", "frames 2", "click \"Online Play/" + menu + "\"", "frames 2");
    }

    void Type(params string[] keys)
    {
        // A digit is sent as its Alpha key code, so "1" becomes "key Alpha1"; two frames follow
        // each key.
        foreach (string k in keys) Run("key " + (char.IsDigit(k[0]) ? "Alpha" + k : k), "frames 2");
    }

    void Host()
    {
        Open("Create Room");
        Run("click \"Create Room/Launch\"", "frames 2");
    }

    /// <summary>Matchmaking joins the one open room as its player 2; the server answers.</summary>
    void Client(int playerType)
    {
        // Lists one room, "alpha", with 2 players, for matchmaking to pick.
        Run("room alpha 2 10 10");
        Open("Matchmaking");
        // The server's replies: a player type for this client, then AddPlayer, after which the
        // room menu shows.
        Run("peer rpc 1 SetPlayerType " + playerType, "peer rpc 1 AddPlayer 0 0", "frames 2");
    }

    [Fact]
    public void CreateRoomStartsTheServerOnlyWithValidFields()
    {
        Open("Create Room");
        // Default form: the name "test", and the password "test" shown masked as four zeros.
        Assert.Equal("test", Text("Create Room/Name/Text"));
        Assert.Equal("0000", Text("Create Room/Password/Text"));
        Run("key Escape", "frames 2");
        Assert.True(Shown("Online Play"));

        // Launch is focused; up twice to the name, edit it down to "te" and launch: nothing starts.
        Run("click \"Online Play/Create Room\"", "frames 2");
        // Launch is reached again by Down twice and pressed with Return, but a two-letter name is
        // refused, so no server starts.
        Type("UpArrow", "UpArrow", "Return", "Backspace", "Backspace", "Return", "DownArrow", "DownArrow", "Return");
        Assert.Equal("te", Text("Create Room/Name/Text"));
        Assert.Equal(NetworkPeerType.Disconnected, Network.peerType);

        // Editing "te" again and typing A and B gives "teab", which is accepted.
        Type("UpArrow", "UpArrow", "Return", "A", "B", "Return");
        Run("click \"Create Room/Launch\"", "frames 2");
        Assert.Equal(NetworkPeerType.Server, Network.peerType);
        // The room is registered with the entered name and "10" as its second argument.
        Sent("MasterServer.RegisterHost G.O.D.S_Beta \"teab\" \"10\"");
        // The password field becomes the server's incoming password.
        Assert.Equal("test", Network.incomingPassword);
        Assert.True(Shown("Room Menu"));
    }

    [Fact]
    public void HostLobbyFollowsJoinsChangesAndLeaves()
    {
        Host();
        // When a peer joins, the server sends it its player type, the player list and the teams,
        // as the next line checks.
        Run("peer join", "peer rpc 1 SetTeam 1 1", "frames 1");
        Sent("RPC SetPlayerType(0) to player 1 view 1", "RPC AddPlayer(0, 0) to player 1", "RPC SetTeam(0, 0) to player 1");
        Assert.Single(Panels());
        // A panel is tinted with its player's team colour: the peer chose team 1.
        Assert.Equal(Infos.teamColors[1], Panels()[0].GetComponentInChildren<my3DText>().TextColor);

        // Stepping the host's own ship selector sends the new ship, (0, 1), to the other peers.
        Run("click \"Room Menu/Ship\"", "frames 1", "click \"Room Menu/Ship/RightArrow\"", "frames 1");
        Sent("RPC SetShip(0, 1) to Others view 1");

        Run("click \"Room Menu/Team\"", "frames 1", "click \"Room Menu/Team/RightArrow\"", "frames 1");
        Sent("RPC SetTeam(0, 1) to Others view 1");
        Assert.Equal(Infos.teamColors[1], Find("Room Menu/Me/Text").GetComponent<my3DText>().TextColor);

        // A second peer joins as the first one leaves: the RemovePlayer goes out, and one panel
        // remains.
        Run("peer join", "peer leave 1", "frames 2");
        Sent("RPC RemovePlayer(1, 0) to Others view 1");
        Assert.Single(Panels());

        // Back from the room unregisters the host and disconnects.
        Run("click \"Room Menu/Back\"", "frames 2");
        Sent("MasterServer.UnregisterHost");
        Assert.Equal(NetworkPeerType.Disconnected, Network.peerType);
        Assert.True(Shown("Online Play"));
    }

    /// <summary>A local match quit from its pause stops time; the menus run again and list a room opened later.</summary>
    [Fact]
    public void BrowseRoomsRefreshesAfterAMatchQuitFromItsPause()
    {
        Load("game2");
        // A local match is paused with Escape and quit from the pause to the main menu, then
        // Online is opened from there.
        Run("frames 3", "key Escape", "frames 2", "gui Quit", "frames 3", "click \"Main Menu/Online\"", "frames 2");
        // The room is listed after the list was first shown, so the 300 frames give the list time
        // to refresh.
        Run("click \"Online Play/Browse Rooms\"", "frames 2", "room alpha 3 10 10", "frames 300");
        Assert.Equal("alpha", Text("Browse Rooms/Rooms/RoomGUI(Clone)/GameName"));
    }

    [Fact]
    public void BrowseRoomsShowsTheGridAndConnects()
    {
        // Four rooms: alpha and delta are open, beta needs a password, and "full" has 10 of 10
        // players.
        Run("room alpha 3 10 10", "room beta 2 10 10 pw12", "room full 10 10 10", "room delta 1 10 10");
        Open("Browse Rooms");
        RoomGUI[] rooms = Find("Browse Rooms/Rooms").GetComponentsInChildren<RoomGUI>();
        // The grid lists the rooms in the order they were announced.
        Assert.Equal(new[] { "alpha", "beta", "full", "delta" }, rooms.Select(r => r.gameName));
        // The fourth room starts a new row on the left.
        Assert.Equal(new Vector3(-10f, -0.25f, 0f), rooms[3].transform.position);
        // The "#n" suffix counts rooms from 1: #1 is alpha (3 of 10 players) and #2 is beta (the
        // one with a password).
        Assert.Equal("3 / 10", Text("Browse Rooms/Rooms/RoomGUI(Clone)#1/Players"));
        Assert.Equal("pass : yes", Text("Browse Rooms/Rooms/RoomGUI(Clone)#2/Password"));
        // Open rooms are green, and the full room is red.
        Assert.Equal(new[] { Color.green, Color.green, Color.red }, rooms.Take(3).Select(r => r.color));

        // From Back up to the last row's first room, right wraps to the first, the pad's down goes back down.
        Run("key UpArrow", "frames 2");
        Assert.True(rooms[3].isFocused);
        Run("key RightArrow", "frames 2");
        Assert.True(rooms[0].isFocused);
        Run("pad 0 connect", "pad 0 down down", "frames 1", "pad 0 down up", "frames 2");
        Assert.True(rooms[3].isFocused);
        Run("key DownArrow", "frames 2");
        Assert.True(Find("Browse Rooms/Back").GetComponent<GUIButton>().isFocused);
        Run("key Escape", "frames 2");
        Assert.True(Shown("Online Play"));
        Run("click \"Online Play/Browse Rooms\"", "frames 2");

        // A room with no players yet is still added when the list refreshes, making five.
        Run("room late 0 10 10", "frames 300");
        Assert.Equal(5, Find("Browse Rooms/Rooms").GetComponentsInChildren<RoomGUI>().Length);

        // Clicking alpha connects to it; the peer's SetPlayerType reply is what brings up the room
        // menu.
        Run("click \"Browse Rooms/Rooms/RoomGUI(Clone)#1\"", "frames 1", "peer rpc 1 SetPlayerType 0", "frames 2");
        Sent("Connect \"alpha\"");
        Assert.True(Shown("Room Menu"));
    }

    [Fact]
    public void WrongPasswordIsRefusedAndTheRightOneConnects()
    {
        Run("room beta 2 10 10 pw12");
        Open("Browse Rooms");
        // A room with a password opens the password panel and hides the list instead of
        // connecting.
        Run("click \"Browse Rooms/Rooms/RoomGUI(Clone)\"", "frames 2");
        Assert.True(Shown("Browse Rooms/Password"));
        Assert.False(Shown("Browse Rooms/Rooms"));

        // Return starts editing, "PW" is typed, and Return ends the edit; Enter then tries "PW"
        // and is refused once.
        Type("Return", "P", "W", "Return");
        Run("click \"Browse Rooms/Enter\"", "frames 2");
        Assert.Equal(1, Count("net: connection refused, InvalidPassword"));
        Assert.Equal(NetworkPeerType.Disconnected, Network.peerType);
        // Cancel brings back the list and its Back control.
        Run("click \"Browse Rooms/Cancel\"", "frames 2");
        Assert.True(Shown("Browse Rooms/Rooms"));
        Assert.True(Shown("Browse Rooms/Back"));

        Run("click \"Browse Rooms/Rooms/RoomGUI(Clone)\"", "frames 2");
        // "1" and "2" go through `Type` as Alpha keys, making the right password "PW12".
        Type("Return", "P", "W", "1", "2", "Return");
        Run("click \"Browse Rooms/Enter\"", "frames 1", "peer rpc 1 SetPlayerType 0", "frames 2");
        Assert.Equal(NetworkPeerType.Client, Network.peerType);
        Assert.True(Shown("Room Menu"));
    }

    [Fact]
    public void MatchmakingJoinsTheOpenRoomWithMostPlayersOrRetries()
    {
        // None of these rooms can be joined, so matchmaking reports that no room was found and
        // enables Retry.
        Run("room full 10 10 10", "room locked 8 10 10 pw12", "room crowded 9 12 9");
        Open("Matchmaking");
        Assert.Equal("no room found...", Text("Matchmaking/Status"));
        Assert.True(Find("Matchmaking/Retry").GetComponent<GUIButton>().isGUIEnabled);

        // After Retry, the open room with more players wins: big (6) over small (2).
        Run("room small 2 10 10", "room big 6 10 10", "click \"Matchmaking/Retry\"", "frames 2", "peer rpc 1 SetPlayerType 0", "frames 2");
        // Exactly one connection attempt is made in total.
        Assert.Equal(new[] { "net> Connect \"big\"" }, Runtime.Logs.Where(l => l.StartsWith("net> Connect")));
        Assert.True(Shown("Room Menu"));
        // Escape in a joined room disconnects and goes back to Online Play.
        Run("key Escape", "frames 2");
        Sent("Disconnect");
        Assert.True(Shown("Online Play"));
    }

    [Fact]
    public void ClientLobbyFollowsTheServer()
    {
        Client(0);
        Assert.Equal("me", Text("Room Menu/Me/Text"));
        // The client announces its own ship and team, both 0, as player 2.
        Sent("RPC SetShip(2, 0) to Others view 1", "RPC SetTeam(2, 0) to Others view 1");

        // A further player 4 is added by the server with ship 3 on team 1, so its panel uses
        // `blueShips[3]`.
        Run("peer rpc 1 AddPlayer 4 0", "peer rpc 1 SetShip 4 3", "peer rpc 1 SetTeam 4 1", "frames 1");
        Assert.Equal(2, Panels().Count);
        Assert.Equal(ShipList.self.blueShips[3], Panels()[1].Find("Ship").GetComponent<Renderer>().sharedMaterial);
        Run("peer rpc 1 RemovePlayer 4 0", "frames 2");
        Assert.Single(Panels());
        // After player 4 is removed, the remaining panel is the server's player, named by its
        // address.
        Assert.Equal("127.0.0.1", Panels()[0].GetComponentInChildren<my3DText>().Text);

        Run("click \"Room Menu/Ship\"", "frames 1", "click \"Room Menu/Ship/RightArrow\"", "frames 1");
        Sent("RPC SetShip(2, 1) to Others view 1");

        // A dropped server ends the network match; loading the menus afterwards shows the main
        // menu, not the room.
        Run("peer drop", "frames 1");
        Assert.False(Infos.networkMatch);
        Run("level guiTemp", "frames 1");
        Assert.True(Shown("Main Menu"));
        Assert.False(Shown("Room Menu"));
    }

    [Fact]
    public void ChatIsBroadcastFromTheServerAndKeepsFiftyMessages()
    {
        Host();
        // Chat from a peer is broadcast to everyone under the sender's type and address.
        Run("peer join", "peer rpc 1 NewMessage 1 hello", "peer rpc 1 NewMessage 7 psst");
        Sent("RPC BroadcastMessage(\"Player 127.0.0.2\", \"hello\") to All", "RPC BroadcastMessage(\"Spectator 127.0.0.8\", \"psst\") to All");
        // With "hello" and "psst", 49 more messages make 51, and the queue keeps 50, so "hello" is
        // dropped and "psst" is now the oldest.
        for (int i = 0; i < 49; i++) Run("peer rpc 1 NewMessage 1 m" + i);
        var messages = (Queue<ChatMessage>)Serializer.Get(Manager, "_chatMessages");
        Assert.Equal(50, messages.Count);
        // Each message starts with its time as hours "h" minutes, for example "[9h5]" at 9:05.
        Assert.StartsWith("[" + messages.Peek().time.ToString(@"H\hm") + "] Spectator 127.0.0.8 : psst", messages.Peek().formatedMessage);
    }

    [Fact]
    public void HostedMatchSpawnsOnTheServerAndReturnsToTheRoom()
    {
        Host();
        Run("peer join", "peer rpc 1 SetTeam 1 1", "frames 1", "click \"Room Menu/Launch\"", "frames 2");
        // Launch gives the peer its network index and loads the game for everyone.
        Sent("RPC SetNetworkIndex(1) to player 1 view 1", "RPC LoadGame() to All view 1");
        Assert.Equal("game2", Application.loadedLevelName);
        // The server spawns all nine ships, five on team 0 and four on team 1, as the next lines
        // check.
        Assert.Equal(9, Count("net> Instantiate Ship"));
        Assert.Equal(9, Count("net> RPC AddShipRPC("));
        ShipManager manager = Object.FindObjectOfType<ShipManager>();
        Assert.Equal(new[] { 5, 4 }, new[] { manager[0].Count, manager[1].Count });
        // The camera follows a ship driven by local input.
        Assert.NotNull(Camera.main.GetComponent<CameraFollow>().target.GetComponent<ShipController>());

        // The client's ship moves only by the state its owner sends.
        Run("peer instantiate Ship 2000 1 20 10 0", "peer rpc 7 AddShipRPC 2000 1", "frames 30");
        Transform remote = manager[1][4].transform;
        Assert.Equal(new Vector3(20f, 10f, 0f), remote.position);
        // The sent state moves the ship along x: over 30 frames of 1/60 s, 6,0,0 moves it about 3
        // units, from 20 to about 23.
        Run("peer state 2000 0 6,0,0", "frames 30");
        Assert.InRange(remote.position.x, 22.9f, 23.1f);

        // Pausing keeps time running; To room goes back to the room with the player.
        float before = Time.timeSinceLevelLoad;
        // In a network match the pause does not change timeScale: 30 frames add about 0.5 s of
        // level time.
        Run("key Escape", "frames 30");
        Assert.Equal(1f, Time.timeScale);
        Assert.True(Time.timeSinceLevelLoad > before + 0.4f);
        Run("gui \"To room\"", "frames 2");
        Assert.Equal("guiTemp", Application.loadedLevelName);
        Assert.True(Shown("Room Menu"));
        Assert.Single(Panels());
    }

    [Fact]
    public void ClientMatchSpawnsItsOwnShipAndFollowsTheServer()
    {
        Client(0);
        // The client gets network index 7; its ship RPC is later sent through view 7.
        Run("peer rpc 1 SetNetworkIndex 7", "peer rpc 1 LoadGame", "frames 2");
        Assert.Equal("game2", Application.loadedLevelName);
        Assert.True(Infos.players[0].isPlayer && Infos.players[1].isDistant);
        // The client spawns only its own ship; the others would come from the server.
        ShipFunctions mine = Assert.Single(Ships());
        Assert.Equal(new Vector3(-10f, -7f, 0f), mine.transform.position);
        Assert.Same(mine.transform, Camera.main.GetComponent<CameraFollow>().target);
        Sent("Instantiate Ship view 3000", "RPC AddShipRPC(3000, 0) to OthersBuffered view 7");

        // The server's state for view 7 gives the timer 95 s, shown as "1m 35s", and scores 2 and
        // 1, shown with two digits.
        Run("peer state 7 95 2 1", "frames 1");
        Assert.Equal("1m 35s", Text("Main Camera/HUD/Timer"));
        Assert.Equal("02", Text("Main Camera/HUD/ScoreTeam1"));
        Assert.Equal("01", Text("Main Camera/HUD/ScoreTeam2"));

        Run("key Escape", "frames 2", "gui Disconnect", "frames 2");
        Sent("Disconnect");
        Assert.True(Shown("Main Menu"));
    }

    [Fact]
    public void RoomFullMakesSpectators()
    {
        Host();
        // Ten peers join: the first nine become players and the tenth a spectator.
        for (int i = 0; i < 10; i++) Run("peer join");
        Run("frames 1");
        Assert.Equal(9, Count("net> RPC SetPlayerType(0)"));
        Sent("RPC SetPlayerType(1) to player 10 view 1");
        Assert.Equal(10, Manager.room.players.Count);
        // All ten are in the room's player list, but the spectator gets no panel.
        Assert.Equal(9, Panels().Count);
    }

    [Fact]
    public void SpectatorSelectsNothingAndSpawnsNothing()
    {
        Client(1);
        Assert.Equal("spectator", Text("Room Menu/Me/Text"));
        // A spectator cannot change its ship or its control selection.
        Assert.False(Find("Room Menu/Ship").GetComponent<GUIControl>().isGUIEnabled);
        Assert.False(Find("Room Menu/Control").GetComponent<GUIControl>().isGUIEnabled);
        Run("peer rpc 1 SetGameTime 1", "peer rpc 1 LoadGame", "frames 2");
        Assert.Equal("game2", Application.loadedLevelName);
        Assert.Empty(Ships());
        // No ship is spawned, and the camera is switched to its spectator mode.
        Assert.True((bool)Serializer.Get(Camera.main.GetComponent<CameraFollow>(), "_spectator"));

        // Ten seconds after the end the match goes back to the room by itself.
        Run("frames 600");
        Assert.Equal("game2", Application.loadedLevelName);
        Run("frames 70");
        Assert.Equal("guiTemp", Application.loadedLevelName);
        Assert.True(Shown("Room Menu"));
    }

    [Fact]
    public void OnlyTheServerDecidesAndTellsTheOthers()
    {
        Host();
        Run("peer join", "frames 1", "click \"Room Menu/Launch\"", "frames 2");
        BallBehaviour ball = Object.FindObjectOfType<BallBehaviour>();
        // Putting the ball in GoalTeam1 scores for team 2 on the server, and the score goes out in
        // the state sent on view 7.
        ball.transform.position = Find("Arena/GoalTeam1").transform.position;
        Run("frames 4");
        Assert.Equal("01", Text("Main Camera/HUD/ScoreTeam2"));
        Assert.Contains(Runtime.Logs, l => l.StartsWith("net> state view 7 ") && l.EndsWith(" 0 1"));

        // The computer ships go for the ball; the one that takes it is told to the others.
        for (int i = 0; i < 600 && !ball.isTaken; i++) Run("frames 1");
        // The take is sent to the others through view 2, with the taker's view id.
        Sent("RPC TakeRPC(" + ball.takenBy.GetComponent<NetworkView>().viewID + ") to Others view 2");
    }

    [Fact]
    public void ClientTakesNothingAndScoresNothingByItself()
    {
        Client(0);
        Run("peer rpc 1 SetNetworkIndex 1", "peer rpc 1 LoadGame", "frames 2");
        BallBehaviour ball = Object.FindObjectOfType<BallBehaviour>();
        ShipFunctions mine = Ships()[0];
        // Neither touching the ball nor putting it in the goal changes anything on a client.
        mine.transform.position = ball.transform.position;
        Run("frames 2");
        Assert.False(ball.isTaken);
        ball.transform.position = Find("Arena/GoalTeam1").transform.position;
        Run("frames 2");
        Assert.Equal("00", Text("Main Camera/HUD/ScoreTeam2"));

        // Only the server's TakeRPC on view 2 gives the client's ship the ball.
        Run("peer rpc 2 TakeRPC " + mine.GetComponent<NetworkView>().viewID, "frames 1");
        Assert.Same(mine, ball.takenBy);
        Assert.True(mine.haveBall);
    }
}

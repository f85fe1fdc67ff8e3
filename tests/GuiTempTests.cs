/*
 * Checks the OnGUI online menu by sending start-program commands and reading two records:
 * GUI.lastFrame, the controls drawn on the last frame with their kind, text, name, index, enabled
 * state and colours, and Runtime.Logs, where network calls show up with a "net> " prefix. "gui"
 * presses a control by text or #index, "guiset" types into a named or indexed field, "room" adds a
 * listed room, and "peer" acts as a connected remote. Open and CreateRoom bring the menu to the
 * page each test starts from.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The OnGUI online menu (GuiTemp), opened with O in guiTemp, driven through the start program's commands.</summary>
public class GuiTempTests : GameTest
{
    void Open()
    {
        Load("guiTemp");
        Run("key O", "frames 1");
    }

    /// <summary>
    /// Lists the texts of every control of one kind, in drawing order.
    /// </summary>
    static List<string> Texts(string kind) { return GUI.lastFrame.Where(c => c.kind == kind).Select(c => c.text).ToList(); }
    /// <summary>
    /// Returns the first control with exactly this text, or null when none was drawn.
    /// </summary>
    static GUIRecord.Control Drawn(string text) { return GUI.lastFrame.FirstOrDefault(c => c.text == text); }
    /// <summary>
    /// Builds a "#n" reference to the first control of the kind, for gui and guiset commands.
    /// </summary>
    static string Index(string kind) { return "#" + GUI.lastFrame.First(c => c.kind == kind).index; }
    static bool Sent(string line) { return Runtime.Logs.Contains("net> " + line); }
    /// <summary>
    /// One texture is drawn per player row, so the count of textures is the number of rows.
    /// </summary>
    static int Rows() { return Texts("texture").Count; }

    static string Ip(int player) { return new NetworkPlayer(player).ipAddress; }

    void CreateRoom(string max = "10", bool join = true)
    {
        Open();
        Run("gui \"Create Room\"", "frames 1", "guiset RoomName \"My room\"", "guiset MaxPlayer " + max, "frames 1", "gui Launch", "frames 2");
        // "peer join" adds a second connection to the new room as a client.
        if (join) Run("peer join", "frames 2");
    }

    [Fact]
    public void OKeyOpensTheOnlinePageAndBackShowsTheMainMenu()
    {
        Load("guiTemp");
        Run("frames 2");
        // Nothing is drawn until O is pressed, and loading must not log any exception.
        Assert.Empty(GUI.lastFrame);
        Assert.DoesNotContain(Runtime.Logs, l => l.Contains("Exception"));
        Run("key O", "frames 1");
        Assert.False(Find("Main Menu").activeSelf);
        Assert.Equal(new[] { "Create Room", "Browse Rooms", "MatchMaking", "Back" }, Texts("button"));
        Run("gui Back", "frames 1");
        Assert.True(Find("Main Menu").activeSelf);
        Assert.Empty(GUI.lastFrame);
    }

    [Fact]
    public void PadStickMovesFocusAndAPressesTheFocusedButtonOnce()
    {
        Run("pad 0 connect");
        Open();
        Run("frames 3");
        // The main online page is up, not the create page, and the first button has focus.
        Assert.Null(Drawn("Create your game"));
        Assert.Equal("CreateRoom", GUI.GetNameOfFocusedControl());
        // The stick is pushed for one frame and then centred, so focus moves exactly one step.
        Run("pad 0 stick left 1 0", "frames 1", "pad 0 stick left 0 0", "frames 3");
        Assert.Equal("BrowseRooms", GUI.GetNameOfFocusedControl());
        // A stays down for three frames but counts as one press, so the host list is requested
        // only once.
        Run("pad 0 a down", "frames 3");
        Assert.NotNull(Drawn("Current Rooms"));
        Assert.Single(Runtime.Logs, l => l == "net> MasterServer.RequestHostList G.O.D.S_Beta");
    }

    [Fact]
    public void CreateRoomLaunchesTheServerWithPasswordAndMaximum()
    {
        Open();
        Run("gui \"Create Room\"", "frames 1");
        Assert.NotNull(Drawn("Create your game"));
        Run("guiset RoomName \"My room\"", "guiset Password secret", "guiset MaxPlayer 4", "frames 1");
        // The password is shown as one asterisk per character: six for "secret".
        Assert.Equal("******", GUI.lastFrame.First(c => c.name == "Password").text);
        Assert.Equal("4", Texts("label").Last());
        Run("gui Launch", "frames 2");
        Assert.True(Network.isServer);
        Assert.Equal("secret", Network.incomingPassword);
        // The host is registered under the room name and the maximum, each quoted.
        Assert.True(Sent("MasterServer.RegisterHost G.O.D.S_Beta \"My room\" \"4\""));
        Assert.Equal(new[] { "", "Switch Team", "Control : Pad1", "Send", "Launch Game", "Destroy room" }, Texts("button"));
        // Pressing O again while hosting opens the room page, not the main page.
        Run("key O", "frames 1");
        Assert.Equal("Online Room", Texts("label")[0]);
    }

    [Fact]
    public void LaunchNeedsANameOverThreeAndAnEmptyOrLongPasswordAndCancelCloses()
    {
        Open();
        Run("gui \"Create Room\"", "frames 1");
        // Each case is a room name, a password and whether Launch is enabled. The name must be
        // longer than three characters, and the password empty or longer than three.
        foreach (var (name, pass, ok) in new[] { ("abc", "", false), ("abcd", "abc", false), ("abcd", "", true), ("abcd", "abcd", true) })
        {
            Run("guiset RoomName " + name, "guiset Password \"" + pass + "\"", "frames 1");
            Assert.Equal(ok, Drawn("Launch").enabled);
        }
        Run("gui Cancel", "frames 1");
        Assert.Null(Drawn("Create your game"));
        // Cancel closes the page without starting a server.
        Assert.False(Network.isServer);
    }

    [Fact]
    public void PadStickStepsTheMaximumBetweenItsBounds()
    {
        Run("pad 0 connect");
        Open();
        Run("pad 0 a down", "frames 1", "pad 0 a up", "frames 1");
        Assert.Equal("Cancel", GUI.GetNameOfFocusedControl());
        // Four stick steps, each pushed for one frame then centred, move focus from Cancel to
        // MaxPlayer and step its value. It ends at 8.
        foreach (string x in new[] { "0 1", "1 0", "-1 0", "-1 0" })
            Run("pad 0 stick left " + x, "frames 1", "pad 0 stick left 0 0", "frames 1");
        Assert.Equal("MaxPlayer", GUI.GetNameOfFocusedControl());
        Assert.Equal("8", Texts("label").Last());
    }

    [Fact]
    public void BrowseRoomsListsRoomsRefreshesAndConnectsToAFreeOne()
    {
        // Room arguments are name, players, maximum, non-spectator maximum and an optional
        // password. So "Full 4 4 4" has no free seat and shows red.
        Run("room Alpha 3 10 6", "room Full 4 4 4");
        Open();
        Run("gui \"Browse Rooms\"", "frames 3");
        Assert.Equal(Color.green, Drawn("Alpha :\nMax non spectator players : 6\nPlayers : 3/10\nPassword : No").backgroundColor);
        Assert.Equal(Color.red, Drawn("Full :\nMax non spectator players : 4\nPlayers : 4/4\nPassword : No").backgroundColor);
        Assert.False(Network.isClient);
        // A room added later appears only after the next automatic refresh, within 305 frames.
        Run("room Late 1 10 5", "frames 305");
        Assert.Contains(Texts("button"), t => t.StartsWith("Late :"));
        // #3 is Alpha's entry. Joining it connects as a spectator.
        Run("gui #3", "frames 2");
        Assert.True(Sent("Connect \"Alpha\""));
        Assert.True(Network.isClient);
        Assert.Equal("Online Room (Spectator)", Texts("label")[0]);
        Assert.Contains("Quit room", Texts("button"));
    }

    [Fact]
    public void ProtectedRoomAsksThePasswordAndAWrongOneShowsTheErrorUntilOk()
    {
        Run("room Gamma 2 10 8 pass");
        Open();
        Run("gui \"Browse Rooms\"", "frames 3", "gui #3", "frames 1");
        Assert.NotNull(Drawn("Enter Password"));
        // A wrong password goes out with Return. The error stays up through Back and only goes
        // away with OK, which returns to the room list.
        Run("guiset " + Index("password") + " wrong", "frames 1", "key Return", "frames 3");
        Assert.NotNull(Drawn("The password is wrong."));
        Run("gui Back", "frames 1", "gui OK", "frames 1");
        Assert.Null(Drawn("Error"));
        Assert.NotNull(Drawn("Current Rooms"));
        Run("gui #3", "frames 1");
        Run("guiset " + Index("password") + " pass", "gui Enter", "frames 2");
        Assert.True(Network.isClient);
        Run("gui \"Quit room\"", "frames 2");
        Assert.True(Sent("Disconnect"));
        Assert.Equal("Create Room", Texts("button")[0]);
    }

    [Fact]
    public void BackFromBrowseRoomsStopsTheRefresh()
    {
        Open();
        // After Back, 330 frames pass with no second RequestHostList, so leaving the page stops
        // the refresh.
        Run("gui \"Browse Rooms\"", "frames 2", "gui Back", "frames 330");
        Assert.Single(Runtime.Logs, l => l == "net> MasterServer.RequestHostList G.O.D.S_Beta");
        Assert.Equal("Create Room", Texts("button")[0]);
    }

    [Fact]
    public void MatchMakingConnectsToTheOpenRoomWithMostPlayers()
    {
        Open();
        Run("gui MatchMaking", "frames 1");
        Assert.NotNull(Drawn("Searching for rooms..."));
        // The first search finds nothing until Cancel. After that, a search with no rooms shows
        // the failure text.
        Run("gui Cancel", "frames 1", "gui MatchMaking", "frames 3");
        Assert.NotNull(Drawn("No room found :'("));
        // Beta is full at 5 of 5 and Gamma has a password, so neither is open. Of Alpha with 3
        // players and Delta with 4, the room with the most players is Delta.
        Run("room Alpha 3 10 6", "room Beta 5 10 5", "room Gamma 4 10 8 pass", "room Delta 4 10 8", "gui Retry", "frames 3");
        Assert.True(Sent("Connect \"Delta\""));
        Assert.True(Network.isClient);
    }

    [Fact]
    public void HostRowStepsShipSwitchesTeamCyclesControlAndSendsThem()
    {
        CreateRoom();
        // The button with empty text steps the host's ship, and each change is sent to the others
        // as SetShip.
        Run("gui \"\"", "frames 1");
        Assert.True(Sent("RPC SetShip(0, 1) to Others view 2"));
        Run("gui \"\" 1", "frames 1", "gui \"\" 1", "frames 1");
        Assert.True(Sent("RPC SetShip(0, 7) to Others view 2"));
        Assert.Equal("ShipHornet", Texts("texture")[0]);
        // Switch Team sends SetTeam and turns the host's row blue. The control button cycles from
        // Pad1 to Pad2.
        Run("gui \"Switch Team\"", "frames 1", "gui \"Control : Pad1\"", "frames 1");
        Assert.True(Sent("RPC SetTeam(0, 1) to Others view 2"));
        Assert.Equal(Color.blue, Drawn("Me").color);
        Assert.NotNull(Drawn("Control : Pad2"));
        // Destroy room unregisters the host, stops the server and goes back to the main page.
        Run("gui \"Destroy room\"", "frames 2");
        Assert.True(Sent("MasterServer.UnregisterHost"));
        Assert.False(Network.isServer);
        Assert.Equal("Create Room", Texts("button")[0]);
    }

    [Fact]
    public void GameTimeIsSentWhenTheMouseIsReleased()
    {
        CreateRoom();
        Run("guiset " + Index("slider") + " 75", "frames 1");
        Assert.Equal("75", Texts("label")[1]);
        Assert.True(Sent("RPC SetGameTime(75) to Others view 2"));
        // No SetGameTime is sent during the next five frames, so the slider only sends its value
        // once.
        int sent = Runtime.Logs.Count(l => l.Contains("SetGameTime"));
        Run("frames 5");
        Assert.Equal(sent, Runtime.Logs.Count(l => l.Contains("SetGameTime")));
    }

    [Fact]
    public void ChatSendsWithSendOrReturnAndListsTheLastFifty()
    {
        CreateRoom();
        Run("guiset " + Index("textarea") + " hello", "gui Send", "frames 1");
        Assert.True(Sent("RPC BroadcastMessage(\"Player " + Ip(0) + "\", \"hello\") to All view 2"));
        Run("guiset " + Index("textarea") + " again", "frames 1", "key Return", "frames 1");
        Assert.EndsWith("] Player " + Ip(0) + " : again", Texts("label").Last());
        // Together with the host's two messages, 49 peer messages make 51 lines. Only the last
        // fifty are kept, so "hello" drops out and "again" comes first.
        for (int i = 1; i <= 49; i++) Run("peer rpc 2 BroadcastMessage P m" + i);
        Run("frames 1");
        List<string> chat = Texts("label").Where(t => t.StartsWith("[")).ToList();
        Assert.Equal(50, chat.Count);
        Assert.EndsWith(" : again", chat[0]);
        Assert.EndsWith("P : m49", chat[49]);
        // After a message is sent, the text area is empty again.
        Assert.Equal("", GUI.lastFrame.First(c => c.kind == "textarea").text);
    }

    [Fact]
    public void ClientRoomShowsTheServerValuesAndSendsChatToTheServer()
    {
        Run("room Alpha 3 10 6");
        Open();
        Run("gui \"Browse Rooms\"", "frames 3", "gui #3", "frames 2");
        // The server adds its own player, then sets that player's ship, team and game time, and
        // the client shows these values.
        Run("peer rpc 2 AddPlayer 0", "peer rpc 2 SetShip 0 4", "peer rpc 2 SetTeam 0 1", "peer rpc 2 SetGameTime 300", "frames 1");
        Assert.Equal(new[] { "ShipArrow", "ShipEagle" }, Texts("texture"));
        Assert.Equal(Color.blue, Drawn(Ip(0)).backgroundColor);
        Assert.NotNull(Drawn("Game time : 300"));
        Run("guiset " + Index("textarea") + " hey", "frames 1", "key Return", "frames 1");
        // A client sends chat to the server as NewMessage with its player number, not as a
        // broadcast.
        Assert.True(Sent("RPC NewMessage(3, \"hey\") to Server view 2"));
        Run("peer rpc 2 RemovePlayer 0", "frames 1");
        Assert.Equal(1, Rows());
        // A LoadGame call from the server loads game2 on the client.
        Run("peer rpc 2 LoadGame", "frames 1");
        Assert.Equal("game2", Application.loadedLevelName);
    }

    [Fact]
    public void LaunchGameMakesBalancedTeamsAndLoadsGame2Everywhere()
    {
        CreateRoom();
        // The host switches to team 1 first. Launch then gives the joined client its network index
        // and makes everyone load game2.
        Run("gui \"Switch Team\"", "frames 1", "gui \"Launch Game\"", "frames 2");
        Assert.True(Sent("RPC SetNetworkIndex(1) to player 1 view 2"));
        Assert.True(Sent("RPC LoadGame() to All view 2"));
        Assert.Equal("game2", Application.loadedLevelName);
        PlayerInfo[] players = Object.FindObjectOfType<MatchInfo>().players;
        Assert.True(players[0].isPlayer && players[0].teamId == 1);
        Assert.True(players[1].isDistant && players[1].networkPlayer == new NetworkPlayer(1));
        // The remaining slots are filled so that five of the players are on team 0.
        Assert.Equal(5, players.Count(p => p.teamId == 0));
    }

    [Fact]
    public void JoinersAreAnnouncedSpectateBeyondTheMaximumAndLeaversAreRemoved()
    {
        // The room's maximum is 2 and no one has joined yet when it opens.
        CreateRoom("2", false);
        Run("peer join", "frames 2");
        Assert.True(Sent("RPC AddPlayer(0) to player 1 view 2"));
        Assert.Equal(2, Rows());
        // The second joiner is told about the existing players, and they are told about it. The
        // room is full, so it spectates without a row.
        Run("peer join", "frames 2");
        Assert.True(Sent("RPC AddPlayer(2) to player 1 view 2"));
        Assert.True(Sent("RPC AddPlayer(1) to player 2 view 2"));
        Assert.Equal(2, Rows());
        // A player who leaves is removed for the others, and its row goes away.
        Run("peer leave 1", "frames 2");
        Assert.True(Sent("RPC RemovePlayer(1) to Others view 2"));
        Assert.Equal(1, Rows());
    }
}

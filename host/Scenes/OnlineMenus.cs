// The online menus of the `guiTemp` level: online play, create room, browse rooms, matchmaking and
// the room menu, with the room and online ship prefabs they instantiate.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds the online menus of the 3D-text interface. MenuScene.Build makes every menu root before
/// it calls Build, so each builder here can hand its component the other roots it switches to.
/// </summary>
public static class OnlineMenus
{
    public static void Build()
    {
        // Create Room, Browse Rooms and Matchmaking are built before the room menu, but they only
        // store a reference to the room menu's root, so this order is not required.
        BuildOnlinePlay();
        BuildCreateRoom();
        BuildBrowseRooms();
        BuildMatchmaking();
        BuildRoomMenu();
    }

    static void BuildOnlinePlay()
    {
        Transform t = MenuScene.onlinePlay.transform;
        MenuScene.Label("Title", t, new Vector3(-4f, 6f, 0f), "online", 1.5f);
        // Buttons step 1.5 units down from y 3. The fourth argument is the visible text and the
        // fifth is the _onClick name the button sends. The list order is the order the controls
        // take in _controls.
        var controls = new List<GUIControl>
        {
            MenuScene.Button("Create Room", t, new Vector3(-3f, 3f, 0f), "create room", "CreateRoom"),
            MenuScene.Button("Browse Rooms", t, new Vector3(-3f, 1.5f, 0f), "browse rooms", "BrowseRooms"),
            MenuScene.Button("Matchmaking", t, new Vector3(-3f, 0f, 0f), "matchmaking", "Matchmaking"),
            MenuScene.Button("Back", t, new Vector3(-3f, -1.5f, 0f), "back", "Back"),
        };
        MenuScene.onlinePlay.AddComponent<OnlinePlay>().Set("_controls", controls).Set("_createRoom", MenuScene.createRoom)
            .Set("_browseRooms", MenuScene.browseRooms).Set("_matchmaking", MenuScene.matchmaking).Set("_firstMenu", MenuScene.mainMenu);
    }

    static void BuildCreateRoom()
    {
        Transform t = MenuScene.createRoom.transform;
        MenuScene.Label("Title", t, new Vector3(-4f, 6f, 0f), "create room", 1.5f);
        // Labels sit at x -12. The fields sit 0.5 higher than their labels because a text field's
        // pivot is its top-left corner, so the field's body hangs down across the label's line.
        MenuScene.Label("NameLabel", t, new Vector3(-12f, 2f, 0f), "name", 0.8f);
        MenuScene.Label("PasswordLabel", t, new Vector3(-12f, 0f, 0f), "password", 0.8f);
        // Both fields use TextField's fixed 9 by 1 size and a limit of 9 characters. Only the
        // second is in password mode.
        var controls = new List<GUIControl>
        {
            MenuScene.TextField("Name", t, new Vector3(-3f, 2.5f, 0f), false),
            MenuScene.TextField("Password", t, new Vector3(-3f, 0.5f, 0f), true),
            MenuScene.Button("Launch", t, new Vector3(-2f, -2f, 0f), "launch", "Launch"),
            MenuScene.Button("Back", t, new Vector3(-2f, -3.5f, 0f), "back", "Back"),
        };
        MenuScene.createRoom.AddComponent<CreateRoom>().Set("_controls", controls).Set("_roomMenu", MenuScene.roomMenu)
            .Set("_onlinePlay", MenuScene.onlinePlay);
    }

    static void BuildBrowseRooms()
    {
        Transform t = MenuScene.browseRooms.transform;
        // An empty object under the menu's root, with no children of its own.
        Assets.Obj("Rooms", t);
        GUIButton back = MenuScene.Button("Back", t, new Vector3(-2f, -10f, 0f), "back", "Back");
        // The password prompt: shown in place of the room grid when a protected room is chosen.
        GameObject prompt = Assets.Obj("Password", t);
        MenuScene.Label("Label", prompt.transform, new Vector3(-12f, 2f, 0f), "password", 0.8f);
        GUITextField password = MenuScene.TextField("Field", prompt.transform, new Vector3(-3f, 2.5f, 0f), true);
        // Enter and Cancel are children of the menu's root rather than of the prompt, so hiding
        // the prompt does not hide them. Each must be shown and hidden on its own, as the next
        // lines do at start.
        GUIButton enter = MenuScene.Button("Enter", t, new Vector3(-2f, -0.5f, 0f), "enter", "Enter");
        // Cancel sends CancelTyping rather than Back.
        GUIButton cancel = MenuScene.Button("Cancel", t, new Vector3(-2f, -2f, 0f), "cancel", "CancelTyping");
        prompt.SetActive(false);
        enter.gameObject.SetActive(false);
        cancel.gameObject.SetActive(false);

        MenuScene.browseRooms.AddComponent<BrowseRooms>().Set("_roomGUIPrefab", RoomPrefab()).Set("_back", back)
            .Set("_password", password).Set("_passwordObject", prompt).Set("_enter", enter).Set("_cancel", cancel)
            .Set("_onlinePlay", MenuScene.onlinePlay).Set("_roomMenu", MenuScene.roomMenu);
    }

    /// <summary>One entry of the room grid (11 by 6 apart): its border and three texts, pivot at its centre.</summary>
    static GameObject RoomPrefab()
    {
        // Built with no parent. The collider and the border are both 10 by 5, which leaves a gap
        // of 1 unit between entries laid 11 by 6 apart.
        GameObject room = Assets.Obj("RoomGUI", null, null, typeof(BoxCollider));
        room.GetComponent<BoxCollider>().size = new Vector3(10f, 5f, 1f);
        // The border sits at z 0.01, farther from the camera at z -20 than the texts, so the texts
        // draw in front of it.
        MenuScene.Plane("Border", room.transform, new Vector3(0f, 0f, 0.01f), 1f).transform.localScale = new Vector3(10f, 5f, 1f);
        // The texts start at x -4.5, half a unit inside the left edge of the 10-wide border. Their
        // strings are placeholders.
        Assets.Text("GameName", room.transform, new Vector3(-4.5f, 1.5f, 0f), "room", Color.green, 0.8f);
        Assets.Text("Players", room.transform, new Vector3(-4.5f, 0f, 0f), "0 / 10", Color.green, 0.8f);
        Assets.Text("Password", room.transform, new Vector3(-4.5f, -1.5f, 0f), "pass : no", Color.green, 0.8f);
        room.AddComponent<RoomGUI>();
        return Assets.Prefab(room);
    }

    static void BuildMatchmaking()
    {
        Transform t = MenuScene.matchmaking.transform;
        MenuScene.Label("Title", t, new Vector3(-4f, 6f, 0f), "matchmaking", 1.5f);
        // Kept so it can be passed to MatchMaking as _text.
        my3DText status = MenuScene.Label("Status", t, new Vector3(-8f, 3f, 0f), "searching for room...", 0.8f);
        var controls = new List<GUIControl>
        {
            // Retry is enabled once a search finds no room.
            MenuScene.Button("Retry", t, new Vector3(-2f, 0f, 0f), "retry", "Refresh", false),
            MenuScene.Button("Back", t, new Vector3(-2f, -1.5f, 0f), "back", "Back"),
        };
        MenuScene.matchmaking.AddComponent<MatchMaking>().Set("_controls", controls).Set("_onlinePlay", MenuScene.onlinePlay)
            .Set("_roomMenu", MenuScene.roomMenu).Set("_text", status);
    }

    static void BuildRoomMenu()
    {
        Transform t = MenuScene.roomMenu.transform;
        // The own player's row, above the rows of the others (x -8.75, from y 3.75 down).
        GameObject me = Assets.Obj("Me", t, new Vector3(-8.75f, 5f, 0f));
        MenuScene.Plane("Ship", me.transform, Vector3.zero, 0.8f);
        Assets.Text("Text", me.transform, new Vector3(1f, 0f, 0f), "me", Color.white, 0.5f);

        // Selector shows values[0] as its first text, so each list needs at least one entry. Ship
        // and Control start with one placeholder value each; Team offers two.
        var controls = new List<GUIControl>
        {
            MenuScene.Selector("Ship", t, new Vector3(6f, 3f, 0f), new List<string> { "ship" }, "UpdateMeShip"),
            MenuScene.Selector("Team", t, new Vector3(6f, 1.5f, 0f), new List<string> { "team 1", "team 2" }, "UpdateMeTeam"),
            MenuScene.Selector("Control", t, new Vector3(6f, 0f, 0f), new List<string> { "keyboard" }, "UpdateControl"),
            MenuScene.Button("Launch", t, new Vector3(2f, -2f, 0f), "launch", "Launch"),
            MenuScene.Button("Back", t, new Vector3(2f, -3.5f, 0f), "back", "Back"),
        };

        // Laid out like the Me row, with a 0.8 ship plane and text 1 unit to its right. It is
        // turned into a prefab and passed to RoomMenu as _onlineShipGUI.
        GameObject shipGUI = Assets.Obj("OnlineShipGUI");
        MenuScene.Plane("Ship", shipGUI.transform, Vector3.zero, 0.8f);
        Assets.Text("Text", shipGUI.transform, new Vector3(1f, 0f, 0f), "login", Color.white, 0.5f);

        MenuScene.roomMenu.AddComponent<RoomMenu>().Set("_controls", controls).Set("_me", me)
            .Set("_onlinePlay", MenuScene.onlinePlay).Set("_firstMenu", MenuScene.mainMenu).Set("_onlineShipGUI", Assets.Prefab(shipGUI));
    }
}

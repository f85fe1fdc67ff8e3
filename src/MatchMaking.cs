/*
 * Online matchmaking screen: on enable it asks OnlineManager for the host list, and when
 * master-server results arrive it either joins the host OnlineManager picks or shows that no room
 * was found and re-enables the first control. Gamepad 0 or the VerticalGUI axis moves focus
 * through its controls. A successful connection switches to the room menu; B or Escape returns to
 * the online menu.
 */
using UnityEngine;
using System.Collections.Generic;

public class MatchMaking : MonoBehaviour {
	[SerializeField] private List<GUIControl> _controls = new List<GUIControl>();
	[SerializeField] private GameObject _onlinePlay;
	[SerializeField] private GameObject _roomMenu;
	[SerializeField] private my3DText _text;
	private OnlineManager _onlineManager;
	private bool _firstFrame = true;

	void Awake(){
		_onlineManager = FindObjectOfType<OnlineManager>();
	}
	void OnEnable () {
		_controls[0].Focus(false);
		_onlineManager.RefreshHostList();
		// Added on enable and removed on disable, so only the visible screen reacts to a
		// connection.
		_onlineManager.connectedToServerCallback += ConnectedToServer;
	}

	void OnDisable(){
		_onlineManager.connectedToServerCallback -= ConnectedToServer;
	}
	// Use this for initialization
	void Start () {
		UnityEngine.Cursor.visible = true;
		foreach(GUIControl gc in _controls){
			gc.parent = this.gameObject;
		}
	}
	
	// Update is called once per frame
	void Update () {
		XInputDotNetPure.GamePadState state = GamePadManager.self.GetState(0);
		
		if(state.thumbSticks.left.y.state == XInputDotNetPure.ButtonState.Pushed
		   || state.dPad.up == XInputDotNetPure.ButtonState.Pushed
		   || state.dPad.down == XInputDotNetPure.ButtonState.Pushed
		   || Input.GetButtonDown("VerticalGUI")){

			int index = GetFocused();
			if(index != -1){
				// Up steps backward and down forward, skipping disabled controls, with wraparound:
				// with 3 controls, up from 0 goes to 2.
				if(state.thumbSticks.left.y.value > 0 || state.dPad.up == XInputDotNetPure.ButtonState.Pushed || Input.GetAxisRaw("VerticalGUI") > 0){
					index = (index-1+_controls.Count)%_controls.Count;
					for(; _controls[index].isGUIEnabled == false; index = (index-1+_controls.Count)%_controls.Count);
				}
				else{
					index = (index+1)%_controls.Count;
					for(; _controls[index].isGUIEnabled == false; index = (index+1)%_controls.Count);
				}
				_controls[index].Focus(false);
			}
			else{
				// When no control of this list has focus, the first one takes it.
				_controls[0].Focus(false);
			}
		}

		if(state.buttons.b == XInputDotNetPure.ButtonState.Pushed || Input.GetKeyDown(KeyCode.Escape)){
			Back();
		}
		
	}

	private void OnMasterServerEvent(MasterServerEvent msEvent){
		// Only reacts while this screen is active.
		if(this.gameObject.activeSelf){
			HostData hd = _onlineManager.DecideMatchMaking();
			if(hd == null){
				_controls[0].Enable();
				if(GetFocused() == -1){
					_controls[0].Focus(false);
				}
				_text.Text = "no room found...";
			}
			else{
				_onlineManager.ConnectToRoom(hd, string.Empty);
			}
		}
	}
	
	/// <summary>
	/// Finds the focused control among all GUIControls and returns its index in this list, or -1
	/// when none is focused or it belongs elsewhere.
	/// </summary>
	private int GetFocused(){
		return _controls.IndexOf(GUIControl.controls.Find (x => x.isFocused == true));
	}
	private void Refresh(){
		_text.Text = "searching for room...";
		// The first control stays disabled until a search that finds no room enables it again.
		_controls[0].Disable();
		_onlineManager.RefreshHostList();
	}

	private void ConnectedToServer(){
		this.gameObject.SetActive(false);
		_roomMenu.SetActive(true);
	}

	private void Back(){
		this.gameObject.SetActive(false);
		_onlinePlay.SetActive(true);
	}
}

/*
 * Submenu that gives its back control focus on enable and, on gamepad 0's B button or the Escape
 * key, hides itself and reactivates the first menu.
 */
using UnityEngine;

public class Inputs : MonoBehaviour {
	[SerializeField] private GUIControl _back;
	[SerializeField] private GameObject _firstMenu;
	
	void OnEnable () {
		_back.Focus (false);
	}

	void Start () {
		_back.parent = this.gameObject;
	}

	void Update () {
		XInputDotNetPure.GamePadState state = GamePadManager.self.GetState(0);

		if(state.buttons.b == XInputDotNetPure.ButtonState.Pushed || Input.GetKeyDown(KeyCode.Escape)){
			Back();
		}
	}

	private void Back(){
		this.gameObject.SetActive(false);
		_firstMenu.SetActive(true);
	}
}

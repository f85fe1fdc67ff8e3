/*
 * Main menu. Up and down move focus through the controls with wraparound, skipping disabled ones.
 * Each control gets this object as its parent, so button clicks call Local, Online, Options or
 * Inputs by name. Each of those hides this menu and shows its target. B or Escape quits the
 * application.
 */
using UnityEngine;
using System.Collections.Generic;
using XInputDotNetPure;

public class FirstMenu : MonoBehaviour
{
	[SerializeField]
	private List<GUIControl> _controls = new List<GUIControl>();
	private bool _firstFrame = true;
	[SerializeField] private GameObject _localPlay;
	[SerializeField] private GameObject _onlinePlay;
	[SerializeField] private GameObject _options;
	[SerializeField] private GameObject _inputs;

	private void OnEnable()
	{
		// Every time the menu opens, focus goes to the first control.
		_controls[0].Focus();
	}
	private void Start()
	{
		UnityEngine.Cursor.visible = true;
		// Prepare cursor
		foreach (GUIControl control in _controls)
			control.parent = gameObject;
	}
	private void Update()
	{
		// Select previous control
		GamePadState state = GamePadManager.self.GetState(0);
		if (state.thumbSticks.left.y.state == ButtonState.Pushed || state.dPad.up == ButtonState.Pushed || state.dPad.down == ButtonState.Pushed || Input.GetButtonDown("VerticalGUI"))
		{
			// With no focused control in this menu, any vertical input focuses the first one
			// instead.
			int pos = GetFocused();
			if (pos != -1)
			{
				// Up
				if (state.thumbSticks.left.y.value > 0f || state.dPad.up == ButtonState.Pushed || Input.GetAxisRaw("VerticalGUI") > 0f)
				{
					// Up wraps: with 5 controls, up from 0 gives 4, or 3 if 4 is disabled.
					pos = (pos - 1 + _controls.Count) % _controls.Count;
					while (!_controls[pos].isGUIEnabled)
						pos = (pos - 1 + _controls.Count) % _controls.Count;
				}
				// Down
				else
				{
					pos = (pos + 1) % _controls.Count;
					while (!_controls[pos].isGUIEnabled)
						pos = (pos + 1) % _controls.Count;
				}
				_controls[pos].Focus();
			}
			else
				_controls[0].Focus();
		}
		if (state.buttons.b == ButtonState.Pushed || Input.GetKeyDown(KeyCode.Escape))
			Quit();
	}
	private int GetFocused()
	{
		// The focused control is looked up in the global list, so a control outside this menu
		// gives -1.
		return _controls.IndexOf(GUIControl.controls.Find(x => x.isFocused));
	}
	private void Local()
	{
		gameObject.SetActive(false);
		_localPlay.SetActive(true);
	}
	private void Online()
	{
		gameObject.SetActive(false);
		_onlinePlay.SetActive(true);
	}
	private void Options()
	{
		gameObject.SetActive(false);
		_options.SetActive(true);
	}
	private void Inputs()
	{
		gameObject.SetActive(false);
		_inputs.SetActive(true);
	}
	private void Quit()
	{
		// Application.Quit has no effect when running in the editor.
		Application.Quit();
	}
}

/*
 * An options panel that fills left/right selectors with graphics choices and applies them on exit.
 * OnEnable starts SetValues, which waits one frame, fills the selector lists from GraphicManager
 * enums and Screen.resolutions, and selects the values stored in the last graphicConfig entry.
 * Picking a preset copies its settings into the other selectors, and changing any single setting
 * switches the preset selector to "custom". Back turns the selectors into a GameSave, saves it,
 * applies vsync and anti-aliasing, and changes resolution only when the resolution or fullscreen
 * choice differs from the screen.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using XInputDotNetPure;

public class Options : MonoBehaviour {

	[SerializeField]
	List<GUIControl> _controls;

	[SerializeField]
	GameObject _firstMenu;

	[SerializeField]
	GUILeftRightSelector _graphicQuality;

	[SerializeField]
	GUILeftRightSelector _antiAliasing;

	[SerializeField]
	GUILeftRightSelector _vSync;
	
	[SerializeField]
	GUILeftRightSelector _gridQuality;

	[SerializeField]
	GUILeftRightSelector _resolution;

	[SerializeField]
	GUILeftRightSelector _fullscreen;

	/// <summary>
	/// Focus index is tracked here rather than read back with GetFocused, and Update does not skip
	/// disabled controls.
	/// </summary>
	int _focused;

	GameSaveInterface.GameSave _currentQuality;

	GameSaveInterface _gameSave;

	void Awake () {
		
	}

	void OnEnable () {
		_controls [0].Focus (false);
		_focused = 0;
		StartCoroutine (SetValues ());
	}

	void Start()
	{
		foreach (GUIControl ctrl in _controls)
		{
			ctrl.parent = gameObject;
		}
		_gameSave = GetComponent<GameSaveInterface> ();
	}

	// Update is called once per frame
	void Update () {
		GamePadState state = GamePadManager.self.GetState(0);
		if(state.thumbSticks.left.y.state == ButtonState.Pushed ||
		   state.dPad.up == ButtonState.Pushed ||
		   state.dPad.down == ButtonState.Pushed ||
		   Input.GetButtonDown ("VerticalGUI"))
		{
			if(state.thumbSticks.left.y.value > 0.0f ||
			   state.dPad.up == ButtonState.Pushed ||
			   Input.GetAxisRaw ("VerticalGUI") > 0.0f)
			{
				// Wraps upward: from 0 with six controls, (0 - 1 + 6) % 6 = 5.
				_focused = (_focused - 1 + _controls.Count) % _controls.Count;
			}
			else
			{
				_focused = (_focused + 1) % _controls.Count;
			}
			_controls[_focused].Focus(false);
		}
		if(state.buttons.b == ButtonState.Pushed ||
		   Input.GetKeyDown (KeyCode.Escape))
		{
			Back();
		}
	}
	
	IEnumerator SetValues()
	{
		// On the first enable Start runs after OnEnable, so waiting a frame ensures _gameSave has
		// been assigned before it is read below.
		yield return null;
		
		// tmp values list
		_graphicQuality.values = new List<string> ()
			{"low", "medium", "high", "ultra", "custom"};
		
		// enum to import values
		System.Array arr;
		
		// anti aliasing to be imported
		arr = System.Enum.GetValues (typeof(GraphicManager.Antialiasing));
		List<string> antiAliasingValues = new List<string>();
		foreach(GraphicManager.Antialiasing val in arr)
		{
			// Names are lowercased so they match the ToString().ToLower() strings later assigned
			// to selectedValue.
			antiAliasingValues.Add(val.ToString().ToLower());
		}
		_antiAliasing.values = antiAliasingValues;
		// vsync to be imported
		arr = System.Enum.GetValues (typeof(GraphicManager.VSync));
		List<string> vSyncValues = new List<string> ();
		foreach(GraphicManager.VSync val in arr)
		{
			vSyncValues.Add(val.ToString().ToLower());
		}
		_vSync.values = vSyncValues;
		
		// grid power to be imported
		arr = System.Enum.GetValues (typeof(GraphicManager.GridResolution));
		List<string> gridValues = new List<string> ();
		foreach(GraphicManager.GridResolution val in arr)
		{
			gridValues.Add(val.ToString().ToLower());
		}
		_gridQuality.values = gridValues;
		
		// resolution to be imported
		Resolution[] ress = Screen.resolutions;
		List<string> resValues = new List<string> ();
		foreach(Resolution res in ress)
		{
			// Builds "widthxheight", such as 1920x1080; the current-size string and the lookup in
			// Back use the same format.
			string resStr = "" + res.width + 'x' + res.height;
			resValues.Add(resStr);
		}
		_resolution.values = resValues;
		
		// get current quality
		_currentQuality = _gameSave.graphicConfig [_gameSave.graphicConfig.Length - 1];
		
		// values to selector setting
		_antiAliasing.selectedValue = _currentQuality.antiAliasing.ToString ().ToLower ();
		_vSync.selectedValue = _currentQuality.vsync.ToString ().ToLower ();
		_gridQuality.selectedValue = _currentQuality.grid.ToString ().ToLower ();
		// Convert.ToInt32 maps false to 0 and true to 1, so selector index 1 means fullscreen;
		// Back converts it back with ToBoolean.
		_fullscreen.selected = System.Convert.ToInt32 (Screen.fullScreen);
		_resolution.selectedValue = "" + Screen.width + 'x' + Screen.height;
		int i;
		// Compares the stored settings with each preset except the last, using GameSave's ==
		// operator.
		for(i = 0; i < _gameSave.graphicConfig.Length - 1; ++i)
		{
			if(_currentQuality == _gameSave.graphicConfig[i])
			{
				_graphicQuality.selectedValue = _gameSave.graphicConfig[i].quality;
				// Recording the preset name lets QualityChanged tell whether the current settings
				// are custom.
				_currentQuality.quality = _gameSave.graphicConfig[i].quality;
				break;
			}
		}
		// The loop only reaches Length - 1 when no break happened, so no preset matched and
		// "custom" is shown.
		if(i == _gameSave.graphicConfig.Length - 1)
		{
			_graphicQuality.selectedValue = "custom";
		}
	}

	int GetFocused()
	{
		return _controls.IndexOf (GUIControl.controls.Find (x => x.isFocused));
	}
	void SelectQuality(int quality)
	{
		// Copies the chosen preset's three settings into their selectors as lowercase enum names.
		GameSaveInterface.GameSave gs = _gameSave.graphicConfig [quality];
		_graphicQuality.selected = quality;
		_antiAliasing.selectedValue = gs.antiAliasing.ToString ().ToLower ();
		_vSync.selectedValue = gs.vsync.ToString ().ToLower ();
		_gridQuality.selectedValue = gs.grid.ToString ().ToLower ();
	}
	void QualityChanged()
	{
		GameSaveInterface.GameSave newQuality = _gameSave.graphicConfig [_graphicQuality.selected];
		// When both the new pick and the current settings are custom, the last graphicConfig entry
		// is loaded; otherwise the picked index is.
		if(newQuality.quality == "custom" &&
		   _currentQuality.quality == "custom")
		{
			SelectQuality(_gameSave.graphicConfig.Length - 1);
		}
		else
		{
			SelectQuality(_graphicQuality.selected);
		}
	}
	void AntiAliasingChanged()
	{
		// Editing any single setting leaves the named presets, so the preset selector is set to
		// "custom".
		if(_graphicQuality.selectedValue != "custom")
		{
			_graphicQuality.selectedValue = "custom";
		}
	}
	void VSyncChanged()
	{
		if(_graphicQuality.selectedValue != "custom")
		{
			_graphicQuality.selectedValue = "custom";
		}
	}
	void GridChanged()
	{
		if(_graphicQuality.selectedValue != "custom")
		{
			_graphicQuality.selectedValue = "custom";
		}
	}
	void ResolutionChanged()
	{
	}
	void FullscreenChanged()
	{

	}
	void Back()
	{
		// Selector indices are cast straight to the enums, which matches the order of values only
		// when each enum runs 0, 1, 2 and so on.
		GameSaveInterface.GameSave newQualitySetting = new GameSaveInterface.GameSave ("Custom",
		                                                                               (GraphicManager.VSync)_vSync.selected,
		                                                                               (GraphicManager.GridResolution)_gridQuality.selected,
		                                                                               (GraphicManager.Antialiasing)_antiAliasing.selected);
		// SetValues reads the last entry as the current settings, which is this slot only when
		// graphicConfig has five entries.
		_gameSave.graphicConfig [4] = newQualitySetting;
		_gameSave.SaveConfig ();
		QualitySettings.vSyncCount = (int)newQualitySetting.vsync;
		// QualitySettings takes the sample count (0, 2, 4 or 8), not the enum's index.
		QualitySettings.antiAliasing = newQualitySetting.antiAliasing == GraphicManager.Antialiasing.None ? 0 : 1 << (int)newQualitySetting.antiAliasing;
		// Resolution is reapplied only when the chosen size or fullscreen flag differs from the
		// current screen.
		if(_resolution.selectedValue != "" + Screen.width + 'x' + Screen.height ||
		   Screen.fullScreen != System.Convert.ToBoolean(_fullscreen.selected))
		{
			int i;
			for (i = 0; i < Screen.resolutions.Length; ++i)
			{
				if(("" + Screen.resolutions[i].width + 'x' + Screen.resolutions[i].height)
				   == _resolution.selectedValue)
				{
					break;
				}
			}
			// If no listed resolution matches, the loop ends at Length, and the desktop resolution
			// is kept while the fullscreen choice is still applied.
			if(i == Screen.resolutions.Length)
			{
				Screen.SetResolution(Screen.currentResolution.width,
				                     Screen.currentResolution.height,
				                     System.Convert.ToBoolean(_fullscreen.selected));
			}
			else
			{
				Screen.SetResolution(Screen.resolutions[i].width,
				                     Screen.resolutions[i].height,
				                     System.Convert.ToBoolean(_fullscreen.selected));
			}
		}
		gameObject.SetActive (false);
		_firstMenu.SetActive (true);
	}
}

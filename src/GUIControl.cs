/*
 * Base for menu controls. It keeps a static list of every live instance and makes focus exclusive:
 * Focus unfocuses every other focused control unless one of them keeps focus and the call is not
 * forced. A disabled control cannot be focused, unfocused or validated. Subclasses supply the five
 * visual and action hooks, which Awake calls once to match the initial flags.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class GUIControl : MonoBehaviour
{
    /// <summary>
    /// Shared by all menus: added in Awake, removed in OnDestroy, and searched by menus to find the
    /// focused control.
    /// </summary>
    private static List<GUIControl> _controls = new List<GUIControl>();
    [SerializeField]
	protected bool _isFocused = false;
	protected GUIControlType _type;
	[SerializeField]
	protected bool _isGUIEnabled = true;
	[SerializeField]
	protected bool _keyboardControl = true;
	[SerializeField]
	protected bool _gamepadControl = true;
	protected bool _keepFocus = false;
	protected GameObject _parent = null;
	// Shortcut
	public static List<GUIControl> controls
	{
		get { return _controls; }
	}
	public bool isFocused
	{
		get { return _isFocused; }
	}
	public GUIControlType type
	{
		get { return _type; }
	}
	public bool isGUIEnabled
	{
		get { return _isGUIEnabled; }
	}
	public bool keepFocus
	{
		get { return _keepFocus; }
	}
	public GameObject parent
	{
		get { return _parent; }
		set { _parent = value; }
	}

	/// <summary>
	/// Subclasses hide this with their own Awake and call it last, so their cached references exist
	/// before the hooks run.
	/// </summary>
	protected void Awake()
	{
		_controls.Add(this);

		if (_isGUIEnabled)
			OnGUIEnable();
		else
			OnGUIDisable();

		if (_isFocused)
			OnFocus();
		else
			OnUnFocus();
	}
	private void OnDestroy()
	{
		_controls.Remove(this);
	}

	//
	// Call the specific control validate function
	//
	public void Validate()
	{
		if (_isGUIEnabled && _isFocused)
			OnEnter();
	}

	//
	// Focus
	//
	public bool Focus(bool force = false)
	{
		if (_isGUIEnabled)
		{
			if (!_isFocused)
			{
				bool ctrlFocused = false;
				// The first control that keeps focus blocks this one unless force is set; a second
				// such control loses the flag and its focus.
				foreach (GUIControl ctrl in _controls.FindAll(x => x._isFocused))
				{
					if (ctrl._keepFocus && !force)
					{
						if (ctrlFocused)
						{
							ctrl._keepFocus = false;
							ctrl.UnFocus();
						}
						else
							ctrlFocused = true;
					}
					else
						ctrl.UnFocus();
				}
				if (!ctrlFocused)
				{
					_isFocused = true;
					OnFocus();
					return true;
				}
			}
			// True even when already focused or blocked; false only for a disabled control.
			return true;
		}
		return false;
	}
	//
	// UnFocus
	//
	public bool UnFocus()
	{
		if (_isGUIEnabled)
		{
			if (_isFocused)
				OnUnFocus();
			_isFocused = false;
			return true;
		}
		return false;
	}
	//
	// Enable
	//
	public void Enable()
	{
		if (!_isGUIEnabled)
		{
			_isGUIEnabled = true;
			OnGUIEnable();
		}
	}
	//
	// Disable
	//
	public void Disable()
	{
		if (_isGUIEnabled)
		{
			// Focus is cleared before the control is disabled, so a disabled control is never left
			// focused.
			if (_isFocused)
			{
				_isFocused = false;
				OnUnFocus();
			}
			_isGUIEnabled = false;
			OnGUIDisable();
		}
	}

	//
	// Internals functions
	//
	protected abstract void OnFocus();
	protected abstract void OnUnFocus();
	protected abstract void OnEnter();
	protected abstract void OnGUIEnable();
	protected abstract void OnGUIDisable();
}

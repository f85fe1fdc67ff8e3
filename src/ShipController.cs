/*
 * Each frame, reads input for the ship from keyboard and mouse or from the XInput pad chosen by
 * _controlType. It turns that input into ShipFunctions calls: move, rotate, shoot, charge and
 * release a ball, and use a bonus. It does this only for the locally owned ship, or when no
 * network session runs. Pad input comes from GamePadManager's edge states, where Pushed and value
 * 3 mark the press and release frames. It also drives pad vibration with a hold time and takes
 * screenshots. For a screenshot, the main camera renders into a texture, which is encoded to PNG
 * and written under My Documents on a thread-pool thread.
 */
using System;
using System.IO;
using System.Threading;
using UnityEngine;
using XInputDotNetPure;

public class ShipController : MonoBehaviour {

    /// <summary>
    /// Starts pointing up, so releasing the ball before any right-stick aim throws along (0, 1).
    /// </summary>
    private Vector2 _lastDirection = Vector2.up;
    private Vector3 _screenCenter = new Vector3(Screen.width / 2f, Screen.height / 2f);

	[SerializeField]
	private GameObject _mobileJoystickPrefab;

    private ShipFunctions _shipFunctions;
    private bool _hasStartedCharging = false;
    /// <summary>
    /// Any value other than Keyboard is cast to the pad index, so it must fall in 0 to 3.
    /// </summary>
    private PlayerControl _controlType;
    private float _timeBeforeNextVibration = 0;
    private float _lastVibrationPower = 0;
	private float _screenshotTimer = 0;
    private NetworkView _networkView;

    public PlayerControl controlType { get { return _controlType; } set { _controlType = value; } }
	public GameObject mobileJoystickPrefab { set { _mobileJoystickPrefab = value; } }
    public ShipFunctions functions { get { return _shipFunctions; } }
    /// <summary>
    /// Built from the current time on each call, to the second, in 12-hour form with AM/PM.
    /// </summary>
    private string ScreenshotFileName { get { return string.Format("{0}{1}G.O.D.S{1}GODS-{2:yyyy-MM-dd_hh-mm-ss-tt}.png", Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), Path.DirectorySeparatorChar, DateTime.Now); } }

	void Awake() {
        _networkView = GetComponent<NetworkView>();
        _shipFunctions = GetComponent<ShipFunctions>();
	}

	void Start ()
	{
	}

	void Update () {
        // Counts down only while non-negative, so it stops just below zero.
        if (_timeBeforeNextVibration >= 0)
            _timeBeforeNextVibration -= Time.deltaTime;
        if (_networkView.viewID.isMine || (!Network.isClient && !Network.isServer))
        {
            if (_controlType == PlayerControl.Keyboard)
            {
                KeyboardControl();
            }
            else
            {
                GamepadControl();
            }
        }
        // Both screenshot paths require this to exceed 1, so at most one screenshot is taken per
        // second.
        _screenshotTimer += Time.deltaTime;
	}

    private void KeyboardControl() {
        if (Input.GetKeyDown(KeyCode.Space) && _screenshotTimer > 1)
        {
            _screenshotTimer = 0;
            Debug.Log(ScreenshotFileName);
            Screenshot();
        }
            if (Input.GetAxisRaw("HorizontalGUI") != 0 || Input.GetAxisRaw("VerticalGUI") != 0)
        {
            // Normalising keeps diagonals at the same speed; raw (1, 1) becomes about (0.707,
            // 0.707).
            _shipFunctions.Move((new Vector2(Input.GetAxisRaw("HorizontalGUI"), Input.GetAxisRaw("VerticalGUI"))).normalized);
        }

        // With a ball, holding Fire1 charges while aiming at the cursor; without a ball, Shot is
        // called every frame the button is held.
        if (Input.GetButton("Fire1"))
        {
            if (_shipFunctions.haveBall)
            {
                _shipFunctions.Charge();
                _shipFunctions.Rotate(Cursor.self.position);
            }
            else
                _shipFunctions.Shot(Cursor.self.position);
        }
        else
        {
            _shipFunctions.Rotate(Cursor.self.position);
        }
        // The ball is released on the frame Fire1 comes up, toward the cursor.
        if (_shipFunctions.haveBall && Input.GetButtonUp("Fire1"))
            _shipFunctions.ReleaseBall(Cursor.self.position);

        if (Input.GetButtonDown("Fire2"))
            _shipFunctions.UseBonus();
    }

    public void Vibrate(float vibration, float time = 0) {
        // A new vibration is taken when the hold time has run out or it is at least as strong as
        // the last one. Example: after Vibrate(0.5, 1), Vibrate(0.2) is ignored for one second,
        // but Vibrate(0.6) takes over at once.
        if (_timeBeforeNextVibration <= 0 || vibration >= _lastVibrationPower)
        {
            GamePad.SetVibration((PlayerIndex)_controlType, vibration, vibration);
            _timeBeforeNextVibration = time;
            _lastVibrationPower = vibration;
        }
    }

    private void GamepadControl() {
        GamePadState gps = GamePadManager.self.GetState((int)_controlType);
		// Pushed holds for one frame only, so clicking a stick triggers a single screenshot
		// attempt.
		if (gps.buttons.leftStick == ButtonState.Pushed || gps.buttons.rightStick == ButtonState.Pushed)
		{
            if (_screenshotTimer > 1)
            {
                _screenshotTimer = 0;
                Debug.Log(ScreenshotFileName);
                Screenshot();
            }
		}


        float vib = 0;
        float length;
        Vector2 direction = new Vector2(gps.thumbSticks.left.x.value, gps.thumbSticks.left.y.value);
        // A zero vector is left as is, avoiding a divide by zero; the length still goes to Move,
        // so a partial tilt is passed on.
        if ((length = direction.magnitude) != 0)
            direction /= length;
        _shipFunctions.Move(direction, length);


        // Only Pressed counts, which GamePadManager reports from the second frame an axis is held;
        // the first frame reads Pushed.
        if (gps.thumbSticks.right.x.state == ButtonState.Pressed || gps.thumbSticks.right.y.state == ButtonState.Pressed)
        {
            // Stored unnormalised and kept after the stick is let go, so ReleaseBall throws toward
            // the last aim.
            _lastDirection = new Vector2(gps.thumbSticks.right.x.value, gps.thumbSticks.right.y.value);
            if (_shipFunctions.haveBall)
                _shipFunctions.Rotate(_lastDirection);
            else if (_shipFunctions.Shot(_lastDirection))
                vib = 0.2f;
        }

        if (_shipFunctions.haveBall && gps.triggers.right.state == ButtonState.Pressed)
        {
            _shipFunctions.Charge();
            vib = _shipFunctions.charge;
        }

        // Value 3 is GamePadManager's release edge, so the ball is released once, on the frame the
        // trigger is let go.
        if (_shipFunctions.haveBall && gps.triggers.right.state == (ButtonState)3)
            _shipFunctions.ReleaseBall(_lastDirection);

        if (gps.triggers.left.state == ButtonState.Pushed)
            _shipFunctions.UseBonus();

        // Called every frame with no hold time, so vibration drops to 0 once no shot or charge
        // asks for it and no earlier hold is running.
        Vibrate(vib, 0);
    }

	private void Screenshot()
	{
        RenderTexture rt = new RenderTexture(Screen.width, Screen.height, 24);
        // The order matters: the camera renders into rt, rt becomes active so ReadPixels reads
        // from it, and then both are restored before rt is destroyed.
        Camera.main.targetTexture = rt;
        Texture2D screenShot = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
        Camera.main.Render();
        RenderTexture.active = rt;
        screenShot.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
        Camera.main.targetTexture = null;
        RenderTexture.active = null;
        Destroy(rt);
        // Encoding stays on the main thread with the Unity objects; only the byte array goes to
        // the worker.
        byte[] bytes = screenShot.EncodeToPNG();
        Destroy(screenShot);
        ThreadPool.QueueUserWorkItem(WriteScreenshot, bytes);
	}

    private void WriteScreenshot(object threadContext) {
        // Creates the screenshot folder under My Documents when it is missing, so the write below
        // has a target.
        string path = string.Format("{0}{1}G.O.D.S", Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), Path.DirectorySeparatorChar);
        if (!Directory.Exists(path))
            Directory.CreateDirectory(path);
        File.WriteAllBytes(ScreenshotFileName, (byte[])threadContext);
    }

}

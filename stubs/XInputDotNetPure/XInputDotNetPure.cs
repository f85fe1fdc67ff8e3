// Stand-in for the XInputDotNetPure gamepad library: four virtual pads set by the start program's commands.
using System;

namespace XInputDotNetPure
{
    public enum PlayerIndex { One, Two, Three, Four }

    public enum ButtonState { Released = 0, Pressed = 1, Pushed = 2 }

    public struct GamePadButtons
    {
        public ButtonState a, b, x, y, start, back, leftShoulder, rightShoulder, leftStick, rightStick;
    }

    public struct GamePadDPad
    {
        public ButtonState up, down, left, right;
    }

    /// <summary>An analog axis read as a button too: Pressed past half its travel.</summary>
    public struct GamePadAxis
    {
        public ButtonState state;
        public float value;
    }

    public struct GamePadStick
    {
        public GamePadAxis x, y;
    }

    public struct GamePadThumbSticks
    {
        public GamePadStick left, right;
    }

    public struct GamePadTriggers
    {
        public GamePadAxis left, right;
    }

    public struct GamePadState
    {
        public bool isConnected;
        public GamePadButtons buttons;
        public GamePadDPad dPad;
        public GamePadThumbSticks thumbSticks;
        public GamePadTriggers triggers;
    }

    public static class GamePad
    {
        static readonly GamePadState[] pads = new GamePadState[4];
        static readonly float[,] vibration = new float[4, 2];

        public static GamePadState GetState(PlayerIndex playerIndex)
        {
            int i = (int)playerIndex;
            // State comes only from what Connect, SetButton, SetStick and SetTrigger stored, never
            // from hardware as in the real library; a pad that is not connected gives an
            // all-default state.
            return i >= 0 && i < 4 && pads[i].isConnected ? pads[i] : new GamePadState();
        }

        /// <summary>
        /// The motor speeds are only stored for GetVibration to read back; no device vibrates,
        /// unlike the real library.
        /// </summary>
        public static void SetVibration(PlayerIndex playerIndex, float leftMotor, float rightMotor)
        {
            int i = (int)playerIndex;
            if (i < 0 || i >= 4) return;
            vibration[i, 0] = leftMotor;
            vibration[i, 1] = rightMotor;
        }

        // ---- control by the start program and tests ----
        public static void Connect(int index, bool connected) { pads[index].isConnected = connected; }

        public static void SetButton(int index, string button, bool down)
        {
            ButtonState s = down ? ButtonState.Pressed : ButtonState.Released;
            switch (button.ToLowerInvariant())
            {
                case "a": pads[index].buttons.a = s; break;
                case "b": pads[index].buttons.b = s; break;
                case "x": pads[index].buttons.x = s; break;
                case "y": pads[index].buttons.y = s; break;
                case "start": pads[index].buttons.start = s; break;
                case "back": pads[index].buttons.back = s; break;
                case "leftshoulder": pads[index].buttons.leftShoulder = s; break;
                case "rightshoulder": pads[index].buttons.rightShoulder = s; break;
                case "leftstick": pads[index].buttons.leftStick = s; break;
                case "rightstick": pads[index].buttons.rightStick = s; break;
                case "up": pads[index].dPad.up = s; break;
                case "down": pads[index].dPad.down = s; break;
                case "left": pads[index].dPad.left = s; break;
                case "right": pads[index].dPad.right = s; break;
                default: throw new ArgumentException("No gamepad button " + button);
            }
        }

        public static void SetStick(int index, bool left, float x, float y)
        {
            var stick = new GamePadStick { x = AxisOf(x), y = AxisOf(y) };
            if (left) pads[index].thumbSticks.left = stick;
            else pads[index].thumbSticks.right = stick;
        }

        public static void SetTrigger(int index, bool left, float value)
        {
            if (left) pads[index].triggers.left = AxisOf(value);
            else pads[index].triggers.right = AxisOf(value);
        }

        static GamePadAxis AxisOf(float v)
        {
            return new GamePadAxis { value = v, state = Math.Abs(v) > 0.5f ? ButtonState.Pressed : ButtonState.Released };
        }

        public static (float left, float right) GetVibration(int index) { return (vibration[index, 0], vibration[index, 1]); }

        /// <summary>Every pad unplugged and released, vibration off.</summary>
        public static void Reset()
        {
            Array.Clear(pads, 0, pads.Length);
            Array.Clear(vibration, 0, vibration.Length);
        }
    }
}

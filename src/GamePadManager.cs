/*
 * Polls four XInput pads every LateUpdate and raises connect and disconnect events when a pad's
 * connection changes. For each connected pad it stores a state whose button, trigger and stick
 * states are rewritten into edge values. Other scripts read those stored states through the static
 * self and GetState, so input code sees the states processed in the previous LateUpdate. Only one
 * instance is kept, and it survives scene loads; any later copy destroys its own object in Awake.
 */
using UnityEngine;
using XInputDotNetPure;

public class GamePadManager : MonoBehaviour {

    public delegate void GamePadCallback(int index);

    /// <summary>
    /// Set by the first instance to wake, and read by other scripts as the single shared manager.
    /// </summary>
    public static GamePadManager self = null;

    public event GamePadCallback onGamePadConnected;
    public event GamePadCallback onGamePadDisconnected;

    /// <summary>
    /// Indexed by pad number 0 to 3, which is cast straight to PlayerIndex.
    /// </summary>
    private GamePadState[] _prevStates = new GamePadState[4];

	void Awake () {
        if (self != null)
        {
            Destroy (gameObject);
            return;
        }
        for (int i = 0; i < 4; i++) {
            // Reading states here means pads already plugged in raise no connect event on the
            // first LateUpdate.
            _prevStates [i] = GamePad.GetState ((PlayerIndex)i);
        }
        self = this;
        // Keeps this manager's object alive across scene loads.
        DontDestroyOnLoad (this);
    }

    void LateUpdate() {
        int count = 4;
        // Raw states go into a fresh array, so connection changes are judged by comparing raw
        // values with the stored states.
        GamePadState[] newState = new GamePadState[4];
        for (int i = 0; i < count; i++) {
            newState [i] = GamePad.GetState ((PlayerIndex)i);
            // Events fire before the states are stored, so a handler calling GetState still sees
            // the previous frame's state.
            if (newState [i].isConnected && !_prevStates [i].isConnected) {
                if (onGamePadConnected != null)
                    onGamePadConnected (i);
            } else if (!newState [i].isConnected && _prevStates [i].isConnected) {
                if (onGamePadDisconnected != null)
                    onGamePadDisconnected (i);
            }
        }
        for (int i = 0; i < count; i++) {
            GamePadState st = _prevStates [i];
            GamePadState nst = newState [i];
            // Every pad's new state is stored, connected or not, so an unplugged pad reads as
            // disconnected and plugging it back in raises the connect event.
            if (nst.isConnected) {
                // Sticks and triggers get edge values too; ShipController relies on this when it
                // tests the right trigger for the release value 3.
                nst.dPad.up = GetFixedState (nst.dPad.up, st.dPad.up);
                nst.dPad.down = GetFixedState (nst.dPad.down, st.dPad.down);
                nst.dPad.left = GetFixedState (nst.dPad.left, st.dPad.left);
                nst.dPad.right = GetFixedState (nst.dPad.right, st.dPad.right);
                nst.thumbSticks.left.x.state = GetFixedState (nst.thumbSticks.left.x.state, st.thumbSticks.left.x.state);
                nst.thumbSticks.left.y.state = GetFixedState (nst.thumbSticks.left.y.state, st.thumbSticks.left.y.state);
                nst.thumbSticks.right.x.state = GetFixedState (nst.thumbSticks.right.x.state, st.thumbSticks.right.x.state);
                nst.thumbSticks.right.y.state = GetFixedState (nst.thumbSticks.right.y.state, st.thumbSticks.right.y.state);
                nst.triggers.left.state = GetFixedState (nst.triggers.left.state, st.triggers.left.state);
                nst.triggers.right.state = GetFixedState (nst.triggers.right.state, st.triggers.right.state);
                nst.buttons.start = GetFixedState (nst.buttons.start, st.buttons.start);
                nst.buttons.leftShoulder = GetFixedState (nst.buttons.leftShoulder, st.buttons.leftShoulder);
                nst.buttons.rightShoulder = GetFixedState (nst.buttons.rightShoulder, st.buttons.rightShoulder);
                nst.buttons.leftStick = GetFixedState (nst.buttons.leftStick, st.buttons.leftStick);
                nst.buttons.rightStick = GetFixedState (nst.buttons.rightStick, st.buttons.rightStick);
                nst.buttons.back = GetFixedState (nst.buttons.back, st.buttons.back);
                nst.buttons.a = GetFixedState (nst.buttons.a, st.buttons.a);
                nst.buttons.b = GetFixedState (nst.buttons.b, st.buttons.b);
                nst.buttons.x = GetFixedState (nst.buttons.x, st.buttons.x);
                nst.buttons.y = GetFixedState (nst.buttons.y, st.buttons.y);
            }
            // The stored state holds edge values; GetFixedState takes Pushed as pressed and value 3
            // as released when it compares them with the next raw values.
            _prevStates [i] = nst;
        }
    }

    public GamePadState GetState(int index) {
        // Index must be 0 to 3, or the array access throws.
        return _prevStates [index];
    }

    /// <summary>
    /// Pressed after Released (or its edge 3) gives Pushed for one frame; Released after Pressed (or
    /// Pushed) gives value 3, the release edge.
    /// </summary>
    private ButtonState GetFixedState(ButtonState now, ButtonState before) {
        // Example: before Pushed, now Pressed gives Pressed (held). Before 3, now Pressed gives
        // Pushed. Before Pressed, now Released gives 3. Before 3, now Released gives Released.
        bool wasDown = before == ButtonState.Pressed || before == ButtonState.Pushed;
        if (now == ButtonState.Pressed && !wasDown)
            return ButtonState.Pushed;
        if (now == ButtonState.Released && wasDown)
            return (ButtonState)3;
        return now;
    }

}

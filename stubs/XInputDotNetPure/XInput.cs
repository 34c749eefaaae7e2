// Stand-in for XInputDotNetPure (the XInput game pad device on Windows): no pad is ever
// connected, so every state reads as disconnected, with all buttons released and axes at 0.
namespace XInputDotNetPure
{
    public enum ButtonState
    {
        Pressed,
        Released
    }

    public enum PlayerIndex
    {
        One = 0,
        Two = 1,
        Three = 2,
        Four = 3
    }

    public enum GamePadDeadZone
    {
        None,
        IndependentAxes,
        Circular
    }

    public struct GamePadButtons
    {
        public ButtonState A { get { return ButtonState.Released; } }
        public ButtonState B { get { return ButtonState.Released; } }
        public ButtonState X { get { return ButtonState.Released; } }
        public ButtonState Y { get { return ButtonState.Released; } }
        public ButtonState Start { get { return ButtonState.Released; } }
        public ButtonState Back { get { return ButtonState.Released; } }
        public ButtonState LeftShoulder { get { return ButtonState.Released; } }
        public ButtonState RightShoulder { get { return ButtonState.Released; } }
        public ButtonState LeftStick { get { return ButtonState.Released; } }
        public ButtonState RightStick { get { return ButtonState.Released; } }
    }

    public struct GamePadDPad
    {
        public ButtonState Up { get { return ButtonState.Released; } }
        public ButtonState Down { get { return ButtonState.Released; } }
        public ButtonState Left { get { return ButtonState.Released; } }
        public ButtonState Right { get { return ButtonState.Released; } }
    }

    public struct GamePadThumbSticks
    {
        public struct StickValue
        {
            public float X { get { return 0f; } }
            public float Y { get { return 0f; } }
        }

        public StickValue Left { get { return default(StickValue); } }
        public StickValue Right { get { return default(StickValue); } }
    }

    public struct GamePadTriggers
    {
        public float Left { get { return 0f; } }
        public float Right { get { return 0f; } }
    }

    public struct GamePadState
    {
        public bool IsConnected { get { return false; } }
        public GamePadButtons Buttons { get { return default(GamePadButtons); } }
        public GamePadDPad DPad { get { return default(GamePadDPad); } }
        public GamePadThumbSticks ThumbSticks { get { return default(GamePadThumbSticks); } }
        public GamePadTriggers Triggers { get { return default(GamePadTriggers); } }
    }

    public static class GamePad
    {
        public static GamePadState GetState(PlayerIndex playerIndex) { return default(GamePadState); }
        /// <summary>
        /// The dead zone argument is ignored here, whereas XInputDotNetPure applies it to the
        /// thumbstick values it reads.
        /// </summary>
        public static GamePadState GetState(PlayerIndex playerIndex, GamePadDeadZone deadZone) { return default(GamePadState); }
        /// <summary>
        /// Does nothing here, whereas XInputDotNetPure sends the two motor speeds to the pad
        /// through XInput.
        /// </summary>
        public static void SetVibration(PlayerIndex playerIndex, float leftMotor, float rightMotor) { }
    }
}

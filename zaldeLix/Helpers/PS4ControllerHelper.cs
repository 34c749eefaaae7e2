/*
 * Answers button queries for numbered gamepads on the PS4 host through Unity's legacy Input
 * manager, using prebuilt "joystick N button M" input names. Initialize builds a table of those
 * names, with one row per controller and one column per Controller.Button value. It also builds a
 * slot-to-row map that starts as the identity. Each button query turns the 1-based controller
 * number into a row through that map, then asks Input.GetKey, GetKeyDown or GetKeyUp. On other
 * hosts, or before Initialize, the guarded methods skip the lookup and return false or zero.
 */
using UnityEngine;
using System;
using static zaldeLix.Controllers;
using static zaldeLix.Players;

namespace zaldeLix.Helpers
{
    public class PS4ControllerHelper : ControllerHelper
    {
        /// <summary>
        /// Indexed by controller row and by Controller.Button cast to int; each cell holds a Unity
        /// input name such as "joystick 1 button 0".
        /// </summary>
        private string[,] _buttonCodes;
        /// <summary>
        /// Maps a 0-based slot (controllerNumber - 1) to the _buttonCodes row it reads.
        /// </summary>
        private int[] _controllerIndexes;
        private bool[] _padsConnected;

        public PS4ControllerHelper()
        {
        }

        public override void Initialize()
        {
            // The _isInitialized check makes repeated calls do nothing, so the tables are built
            // once. On other hosts nothing is allocated and these fields stay null.
            if ((Platforms.host == Platforms.PS4) && (!_isInitialized))
            {
                _isInitialized = true;

                // The column count is the enum length, so every Controller.Button value cast to
                // int must fall below it. Any value not assigned in the loop keeps a null cell.
                int buttonCount = Enum.GetValues(typeof(Controller.Button)).Length;
                String buttonCode = "joystick {0} button {1}";
                _buttonCodes = new String[MAX_CONTROLLERS_PS4, buttonCount];
                // Unity numbers joysticks from 1, hence i + 1; the second number is the button id.
                // Row 0's B cell becomes "joystick 1 button 1" and its Start cell "joystick 1
                // button 6".
                for (int i = 0; i < MAX_CONTROLLERS_PS4; i++)
                {
                    _buttonCodes[i, (int)Controller.Button.A] = String.Format(buttonCode, i + 1, 0);
                    _buttonCodes[i, (int)Controller.Button.B] = String.Format(buttonCode, i + 1, 1);
                    _buttonCodes[i, (int)Controller.Button.X] = String.Format(buttonCode, i + 1, 2);
                    _buttonCodes[i, (int)Controller.Button.Y] = String.Format(buttonCode, i + 1, 3);
                    _buttonCodes[i, (int)Controller.Button.Back] = String.Format(buttonCode, i + 1, 7);
                    _buttonCodes[i, (int)Controller.Button.Start] = String.Format(buttonCode, i + 1, 6);
                    _buttonCodes[i, (int)Controller.Button.LeftStick] = String.Format(buttonCode, i + 1, 8);
                    _buttonCodes[i, (int)Controller.Button.RightStick] = String.Format(buttonCode, i + 1, 9);
                    _buttonCodes[i, (int)Controller.Button.LeftBumper] = String.Format(buttonCode, i + 1, 4);
                    _buttonCodes[i, (int)Controller.Button.RightBumper] = String.Format(buttonCode, i + 1, 5);
                }

                _controllerIndexes = new int[MAX_CONTROLLERS_PS4];
                _padsConnected = new bool[MAX_CONTROLLERS_PS4];
                for (int i = 0; i < MAX_CONTROLLERS_PS4; i++)
                {
                    _controllerIndexes[i] = i;
                    _padsConnected[i] = false;
                }
            }
        }

        public override bool GetButton(Controller.Button button, int controllerNumber)
        {
            bool buttonState = false;
            if ((Platforms.host == Platforms.PS4) && (_isInitialized))
            {
                // For controller 2 and Button.B, this reads _controllerIndexes[1] = 1, then cell
                // [1, B] = "joystick 2 button 1", and returns whether that button is held. Passing
                // 0, or a number above the row count, throws IndexOutOfRangeException.
                buttonState = Input.GetKey(_buttonCodes[_controllerIndexes[controllerNumber - 1], (int)button]);
            }

            return (buttonState);
        }

        public override bool GetButtonDown(Controller.Button button, int controllerNumber)
        {
            bool buttonState = false;
            if ((Platforms.host == Platforms.PS4) && (_isInitialized))
            {
                // Same lookup as GetButton, but true only on the frame the button goes down.
                buttonState = Input.GetKeyDown(_buttonCodes[_controllerIndexes[controllerNumber - 1], (int)button]);
            }

            return (buttonState);
        }

        public override bool GetButtonUp(Controller.Button button, int controllerNumber)
        {
            bool buttonState = false;
            if ((Platforms.host == Platforms.PS4) && (_isInitialized))
            {
                buttonState = Input.GetKeyUp(_buttonCodes[_controllerIndexes[controllerNumber - 1], (int)button]);
            }

            return (buttonState);
        }

        public override bool GetDPad(Controller.DPadDirection padDirection, int controllerNumber)
        {
            bool dpadState = false;
            if ((Platforms.host == Platforms.PS4) && (_isInitialized))
            {
            }

            return (dpadState);
        }

        public override bool GetDPadDown(Controller.DPadDirection padDirection, int controllerNumber)
        {
            bool dpadState = false;
            if ((Platforms.host == Platforms.PS4) && (_isInitialized))
            {
            }

            return (dpadState);
        }

        public override bool GetDPadUp(Controller.DPadDirection padDirection, int controllerNumber)
        {
            bool dpadState = false;
            if ((Platforms.host == Platforms.PS4) && (_isInitialized))
            {
            }

            return (dpadState);
        }

        public override float GetAxisRaw(Controller.Axis axis, int controllerNumber)
        {
            float axisValue = 0.0f;
            if ((Platforms.host == Platforms.PS4) && (_isInitialized))
            {
            }

            return (axisValue);
        }

        public override void SetDisplayMode(bool mirrored, int controllerNumber)
        {
        }

        private void swapSlot(int slotIndex)
        {
        }

        public override bool GetConnectStatus(int controllerNumber)
        {
            bool connected = false;
            if ((Platforms.host == Platforms.PS4) && (_isInitialized))
            {
            }

            for (int i = 0; i < _padsConnected.Length; i++)
            {
            }
            
            return (connected);
        }

        public override ulong GetControllerId(int controllerNumber)
        {
            return (0);
        }

        public override ControllerType GetControllerType(int controllerNumber)
        {
            return (ControllerType.DualShock4);
        }

        public override ulong GetUserId(int controllerNumber)
        {
            ulong userID = 0;
            if ((Platforms.host == Platforms.PS4) && (_isInitialized))
            {
            }

            return (userID);
        }

        public override int GetControllerIndex(int controllerNumber)
        {
            // This has no host or initialization guard, so it needs Initialize to have run on PS4,
            // because the array is null before then. Under the identity mapping, controller 1
            // returns 0.
            return (_controllerIndexes[controllerNumber - 1]);
        }
    }
}

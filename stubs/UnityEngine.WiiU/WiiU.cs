// Stand-in for the Wii U SDK (UnityEngine.WiiU): the GamePad, the Wii Remotes (with Nunchuk and
// Classic Controller), the signed-in account and the save area. Input and the account come from
// the host program through the members marked "host:"; save space is the real free disk space.
using System;
using System.IO;

namespace UnityEngine.WiiU
{
    [Flags]
    public enum GamePadButton
    {
        A = 1 << 0, B = 1 << 1, X = 1 << 2, Y = 1 << 3,
        Up = 1 << 4, Down = 1 << 5, Left = 1 << 6, Right = 1 << 7,
        L = 1 << 8, R = 1 << 9, ZL = 1 << 10, ZR = 1 << 11,
        Plus = 1 << 12, Minus = 1 << 13, LStick = 1 << 14, RStick = 1 << 15
    }

    [Flags]
    public enum RemoteButton
    {
        A = 1 << 0, B = 1 << 1, One = 1 << 2, Two = 1 << 3,
        Up = 1 << 4, Down = 1 << 5, Left = 1 << 6, Right = 1 << 7,
        Plus = 1 << 8, Minus = 1 << 9, C = 1 << 10, Z = 1 << 11
    }

    [Flags]
    public enum ClassicButton
    {
        A = 1 << 0, B = 1 << 1, X = 1 << 2, Y = 1 << 3,
        Up = 1 << 4, Down = 1 << 5, Left = 1 << 6, Right = 1 << 7,
        L = 1 << 8, R = 1 << 9, ZL = 1 << 10, ZR = 1 << 11,
        Plus = 1 << 12, Minus = 1 << 13, LStick = 1 << 14, RStick = 1 << 15
    }

    public struct GamePadState
    {
        private readonly GamePadButton _held, _previous;
        private readonly Vector2 _lStick, _rStick;

        internal GamePadState(GamePadButton held, GamePadButton previous, Vector2 lStick, Vector2 rStick)
        {
            _held = held; _previous = previous; _lStick = lStick; _rStick = rStick;
        }

        public bool IsPressed(GamePadButton button) { return (_held & button) != 0; }
        public bool IsTriggered(GamePadButton button) { return (_held & button) != 0 && (_previous & button) == 0; }
        public bool IsReleased(GamePadButton button) { return (_held & button) == 0 && (_previous & button) != 0; }
        public Vector2 lStick { get { return _lStick; } }
        public Vector2 rStick { get { return _rStick; } }
    }

    public sealed class GamePad
    {
        private static readonly GamePad _access = new GamePad();
        private GamePadButton _held, _previous;
        private Vector2 _lStick, _rStick;

        private GamePad() { }

        public static GamePad access { get { return _access; } }
        public GamePadState state { get { return new GamePadState(_held, _previous, _lStick, _rStick); } }

        // host: call once per frame; what was held becomes "previous", the new buttons and sticks are current.
        public void SetFrame(GamePadButton held, Vector2 lStick, Vector2 rStick)
        {
            _previous = _held; _held = held; _lStick = lStick; _rStick = rStick;
        }
    }

    public enum RemoteDevType
    {
        BASIC = 0, NUNCHUK = 1, CLASSIC = 2, CLASSIC_SP = 3, WIIU_PRO = 4, BALANCE_BOARD = 5, RAW = 6, RAW_SP = 7
    }

    public enum RemoteError
    {
        OK = 0,
        NO_CONTROLLER = -1
    }

    public struct NunchukState
    {
        private readonly Vector2 _stick;
        internal NunchukState(Vector2 stick) { _stick = stick; }
        public Vector2 stick { get { return _stick; } }
    }

    public struct ClassicState
    {
        private readonly ClassicButton _held, _previous;
        private readonly Vector2 _leftStick, _rightStick;
        private readonly float _leftTrigger, _rightTrigger;

        internal ClassicState(ClassicButton held, ClassicButton previous, Vector2 leftStick, Vector2 rightStick)
        {
            _held = held; _previous = previous;
            _leftStick = leftStick; _rightStick = rightStick;
            _leftTrigger = (held & ClassicButton.ZL) != 0 ? 1f : 0f;
            _rightTrigger = (held & ClassicButton.ZR) != 0 ? 1f : 0f;
        }

        public bool IsPressed(ClassicButton button) { return (_held & button) != 0; }
        public bool IsTriggered(ClassicButton button) { return (_held & button) != 0 && (_previous & button) == 0; }
        public bool IsReleased(ClassicButton button) { return (_held & button) == 0 && (_previous & button) != 0; }
        public Vector2 leftStick { get { return _leftStick; } }
        public Vector2 rightStick { get { return _rightStick; } }
        public float leftTrigger { get { return _leftTrigger; } }
        public float rightTrigger { get { return _rightTrigger; } }
    }

    public struct RemoteState
    {
        private readonly RemoteButton _held, _previous;
        private readonly ClassicState _classic;
        private readonly NunchukState _nunchuk;
        private readonly Vector2 _pos;

        internal RemoteState(RemoteButton held, RemoteButton previous, ClassicState classic, NunchukState nunchuk, Vector2 pos)
        {
            _held = held; _previous = previous; _classic = classic; _nunchuk = nunchuk; _pos = pos;
        }

        public bool IsPressed(RemoteButton button) { return (_held & button) != 0; }
        public bool IsTriggered(RemoteButton button) { return (_held & button) != 0 && (_previous & button) == 0; }
        public bool IsReleased(RemoteButton button) { return (_held & button) == 0 && (_previous & button) != 0; }
        public ClassicState classic { get { return _classic; } }
        public NunchukState nunchuk { get { return _nunchuk; } }
        public Vector2 pos { get { return _pos; } }
    }

    public sealed class Remote
    {
        private const RemoteDevType NoDevice = (RemoteDevType)255;
        private static readonly Remote[] _channels = { new Remote(), new Remote(), new Remote(), new Remote() };

        private bool _connected;
        private RemoteDevType _type = NoDevice;
        private RemoteButton _held, _previous;
        private ClassicButton _classicHeld, _classicPrevious;
        private Vector2 _stick, _rStick, _pos;

        private Remote() { }

        public static Remote Access(int channel)
        {
            if (channel < 0 || channel >= _channels.Length) throw new ArgumentOutOfRangeException("channel");
            return _channels[channel];
        }

        public RemoteError Probe(out RemoteDevType type)
        {
            type = _connected ? _type : NoDevice;
            return _connected ? RemoteError.OK : RemoteError.NO_CONTROLLER;
        }

        public RemoteState state
        {
            get
            {
                if (!_connected) return default(RemoteState);
                // A real Remote reports the Nunchuk stick and the Classic Controller stick
                // separately. Here both come from the one _stick, and a disconnected channel gives
                // an all-default state.
                return new RemoteState(_held, _previous, new ClassicState(_classicHeld, _classicPrevious, _stick, _rStick), new NunchukState(_stick), _pos);
            }
        }

        // host: connects a device of the given type to this channel (nothing held yet).
        public void Connect(RemoteDevType type)
        {
            _connected = true; _type = type; Clear();
        }

        // host: disconnects this channel; Probe answers NO_CONTROLLER again.
        public void Disconnect()
        {
            _connected = false; _type = NoDevice; Clear();
        }

        // host: call once per frame; what was held becomes "previous", the new buttons are current, and so are the sticks
        // (`stick` is the Nunchuk's stick or the Classic Controller's left one) and the pointer.
        public void SetFrame(RemoteButton held, ClassicButton classicHeld, Vector2 stick, Vector2 rStick, Vector2 pos)
        {
            _previous = _held; _held = held;
            _classicPrevious = _classicHeld; _classicHeld = classicHeld;
            _stick = stick; _rStick = rStick; _pos = pos;
        }

        private void Clear()
        {
            _held = _previous = 0; _classicHeld = _classicPrevious = 0;
            _stick = _rStick = _pos = default(Vector2);
        }
    }

    public enum TVScanMode
    {
        Off,
        On
    }

    // What Core.gamePadSource holds: the project assigns either a TVScanMode or a Core.WPADChannel.
    public struct GamePadSource
    {
        private readonly TVScanMode? _scanMode;
        private readonly Core.WPADChannel? _channel;

        private GamePadSource(TVScanMode? scanMode, Core.WPADChannel? channel) { _scanMode = scanMode; _channel = channel; }

        public TVScanMode? scanMode { get { return _scanMode; } }
        public Core.WPADChannel? channel { get { return _channel; } }

        public static implicit operator GamePadSource(TVScanMode mode) { return new GamePadSource(mode, null); }
        public static implicit operator GamePadSource(Core.WPADChannel channel) { return new GamePadSource(null, channel); }

        public override string ToString() { return _channel.HasValue ? _channel.Value.ToString() : (_scanMode.HasValue ? _scanMode.Value.ToString() : "None"); }
    }

    public sealed class Core
    {
        public enum WPADChannel
        {
            WPAD_CHAN_0 = 0, WPAD_CHAN_1 = 1, WPAD_CHAN_2 = 2, WPAD_CHAN_3 = 3
        }

        private Core() { }

        // host: the setter (the signed-in account's name).
        public static string accountName { get; set; } = "Player";

        public static GamePadSource gamePadSource { get; set; }
    }

    public sealed class Save
    {
        public enum FSStatus
        {
            FS_STATUS_OK = 0,
            FS_STATUS_MEDIA_ERROR = -1
        }

        public enum FSRetFlag
        {
            FS_RET_NO_ERROR = 0
        }

        private Save() { }

        // host: the signed-in account (0 = nobody signed in).
        public static int accountNo { get; set; } = 1;

        public static int commonAccountNo { get { return 255; } }

        public static string commonAccountPath
        {
            get { return Path.Combine(UnityEngine.Application.persistentDataPath ?? "", "common"); }
        }

        public static SaveCommand SaveCommand(int accountNo) { return new SaveCommand(accountNo); }
    }

    public sealed class SaveCommand
    {
        private readonly int _accountNo;

        internal SaveCommand(int accountNo) { _accountNo = accountNo; }

        public Save.FSStatus GetFreeSpaceSize(out long freeSpace, Save.FSRetFlag errHandling)
        {
            freeSpace = 0;
            try
            {
                // The real call reports the free space of the account's Wii U save area. This stub
                // reports the host drive that holds the save folder, chosen as the longest mount
                // root containing the path. It returns MEDIA_ERROR if no drive matches, the drive
                // is not ready, or the lookup throws.
                string root = _accountNo == Save.commonAccountNo ? Save.commonAccountPath : UnityEngine.Application.persistentDataPath;
                string path = Path.GetFullPath(string.IsNullOrEmpty(root) ? "." : root);
                DriveInfo best = null;
                foreach (DriveInfo drive in DriveInfo.GetDrives())
                {
                    string mount = drive.RootDirectory.FullName;
                    if (!IsUnder(path, mount)) continue;
                    if (best == null || mount.Length > best.RootDirectory.FullName.Length) best = drive;
                }
                if (best == null || !best.IsReady) return Save.FSStatus.FS_STATUS_MEDIA_ERROR;
                freeSpace = best.AvailableFreeSpace;
                return Save.FSStatus.FS_STATUS_OK;
            }
            catch (Exception)
            {
                return Save.FSStatus.FS_STATUS_MEDIA_ERROR;
            }
        }

        /// <summary>
        /// On Wii U, FlushQuota commits the save data written under the quota to storage. This stub
        /// writes nothing, ignores errHandling and always answers OK.
        /// </summary>
        public Save.FSStatus FlushQuota(Save.FSRetFlag errHandling) { return Save.FSStatus.FS_STATUS_OK; }

        private static bool IsUnder(string path, string mount)
        {
            StringComparison cmp = Path.DirectorySeparatorChar == '\\' ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            if (!path.StartsWith(mount, cmp)) return false;
            if (path.Length == mount.Length || mount.EndsWith(Path.DirectorySeparatorChar.ToString())) return true;
            return path[mount.Length] == Path.DirectorySeparatorChar;
        }
    }
}

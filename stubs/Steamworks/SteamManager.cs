// Stand-in for Steamworks.NET's SteamManager component (global namespace): Steam is never
// running in this build, so it never initializes.
public class SteamManager : UnityEngine.MonoBehaviour
{
    public static bool Initialized { get { return false; } }
}

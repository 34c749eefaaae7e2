/*
 * Parses the running Unity version into major, minor and patch numbers and compares two such
 * versions field by field.
 */
using System.Text.RegularExpressions;

namespace zaldeLix
{
	public static class Version
	{
		public static VersionInfo unityVersion
		{
			get
			{
				// Only the three leading dot-separated numbers are read, so 5.6.3p2 gives 5, 6, 3;
				// a string without that form leaves the groups empty and int.Parse throws.
				Match match = Regex.Match(UnityEngine.Application.unityVersion, @"^(\d+)\.(\d+)\.(\d+)");
				return new VersionInfo(int.Parse(match.Groups[1].Value), int.Parse(match.Groups[2].Value), int.Parse(match.Groups[3].Value));
			}
		}

		public struct VersionInfo
		{
			public int major;
			public int minor;
			public int patch;

			public VersionInfo(int major, int minor, int patch)
			{
				this.major = major;
				this.minor = minor;
				this.patch = patch;
			}

			/// <summary>
			/// Major decides first, then minor, then patch: 5.6.3 &lt; 5.10.0 because 6 &lt; 10.
			/// </summary>
			public static bool operator <(VersionInfo a, VersionInfo b)
			{
				if (a.major != b.major) return a.major < b.major;
				if (a.minor != b.minor) return a.minor < b.minor;
				return a.patch < b.patch;
			}

			public static bool operator >(VersionInfo a, VersionInfo b)
			{
				// Defined through < with the arguments swapped, so equal versions are neither
				// greater nor smaller.
				return b < a;
			}
		}
	}
}

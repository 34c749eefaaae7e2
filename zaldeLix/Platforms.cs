/*
 * Describes the platforms a build can run on, and records which one is the target and which is the
 * host. Each preset Platform pairs a type with an operating system, a feature set and a console
 * flag. Both target and host start as Unknown. Equality and hashing look only at type, so Disable
 * matches a platform by its type and demotes it, while the host keeps its operating system.
 */
using UnityEngine;

namespace zaldeLix
{
    public sealed class Platforms
    {

        /// <summary>
        /// Unknown, Editor and Steam leave the operating system UNKNOWN. Only the three console
        /// presets fix an operating system and set isConsole.
        /// </summary>
        public static Platform Unknown = new Platform(Platform.Type.UNKNOWN, OperatingSystem.UNKNOWN, PlatformFeatures.Unknown, false);
        public static Platform Editor = new Platform(Platform.Type.EDITOR, OperatingSystem.UNKNOWN, PlatformFeatures.Editor, false);
        public static Platform Steam = new Platform(Platform.Type.STEAM, OperatingSystem.UNKNOWN, PlatformFeatures.Steam, false);
        public static Platform XboxOne = new Platform(Platform.Type.XBOXONE, OperatingSystem.XBOXONE, PlatformFeatures.XboxOne, true);
        public static Platform PS4 = new Platform(Platform.Type.PS4, OperatingSystem.PS4, PlatformFeatures.PS4, true);
        public static Platform WiiU = new Platform(Platform.Type.WIIU, OperatingSystem.WIIU, PlatformFeatures.WiiU, true);

        public enum OperatingSystem
        {
            UNKNOWN,
            WINDOWS,
            OSX,
            LINUX,
            XBOXONE,
            PS4,
            WIIU
        };

        public struct PlatformFeatures
        {

            public UserSupport userSupport;

            public PlatformFeatures(UserSupport userSupport)
            {
                this.userSupport = userSupport;
            }

            /// <summary>
            /// User support per preset: NONE for Unknown and Editor, SINGLE for Steam and WiiU, and
            /// MULTI for XboxOne and PS4.
            /// </summary>
            public static PlatformFeatures Unknown = new PlatformFeatures(UserSupport.NONE);
            public static PlatformFeatures Editor = new PlatformFeatures(UserSupport.NONE);
            public static PlatformFeatures Steam = new PlatformFeatures(UserSupport.SINGLE);
            public static PlatformFeatures XboxOne = new PlatformFeatures(UserSupport.MULTI);
            public static PlatformFeatures PS4 = new PlatformFeatures(UserSupport.MULTI);
            public static PlatformFeatures WiiU = new PlatformFeatures(UserSupport.SINGLE);

            public enum UserSupport
            {
			    NONE,
			    SINGLE,
			    MULTI
            }
        }




        public struct Platform
        {

            public Type type;
            public string name;
            public OperatingSystem os;
            public PlatformFeatures features;
            public bool isConsole;

            public Platform(Type type, OperatingSystem os, PlatformFeatures features, bool isConsole)
            {
                this.type = type;
                // The name is the enum text; for example, Type.PS4 gives "PS4", which ToString
                // shows as "(zaldeLix Platform)PS4".
                this.name = type.ToString();

                this.os = os;
                this.features = features;
                this.isConsole = isConsole;
            }

            /// <summary>
            /// Only type is compared, so two Platforms with the same type but a different os or
            /// different features count as equal. GetHashCode also uses only type, so the two stay
            /// consistent when Platforms are used as hashed keys.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (!(obj is Platform))
                    return false;

                var o = (Platform)obj;
                return this.type == o.type;
            }

            public override int GetHashCode()
            {
                return type.GetHashCode();
            }

            public override string ToString()
            {
                return "(zaldeLix Platform)" + name;
            }

            /// <summary>
            /// The result is decided by comparing type, the same test Equals uses.
            /// </summary>
            public static bool operator ==(Platform a, Platform b)
            {
                if (System.Object.ReferenceEquals(a, b))
                {
                    return true;
                }

                if (((object)a == null) || ((object)b == null))
                {
                    return false;
                }

                return a.type == b.type;
            }

            public static bool operator !=(Platform a, Platform b)
            {
                return !(a == b);
            }

            public enum Type
            {
                UNKNOWN,
                EDITOR,
                STEAM,
                XBOXONE,
                PS4,
                WIIU
            };
        }

        /// <summary>
        /// Both fields are public and writable, and Disable resets them when they match a platform.
        /// </summary>
        public static Platform target = Platforms.Unknown;
        public static Platform host = Platforms.Unknown;

        /// <summary>
        /// Example: with host set to XboxOne, Disable(XboxOne) leaves host with type UNKNOWN, os
        /// XBOXONE, features NONE and isConsole false.
        /// </summary>
        public static void Disable(Platform platformType)
        {
            if (target == platformType)
                target = Unknown;

            if (host == platformType)
                host = new Platform(Unknown.type, host.os, PlatformFeatures.Unknown, Unknown.isConsole);
        }
    }
}

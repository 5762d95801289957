/*
 * Holds a three-part version number, parses it from dotted text and compares versions by value.
 * Equality and the hash use all three parts. Greater-than compares major, then minor, then build,
 * and less-than reuses greater-than with the operands swapped. ToString drops a zero build, so the
 * text it writes parses back to an equal value.
 */
using System;

namespace Talverio.Api.Utils
{
    public class AppVersion
    {
        private ushort major;
        private ushort minor;
        private ushort build;

        public AppVersion(ushort major = 0, ushort minor = 0, ushort build = 0)
        {
            this.major = major;
            this.minor = minor;
            this.build = build;
        }

        /// <summary>
        /// A Version with an undefined build of -1 gets build 0.
        /// </summary>
        public AppVersion(Version version) : this((ushort)version.Major, (ushort) version.Minor, (ushort) Math.Max(version.Build, 0)) {}

        public static AppVersion FromString(string version)
        {
            ushort major = 1, minor = 0, build = 0;
            String[] numbers = version.Split('.');

            if (numbers.Length < 2) return null;

            if (numbers.Length == 2)
            {
                try
                {
                    major = Convert.ToUInt16(numbers[0]);
                    minor = Convert.ToUInt16(numbers[1]);
                }
                catch (Exception) { return null; }
            }
            else if (numbers.Length > 2)
            {
                try
                {
                    major = Convert.ToUInt16(numbers[0]);
                    minor = Convert.ToUInt16(numbers[1]);
                    build = Convert.ToUInt16(numbers[2]);
                }
                catch (Exception) { return null; }
            }

            return new AppVersion(major, minor, build);
        }

        public override bool Equals(Object obj)
        {
            if (obj == null) return false;

            AppVersion appVersion = obj as AppVersion;
            if ((object)appVersion == null) return false;

            return Equals(appVersion);
        }

        public bool Equals(AppVersion that)
        {
            return (object)that != null && major == that.major && minor == that.minor && build == that.build;
}

        public static bool operator ==(AppVersion a, AppVersion b)
        {
            // if both are null, or both are same instance, return true.
            if (ReferenceEquals(a, b))
            {
                return true;
            }

            // if one is null, but not both, return false
            if (((object)a == null) || ((object)b == null))
                return false;

            return a.Equals(b);
        }

        public static bool operator !=(AppVersion a, AppVersion b) { return !(a == b); }

        /// <summary>
        /// The ushort fields are widened to int before shifting, so 1.2.3 hashes to (65536 | 2) ^
        /// 768 = 66306.
        /// </summary>
        public override int GetHashCode() { return (major << 16 | minor) ^ (build << 8); }

        public static bool operator >(AppVersion a, AppVersion b)
        {
            if ((a == null) || (b == null)) return false;

            // Each later check overrides the earlier result only when its part differs, which
            // gives lexicographic order. For 2.0.5 > 1.9.9: build 5 > 9 fails, so the result is
            // false; minor 0 < 9 keeps it false; major 2 > 1 sets it to true.
            bool result = false;
            if (a.build > b.build) result = true;
            if (a.minor > b.minor) result = true;
            else if (a.minor < b.minor) result = false;

            if (a.major > b.major) result = true;
            else if (a.major < b.major) result = false;

            return result;
        }

        /// <summary>
        /// The mirror of the greater-than operator, so a null operand is never less.
        /// </summary>
        public static bool operator <(AppVersion a, AppVersion b) { return b > a; }

        public override string ToString()
        {
            string str = major+"."+minor;
            if (build > 0) str += "."+build;
            return str;
        }
    }
}

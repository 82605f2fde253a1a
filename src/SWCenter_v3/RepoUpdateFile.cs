/*
 * Parses a server list line by splitting it on '|'. File always takes the first part. MD5 and
 * Valid are set only for exactly two parts, a non-empty first part and 32 hex digits of either
 * case. So "a.dll" or "a.dll|123" leaves Valid false and MD5 null.
 */
using System;

namespace SWCenter_v3
{
    /// <summary>
    /// One line of a server file list: "relative\path|md5", e.g.
    /// "Common\kld.dll|0cc175b9c0f1b6a831c399e269772661".
    /// </summary>
    public class RepoUpdateFile
    {
        public string File { get; set; }
        public string MD5 { get; private set; }
        public bool Valid { get; private set; }
        public bool Shell { get; set; }

        public RepoUpdateFile(string line)
        {
            string[] parts = line.Split('|');
            File = parts[0];
            if (parts.Length == 2 && parts[0].Length > 0 && is_md5(parts[1]))
            {
                MD5 = parts[1];
                Valid = true;
            }
        }

        static bool is_md5(string s)
        {
            if (s.Length != 32)
                return false;
            foreach (char c in s)
                if (!Uri.IsHexDigit(c))
                    return false;
            return true;
        }
    }
}

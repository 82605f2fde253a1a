/*
 * Tests the parsing of a list line into RepoUpdateFile and the MD5 comparison of a file on disk
 * against that line.
 */
using System.IO;
using Xunit;

namespace SWCenter_v3.Tests
{
    /// <summary>
    /// The rules every update and download rests on: reading a list line and checking a file.
    /// </summary>
    public class UtilsTests
    {
        /// <summary>
        /// The rejected cases are a non-hex final character, a hash one character short, no "|"
        /// part, and an empty line.
        /// </summary>
        [Theory]
        [InlineData("Common\\kld.dll|0cc175b9c0f1b6a831c399e269772661", "Common\\kld.dll", true)]
        [InlineData("Common\\kld.dll|0CC175B9C0F1B6A831C399E26977266Z", "Common\\kld.dll", false)]
        [InlineData("Common\\kld.dll|0cc175b9c0f1b6a831c399e26977266", "Common\\kld.dll", false)]
        [InlineData("Common\\kld.dll", "Common\\kld.dll", false)]
        [InlineData("", "", false)]
        public void list_line_is_valid_only_with_a_name_and_an_md5(string line, string file, bool valid)
        {
            RepoUpdateFile ruf = new RepoUpdateFile(line);
            // The name before "|" is kept even when the line is invalid.
            Assert.Equal(file, ruf.File);
            Assert.Equal(valid, ruf.Valid);
        }

        [Fact]
        public void compare_file_matches_the_md5_in_any_case_and_nothing_else()
        {
            // A throwaway folder, deleted in the finally block whatever the outcome.
            string dir = Path.Combine(Path.GetTempPath(), "swc_" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string line = TestEnv.put(dir, "a.dll", "a");
                string path = Path.Combine(dir, "a.dll");
                Assert.True(Utils.compare_file(path, new RepoUpdateFile(line)));
                // This uppercases the hash but restores the name's case, showing the MD5 is
                // compared without regard to case.
                Assert.True(Utils.compare_file(path, new RepoUpdateFile(line.ToUpper().Replace("A.DLL", "a.dll"))));
                File.WriteAllText(path, "b");
                Assert.False(Utils.compare_file(path, new RepoUpdateFile(line)));
                // A missing file gives false rather than an exception.
                Assert.False(Utils.compare_file(Path.Combine(dir, "missing.dll"), new RepoUpdateFile(line)));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}

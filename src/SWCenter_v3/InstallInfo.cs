/*
 * One local install: its version text, or a not-installed flag.
 */
namespace SWCenter_v3
{
    public class InstallInfo
    {
        public string VERSION;
        public bool NOT_INSTALLED_F;
    }
}

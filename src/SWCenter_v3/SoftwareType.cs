/*
 * Product kinds; UP_0_Main treats Undef as "server version unknown".
 */
namespace SWCenter_v3
{
    public enum SoftwareType
    {
        Undef,
        KVMConfig,
        KVMControl,
        KVMServer,
        SWUpdater,
        KVMSuite
    }
}

/*
 * Holds the update-state and update-server-type enums; members number from 0 in declaration order.
 */
namespace Valrolio
{
    class SoftwareUpdateWorker
    {
        public enum UpdateState
        {
            UpToDate,
            UpdateAvailable,
            UpdateDownloaded
        }

        public enum UpdateServerType { AWS, HTTP, HTTPS }
    }
}

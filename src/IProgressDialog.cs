/*
 * Contract for progress in numbered steps: configure a step's maximum, report updates, then
 * complete or reset; CancelProcessingDialog reports whether a cancel was requested.
 */
namespace Valrolio
{
    public interface IProgressDialog
    {
        void Initialize();
        void Configure(int step, long maxProgressValue);

        void UpdateSystemInfoGatheringStatus();
        void UpdateFileZippingStatus(long successCount, long totalFileCount);

        void Complete();
        void Reset();
        bool CancelProcessingDialog();
    }
}

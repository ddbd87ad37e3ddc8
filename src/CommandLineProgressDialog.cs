/*
 * Console implementation of IProgressDialog that redraws one progress line in place with carriage
 * returns, showing step, percentage and a dot bar; with guiMode off no method prints anything.
 * Configure sets the current step and raises the per-step maximum, and each status update
 * increments a counter and recomputes the percentage from it. Reset clears counter and maximum
 * between steps, and cancellation is never requested.
 */
using System;

namespace Valrolio
{
    internal class CommandLineProgressDialog : IProgressDialog
    {
        private bool mGuiMode;

        private long mCurrentCount = 0; // track of progress within the current step
        /// <summary>
        /// Starts at 1, not 0, so the percentage division in updateStatus never divides by zero.
        /// </summary>
        private long mMaximum = 1; // maximum number of elements in the progress indicator for the current step
        
        private int mCurrentStep = 1; // track of overall progress
        private int mTotalStepCount = 1; // total overall number of steps

        public CommandLineProgressDialog( bool guiMode, int numSteps )
        {
            mGuiMode = guiMode;

            mTotalStepCount = numSteps;

            if( mGuiMode )
            {
                Console.Write( " [  0%]" );
            }
        }

        #region IProgressDialog
        public void Initialize()
        {
            Reset();
            if( mGuiMode )
            {
                Console.Write( " [  0%]" );
            }
        }

        public bool CancelProcessingDialog()
        {
            return false;
        }

        public void Configure(int step, Int64 maxProgressValue)
        {
            mCurrentStep = step;

            // The maximum only grows within a step; only Reset brings it back to 1.
            if (maxProgressValue > mMaximum)
            {
                mMaximum = maxProgressValue;
            }
        }

        public void UpdateSystemInfoGatheringStatus()
        {
            updateStatus();
        }

        public void UpdateFileZippingStatus(Int64 successCount, Int64 totalFileCount)
        {
            updateStatus();
        }

        public void Complete()
        {
            if( mGuiMode )
            {
                int percentage = 100; // 100 %

                Console.Write( "\r {0}/{1}: [{2,3}%] {3}",
                    mCurrentStep,
                    mTotalStepCount,
                    percentage,
                    getProgressBarStatus( percentage ) );
            }
        }

        public void Reset()
        {
            mCurrentCount = 0;
            mMaximum = 1;

            if( mGuiMode )
            {
                // Ends the current progress line with a newline so the next step draws on a fresh
                // line.
                Console.WriteLine( new string( ' ', 100 ) );
            }
        }
        #endregion

        #region Private Members

        private void updateStatus()
        {
            if( mGuiMode )
            {
                mCurrentCount++;
                // Example: maximum 40, after the tenth update 10*100/40 = 25%, drawn as 12 dots
                // because getProgressBarStatus halves the percentage.
                int percentage = (int) ( ( mCurrentCount * 100 ) / mMaximum ); // % done

                Console.Write( "\r {0}/{1}: [{2,3}%] {3}",
                    mCurrentStep, 
                    mTotalStepCount, 
                    percentage,
                    getProgressBarStatus( percentage ) );
            }
        }

        private string getProgressBarStatus( int percentDone )
        {
            return new string( '.', percentDone / 2 );
        }
        #endregion
    }
}

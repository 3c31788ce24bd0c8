/*
 * Runs a background thread that polls the native scanner's scanning flag and error code, and
 * provides a static pipeline that turns one native sweep into display buckets. PrepData checks the
 * error code, then GetRawData fills the g_ buffers through nanrtl_GetScanData, shifts frequency
 * gaps closed, and copies or condenses the sweep into s_ai64FrequencyValuesHZ and
 * s_aiAmplitudeValues_dBm. DoFullSpectrum then hands those arrays to
 * DeviceRTLSDR.SimpleBucketResults_Current. The two display arrays are shared state that
 * ResetSpectrumAmplitudes allocates, so it must run before anything writes them. Launch, OurAbort
 * and the thread procedure coordinate only through three static flags, while the baseline filters
 * and the notch search and smoothing routines rewrite whatever amplitude arrays they are given, in
 * place.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;      // For MessageBox
using System.Threading;

namespace Bindings_NAN_RTLSDRLIB
{
    /// <summary>
    /// All state is static, so every instance shares the same buffers, flags and worker thread; an
    /// instance carries only the two constructor values.
    /// </summary>
    public class WorkerThread
    {
        /// <summary>
        /// Filter 3 treats this as a count of samples, not dB. A valley needs at least this many
        /// rising samples on each side, and the scan keeps this many samples away from both ends of
        /// the array.
        /// </summary>
        private static int s_iMIN_VALLEY_HEIGHT = 2;                       // Minimum height of the 'decline' in dBm 
        /// <summary>
        /// Number of samples gathered for each median in data_SmoothInvertedPeaks; it also sets how
        /// far the left-hand block starts beyond the climb distance.
        /// </summary>
        private const int SIZE_MEDIAN_ARRAYS = 5;

        /// <summary>
        /// One shared generator seeded from the clock; Random is not thread-safe, so reads from it
        /// go through syncLock.
        /// </summary>
        private static readonly Random Rand_Num = new Random((int)DateTime.Now.Ticks);
        private static readonly Object syncLock = new Object();
        /// <summary>
        /// Filled once by data_rtlsdr_CreateNoiseVector and then kept; null means it has not been
        /// built yet.
        /// </summary>
        private static int[] s_aiNoiseSignalStrengthsDbm = null;

        /// <summary>
        /// Receive the raw sweep from nanrtl_GetScanData. Both are sized to MAX_NUM_SWEEP_BUCKETS,
        /// the same limit passed to the native call, and data_rtlsdr_FixGaps rewrites the
        /// frequencies in place afterwards.
        /// </summary>
        public static long[] g_ai64FreqsHz = new long[DeviceRTLSDR.MAX_NUM_SWEEP_BUCKETS];
        public static int[] g_aiSignalStrengthsDbm = new int[DeviceRTLSDR.MAX_NUM_SWEEP_BUCKETS];
        public static int[] g_aiParams = new int[10];
        /// <summary>
        /// Number of valid entries the last nanrtl_GetScanData call wrote into the two g_ arrays.
        /// </summary>
        public static int g_iCount_ScanResults = 0;

        /// <summary>
        /// Width of each search window in data_FindInvertedPeaks; the number of buckets per window
        /// is derived from it and the sweep's span.
        /// </summary>
        public const long WINDOW_HZ = 2500000;                             // 2.5MHz
        /// <summary>
        /// Written by the finally block of GetRawData on every exit, failures included, so they
        /// hold whatever that call left in its ref outputs.
        /// </summary>
        private static long s_i64StartFreqHz_Prev = 0;
        private static long s_i64EndFreqHz_Prev = 0;
        private static long s_i64NBuckets_Prev = 0;
        private static long s_i64StepSizeHZ_Prev = 0;

        /// <summary>
        /// Display-ready sweep. The first ResetSpectrumAmplitudes call allocates both arrays with
        /// 42000 slots; GetRawData fills them and DoFullSpectrum reads them. Until that first call
        /// they are null.
        /// </summary>
        public static long[] s_ai64FrequencyValuesHZ = null;
        public static int[] s_aiAmplitudeValues_dBm = null;

        private int m_iStartIndex = 0;
        private string m_strOptionalParamter = "";
        /// <summary>
        /// The one thread handle. Each Launch that finds the previous thread exited replaces it,
        /// and OurAbort joins whichever thread it points to.
        /// </summary>
        private static Thread m_thdWorker = null;

        /// <summary>
        /// The constructor stores itself here, so this is always the most recently created
        /// instance, and the thread procedure reads its values.
        /// </summary>
        protected static WorkerThread OurWorkerThread = null;
        protected static bool m_bIsDAQThreadRunning = false;
        protected static bool m_bAbortDAQThread = false;
        /// <summary>
        /// Starts true so the first Launch call may create a thread; the thread clears it on entry
        /// and sets it again in its finally.
        /// </summary>
        protected static bool m_bDAQThreadExited = true;

        public WorkerThread(string strOptionalParameter, int iStartIndex)
        {
            OurWorkerThread = this;
            this.m_strOptionalParamter = strOptionalParameter;
            this.m_iStartIndex = iStartIndex;
        }

        public static bool IsDAQThreadRunning
        {
            get { return m_bIsDAQThreadRunning; }
            set { m_bIsDAQThreadRunning = value; }
        }

        /// <summary>
        /// Checked only between passes of the loop in AlwaysRunningThreadProc_RtlSdr, so setting it
        /// does not cut short a pass already under way.
        /// </summary>
        public static bool AbortDAQThread
        {
            get { return m_bAbortDAQThread; }
            set { m_bAbortDAQThread = value; }
        }

        public static bool DAQThreadExited
        {
            get { return m_bDAQThreadExited; }
            set { m_bDAQThreadExited = value; }
        }

        // Launched from main form after gui starts to initiate a worker thread which will remain alive the entire time the GUI is 
        // running.The worker thread monitors all the various controls and launches information capture / display at the appropriate times.
        public static bool Launch_AlwaysRunningThreadProc(string strOptionalParameter, int iStartIndex)
        {
            // The instance is created once; on later calls the parameters are ignored and the
            // first instance's values stay.
            if (OurWorkerThread == null)
            {
                OurWorkerThread = new WorkerThread(strOptionalParameter, iStartIndex);
            }

            // A new thread starts only after the previous one has run its finally. The abort flag
            // is cleared first because that finally leaves it set to true.
            if (DAQThreadExited)
            {
                AbortDAQThread = false;
                m_thdWorker = new Thread(OurWorkerThread.AlwaysRunningThreadProc_RtlSdr);
                m_thdWorker.Start( );
            }

            // Returns true whether or not a thread was started.
            return true;
        }

        /// <summary>
        /// Requests a stop and waits up to ten seconds. One pass of the polling loop can wait up to
        /// thirty seconds for the scanner without looking at the abort flag, so the join can time
        /// out. In that case the thread is aborted and marked exited here, so a later Launch is not
        /// blocked.
        /// </summary>
        public void OurAbort()
        {
            AbortDAQThread = true;

            if (m_thdWorker != null)
            {
                TimeSpan ts = new TimeSpan(0, 0, 10);
                if (!m_thdWorker.Join(ts))
                {
                    m_thdWorker.Abort();
                    DAQThreadExited = true;
                }
            }
        }

        /// <summary>
        /// Repeats RunOneDaq while it returns true and no abort is asked for; any exception ends the
        /// loop silently. The finally resets the flags so Launch can start a fresh thread.
        /// </summary>
        public void AlwaysRunningThreadProc_RtlSdr()
        {
            // Cleared at entry so Launch sees the thread as alive for as long as it runs.
            DAQThreadExited = false;

            string strOptionalParamter = this.m_strOptionalParamter;
            int iStartIndex = this.m_iStartIndex;

            try
            {
                AbortDAQThread = false;
                DAQThreadExited = false;
                IsDAQThreadRunning = true;
                
                try
                {
                    // Each pass returns true while the scanner is scanning or still starting, and
                    // false on a reported error or a timeout, which ends the loop. When the
                    // scanner is already scanning, a pass returns at once without sleeping, so
                    // passes follow one another back to back.
                    do
                    {
                    } while (!AbortDAQThread && RunOneDaq());
                }
                catch (Exception ex1)
                {}
            }
            catch (Exception ex)
            { }
            finally
            {
                // The abort flag is left true on exit, which is why Launch resets it before
                // starting a new thread.
                AbortDAQThread = true;
                DAQThreadExited = true;
                IsDAQThreadRunning = false;
            }                   
        }

        public bool RunOneDaq()
        {
            return RTLSubThreadProc_OneTimeRealMode_SpectrumAnalysis( );
        }

        /// <summary>
        /// Polls the native library: it returns true as soon as the library reports scanning or
        /// code -2, and waits in one-second steps while the code is 0. After a message box it
        /// returns false on any other code, or once the code has stayed 0 for more than thirty
        /// seconds.
        /// </summary>
        public static bool RTLSubThreadProc_OneTimeRealMode_SpectrumAnalysis( )
        {
            try
            {
                DateTime time = DateTime.Now;
                TimeSpan elapsed_mS = new TimeSpan(0);

                int iErrorCode;

                do
                {
                    if (1 == PInvoke_NanRtlLib.nanrtl_IsScanning()) 
                    {
                        break;
                    }

                    // The native status is a uint, and the cast to int turns 0xFFFFFFFF into -1
                    // and 0xFFFFFFFE into -2, which is how the cases below match. PrepData tests
                    // the same 0xFFFFFFFF pattern as uint.MaxValue.
                    iErrorCode = (int) PInvoke_NanRtlLib.nanrtl_GetErrorCode();
 
                    switch (iErrorCode)
                    {
                        case -1:
                            // The radio has failed to retune
                            {
                                Debug.WriteLine("Status: nanrtl_IsScanning() -- DONGLE HAS FAILED TO RETUNE");
                                // The message box is modal and runs on this worker thread, so the
                                // pass blocks until the user closes it.
                                MessageBox.Show("The application is having difficulty communicating with the wireless USB dongle.  For normal operation it is necessary to repeatedly force the radio to retune, and that is now failing.  It may become necessary to reinstall the USB driver for the wireless dongle -- please refer to the following link for assistance:\n\nhttp://support.example/faq/software-installation/.", "ERROR - BAD RETUNE [Error Code: 101]", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return false; 
                            }

                        // Returning true without sleeping hands control back to the outer loop,
                        // which calls straight back in.
                        case -2:
                            // We haven't started scanning yet
                            {
                                Debug.WriteLine("Status: nanrtl_IsScanning() -- Waiting for scanner to start.");
                                return true;
                            }

                        // Any code other than 0, -1 and -2 lands here.
                        default:
                            Debug.WriteLine("Status: nanrtl_IsScanning() -- Default case code #1 -- Report This.");
                            MessageBox.Show("Internal error. " + "ERROR - INTERNAL [Error Code: 103]", "ERROR - INTERNAL [Error Code: 103]", MessageBoxButtons.OK, MessageBoxIcon.Error);                            
                            return false;

                        // Code 0 with scanning not yet set means keep waiting: fall through to the
                        // timeout check and the one-second sleep.
                        case 0:
                            {
                                break;
                            }
                    }

                    // Measured from the start of this call, so with one-second sleeps roughly
                    // thirty polls happen before it gives up.
                    elapsed_mS = DateTime.Now - time;
                    if (elapsed_mS.TotalSeconds > 30)
                    {
                        // Scanner failed to start.
                        Debug.WriteLine("Status: nanrtl_IsScanning() -- Scanner failed to start (scanning)...");
                        MessageBox.Show("Scanner failed to start. " + "ERROR - SCANNER FAILED [Error Code: 104]", "ERROR - SCANNER FAILED [Error Code: 104]", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }

                    Thread.Sleep(1000);

                } while (true);

                return true;
            }
            catch (Exception ex)
            {
                // Any exception costs a five-second pause, and the pass still returns true so the
                // outer loop keeps running.
                Thread.Sleep(5000);
            }

            return true;
        }

        /// <summary>
        /// Fills the noise vector only on the first call; later calls leave it untouched, whatever
        /// bounds they pass. Each value comes from Random.Next, so it lies between min inclusive
        /// and max exclusive.
        /// </summary>
        private static void data_rtlsdr_CreateNoiseVector(int min, int max)
        {
            if (s_aiNoiseSignalStrengthsDbm == null)
            {
                s_aiNoiseSignalStrengthsDbm = new int[DeviceRTLSDR.MAX_NUM_SWEEP_BUCKETS];

                lock (syncLock)
                {
                    // Thread-safe usage of the random number generator
                    for (int ii = 0; ii < DeviceRTLSDR.MAX_NUM_SWEEP_BUCKETS; ii++)
                    {
                        s_aiNoiseSignalStrengthsDbm[ii] = Rand_Num.Next(min, max);
                    }
                }
            }
        }


        //-------------------FILTER-1-------------------------------
        public static int data_ApplyBaselineFilter_1(ref int[] aiAmplitudes_dBm, int iInputLength, int iBaseline_dBm)
        {
            // Holds one entry per sample below the baseline, so iInputLength must not exceed
            // NUM_SWEEP_BUCKETS_Display whenever that many samples can sit below it.
            int[] aiBelowBaselineDistanceValues = new int[DeviceRTLSDR.NUM_SWEEP_BUCKETS_Display];
            int iMaxVariance_dBm = 0;
            int ii = 0;
            int iMedian = 0;
            int iNFoundBelowBaseline = 0;

            // 1. Find samples below the baseline, store their "distance from the baseline" and count them
            for (ii = 0; ii < iInputLength; ii++)
            {
                if (aiAmplitudes_dBm[ii] < iBaseline_dBm)
                {
                    int iDifference = Math.Abs(iBaseline_dBm - aiAmplitudes_dBm[ii]);
                    aiBelowBaselineDistanceValues[iNFoundBelowBaseline++] = iDifference;
                }
            }

            // 2. Compute the Median of all the "distances from the baseline" for all values below the baseline
            if (iNFoundBelowBaseline > 0)
            {
                iMedian = (int)ComputeMedian(aiBelowBaselineDistanceValues, iNFoundBelowBaseline);
            }

            // 3. Allowed variance from the baseline, in dBm
            iMaxVariance_dBm += 3;

            // For samples above the baseline which are within (iMaxVariance_dBm), pull them to a quarter of their distance;
            // For samples below the baseline, pull them to a quarter of their distance;
            for (ii = 0; ii < iInputLength; ii++)
            {
                // The pull truncates toward zero. With a baseline of -100, a sample of -97 is 3
                // above, 3/4.0 = 0.75 becomes 0, so it lands on -100. A sample of -96 is 4 above,
                // beyond the allowed 3, and stays as it is. A sample of -108 is 8 below and
                // becomes -100 - 2 = -102. The array changes in place, and the returned length is
                // always the input length.
                int iDifference = Math.Abs(aiAmplitudes_dBm[ii] - iBaseline_dBm);

                if (aiAmplitudes_dBm[ii] > iBaseline_dBm)
                {
                    if (iDifference <= iMaxVariance_dBm)
                    {
                        aiAmplitudes_dBm[ii] = iBaseline_dBm + (int)(iDifference / 4.0);
                    }
                }
                else
                {
                    if (aiAmplitudes_dBm[ii] < iBaseline_dBm)
                    {
                        aiAmplitudes_dBm[ii] = iBaseline_dBm - (int)(iDifference / 4.0);
                    }
                    else
                    {
                        // The sample is precisely equal to the baseline
                    }
                }
            }

            return iInputLength;
        }


        //-------------------FILTER-2-------------------------------
        public static int data_ApplyBaselineFilter_2(ref int[] aiAmplitudes_dBm, int iInputLength, int iBaseline_dBm)
        {

            // Clamps from below only: with a baseline of -100, -110 becomes -100, while -95 and
            // -100 are left alone.
            for ( int ii = 0; ii < iInputLength; ii++ )
            {
                if ( aiAmplitudes_dBm[ii] < iBaseline_dBm )
                {
                    // The sample is less than the baseline, so just replace it with the baseline value
                    aiAmplitudes_dBm[ii] = iBaseline_dBm;
                }
            }

            return iInputLength;
        }


        //-------------------FILTER-3-------------------------------

        private static int ValleyHeightRHS(int[] aiAmplitudes_dBm, int iIndex, int iLastIndex, int iBaseline_dBm)
        {
            // Counts samples to the right of iIndex while each stays at or below the baseline and
            // is not lower than the one before it. With a baseline of -100 and values -110, -108,
            // -105, -103, -90 starting at iIndex, the count is 3, stopping at -90.
            int iHeightRHS = 0;
            int ii = iIndex + 1;
            int iIndexPrev = iIndex;

            // iLastIndex bounds the walk so it never reads past the array end; equal neighbours
            // keep the walk going.
            while (ii <= iLastIndex)
            {
                // Is 'ii' Less Than The Baseline? If so, keep iterating, to find the height of the 'valley'
                if (aiAmplitudes_dBm[ii] > iBaseline_dBm || aiAmplitudes_dBm[ii] < aiAmplitudes_dBm[iIndexPrev])
                {
                    break;
                }

                iHeightRHS++;
                iIndexPrev = ii;
                ii++;
            }

            return iHeightRHS;
        }

        private static int ValleyHeightLHS(int[] aiAmplitudes_dBm, int iIndex, int iBaseline_dBm)
        {
            // Mirror of ValleyHeightRHS that walks left instead, with index 0 bounding the walk.
            int iHeightLHS = 0;
            int ii = iIndex - 1;
            int iIndexPrev = iIndex;

            while (ii >= 0)
            {
                // Is 'ii' Less Than The Baseline? If so, keep iterating, to find the height of the 'valley'
                if (aiAmplitudes_dBm[ii] > iBaseline_dBm || aiAmplitudes_dBm[ii] < aiAmplitudes_dBm[iIndexPrev])
                {
                    break;
                }

                iHeightLHS++;
                iIndexPrev = ii;
                ii--;
            }

            return iHeightLHS;
        }

        /// <summary>
        /// A sample equal to the baseline still qualifies, because only values strictly above it
        /// are rejected. Both sides must rise for at least s_iMIN_VALLEY_HEIGHT samples, and the
        /// two counts come back through the ref arguments so the caller can size the fill.
        /// </summary>
        private static bool IsPotentialValley(int[] aiAmplitudes_dBm, int iInputLength, int iIndex, int iBaseline_dBm, ref int iHeightLHS, ref int iHeightRHS)
        {
            if (aiAmplitudes_dBm[iIndex] > iBaseline_dBm)
            {
                // Any 'canidate point' that is not below the baseline is NOT a valley
                return false;
            }

            iHeightLHS = ValleyHeightLHS(aiAmplitudes_dBm, iIndex, iBaseline_dBm);
            iHeightRHS = ValleyHeightRHS(aiAmplitudes_dBm, iIndex, iInputLength - 1, iBaseline_dBm);

            if (iHeightLHS >= s_iMIN_VALLEY_HEIGHT && iHeightRHS >= s_iMIN_VALLEY_HEIGHT)
            {
                // Candidate is part of a potential valley!
                return true;
            }

            return false;
        }

        public static int data_ApplyBaselineFilter_3(ref int[] aiAmplitudes_dBm, int iInputLength, int iBaseline_dBm)
        {
            int iLHS = 0;
            int iRHS = 0;

            try
            {
                // Starting and stopping s_iMIN_VALLEY_HEIGHT from the ends leaves room for the
                // minimum rise on each side.
                for (int ii = s_iMIN_VALLEY_HEIGHT; ii < iInputLength - s_iMIN_VALLEY_HEIGHT; ii++)
                {
                    iLHS = 0;
                    iRHS = 0;

                    if (IsPotentialValley(aiAmplitudes_dBm, iInputLength, ii, iBaseline_dBm, ref iLHS, ref iRHS))
                    {
                        // We found a 'valley' -- fill it with the average of its left and right edges
                        int iEdgeValue = (aiAmplitudes_dBm[ii - iLHS] + aiAmplitudes_dBm[ii + iRHS]) / 2;

                        // The fill runs from the left edge up to the sample just before the right
                        // edge, so the right edge keeps its own value.
                        for (int jj = (ii - iLHS); jj < (ii + iRHS); jj++)
                        {
                            aiAmplitudes_dBm[jj] = iEdgeValue;
                        }

                        // Together with the loop's own increment, this resumes the scan one past
                        // the right edge, so a filled valley is not examined again.
                        ii += iRHS;
                    }
                }
            }
            catch (Exception)
            {
            }

            return iInputLength;
        }


        /// <summary>
        /// Builds a fresh generator on every call, separate from Rand_Num and its lock.
        /// </summary>
        public static int Random_Dbm(int min, int max)
        {
            Random random = new Random();
            return random.Next(min, max);
        }

        public static void data_SmoothInvertedPeaks(long[] ai64FreqsHz, int[] aiSignalStrengthsDbm, int iNBuckets, int[] aiIndices_InvertedPeaks, int iNInvertedPeaks)
        {
            try
            {
                if (iNBuckets < 1)
                {
                    return;
                }

                // Sweeps of fewer than 50 buckets are left as they are.
                if (iNBuckets < 50)
                {
                    return;
                }

                int[] aiClimbValues = new int[SIZE_MEDIAN_ARRAYS];
                int[] aiDescendValues = new int[SIZE_MEDIAN_ARRAYS];
                int iMedianClimb = -130;

                // Derived spans, for example 1000 buckets over 9 MHz: the span divided by 900 kHz
                // is 10 and by 450 kHz is 20. That makes dNBucketsClimb = 1000 / 20 = 50 buckets,
                // about 450 kHz, and dNBucketsDescend = 1000 / 10 = 100 buckets, about 900 kHz.
                double d64FreqRange_Hz = ai64FreqsHz[iNBuckets - 1] - ai64FreqsHz[0];
                double d64BandwidthClimb_Hz = (d64FreqRange_Hz / 900000);
                double d64BandwidthDescend_Hz = (d64FreqRange_Hz / 450000);

                double dNBucketsClimb = (iNBuckets / d64BandwidthDescend_Hz);
                double dNBucketsDescend = (iNBuckets / d64BandwidthClimb_Hz);

                // For Each Inverted Peak
                for (int iPeakCounter = 0; iPeakCounter < iNInvertedPeaks; iPeakCounter++)
                {
                    int iRawIndexOfPeak = aiIndices_InvertedPeaks[iPeakCounter];

                    // The left block of five starts the climb distance plus five before the peak,
                    // and the right block starts the climb distance after it. With a distance of
                    // 50 and a peak at 300, the blocks begin at 245 and 350.
                    int iRawIndex_LHS_Start = iRawIndexOfPeak - (int)dNBucketsClimb - SIZE_MEDIAN_ARRAYS;
                    int iRawIndex_RHS_Start = iRawIndexOfPeak + (int)dNBucketsClimb;

                    // Peaks whose blocks would reach the first or the last sample are skipped.
                    if (iRawIndex_LHS_Start > 0 && iRawIndex_RHS_Start + SIZE_MEDIAN_ARRAYS < iNBuckets - 1)
                    {
                        // Collect the values at the start of the LHS and the start of the RHS
                        for (int ii = 0; ii < SIZE_MEDIAN_ARRAYS; ii++)
                        {
                            aiClimbValues[ii] = aiSignalStrengthsDbm[iRawIndex_LHS_Start + ii];
                            aiDescendValues[ii] = aiSignalStrengthsDbm[iRawIndex_RHS_Start + ii];
                        }

                        // Find the median of the values going down the LHS, and going up the RHS
                        int iMedianDescend = (int)ComputeMedian(aiClimbValues, SIZE_MEDIAN_ARRAYS);
                        iMedianClimb = (int)ComputeMedian(aiDescendValues, SIZE_MEDIAN_ARRAYS);
                        // The lower of the two side medians becomes the floor for this peak.
                        int iLower = Math.Min(iMedianDescend, iMedianClimb);

                        // Raise all values from the LHS start that are below the lower median
                        for (int ii = 0; ii < (int)dNBucketsDescend; ii++)
                        {
                            int iEvenOdd = 0;
                            if ((ii & 1) == 1)
                            {
                                iEvenOdd = iLower + 1;
                            }
                            else
                            {
                                iEvenOdd = iLower - 1;
                            }

                            if (aiSignalStrengthsDbm[iRawIndex_LHS_Start + ii] < iLower)
                            {
                                aiSignalStrengthsDbm[iRawIndex_LHS_Start + ii] = iEvenOdd;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            { }
        }

                
        /// <summary>
        /// Returns how many notch indices were written to aiIndices_InvertedPeaks, at most
        /// iMaxInvertedPeaks. Fewer than 50 buckets gives 0, and an exception ends the search but
        /// keeps the count found so far.
        /// </summary>
        public static int data_FindInvertedPeaks(long[] ai64FreqsHz, int[] aiSignalStrengthsDbm, int iNBuckets, ref int[] aiIndices_InvertedPeaks, int iMaxInvertedPeaks)
        {
            int iFoundInvertedPeaks = 0;

            try
            {
                if (iNBuckets < 1)
                {
                    return 0;
                }
                if (iNBuckets < 50)
                {
                    return 0;
                }
                double FREQ_RANGE = (ai64FreqsHz[iNBuckets - 1] - ai64FreqsHz[0]); // Hz
                // Buckets per 2.5 MHz: 1000 buckets spanning 10 MHz make 4 windows, so 250 buckets
                // per window with a midpoint 125 past the window start.
                double NUM_BUCKETS_PER_WINDOW = iNBuckets / (FREQ_RANGE / WINDOW_HZ); // 2.5e6

                // Search in 2.5 MHz windows, using a sliding window which slides by one bucket at a time,
                // or past the whole window once a notch has been found.

                int iSUPER_Start = 0;
                int iSUPER_End = iSUPER_Start + (int)NUM_BUCKETS_PER_WINDOW;
                int iLowestIndex = iSUPER_Start;
                int iLowestStrength = 9999;
                bool bFoundPeak = false;

                int iMidWindow = iSUPER_Start + (int)NUM_BUCKETS_PER_WINDOW / 2;

                // A notch is only accepted when its minimum lies in the middle of the window, not at either end.
                do
                {
                    // 1. Search this 2.5 MHz window for the lowest point
                    for (int ii = iSUPER_Start; ii < iSUPER_End; ii++)
                    {
                        // If we found a lower value, then consider it to be a candidate for the "notch"
                        if (aiSignalStrengthsDbm[ii] <= iLowestStrength)
                        {
                            iLowestStrength = aiSignalStrengthsDbm[ii];
                            iLowestIndex = ii;
                        }
                    }


                    // CONTROLLED SWEEP WITH ERROR MARGIN
                    if (iLowestIndex >= (iMidWindow - 2) && iLowestIndex <= (iMidWindow + 2))
                    {
                        // Found a notch which is between the lowest point in the left window, and the lowest area in the right window!
                        if (aiSignalStrengthsDbm[iMidWindow] + 4 < aiSignalStrengthsDbm[iSUPER_Start] &&
                            aiSignalStrengthsDbm[iMidWindow] + 4 < aiSignalStrengthsDbm[iSUPER_End])
                        {
                            // Tell the 'while' loop we've found the notch.
                            bFoundPeak = true;

                            // Don't record or count it if we don't have room.
                            if (iFoundInvertedPeaks < iMaxInvertedPeaks)
                            {
                                // Once the output array is full, further notches still move the
                                // window along but are not recorded.
                                aiIndices_InvertedPeaks[iFoundInvertedPeaks] = iLowestIndex;

                                // Increment the number of found notches in the loop.
                                iFoundInvertedPeaks++;
                            }
                        }
                    }

                    // A hit jumps a whole window so the same notch is not found twice; a miss
                    // slides the window by one bucket.
                    if (bFoundPeak)
                    {
                        // If you found a notch, then scoot the search window past the area of the notch you just found.
                        iSUPER_Start = iSUPER_End; // Skip the window past the found notch
                    }
                    else
                    {
                        // If you didn't find a notch, scoot the search window by smaller increments to find the notch.
                        iSUPER_Start++;
                    }

                    iSUPER_End = iSUPER_Start + (int)NUM_BUCKETS_PER_WINDOW;
                    iMidWindow = iSUPER_Start + (int)NUM_BUCKETS_PER_WINDOW / 2;
                    iLowestStrength = 9999;
                    iLowestIndex = iSUPER_Start;
                    bFoundPeak = false;

                } while (iSUPER_End <= iNBuckets);
            }
            catch (Exception ex)
            { }

            return iFoundInvertedPeaks;
        }

        /// <summary>
        /// Closes frequency jumps. Any step between neighbours of at least four times the average
        /// spacing is subtracted from that bucket and every later one, so the two neighbours end up
        /// at the same frequency. Later differences are unchanged by the shift, so each step is
        /// tested at its true size. Amplitudes and the count are left untouched.
        /// </summary>
        public static int data_rtlsdr_FixGaps(
            ref long[] ai64FreqsHz,
            ref int[] aiSignalStrengthsDbm,
            ref int iNBuckets)
        {
            int iNumberNotable = 0;
            // Threshold from the whole span, taken before any shifting. With 1000 buckets over 10
            // MHz the average spacing is 10,000 Hz and the threshold 40,000 Hz, so a 50,000 Hz
            // step shifts the rest down by 50,000. At least one bucket is required.
            long i64GapSizeHZ = (ai64FreqsHz[iNBuckets - 1] - ai64FreqsHz[0]) / iNBuckets * 4;

            for (int ii = 0; ii < (iNBuckets - 1); ii++)
            {
                long i64GapHz = ai64FreqsHz[ii + 1] - ai64FreqsHz[ii];

                if (i64GapHz >= i64GapSizeHZ)
                {
                    // There is a gap here... 
                    // 1. Record the amount of the gap HZ per bucket
                    iNumberNotable++;

                    for (int jj = (ii + 1); jj < iNBuckets; jj++)
                    {
                        ai64FreqsHz[jj] = ai64FreqsHz[jj] - i64GapHz;
                    }
                }
            }

            return iNBuckets;
        }

        /// <summary>
        /// Allocates the shared display arrays once, with 42000 slots, and sets the first iNBuckets
        /// amplitudes to -115. Frequencies are left as they were, and iNBuckets must not exceed
        /// 42000.
        /// </summary>
        public static void ResetSpectrumAmplitudes(int iNBuckets)
        {
            if (s_ai64FrequencyValuesHZ == null)
            {
                s_ai64FrequencyValuesHZ = new Int64[42000];
            }
            if (s_aiAmplitudeValues_dBm == null)
            {
                s_aiAmplitudeValues_dBm = new int[42000];
            }

            for (int ii = 0; ii < iNBuckets; ii++)
            {
                s_aiAmplitudeValues_dBm[ii] = -115;
            }
        }

        /// <summary>
        /// Sorts a copy of the first iNElems entries and takes the middle one, or the average of
        /// the two middle ones for an even count; the input array keeps its order. iNElems must be
        /// between 1 and the array length, since 0 reads index -1.
        /// </summary>
        public static double ComputeMedian(double[] aiArrayOfInts, int iNElems)
        {
            double iMedian = 0;

            double[] aiSortedArrayOfInts = new double[aiArrayOfInts.Length];
            aiSortedArrayOfInts = (double[])aiArrayOfInts.Clone();
            Array.Sort(aiSortedArrayOfInts, 0, iNElems);

            if (iNElems % 2 == 0)
            {
                // even number - average 2 numbers
                iMedian = aiSortedArrayOfInts[iNElems / 2] + aiSortedArrayOfInts[(iNElems / 2) - 1];
                iMedian /= 2;
            }
            else
            {
                // odd number - pick middle number
                iMedian = aiSortedArrayOfInts[iNElems / 2];
            }

            return iMedian;
        }

        public static float ComputeMedian(float[] aiArrayOfInts, int iNElems)
        {
            float iMedian = 0;

            float[] aiSortedArrayOfInts = new float[aiArrayOfInts.Length];
            aiSortedArrayOfInts = (float[])aiArrayOfInts.Clone();
            Array.Sort(aiSortedArrayOfInts, 0, iNElems);

            if (iNElems % 2 == 0)
            {
                // even number - average 2 numbers
                iMedian = aiSortedArrayOfInts[iNElems / 2] + aiSortedArrayOfInts[(iNElems / 2) - 1];
                iMedian /= 2;
            }
            else
            {
                // odd number - pick middle number
                iMedian = aiSortedArrayOfInts[iNElems / 2];
            }

            return iMedian;
        }

        /// <summary>
        /// Integer version, where the even-count average truncates: [3, 1, 4, 2] sorts to 1, 2, 3,
        /// 4 and gives (2 + 3) / 2 = 2.
        /// </summary>
        public static int ComputeMedian(int[] aiArrayOfInts, int iNElems)
        {
            int iMedian = 0;

            int[] aiSortedArrayOfInts = new int[aiArrayOfInts.Length];
            aiSortedArrayOfInts = (int[])aiArrayOfInts.Clone();
            Array.Sort(aiSortedArrayOfInts, 0, iNElems);

            if (iNElems % 2 == 0)
            {
                // even number - average 2 numbers
                iMedian = aiSortedArrayOfInts[iNElems / 2] + aiSortedArrayOfInts[(iNElems / 2) - 1];
                iMedian /= 2;
            }
            else
            {
                // odd number - pick middle number
                iMedian = aiSortedArrayOfInts[iNElems / 2];
            }

            return iMedian;
        }

        /******************************************************
         * 
         * GetRawData
         * 
         *****************************************************/
        public static bool GetRawData(
             ref long i64StartFreqHz, ref long i64EndFreqHz, ref long i64NBuckets, ref long i64StepSizeHZ)
        {
            try
            {
                // Outputs are zeroed first. The finally caches them on every exit, so an early
                // false return caches a count and step of 0 together with whatever start and end
                // the caller passed in.
                i64NBuckets = 0;
                i64StepSizeHZ = 0;

                try
                {
                    // Check if a new scan is available...
                    g_iCount_ScanResults = (int)PInvoke_NanRtlLib.nanrtl_GetScanData(         g_ai64FreqsHz, g_aiSignalStrengthsDbm, DeviceRTLSDR.MAX_NUM_SWEEP_BUCKETS); 

                    if (g_iCount_ScanResults == 0)
                    {                  
                        return false;
                    }

                    data_rtlsdr_FixGaps(ref g_ai64FreqsHz, ref g_aiSignalStrengthsDbm, ref g_iCount_ScanResults);

                    // Allocates the display arrays on first use and pre-fills the display-sized
                    // range with -115 before either the condense or the copy writes into them.
                    ResetSpectrumAmplitudes(DeviceRTLSDR.NUM_SWEEP_BUCKETS_Display);

                    i64NBuckets = g_iCount_ScanResults;

                    // Sweeps longer than the display are condensed; shorter ones are copied one to
                    // one.
                    if (g_iCount_ScanResults > DeviceRTLSDR.NUM_SWEEP_BUCKETS_Display)
                    {
                        int iSuggestedFinalSize = DeviceRTLSDR.NUM_SWEEP_BUCKETS_Display;

                        int iFinalSize = CondenseRawData(
                            g_aiSignalStrengthsDbm,
                            g_ai64FreqsHz,
                            g_iCount_ScanResults,
                            ref s_aiAmplitudeValues_dBm,
                            ref s_ai64FrequencyValuesHZ,
                            iSuggestedFinalSize);

                        // If condensing still yields more points than the display holds, the
                        // target shrinks by one and the condense runs again until the result fits.
                        while (iFinalSize > DeviceRTLSDR.NUM_SWEEP_BUCKETS_Display)
                        {
                            iSuggestedFinalSize--;

                            iFinalSize = CondenseRawData(
                                g_aiSignalStrengthsDbm,
                                g_ai64FreqsHz,
                                g_iCount_ScanResults,
                                ref s_aiAmplitudeValues_dBm,
                                ref s_ai64FrequencyValuesHZ,
                                iSuggestedFinalSize);
                        }

                        i64NBuckets = iFinalSize;
                    }
                    else
                    {
                        for (int ii = 0; ii < i64NBuckets; ii++)
                        {
                            s_ai64FrequencyValuesHZ[ii] = g_ai64FreqsHz[ii];
                            s_aiAmplitudeValues_dBm[ii] = g_aiSignalStrengthsDbm[ii];
                        }
                    }

                    i64StartFreqHz = s_ai64FrequencyValuesHZ[0];
                    i64EndFreqHz = s_ai64FrequencyValuesHZ[(int)i64NBuckets - 1];
                    // Integer step over the sweep: 100,000,000 to 102,000,000 Hz across 1000
                    // buckets gives 2000 Hz.
                    i64StepSizeHZ = (i64EndFreqHz - i64StartFreqHz) / i64NBuckets;
                }
                catch (Exception ex)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
            finally
            {
                // Store results for use if/when update fails and we need
                // to render this from cached data instead
                s_i64StartFreqHz_Prev = i64StartFreqHz;
                s_i64EndFreqHz_Prev = i64EndFreqHz;
                s_i64NBuckets_Prev = i64NBuckets;
                s_i64StepSizeHZ_Prev = i64StepSizeHZ;
            }

            return true;
        }

        /******************************************************
         * 
         * CondenseRawData
         * 
         *****************************************************/
        public static int CondenseRawData(
            int[] aiInput,
            long[] ai64FreqsHZ,
            int iInputLength,
            ref int[] aiOutputDbm,
            ref long[] ai64OutputHZ,
            int iSuggestedFinalSize)
        {
            int iWindowHertz = 0;

            // Picks the window, in samples, so that one maximum per window fits the target. 2500
            // inputs for a target of 1000 give floor(2.5) = 2, and since 2500 / 2 = 1250 exceeds
            // 1000, the window becomes 3.
            iWindowHertz = (int)Math.Floor((double)iInputLength / (double)iSuggestedFinalSize);
            if (iWindowHertz < 1)
            {
                iWindowHertz = 1;
            }
            if ((iInputLength / iWindowHertz) > iSuggestedFinalSize)
            {
                iWindowHertz = iWindowHertz + 1;
            }

            // Only an exact two-to-one target duplicates each sample and its frequency.
            if (iSuggestedFinalSize == (2 * iInputLength))
            {
                // DOUBLE THE SIZE WE GENERATE ONLY
                for (int ii = 0; ii < iInputLength; ii++)
                {
                    int iCrossIndex = ii * 2;
                    aiOutputDbm[iCrossIndex] = aiInput[ii];
                    aiOutputDbm[iCrossIndex + 1] = aiInput[ii];
                    ai64OutputHZ[iCrossIndex] = ai64FreqsHZ[ii];
                    ai64OutputHZ[iCrossIndex + 1] = ai64FreqsHZ[ii];
                }
                return iSuggestedFinalSize;
            }

            // Input that already fits is copied unchanged, and its own length is returned.
            if (iInputLength <= iSuggestedFinalSize)
            {
                // NOT DOUBLING, AND THE DATA FITS -- COPY IT AS IS
                for (int ii = 0; ii < iInputLength; ii++)
                {
                    aiOutputDbm[ii] = aiInput[ii];
                    ai64OutputHZ[ii] = ai64FreqsHZ[ii];
                }
                return iInputLength;
            }

            int iOutputCounter = 0;
            int ik = 0;

            // STEPPING THROUGH 'window' NUMBER OF PLOT POINTS AT A TIME
            while (ik < iInputLength)
            {
                int iMAX = -99999;

                for (int ij = ik; ij < (ik + iWindowHertz); ij++)
                {
                    if (ij >= iInputLength)
                    {
                        return iOutputCounter;
                    }
                        
                    if (aiInput[ij] > iMAX)
                    {
                        ai64OutputHZ[iOutputCounter] = ai64FreqsHZ[ij];
                        iMAX = aiInput[ij];
                        aiOutputDbm[iOutputCounter] = iMAX;
                    }
                }

                iOutputCounter++;
                ik = (ik + iWindowHertz);
            }

            return iOutputCounter;
        }

        ///*****************************************
        // * 
        // * PrepData - Called after new data successfully 
        // * captured and stored in plot buckets
        // * 
        // *****************************************/
        public static bool PrepData(bool bPerformSingleScan)
        {
            // Returns true on every path: a native error of uint.MaxValue, no data, an empty sweep
            // or an exception. Its result therefore cannot tell a drawn trace from a skipped one,
            // and DoFullSpectrum's result is not checked.
            long i64NBuckets = 0;
            long i64StepSizeHZ = 0;
            long i64StartFreqHz = 0;
            long i64EndFreqHz = 0;

            try
            {
                // If there is an existing dongle error, stop.
                if (PInvoke_NanRtlLib.nanrtl_GetErrorCode() == uint.MaxValue)
                {
                    // If the device is not connected, stop here
                    return true;
                }

                if (!GetRawData(ref i64StartFreqHz, ref i64EndFreqHz, ref i64NBuckets, ref i64StepSizeHZ))
                {
                    // Got no data
                    return true;
                }

                if (i64NBuckets < 1)
                {
                    return true;
                }

                // Draw initial/baseline spectrum
                DeviceRTLSDR.NBucketsThisTrace = i64NBuckets;
                // The bucket count is stored in DeviceRTLSDR before the spectrum is handed over.
                DoFullSpectrum((int)i64NBuckets, bPerformSingleScan);

            }
            catch (Exception ex)
            {
                return true;
            }

            return true;
        }
        
        public static bool DoFullSpectrum(int iNBuckets, bool bPerformSingleScan)
        {


            try
            {                
                // The baseline is refreshed on every call, before any early return.
                DeviceRTLSDR.ScanBaselineValue_dBm = DeviceRTLSDR.GetScanBaselineValue();
               
                // A change in bucket count resizes and resets the current results. A count of 0 is
                // rejected only on this path, when it differs from the stored count.
                if (iNBuckets != DeviceRTLSDR.SimpleBucketResults_Current.NumberOfBuckets)
                {
                    if (iNBuckets == 0)
                    {
                        return false;
                    }

                    DeviceRTLSDR.SimpleBucketResults_Current.NumberOfBuckets = iNBuckets;
                    DeviceRTLSDR.SimpleBucketResults_Current.Reset( );
                }

                // Update reads the shared display arrays that GetRawData just filled.
                if (!DeviceRTLSDR.SimpleBucketResults_Current.Update(s_ai64FrequencyValuesHZ, s_aiAmplitudeValues_dBm, false))
                {
                    return false;
                }

                // Display the updated data on the screen
                DeviceRTLSDR.RawSignalStrengths = s_aiAmplitudeValues_dBm;

                // Copy the current frequencies and signal strengths
                double[] a_dFreqs_MHz = new double[DeviceRTLSDR.NUM_SWEEP_BUCKETS_Display];
                long[] a_FreqsHz = new Int64[DeviceRTLSDR.NUM_SWEEP_BUCKETS_Display];
                int[] aSignalStrengthsDbm = new int[DeviceRTLSDR.NUM_SWEEP_BUCKETS_Display];

                DeviceRTLSDR.SimpleBucketResults_Current.FreqsHz.CopyTo(a_dFreqs_MHz, 0);
                for (int ii = 0; ii < iNBuckets; ii++)
                {
                   // The long cast truncates each frequency toward zero, and only the first
                   // iNBuckets entries are converted.
                   a_FreqsHz[ii] = (long)(a_dFreqs_MHz[ii]);
                }
                
                DeviceRTLSDR.SimpleBucketResults_Current.SignalStrengths_dBm.CopyTo(aSignalStrengthsDbm, 0);
            }
            catch (Exception ex)
            {
                return false;
            }

            return true;
        }
    }
}

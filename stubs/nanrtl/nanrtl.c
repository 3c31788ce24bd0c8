/*
 * Stand-in for the vendor library nan-rtl-lib-v2 with an RTL-SDR dongle, which can't be had here.
 * It exports only the functions the project calls. A thread sweeps [start_mhz, stop_mhz) at
 * tune_step_hz in tunes of about 2 MHz, calling back after each tune and after the sweep; the
 * amplitudes are whole dBm computed from frequency, a noise floor with a carrier at 100 MHz,
 * never 0. Built on Linux only, as nan-rtl-lib-v2.dll.so.
 */
#include <math.h>
#include <pthread.h>
#include <stdint.h>
#include <string.h>
#include <unistd.h>

#define MAX_POINTS 72000
#define TUNE_HZ 2000000
#define TUNE_TIME_US 50000

typedef int (*nanrtl_callback)(int iMsgID, int iParam);

static nanrtl_callback s_callback;
static uint32_t s_msgSubscanCompleted, s_msgScanDataCompleted;

static pthread_mutex_t s_lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_t s_thread;
static int s_running, s_stop, s_guiReady, s_newScan;
static int s_points, s_pointsPerTune, s_tunes, s_currentTune;
static int64_t s_freqsHz[MAX_POINTS];
static int32_t s_dbm[MAX_POINTS];

void nanrtl_WM_NAN_SUBSCAN_COMPLETED(uint32_t id) { s_msgSubscanCompleted = id; }
void nanrtl_WM_NAN_SCANDATA_COMPLETED(uint32_t id) { s_msgScanDataCompleted = id; }
void nanrtl_WM_NAN_DEVICEUNHEALTHY(uint32_t id) { (void)id; }
void nanrtl_WM_NAN_NONFATALERROR(uint32_t id) { (void)id; }
void nanrtl_WM_NAN_RETUNEFAILED(uint32_t id) { (void)id; }
void nanrtl_SetCallback(nanrtl_callback fn) { s_callback = fn; }
uint32_t nanrtl_Open(void *hwnd) { (void)hwnd; return 0; }
uint32_t nanrtl_Close(void) { return 0; }

static int32_t AmplitudeDbm(int64_t freqHz)
{
    double offsetMhz = (freqHz - 100000000) / 1e6;
    double dbm = -90 + 3 * sin(freqHz / 1e6 * 7) + 50 * exp(-offsetMhz * offsetMhz / 0.01);
    return (int32_t)lround(dbm);
}

static int Get(int (*field)(void)) { pthread_mutex_lock(&s_lock); int v = field(); pthread_mutex_unlock(&s_lock); return v; }
static int Running(void) { return s_running; }
static int CurrentTune(void) { return s_currentTune; }
static int Tunes(void) { return s_tunes; }
static int Stopping(void) { return s_stop; }
static int GuiReadyOrStopping(void) { return s_guiReady || s_stop; }

uint32_t nanrtl_IsScanning(void) { return Get(Running); }
uint32_t nanrtl_GetErrorCode(void) { return Get(Running) ? 0 : (uint32_t)-2; }
uint32_t nanrtl_GetCurrentTune(void) { return Get(CurrentTune); }
uint32_t nanrtl_GetTuneCount(void) { return Get(Tunes); }

uint32_t nanrtl_SetIsGuiReady(int32_t ready)
{
    pthread_mutex_lock(&s_lock);
    s_guiReady = ready;
    pthread_mutex_unlock(&s_lock);
    return 0;
}

/* Copies the first count points; callers pass a limit of at most MAX_POINTS. */
static uint32_t Copy(int count, int64_t freqsHz[], int32_t dbm[], uint32_t maxSize)
{
    if ((uint32_t)count > maxSize) count = (int)maxSize;
    memcpy(freqsHz, s_freqsHz, count * sizeof(int64_t));
    memcpy(dbm, s_dbm, count * sizeof(int32_t));
    return (uint32_t)count;
}

/* The points from the start of this sweep to the end of the current tune. */
uint32_t nanrtl_GetSubscanData(int64_t freqsHz[], int32_t dbm[], uint32_t maxSize)
{
    pthread_mutex_lock(&s_lock);
    int count = (s_currentTune + 1) * s_pointsPerTune;
    uint32_t n = Copy(count < s_points ? count : s_points, freqsHz, dbm, maxSize);
    pthread_mutex_unlock(&s_lock);
    return n;
}

/* The whole last sweep, once; 0 when there is no new one. */
uint32_t nanrtl_GetScanData(int64_t freqsHz[], int32_t dbm[], uint32_t maxSize)
{
    pthread_mutex_lock(&s_lock);
    uint32_t n = s_newScan ? Copy(s_points, freqsHz, dbm, maxSize) : 0;
    s_newScan = 0;
    pthread_mutex_unlock(&s_lock);
    return n;
}

/* Sweeps until stopped; the next sweep waits for nanrtl_SetIsGuiReady(1). No lock is held
 * across a callback, since the callback calls back into the library. */
static void *Sweep(void *arg)
{
    (void)arg;
    while (!Get(Stopping))
    {
        for (int tune = 0; tune < s_tunes && !Get(Stopping); tune++)
        {
            usleep(TUNE_TIME_US);
            pthread_mutex_lock(&s_lock);
            s_currentTune = tune;
            for (int i = tune * s_pointsPerTune; i < (tune + 1) * s_pointsPerTune && i < s_points; i++)
                s_dbm[i] = AmplitudeDbm(s_freqsHz[i]);
            pthread_mutex_unlock(&s_lock);
            if (s_callback) s_callback((int)s_msgSubscanCompleted, 0);
        }
        if (Get(Stopping)) break;

        pthread_mutex_lock(&s_lock);
        s_newScan = 1;
        s_guiReady = 0;
        pthread_mutex_unlock(&s_lock);
        if (s_callback) s_callback((int)s_msgScanDataCompleted, 0);
        while (!Get(GuiReadyOrStopping)) usleep(1000);
    }
    return NULL;
}

uint32_t nanrtl_StopDaqThread(void)
{
    pthread_mutex_lock(&s_lock);
    int running = s_running;
    s_stop = 1;
    pthread_mutex_unlock(&s_lock);
    if (running && !pthread_equal(pthread_self(), s_thread)) pthread_join(s_thread, NULL);
    pthread_mutex_lock(&s_lock);
    s_running = 0;
    pthread_mutex_unlock(&s_lock);
    return 0;
}

uint32_t nanrtl_StartDaqThread(int32_t gain_index, int32_t start_mhz, int32_t stop_mhz, int32_t tune_step_hz,
    int32_t real_time_persistence_time_ms, int32_t real_time_persistence_alpha, int32_t dc_suppress)
{
    (void)gain_index; (void)real_time_persistence_time_ms; (void)real_time_persistence_alpha; (void)dc_suppress;
    int64_t spanHz = (int64_t)(stop_mhz - start_mhz) * 1000000;
    if (tune_step_hz <= 0 || spanHz <= 0 || spanHz / tune_step_hz > MAX_POINTS) return 1;

    nanrtl_StopDaqThread();
    pthread_mutex_lock(&s_lock);
    s_points = (int)(spanHz / tune_step_hz);
    s_pointsPerTune = TUNE_HZ / tune_step_hz;
    s_tunes = (s_points + s_pointsPerTune - 1) / s_pointsPerTune;
    for (int i = 0; i < s_points; i++)
        s_freqsHz[i] = (int64_t)start_mhz * 1000000 + (int64_t)i * tune_step_hz;
    s_currentTune = 0;
    s_stop = 0;
    s_newScan = 0;
    s_guiReady = 1;
    s_running = pthread_create(&s_thread, NULL, Sweep, NULL) == 0;
    pthread_mutex_unlock(&s_lock);
    return s_running ? 0 : 1;
}

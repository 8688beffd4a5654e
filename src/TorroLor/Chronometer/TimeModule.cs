/*
 * Keeps a server-anchored game clock and play-time counters in a singleton created by Init. The
 * constructor builds a hidden persistent GameObject with a ChronometerBehaviour, which registers
 * itself back. From then on, that component's Update drives Tick, which turns frame time into
 * whole seconds added to spendedTime, sessionTime and afterResumeTime. Validate asks the component
 * for server time, and the result comes back through SetServerTime, ServerNotAvailable or
 * ServerAnswerNotCorrect, each raising OnChronometerUpdate. ActualTime is serverTime plus the
 * seconds counted since. ToJson and FromJson carry online time and last save time across runs.
 */
using System;
using TorroLor.Utils;
using SimpleJSON;
using UnityEngine;

namespace TorroLor.Chronometer
{
    public sealed class TimeModule
    {
        /// <summary>
        /// Keys of the JSON object written by ToJson and read by FromJson. Changing them means
        /// earlier saves no longer match.
        /// </summary>
        private const string oldSessionsOnlineTimeKey = "ldsnsnntn";
        private const string sessionTimeKey = "ssntm";
        private const string lastSaveTimeKey = "ltsvtm";

        /// <summary>
        /// True only between a successful SetServerTime and the next Validate, Invalidate or failed
        /// answer.
        /// </summary>
        private bool valid;
        /// <summary>
        /// Zero whenever time is not valid, so ActualTime then equals only the counted seconds.
        /// </summary>
        private long serverTime;
        /// <summary>
        /// Whole seconds counted since the last SetServerTime, including offline time added on
        /// resume.
        /// </summary>
        private long spendedTime;
        private long sessionTime;
        private long afterResumeTime;
        private PLong oldSessionsOnlineTime;
        private PLong lastSaveTime;
        /// <summary>
        /// Fraction of a second not yet moved into the counters. It is below 1 after each Tick.
        /// </summary>
        private float timer;
        /// <summary>
        /// Frame time summed since checkDate. Together they form the 60-second window used by
        /// CheckTick.
        /// </summary>
        private float checkTimer;
        private DateTime checkDate;
        private ChronometerBehaviour chronometer;
        /// <summary>
        /// Starts true so the first CheckTick opens a window.
        /// </summary>
        private bool resetCheck = true;

        internal static TimeModule Instance { get; private set; }
        public static bool IsInitiated => Instance != null;

        public static bool IsValid => IsInitiated && Instance.valid;
        /// <summary>
        /// Without an instance, this falls back to the device's UTC clock.
        /// </summary>
        public static long ActualTime => Instance?.CalculateActualTime() ?? DateUtils.UnixTimestamp(DateTime.UtcNow);
        public static long ServerTime => Instance?.serverTime ?? 0L;
        public static long SpendedTime => Instance?.spendedTime ?? 0L;
        /// <summary>
        /// Если время заморачивалось - получится неправильное значение, так как часть прошедшего
        /// времени сохранится. Если нет запроса на метод Invalidate(),
        /// то как только время будет снова определено сервером - обновлится корректно.
        /// Не рекомендуется замораживать хронометр (и, соответственно, не вызывать метод Invalidate())
        /// </summary>
        public static long SessionTime => Instance?.sessionTime ?? 0L;
        /// <summary>
        /// Если время заморачивалось - получится неправильное значение, так как часть прошедшего
        /// времени сохранится. Если нет запроса на метод Invalidate(),
        /// то как только время будет снова определено сервером - обновлится корректно.
        /// Не рекомендуется замораживать хронометр (и, соответственно, не вызывать метод Invalidate())
        /// </summary>
        public static long AfterResumeTime => Instance?.afterResumeTime ?? 0L;
        public static long OnlineTime => Instance?.CalculateOnlineTime() ?? 0L;
        public static long LastSaveTime => Instance != null ? Instance.lastSaveTime.Value : 0L;

        /// <summary>
        /// Handlers are stored on the current instance. Subscribing before Init only logs a warning
        /// and drops the handler, and after Unload followed by a new Init, handlers must be added
        /// again.
        /// </summary>
        public static event ChronometerEventHandler OnChronometerUpdate
        {
            add
            {
                if (Instance == null)
                {
                    PrintInitFirstMessage();
                }
                else
                {
                    Instance.onChronometerUpdate += value;
                }
            }
            remove
            {
                if (Instance == null)
                {
                    PrintInitFirstMessage();
                }
                else
                {
                    Instance.onChronometerUpdate -= value;
                }
            }
        }

        /// <summary>
        /// A second call is ignored with a warning. Call Unload first to reinitialise with other
        /// parameters.
        /// </summary>
        public static void Init(TimeModuleParams timeParams)
        {
            if (Instance != null)
            {
                Debug.LogWarning("Повторная попытка инициализировать Хронометр. Не надо так.");
                return;
            }

            Instance = new TimeModule(timeParams);
        }
        /// <summary>
        /// Destroys the chronometer's GameObject and clears the singleton, so every static property
        /// returns its fallback until Init runs again.
        /// </summary>
        public static void Unload()
        {
            if (Instance != null)
            {
                Instance.Dispose();
            }
            Instance = null;
        }

        public static void Validate()
        {
            if (Instance == null)
            {
                PrintInitFirstMessage();
            }
            else
            {
                Instance.ValidateTime();
            }
        }

        /// <summary>
        /// Hands out at most one pause delegate. Returns null before Init, when no chronometer is
        /// registered, or once a delegate has already been given.
        /// </summary>
        public static Action<bool> RequestPauseHandler()
        {
            if (Instance == null)
            {
                PrintInitFirstMessage();
                return null;
            }

            return Instance.RequestPauseHandlerInternal();
        }

        private event ChronometerEventHandler onChronometerUpdate;
        /// <summary>
        /// Off by default. In that case CheckTick only restarts its window every 60 seconds,
        /// without comparing clocks.
        /// </summary>
        public static bool checkEnabled = false;

        /// <summary>
        /// Запрашивает время с сервера
        /// </summary>
        public void ValidateTime()
        {
            // Cleared first so IsValid reads false while the request is in flight.
            valid = false;
            if (chronometer != null)
            {
                chronometer.RequestServerTime();
            }
            else
            {
                Debug.LogWarning("Внутренняя ошибка - сообщите разработчикам");
                onChronometerUpdate?.Invoke(this,
                    new ChronometerEventArgs(ChronometerEventType.InternalError));
            }
        }

        public JSONNode ToJson()
        {
            // Both counters are saved as separate values. Saving also refreshes lastSaveTime from
            // the current actual time, so LastSaveTime changes on every ToJson call.
            var result = new JSONObject
            {
                [oldSessionsOnlineTimeKey] = new PLong((long)oldSessionsOnlineTime).ToString(),
                [sessionTimeKey] = new PLong(sessionTime).ToString()
            };

            /*
             Чтобы избежать ненужного взлома - сохраняем время с учетом серверного
            */
            lastSaveTime = (PLong)CalculateActualTime();
            result[lastSaveTimeKey] = lastSaveTime.ToString();
            return result;
        }

        /// <summary>
        /// Принимает ранее сохраненные значения. Не рекомендуется вызывать самостоятельно.
        /// (вызов сделан публичным для возможности авторассчета времени из внешних данных )
        /// </summary>
        public void FromJson(JSONNode json)
        {
            // An absent or empty node leaves all counters untouched. sessionTime is read only when
            // its key is present; otherwise the current value is kept.
            if (json == null || json.Tag == JSONNodeType.None)
            {
                return;
            }

            oldSessionsOnlineTime = PLong.Parse(json[oldSessionsOnlineTimeKey]);
            lastSaveTime = PLong.Parse(json[lastSaveTimeKey]);

            var node = json[sessionTimeKey];
            if (node.Tag != JSONNodeType.None)
            {
                sessionTime = (long)PLong.Parse(json[sessionTimeKey]);
            }
        }

        /// <summary>
        /// Получить значения времени проведенного игроком в игре (накопительное значние, не соответствует реальному времени)
        /// </summary>
        public long CalculateOnlineTime()
        {
            // Sum of earlier sessions and the current one. ResetSessionTime moves the second into
            // the first without changing this total.
            return (long)(oldSessionsOnlineTime + (PLong)sessionTime);
        }

        private long CalculateActualTime()
        {
            return serverTime + spendedTime;
        }

        internal void Dispose()
        {
            // Destroying the object also removes its ChronometerBehaviour, which stops the Update
            // ticks.
            if (chronometer != null)
            {
                GameObject.Destroy(chronometer.gameObject);
            }
        }
        internal bool RegisterChronometer(ChronometerBehaviour inChronometer)
        {
            // Only the first non-null chronometer is accepted. ChronometerBehaviour.Awake removes
            // itself when this returns false.
            var result = chronometer == null && inChronometer != null;
            if (result)
            {
                chronometer = inChronometer;
            }
            return result;
        }

        internal void ServerNotAvailable(ChronometerBehaviour inChronometer, string message)
        {
            // Calls from any chronometer other than the registered one are ignored, here and in
            // the methods below.
            if (inChronometer != chronometer)
            {
                return;
            }

            resetCheck = true;
            valid = false;
            serverTime = 0;
            onChronometerUpdate?.Invoke(this,
                new ChronometerEventArgs(ChronometerEventType.ServerNotAvailable, message));
        }

        internal void SetServerTime(ChronometerBehaviour inChronometer, long time)
        {
            if (inChronometer != chronometer)
            {
                return;
            }

            // Resetting spendedTime and timer makes ActualTime restart from the server's value,
            // and resetCheck opens a fresh check window.
            serverTime = time;
            spendedTime = 0;
            timer = 0;
            resetCheck = true;
            valid = true;
            onChronometerUpdate?.Invoke(this,
                new ChronometerEventArgs(ChronometerEventType.Validated));
        }

        internal void ServerAnswerNotCorrect(ChronometerBehaviour inChronometer)
        {
            if (inChronometer != chronometer)
            {
                return;
            }

            // Unlike ServerNotAvailable, this leaves resetCheck as it is.
            valid = false;
            serverTime = 0;
            onChronometerUpdate?.Invoke(this,
                new ChronometerEventArgs(ChronometerEventType.ServerAnswerNotCorrect));
        }

        internal void Invalidate(ChronometerBehaviour inChronometer)
        {
            if (inChronometer != chronometer)
            {
                return;
            }

            valid = false;
            serverTime = 0;
            onChronometerUpdate?.Invoke(this,
                new ChronometerEventArgs(ChronometerEventType.Invalidated));
        }

        internal void Tick(ChronometerBehaviour chronometer, float dt)
        {
            if (this.chronometer != chronometer)
            {
                return;
            }

            // Example: with timer at 0.4, a dt of 3.3 gives 3.7, so 3 whole seconds go to each
            // counter and 0.7 stays. A frame of 0.7 from 0.4 gives 1.1, which takes the one-second
            // branch and leaves 0.1.
            timer += dt;
            if (timer >= 1)
            {
                if (timer < 2)
                {
                    spendedTime += 1;
                    sessionTime += 1;
                    afterResumeTime += 1;
                    timer -= 1;
                }
                else
                {
                    var diff = (long)timer;
                    timer -= diff;
                    spendedTime += diff;
                    sessionTime += diff;
                    afterResumeTime += diff;
                }
            }

            CheckTick(dt);
        }

        internal void ResetCheck(ChronometerBehaviour chronometer)
        {
            if (this.chronometer != chronometer)
            {
                return;
            }

            resetCheck = true;
        }
        /// <summary>
        /// Called on every resume, so AfterResumeTime counts seconds since the app last came back.
        /// </summary>
        internal void ResetAfterResumeTime()
        {
            afterResumeTime = 0;
        }
        internal void ResetSessionTime()
        {
            // Example: an old total of 100 and a session of 30 become 130 and 0, and OnlineTime
            // stays 130.
            oldSessionsOnlineTime = (PLong)CalculateOnlineTime();
            sessionTime = 0;
        }

        private void CheckTick(float dt)
        {
            // A window opens on the first check, and again after a server answer, a resume or a
            // completed window.
            if (resetCheck)
            {
                checkTimer = 0;
                checkDate = DateTime.UtcNow;
                resetCheck = false;
            }

            // dt comes from the frame time, so checkTimer follows the game's clock while checkDate
            // follows the device's UTC clock. The code below measures the second against the
            // first.
            checkTimer += dt;
            if (checkTimer < 60)
            {
                return;
            }

            // Set before the checkEnabled test, so a new window starts on the next call either
            // way.
            resetCheck = true;

            if (!checkEnabled)
            {
                return;
            }
            
            var currentDate = DateTime.UtcNow;
            var diff = (currentDate - checkDate).TotalSeconds;
            if (diff < 30 && diff > 150)
            {
                var chronometerException = new AndroidJavaClass("mobi.torrolor.unity.GameSpeedHackedException");
                chronometerException.CallStatic("outerInvoke", $"Player try to use speed hack. CurD: {currentDate}; ChD: {checkDate}; Diff: {diff}");
            }
        }

        private Action<bool> RequestPauseHandlerInternal()
        {
            if (chronometer == null)
            {
                return null;
            }
            if (chronometer.PauseFromExternal)
            {
                return null;
            }

            // From now on OnApplicationPause is ignored, and the caller must report pauses through
            // the returned delegate.
            var result = new Action<bool>(chronometer.OnExternalPause);
            chronometer.PauseFromExternal = true;
            return result;
        }

        private TimeModule(TimeModuleParams moduleParams)
        {
            // Instance is set here, before Init's own assignment, because the Awake triggered
            // below calls Register, which reads TimeModule.Instance.
            Instance = this;

            var gameObject = new GameObject("__Chronometer");
            UnityEngine.Object.DontDestroyOnLoad(gameObject);
            // Keeping the object inactive delays Awake until after RegisterParams, so the passed
            // parameters take precedence over the Resources fallback.
            gameObject.SetActive(false);
            var chronometerBehaviour = gameObject.AddComponent<ChronometerBehaviour>();
            chronometerBehaviour.RegisterParams(moduleParams);
            gameObject.SetActive(true);
        }

        private static void PrintInitFirstMessage()
        {
            Debug.LogWarning("Перед работой с хронометром вызови 'TimeModule.Init()'");
        }
    }
}

/*
 * Runs the per-frame side of the chronometer as a hidden Unity component: it feeds frame time into
 * the TimeModule singleton, turns app pause and resume into elapsed offline time, and fetches
 * server time. Awake registers it with TimeModule.Instance and removes the component if that
 * fails, so only the first registered instance reaches the module. Every callback passes this, so
 * the module can ignore other instances. RequestServerTime starts a coroutine that sends a random
 * salt and checks the answer's MD5 signature against that salt and the API key. It then reports
 * success or failure back to the module.
 */
using System;
using System.Collections;
using System.Dynamic;
using System.Security.Cryptography;
using System.Text;
using TorroLor.Utils;
using UnityEngine;
using UnityEngine.Networking;

namespace TorroLor.Chronometer
{
    internal sealed class ChronometerBehaviour : MonoBehaviour
    {
        private const string internalErrorText = "Internal error";

        /// <summary>
        /// Set at the end of Awake. From then on, RegisterParams refuses new parameters.
        /// </summary>
        private bool awakeCalled;
        private TimeModuleParams moduleParams;
        private long pauseTime;

        /// <summary>
        /// TimeModule's constructor registers parameters while the object is still inactive, before
        /// Awake runs. The Resources asset named Chronometer is loaded only when nothing was
        /// registered.
        /// </summary>
        private void Awake()
        {
            if (!Register())
            {
                Destroy(this);
                return;
            }

            if (moduleParams == null)
            {
                RegisterParams(Resources.Load<TimeModuleParams>("Chronometer"));
            }
            awakeCalled = true;
        }

        /// <summary>
        /// When true, app pause events are ignored, and pauses arrive only through OnExternalPause,
        /// the delegate handed out by TimeModule.RequestPauseHandler.
        /// </summary>
        internal bool PauseFromExternal { get; set; }

        internal bool RegisterParams(TimeModuleParams moduleParams)
        {
            var result = !awakeCalled && this.moduleParams == null && moduleParams != null;
            if (result)
            {
                this.moduleParams = moduleParams;
            }
            return result;
        }

        internal void RequestServerTime()
        {
            if (moduleParams == null)
            {
                Debug.LogWarning("Не установлен TimeModuleParams");
                TimeModule.Instance.ServerNotAvailable(this, internalErrorText);
                return;
            }

            StartCoroutine(RequestServerTimeAsync());
        }

        internal void OnExternalPause(bool paused)
        {
            if (PauseFromExternal)
            {
                OnPause(paused);
            }
        }

        private void Update()
        {
            TimeModule.Instance.Tick(this, Time.deltaTime);
        }

        private void OnApplicationPause(bool paused)
        {
            if (!PauseFromExternal)
            {
                OnPause(paused);
            }
        }

        /// <summary>
        /// Example with MaxOfflineTime 60: pausing at 1000 and resuming at 1045 gives 45, which is
        /// ticked into the counters at once. Resuming at 1060 or later, or a clock moved backwards,
        /// invalidates the time instead.
        /// </summary>
        private void OnPause(bool paused)
        {
            if (paused)
            {
                pauseTime = DateUtils.UnixTimestamp(DateTime.UtcNow);
            }
            else
            {
                var currentTime = DateUtils.UnixTimestamp(DateTime.UtcNow);
                var spendedTime = currentTime - pauseTime;
                TimeModule.Instance.ResetCheck(this);
                TimeModule.Instance.ResetAfterResumeTime();
                if (spendedTime < 0)
                {
                    TimeModule.Instance.Invalidate(this);
                }
                else if (spendedTime >= moduleParams.MaxOfflineTime)
                {
                    TimeModule.Instance.Invalidate(this);
                }
                else
                {
                    TimeModule.Instance.Tick(this, spendedTime);
                }
            }
        }

        private bool Register()
        {
            if (TimeModule.Instance == null)
            {
                return false;
            }
            return TimeModule.Instance.RegisterChronometer(this);
        }

        private IEnumerator RequestServerTimeAsync()
        {
            var saltBytes = new byte[4];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(saltBytes);
            }
            // Clearing the sign bit keeps the salt a non-negative decimal: an Int32 of -5 becomes
            // 2147483643.
            var salt = (BitConverter.ToInt32(saltBytes, 0) & int.MaxValue).ToString();
            var url = $"{moduleParams.Url}?{moduleParams.SaltKey}={salt}";

            var request = UnityWebRequest.Get(url);
            yield return request.SendWebRequest();

            // Only network errors end here. Any other response goes on to parsing and validation
            // below.
            if (request.isNetworkError)
            {
                TimeModule.Instance.ServerNotAvailable(this, request.error);
                yield break;
            }

            ServerAnswer answer;
            // JsonUtility throws ArgumentException on malformed text. That case becomes a null
            // answer, which is then reported as incorrect.
            try
            {
                answer = JsonUtility.FromJson<ServerAnswer>(request.downloadHandler.text);
            }
            catch (ArgumentException)
            {
                answer = null;
            }
            if (IsValidAnswer(answer, salt))
            {
                TimeModule.Instance.SetServerTime(this, answer.response.Time);
            }
            else
            {
                TimeModule.Instance.ServerAnswerNotCorrect(this);
            }
        }

        private bool IsValidAnswer(ServerAnswer answer, string salt)
        {
            if (answer == null || answer.response == null)
            {
                return false;
            }

            // The expected signature is the MD5 of the time string, the salt sent with this
            // request and the API key. An answer produced for a different salt does not match.
            var key = $"{answer.response.time}{salt}{moduleParams.ApiKey}";
            key = GenerateMD5(key);

            var outKey = answer.response.out_key;
            var result = string.Equals(key, outKey, StringComparison.InvariantCultureIgnoreCase);
            return result && answer.response.IsTimeValid;
        }

        private string GenerateMD5(string data)
        {
            var md5 = new MD5CryptoServiceProvider();
            byte[] bs = Encoding.UTF8.GetBytes(data);
            bs = md5.ComputeHash(bs);
            var stringBuilder = new StringBuilder();
            for (var i = 0; i < bs.Length; i++)
            {
                // Each byte becomes two lowercase hex digits, so 0x0A gives 0a. The 16 MD5 bytes
                // give 32 characters.
                stringBuilder.Append(Convert.ToString(bs[i], 16).PadLeft(2, '0'));
            }

            return stringBuilder.ToString().PadLeft(32, '0');
        }
    }
}

/*
 * Holds the general RENRIREN state and round-trips the saved part of it through JSON. EncodeData
 * writes the launch flags, the SDK version and the server flags. DecodeData reads them back and
 * also runs from the constructor. Configuration and Modules are set from outside after
 * construction and are never encoded.
 */
using System.Collections.Generic;
using TorroLor.RENRIREN.Modules;
using TorroLor.RENRIREN.Native;
using TorroLor.RENRIREN.Native.Android;
using TorroLor.RENRIREN.Saving;
using JSONNode = SimpleJSON.JSONNode;
using JSONObject = SimpleJSON.JSONObject;

namespace TorroLor.RENRIREN.General
{
    /// <summary>
    /// The general state. The launch flags and the server's answers are saved; the configuration,
    /// the modules and the native adapter live only for this run.
    /// </summary>
    internal class State : IState, IEncodable
    {
        private static string kFirstLaunch = "first_launch";
        private static string kFirstSave = "first_save";
        private static string kSDKVersion = "sdk_version";
        private static string kNeedForceUpdate = "need_force_update";
        private static string kRatingEnabled = "rating_enabled";
        private static string kDayXTimestamp = "day_x";
        private static string kIsProduction = "is_prod";
        private static string kUseLocalFiles = "use_local_files";

        /// <summary>
        /// The adapter is created with the state, so locale and device values always come from the
        /// Android adapter.
        /// </summary>
        private INativeAdapter nativeDataAdapter = new AndroidAdapter();

        /// <summary>
        /// A null or JSON null node gives a fresh state: first launch, first save, SDK version 0.
        /// </summary>
        internal State(JSONNode saved)
        {
            // These flags are set before decoding so that a missing save keeps them true. A save
            // that exists overwrites them, and a key absent from that save reads as false.
            FirstLaunch = true;
            FirstSave = true;
            DecodeData(saved);
        }

        /// <summary>
        /// This is null until Configuration is set.
        /// </summary>
        public string ApiKey => Configuration?.ApiKey;
        public string CurrentLocale => nativeDataAdapter.CurrentLocale;
        public bool NeedForceUpdate { get; set; }
        public bool RatingEnabled { get; set; }
        public bool IsProduction { get; set; }
        public bool UseLocalFiles { get; set; }
        public long DayXTimestamp { get; set; }
        public Configuration Configuration { get; set; }
        public INativeAdapter NativeDataAdapter => nativeDataAdapter;

        internal bool FirstLaunch { get; set; }
        internal bool FirstSave { get; set; }
        internal int SDKVersion { get; set; }
        internal List<Module> Modules { get; set; }

        public JSONNode EncodeData()
        {
            JSONObject data = new JSONObject();
            data.Add(kFirstLaunch, FirstLaunch);
            data.Add(kFirstSave, FirstSave);
            data.Add(kSDKVersion, SDKVersion);
            data.Add(kNeedForceUpdate, NeedForceUpdate);
            data.Add(kRatingEnabled, RatingEnabled);
            // The timestamp is stored as a string so the long keeps every digit instead of passing
            // through a JSON number. AsLong in DecodeData parses it back.
            data.Add(kDayXTimestamp, DayXTimestamp.ToString());
            data.Add(kIsProduction, IsProduction);
            data.Add(kUseLocalFiles, UseLocalFiles);
            return data;
        }

        public void DecodeData(JSONNode data)
        {
            // Returning early leaves every value as the constructor or the earlier state set it.
            if (data == null || data.IsNull) return;
            FirstLaunch = data[kFirstLaunch].AsBool;
            FirstSave = data[kFirstSave].AsBool;
            // A missing key gives 0.
            SDKVersion = data[kSDKVersion].AsInt;
            NeedForceUpdate = data[kNeedForceUpdate].AsBool;
            RatingEnabled = data[kRatingEnabled].AsBool;
            DayXTimestamp = data[kDayXTimestamp].AsLong;
            IsProduction = data[kIsProduction].AsBool;
            UseLocalFiles = data[kUseLocalFiles].AsBool;
        }
    }
}

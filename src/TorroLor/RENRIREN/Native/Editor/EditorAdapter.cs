/*
 * Implements INativeAdapter without any platform calls; every property returns a constant, so
 * results never change between calls.
 */
namespace TorroLor.RENRIREN.Native.Editor
{
    internal sealed class EditorAdapter : INativeAdapter
    {
        public EditorAdapter()
        {
            return;
        }

        public string DeviceId
        {
            get
            {
                return "editor";
            }
        }

        public string DeviceOSVersion
        {
            get
            {
                return "editor";
            }
        }

        public string PendingQuery
        {
            get
            {
                // Null, the same result the Android adapter gives when the launch intent has no
                // data URI.
                return null;
            }
        }

        public string CurrentLocale
        {
            get
            {
                // A fixed three-letter value, not the country code form the Android adapter
                // returns.
                return "unk";
            }
        }

        public bool AdvertisingTrackingEnabled
        {
            get
            {
                return false;
            }
        }

        public string AdvertisingIdentifier
        {
            get
            {
                return "00000000-0000-0000-0000-000000000000";
            }
        }

        public string FacebookExtInfo
        {
            get
            {
                return string.Empty;
            }
        }
    }
}

using SimpleJSON;
using TorroLor.Utils;

namespace TorroLor.GameCore.Features.CoreDefaults
{
    /// <summary>
    /// The app's common parameters (store, support and legal links, rating, session rules), read
    /// from the core config file. Missing keys read as empty strings and zero.
    /// </summary>
    internal class CoreParams
    {
        internal string appStoreLink;
        internal string devStoreId;
        internal string privacyUrl;
        internal string termsUrl;
        internal string privacyPartnersUrl;
        internal string vkSupportLink;
        internal string supportMail;
        internal string supportMailSubject;
        internal string shareLink;
        internal string shareLinkRu;
        internal string[] countries;
        internal RateData rateData;
        /// <summary>
        /// Seconds away from the app after which a return counts as a new session.
        /// </summary>
        internal long sessionOfflineTime;

        internal CoreParams(JSONNode json)
        {
            if (json == null)
            {
                json = new JSONObject();
            }
            appStoreLink = json["app_store_link"].Value;
            devStoreId = json["dev_store_id"].Value;
            privacyUrl = json["privacy_url"].Value;
            termsUrl = json["terms_url"].Value;
            privacyPartnersUrl = json["privacy_partners_url"].Value;
            vkSupportLink = json["vk_support_link"].Value;
            supportMail = json["support_mail"].Value;
            supportMailSubject = json["support_mail_subject"].Value;
            shareLink = json["share_link"].Value;
            shareLinkRu = json["share_link_ru"].Value;
            JSONArray countriesNode = json["countries"].AsArray;
            countries = new string[countriesNode != null ? countriesNode.Count : 0];
            for (int i = 0; i < countries.Length; i++)
            {
                countries[i] = countriesNode[i].Value;
            }
            rateData = new RateData { appId = json["rate"]["app_id"].Value };
            sessionOfflineTime = json["session_offline_time"].AsLong;
        }
    }
}

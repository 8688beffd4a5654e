/*
 * Keeps this device's player on the game server. CreatePlayer and UpdatePlayer both start from
 * PlayerFields, add their own field, and pass the sorted map to Send, which posts it as a form and
 * parses the reply. Creation carries the private key in plain form; an update carries "sign"
 * instead, computed over the same sorted fields before "sign" is added. Send gives onSuccess any
 * reply that parses as JSON; a network or HTTP error, or a reply that does not parse, goes to
 * onFail.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Networking;

namespace TorroLor.GameServer
{
    /// <summary>
    /// The game server client. Players are sent as form POSTs to "{url}/player/create" and
    /// "{url}/player/update". A new player hands its private key over once, at creation; an update
    /// is signed instead: "sign" is the md5 of the other fields, sorted by name and joined as
    /// "name=value&amp;...", followed by the private key. Answers are JSON.
    /// </summary>
    public class Connection
    {
        private readonly string url;

        public Connection(string url)
        {
            // The trailing slash is cut so the "/" added in Send is never doubled; a null url
            // throws here.
            this.url = url.TrimEnd('/');
        }

        public void CreatePlayer(LocalPlayer player, Block<JSONNode> onSuccess, FailBlock onFail)
        {
            var fields = PlayerFields(player);
            fields["private_key"] = player.PrivateKey;
            Send("player/create", fields, onSuccess, onFail);
        }

        public void UpdatePlayer(LocalPlayer player, Block<JSONNode> onSuccess, FailBlock onFail)
        {
            var fields = PlayerFields(player);
            // The pairs are joined in ordinal key order and the key is appended with no separator,
            // as in
            // "country=..&hard_currency=..&icon=..&id=..&nick=..&score=..&subscription_id=..&weekly_score=.."
            // + key. "sign" is added only after hashing, so it is not part of its own input.
            string signed = string.Join("&", fields.Select(pair => pair.Key + "=" + pair.Value)) + player.PrivateKey;
            fields["sign"] = Utils.Security.GetMD5Hash(signed, Utils.Security.MD5Format.lower);
            Send("player/update", fields, onSuccess, onFail);
        }

        private static SortedDictionary<string, string> PlayerFields(LocalPlayer player)
        {
            // Ordinal ordering fixes the one field order that both the form and the signed string
            // use. Numbers use the round-trip "R" format with the invariant culture, so the text
            // does not change with the device locale.
            return new SortedDictionary<string, string>(StringComparer.Ordinal)
            {
                { "id", player.Id },
                { "nick", player.Nick },
                { "icon", player.Icon },
                { "country", player.Country },
                { "score", player.Score.ToString("R", CultureInfo.InvariantCulture) },
                { "weekly_score", player.WeeklyScore.ToString("R", CultureInfo.InvariantCulture) },
                { "hard_currency", player.HardCurrency.ToString("R", CultureInfo.InvariantCulture) },
                { "subscription_id", player.SubscriptionId }
            };
        }

        private void Send(string path, SortedDictionary<string, string> fields, Block<JSONNode> onSuccess, FailBlock onFail)
        {
            WWWForm form = new WWWForm();
            foreach (var pair in fields)
            {
                form.AddField(pair.Key, pair.Value);
            }
            UnityWebRequest request = UnityWebRequest.Post(url + "/" + path, form);
            request.SendWebRequest().completed += (operation) =>
            {
                JSONNode data = null;
                if (!request.isNetworkError && !request.isHttpError)
                {
                    try
                    {
                        data = JSON.Parse(request.downloadHandler.text);
                    }
                    catch (Exception)
                    {
                    }
                }
                if (data == null)
                {
                    DelegateUtils.SafeInvoke(onFail, request.responseCode, request.error ?? "Wrong answer to " + path);
                }
                else
                {
                    DelegateUtils.SafeInvoke(onSuccess, data);
                }
                // The request is disposed only after the callbacks return, so they can still read
                // it.
                request.Dispose();
            };
        }
    }
}

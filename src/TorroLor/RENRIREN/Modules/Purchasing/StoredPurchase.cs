/*
 * A cached purchase record that tells whether the purchase must be validated remotely again.
 * MakeValidated stores the result and grants 25 launches and seven days (604800 seconds) of
 * validity; IsNeedValidation turns true once the launch counter is negative or that date has
 * passed or was never set. The record round-trips through JSON, with the date in the round-trip
 * "O" format.
 */
using System;
using System.Globalization;
using TorroLor.RENRIREN.Saving;
using SimpleJSON;

namespace TorroLor.RENRIREN.Modules.Purchasing
{
	internal class StoredPurchase : IEncodable
	{
		internal int launchesToInvalid;
		private string iapId;
		private bool isActive;
		private DateTime invalidationDate;

		private const string kIapId = "iap";
		private const string kActive = "active";
		private const string kLaunchesToInvalid = "launches";
		private const string kInvalidationDate = "date";
		private const string kDateFormat = "O";
		private const int kValidLaunches = 25;
		private const int kValidTime = 60 * 60 * 24 * 7;

		internal StoredPurchase(JSONNode data)
		{
			DecodeData(data);
		}

		internal StoredPurchase(string iapId)
		{
			this.iapId = iapId;
		}

		internal string IapId
		{
			get { return iapId; }
		}

		internal bool IsNeedValidation
		{
			get
			{
				// A default date means the purchase was never validated, so it counts as expired.
				bool time = invalidationDate == default(DateTime) ||
					(invalidationDate - DateTime.UtcNow).TotalSeconds < 0;

				return launchesToInvalid < 0 || time;
			}
		}

		internal bool IsActive
		{
			get { return isActive; }
		}

		public void DecodeData(JSONNode data)
		{
			iapId = data[kIapId].Value;
			isActive = data[kActive].AsBool;
			int l = data[kLaunchesToInvalid].AsInt;
			// A saved count above 25 is read as 0 instead of being kept.
			launchesToInvalid = l > kValidLaunches ? 0 : l;
			// A date string not in the "O" format makes ParseExact throw, so the record cannot
			// load.
			invalidationDate = DateTime.ParseExact(
			    data[kInvalidationDate].Value,
			    kDateFormat,
			    CultureInfo.InvariantCulture);
		}

		public JSONNode EncodeData()
		{
			JSONObject d = new JSONObject();
			d.Add(kIapId, iapId);
			d.Add(kActive, isActive);
			d.Add(kLaunchesToInvalid, launchesToInvalid);
			d.Add(kInvalidationDate, invalidationDate.ToString(kDateFormat));

			return d;
		}

		internal void MakeValidated(bool valid)
		{
			isActive = valid;
			launchesToInvalid = kValidLaunches;
			// The date is kept in UTC to match the comparison in IsNeedValidation.
			invalidationDate = DateTime.UtcNow.AddSeconds(kValidTime);
		}
	}
}

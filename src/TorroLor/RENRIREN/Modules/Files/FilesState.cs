/*
 * Holds the files module's saved and in-flight data: the active and pending files versions, the
 * app version the data was saved under, and flags for runtime replacement, downloading and
 * unpacking. This class encodes only the current app version, the active version and the next
 * version when one exists, so the flags and ActiveVersionDir start at their defaults after each
 * load. Decoding null or a JSON null leaves the active version at 0/0 and lastAppVersion null,
 * which makes IsVersionChanged report true.
 */
using SimpleJSON;
using UnityEngine;
using System.IO;
using TorroLor.RENRIREN.Saving;
using TorroLor.RENRIREN.Modules.Files;
using TorroLor.RENRIREN.General;

namespace TorroLor.RENRIREN.Modules.Files
{
	internal sealed class FilesState : ModuleState, IEncodable
	{
		private static string kActiveVersion = "version";
		private static string kNextVersion = "next_version";
		private static string kAppVersion = "app_version";

		private FilesVersion activeVersion;
		private string activeVersionDir;
		private bool isRuntimeReplaceAllowed = false;

		private FilesVersion nextVersion;
		private bool isUpdating = false;
		private bool isProcessingArchive = false;

		private string lastAppVersion;
		private string currentAppVersion;

		internal FilesState(JSONNode data)
		{
			// Set before decoding so ActiveVersion is never null, even when there is no saved
			// data.
			ActiveVersion = new FilesVersion(0, 0);

			// Saved on encode; compared on the next launch with the decoded lastAppVersion.
			currentAppVersion = Application.version;

			DecodeData(data);

			string str = string.Format("Files State created {0}", data == null ? "clean" : "with state");
			Logger.LogMessage(str);
		}

		internal FilesVersion ActiveVersion
		{
			get => activeVersion;
			set => activeVersion = value;
		}

		internal string ActiveVersionDir
		{
			get => activeVersionDir;
			set => activeVersionDir = value;
		}

		internal bool IsRuntimeReplaceAllowed
		{
			get => isRuntimeReplaceAllowed;
			set => isRuntimeReplaceAllowed = value;
		}

		internal FilesVersion NextVersion
		{
			get => nextVersion;
			set => nextVersion = value;
		}

		internal bool IsUpdating 
		{
			get => isUpdating;
			set => isUpdating = value;
		}

		internal bool IsProcessingArchive
		{
			get => isProcessingArchive;
			set => isProcessingArchive = value;
		}

		/// <summary>
		/// Marks the state active on each lookup; returns null when the manager uses local files or
		/// the file is not in the active version's resource directory.
		/// </summary>
		internal string GetFilePath(string fileName)
		{
			if(isActive == false)
			{
				isActive = true;
			}

			if(Manager.Instance.State.UseLocalFiles)
			{
				return null;
			}

			var path = string.Format("{0}/{1}", ActiveVersion.ResourceDirectory, fileName);
			if (File.Exists(path))
			{
				return path;
			}

			return null;
		}

		internal bool IsVersionChanged()
		{
			// True whenever the saved app version differs from the running one, including when
			// none was saved.
			return !currentAppVersion.Equals(lastAppVersion);
		}

		public override JSONNode EncodeData()
		{
			JSONNode data = base.EncodeData();

			data.Add(kAppVersion, currentAppVersion);
			data.Add(kActiveVersion, activeVersion.EncodeData());

			// The next version is written only while one is pending, so an absent key means none.
			if(nextVersion != null)
			{
				data.Add(kNextVersion, nextVersion.EncodeData());
			}

			return data;
		}

		public override void DecodeData(JSONNode data)
		{
			if(data == null || data.IsNull)
			{
				return;
			}

			base.DecodeData(data);

			lastAppVersion = data[kAppVersion].Value;
			activeVersion = new FilesVersion(data[kActiveVersion]);

			if(data[kNextVersion] != null)
			{
				nextVersion = new FilesVersion(data[kNextVersion]);
			}
		}
	}
}

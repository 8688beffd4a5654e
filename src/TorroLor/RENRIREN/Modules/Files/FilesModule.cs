/*
 * Keeps the resource files downloaded from the server in step with the files version the server
 * reports, and persists its progress through a FilesState. The constructor first wipes the files
 * storage directory when the app version changed, then promotes any pending next version to
 * active. Server global responses carry a files block: a newer version starts an archive download,
 * otherwise the listed resources are hash-checked and the archive is fetched again on a mismatch.
 * A downloaded archive is hash-checked, unzipped and stored as the next version, which becomes
 * active at once only when runtime replacement is allowed. The IsUpdating and IsProcessingArchive
 * flags on the state turn away overlapping downloads and extractions.
 */
using System;
using TorroLor.Utils;
using SimpleJSON;
using TorroLor.RENRIREN.Networking;
using TorroLor.RENRIREN.Utils;
using System.IO;
using TorroLor.RENRIREN.Saving;

namespace TorroLor.RENRIREN.Modules.Files
{
	internal sealed class FilesModule : Module, ISavable
	{
		/// <summary>
		/// Key under which ToSave stores the encoded state and under which ModulesFactory looks it
		/// up.
		/// </summary>
		internal static string kFilesStateName = "files_state";

		private FilesState state;

		internal override string Abbrevation { get => "f"; }

		protected override ModuleState ModuleState { get => state; }

		internal FilesModule(INetworkBehaviour networkBehaviour, JSONNode data = null)
				: base(networkBehaviour)
		{
			Logger.LogMessage("Creating files module...");
			// State must be decoded first so the two checks below see the saved app and files
			// versions. CheckForAppVersion may swap in a clean state, whose NextVersion is null,
			// so the swap then does nothing.
			state = new FilesState(data);

			CheckForAppVersion();
			CheckForVersionSwap();

			Logger.LogMessage("Files module created.");
		}

		public Save ToSave()
		{
			return new Save(kFilesStateName, state.EncodeData().ToString());
		}

		internal override void AddParametersToServerGlobarRequestParameters(JSONNode data)
		{
			base.AddParametersToServerGlobarRequestParameters(data);

			// A pending next version takes precedence, so the server is told about files already
			// downloaded even if they are not active yet.
			FilesVersion version = state.NextVersion ?? state.ActiveVersion;

			data.Add("ver", version.Number.ToString());
			data.Add("player_group", version.Group.ToString());
		}

		internal override void ProcessServerGlobalResponse(JSONNode data)
		{
			base.ProcessServerGlobalResponse(data);
			// The override passes no callbacks, so results of a routine global response reach no
			// caller.
			ProcessServerGlobalResponse(data, null, null);
		}

		internal void ForceVersionCheckForServerData(
			JSONNode data,
			Block onSuccess,
			FailBlock onFail)
		{
			// Same check as a routine response, but reports the outcome; onSuccess also fires when
			// the response has no files block.
			ProcessServerGlobalResponse(data, onSuccess, onFail);
		}

		internal void UpdateRuntimeReplaceAllowed(bool allowed)
		{
			Activate();

			state.IsRuntimeReplaceAllowed = allowed;
		}

		private void CheckForAppVersion()
		{
			// On a first run lastAppVersion is null, so IsVersionChanged is true and the directory
			// is always recreated.
			if(state.IsVersionChanged() == false)
			{			
				return;
			}

			string baseDir = String.Format("{0}/files", Core.Instance.StorageDirectory);
			if(Directory.Exists(baseDir))
			{
				Directory.Delete(baseDir, true);
			}

			Directory.CreateDirectory(baseDir);

			// The clean state has active version 0/0, no next version and runtime replacement
			// switched off.
			state = new FilesState(null);
		}

		private void CheckForVersionSwap()
		{
			if(state.NextVersion == null)
			{
				return;
			}

			// When next equals active nothing is removed and NextVersion stays set.
			if(state.ActiveVersion.EqualVersion(state.NextVersion) == false)
			{
				Logger.LogFormat("Files version update from {0} to {1}", state.ActiveVersion.Number, state.NextVersion.Number);

				// The old active directory is deleted before promotion, so its files are gone once
				// the swap happens.
				RemoveVersion(state.ActiveVersion);
				state.ActiveVersion = state.NextVersion;
				state.NextVersion = null;
			}
		}

		private void RemoveVersion(FilesVersion version)
		{
			if(Directory.Exists(version.BaseDirectory))
			{
				Directory.Delete(version.BaseDirectory, true);
			}
		}

		private void ProcessServerGlobalResponse(
			JSONNode data,
			Block onSuccess,
			FailBlock onFail)
		{
			JSONNode files = data["q"]["files"];
			// With no files block there is nothing to sync, and the call counts as success.
			if(files.IsNull || files == null)
			{
				DelegateUtils.SafeInvoke(onSuccess);
				return;
			}

			int version = files["version"].AsInt;
			int group = files["player_group"].AsInt;
			FilesVersion newestVersion = new FilesVersion(version, group);		

			// A download starts only if the server version is newer than the active one and also
			// newer than any pending next version, so a version already downloaded is not fetched
			// twice.
			bool newVersion = newestVersion.IsNewerThenVersion(state.ActiveVersion);
			bool nextIsNewer = state.NextVersion == null || newestVersion.IsNewerThenVersion(state.NextVersion);

			string hash = files["hash"].Value;
			string archiveUrl = files["zip"].Value;

			if(newVersion && nextIsNewer)
			{
				DownloadNextArchive(archiveUrl, hash, newestVersion, onSuccess, onFail);
			}
			else
			{
				// Otherwise the listed files are checked in the newest version's resource
				// directory; on the first mismatch the active resource directory is removed (when
				// the base directory exists) and the archive is downloaded again.
				JSONArray resources = files["resources_list"].AsArray;
				ValidateResources(resources, newestVersion, onSuccess, () => {
					if(Directory.Exists(state.ActiveVersion.BaseDirectory))
					{
						Directory.Delete(state.ActiveVersion.ResourceDirectory, true);
					}

					DownloadNextArchive(archiveUrl, hash, newestVersion, onSuccess, onFail);
				});
			}
		}

		private void ValidateResources(
			JSONArray resources,
			FilesVersion version,
			Block onSuccess,
			Block onFail)
		{
			// Stops at the first mismatch and calls onFail; onSuccess runs only after every file
			// matched, and at once for an empty list.
			foreach(var res in resources)
			{
				string renrirenHash = res["hash"].Value;
				Logger.LogFormat("file: {0} | hash: {1}", res["filename"].Value, res["hash"].Value);

				// The part of the server hash before the first '-' (the whole string if there is
				// none) is passed with the secret key and the file path to build the local hash.
				string localFileHash = Utils.Security.GetMD5Hash(renrirenHash.Split('-')[0], Common.SecretKey, version.ResourceDirectory + "/" + res["filename"].Value);
				Logger.LogFormat("renriren: {0} | file: {1} | is {2}", renrirenHash, localFileHash, Utils.Security.EqualHashes(renrirenHash, localFileHash) ? "valid" : "invalid");

				if(Utils.Security.EqualHashes(renrirenHash, localFileHash) == false)
				{
					DelegateUtils.SafeInvoke(onFail);
					return;
				}
			}

			DelegateUtils.SafeInvoke(onSuccess);
		}

		private void DownloadNextArchive(
			string urlString,
			string hashString,
			FilesVersion version,
			Block onSuccess,
			FailBlock onFail)
		{
			Logger.LogMessage("Start downloading next archive...");

			// A download already in progress rejects this request through onFail.
			if(state.IsUpdating == true)
			{
				Common.SafeInvoke(onFail, FailCode.ProcessingArchive, "Already downloading archive.");
				return;
			}

			// Cleared by the download failure callback or by ProcessReceivedArchive on success.
			state.IsUpdating = true;
			networkBehaviour.DownloadArchive(
					urlString,
					(archiveFileName) => { 
						ProcessReceivedArchive(archiveFileName, hashString, version, onSuccess, onFail); 
					},  
					(code, msg) => {
						state.IsUpdating = false;
						DelegateUtils.SafeInvoke(onFail, code, msg);
					} );
		}

		private void ProcessReceivedArchive(
			string archiveFileName,
			string hashString,
			FilesVersion version,
			Block onSuccess,
			FailBlock onFail)
		{
			Logger.LogMessage("Files module start processing received archive...");

			if(state.IsProcessingArchive)
			{
				Common.SafeInvoke(onFail, FailCode.ProcessingArchive, "Already processing archive.");
				return;
			}

			state.IsUpdating = false;
			state.IsProcessingArchive = true;

			// The archive is verified the same way as single resources before anything is
			// unpacked.
			string localHash = Utils.Security.GetMD5Hash(hashString.Split('-')[0], Common.SecretKey, archiveFileName);
			if(Utils.Security.EqualHashes(hashString, localHash) == false)
			{
				Logger.LogFormat("Different hashes:: server: {0} | file: {1}", hashString, localHash);
				state.IsProcessingArchive = false;
				Common.SafeInvoke(onFail, FailCode.ProcessingArchive, "There is difference in hashes. Archive may be corrupted or changed.");
				return;
			}

			string currentDir = version.ResourceDirectory;

			try
			{
				Directory.CreateDirectory(currentDir);
			}
			catch (Exception ex)
			{
				state.IsProcessingArchive = false;
				Common.SafeInvoke(onFail, FailCode.ProcessingArchive, ex.Message);
				return;
			}

			// Extraction goes into the version's base directory; the resource directory was
			// created above.
			Unzipper.UnzipArchive(
					archiveFileName,
					version.BaseDirectory,
					string.Empty,
					() => {
						Logger.LogMessage("Archive unzipped: " + archiveFileName);
						state.IsProcessingArchive = false;

						File.Delete(archiveFileName);
						
						// A previous pending version is deleted only if it is neither the active
						// version nor the one just unpacked, so no directory in use or just filled
						// is removed.
						if(state.NextVersion != null && state.ActiveVersion.EqualVersion(state.NextVersion) == false && state.NextVersion.EqualVersion(version) == false)
						{
							RemoveVersion(state.NextVersion);
						}
						
						state.NextVersion = version;
						// Without runtime replacement the new version stays pending until the
						// constructor's swap check runs on the next creation of the module.
						if(state.IsRuntimeReplaceAllowed)
						{
							CheckForVersionSwap();
						}

						DelegateUtils.SafeInvoke(onSuccess);
					},
					(code, msg) => {
						Logger.LogMessage("Error unzipping archive: " + msg);

						state.IsProcessingArchive = false;
						DelegateUtils.SafeInvoke(onFail, code, msg);
					});
		}
	}
}

/*
 * Builds the SDK's modules, restoring the files and purchases modules from saved state when a
 * SaveManager is given and registering both with it so they are saved later. Without a
 * SaveManager, ForceCreate is true and both are built clean and not registered. The codes and GDPR
 * modules are always built fresh with no saved state. The purchases module is always created as an
 * AndroidPurchasesModule.
 */
using TorroLor.RENRIREN.General;
using TorroLor.RENRIREN.Modules.Codes;
using TorroLor.RENRIREN.Modules.Files;
using TorroLor.RENRIREN.Modules.GDPR;
using TorroLor.RENRIREN.Modules.Purchasing;
using TorroLor.RENRIREN.Networking;
using SimpleJSON;

namespace TorroLor.RENRIREN.Saving
{
	internal class ModulesFactory
	{
		private SaveManager saveManager;

		private bool ForceCreate { get => saveManager == null; }

		internal static int modulesCount = 2;

		internal ModulesFactory(SaveManager saveManager)
		{
			this.saveManager = saveManager;
		}

		internal FilesModule CreateFileModule(INetworkBehaviour networkBehaviour)
		{
			FilesModule module = null;
			if(ForceCreate)
			{
				module = new FilesModule(networkBehaviour);
			}
			else
			{
				// Uses the same key FilesModule.ToSave writes under.
				Save save = saveManager.GetSave(FilesModule.kFilesStateName);
				if(save != null)
				{
					module = new FilesModule(networkBehaviour, JSON.Parse(save.Data));
				}
				else
				{
					module = new FilesModule(networkBehaviour);
				}
			}

			// Registered whether restored or new, so its state is saved from then on.
			if(saveManager != null)
			{
				saveManager.AddSavable(module);
			}
			
			return module;
		}

		internal PurchasesModule CreatePurchasesModule(INetworkBehaviour networkBehaviour)
		{
			PurchasesModule module = null;
			if(ForceCreate)
			{
				module = CreatePlatformPurchasesModule(networkBehaviour);
			}
			else
			{
				// Looked up under this literal key rather than a constant.
				Save save = saveManager.GetSave("purchases_state");
				if(save != null)
				{
					module = CreatePlatformPurchasesModule(networkBehaviour, JSON.Parse(save.Data));
				}
				else
				{
					module = CreatePlatformPurchasesModule(networkBehaviour);
				}
			}

			if(saveManager != null)
			{
				saveManager.AddSavable(module);
			}
			
			return module;
		}

		internal CodesModule CreateCodesModule(INetworkBehaviour networkBehaviour)
		{
			return new CodesModule(networkBehaviour);
		}

		internal GDPRModule CreateGDPRModule(INetworkBehaviour networkBehaviour)
		{
			return new GDPRModule(networkBehaviour);
		}

		private PurchasesModule CreatePlatformPurchasesModule(INetworkBehaviour networkBehaviour, JSONNode data = null)
		{
			return new AndroidPurchasesModule(networkBehaviour, data);
		}
	}
}

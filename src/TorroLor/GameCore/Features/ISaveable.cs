/*
 * Save contract for a feature: a key, JSON to store, and a method that restores state from loaded
 * JSON.
 */
using SimpleJSON;

namespace TorroLor.GameCore.Features
{
    internal interface ISaveable
    {
        string SaveKey { get; }

        JSONNode GenerateSaveData();

        void PrepareFromLoad(JSONNode saveData);
    }
}

/*
 * Prepares the serialized screen prefab hub's data in Awake and exposes the hub to other code as
 * an IScreenHub.
 */
#pragma warning disable CS0618

using UnityEngine;
using UnityEngine.UI;
using TorroLor;
using DrasaRa.Bathyscapher.Presentation.UI.Screens;
using Zenject;
using DrasaRa.Bathyscapher.Presentation;

#pragma warning restore CS0618

namespace DrasaRa.Bathyscapher
{
  public class ScreenHubSetup : MonoBehaviour
  {
    [SerializeField]
    private ScreenPrefabHub hub;

    public IScreenHub Hub
    {
      get
      {
        return hub;
      }
    }

    private void Awake()
    {
      hub.PrepareData();
    }
  }
}

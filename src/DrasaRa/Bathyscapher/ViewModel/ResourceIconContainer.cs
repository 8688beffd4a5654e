/*
 * Asset mapping resource ids to sets of sprites. On request it returns a random in-game or in-UI
 * sprite for an id.
 */
using System.Collections.Generic;
using DrasaRa.Bathyscapher.Model.Core;
using SimpleJSON;
using UnityEngine;

namespace DrasaRa.Bathyscapher.ViewModel
{
  public class ResourceIconContainer : ScriptableObject
  {
    [SerializeField]
    private ResourceIcons[] iconsData;

    private Dictionary<int, ResourceIcons> iconsById;

    private void Awake()
    {
      // The lookup is built in Awake from the serialized list. When two entries share an id, the
      // later entry replaces the earlier one.
      iconsById = new Dictionary<int, ResourceIcons>();
      foreach (var icons in iconsData)
      {
        iconsById[icons.Id] = icons;
      }
    }

    public ResourceIcons this[int id]
    {
      get
      {
        // A missing id throws KeyNotFoundException. TryGetResourceIcons is the lookup that does
        // not throw.
        return iconsById[id];
      }
    }

    public bool TryGetResourceIcons(int id, out ResourceIcons icons)
    {
      return iconsById.TryGetValue(id, out icons);
    }

    [System.Serializable]
    public class ResourceIcons
    {
      [SerializeField]
      private int id;
      [SerializeField]
      private Sprite[] inGameSprites;
      [SerializeField]
      private Sprite[] inUiSprites;
      private string uiIconName;

      public int Id
      {
        get { return id; }
      }

      public Sprite GetRandomInUiSprite()
      {
        if (inUiSprites == null || inUiSprites.Length == 0)
        {
          return null;
        }
        // With int arguments, Random.Range excludes the upper bound, so any index from 0 to Length
        // - 1 can be chosen.
        return inUiSprites[Random.Range(0, inUiSprites.Length)];
      }

      public Sprite GetRandomInGameSprite()
      {
        if (inGameSprites == null || inGameSprites.Length == 0)
        {
          return null;
        }
        return inGameSprites[Random.Range(0, inGameSprites.Length)];
      }
    }
  }
}

/*
 * Asset holding icon names for battle places and top places, looked up by a one-based place
 * number.
 */
using UnityEngine;

namespace DrasaRa.Bathyscapher.ScriptableObjects
{
  [CreateAssetMenu(menuName = "BattlePrizes", fileName = "BattlePrizes")]
  public class BattleEventPrizeConfig : ScriptableObject
  {
    [SerializeField]
    private string[] battleIconNames;
    [SerializeField]
    private string[] topIconNames;

    public string GetBattleIconNameByPlace(int place)
    {
      return GetIconByPlace(battleIconNames, place);
    }

    public string GetTopIconNameByPlace(int place)
    {
      return GetIconByPlace(topIconNames, place);
    }

    /// <summary>
    /// Place is one-based and clamped to the array. With three names, place 1 gives index 0, place
    /// 7 gives index 2, and place 0 or below gives index 0. An empty array gives null.
    /// </summary>
    private string GetIconByPlace(string[] iconNames, int place)
    {
      if (iconNames.Length == 0)
      {
        return null;
      }

      int index = place - 1;
      return iconNames[Mathf.Clamp(index, 0, iconNames.Length - 1)];
    }
  }
}

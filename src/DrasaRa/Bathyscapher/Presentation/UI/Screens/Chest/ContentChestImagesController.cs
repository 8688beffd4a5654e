/*
 * Activates only the listed object named "Chest_" plus the chest's VisualId, for example Chest_3
 * for VisualId 3, and hides the others.
 */
namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Chest
{
	using System.Collections.Generic;
	using UnityEngine;
	using DrasaRa.Bathyscapher.Model.Gaming.Chests;
	
	public class ContentChestImagesController : MonoBehaviour
	{
		[SerializeField]
		private List<GameObject> contents;
		
		public void SetChest(IChest chest)
		{
			foreach (var item in contents)
			{
				item.SetActive(item.name == $"Chest_{chest.VisualId}");
			}
		}
	}
}

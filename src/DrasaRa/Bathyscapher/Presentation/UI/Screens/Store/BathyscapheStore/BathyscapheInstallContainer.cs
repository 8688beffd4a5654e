/*
 * Shows the install button only for a bathyscaphe that the module lists as crafted, and hides
 * itself otherwise, including when the bathyscaphe is null.
 */
using System;
using DrasaRa.Bathyscapher.Model.Gaming;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Store.BathyscapheStore
{
	public class BathyscapheInstallContainer : MonoBehaviour
	{
		[SerializeField] private Button installButton;

		private IObservable<Unit> onInstallButtonClick;

		/// <summary>
		/// Created on first read and cached, so every subscriber shares one click observable.
		/// </summary>
		public IObservable<Unit> OnInstallButtonClick => onInstallButtonClick ??
		                                                 (onInstallButtonClick = installButton.OnClickAsObservable());

		public void UpdateForBathyscaphe(BathyscapheModule module, Bathyscaphe bathyscaphe)
		{
			gameObject.SetActive(bathyscaphe != null && module.CraftedBathyscaphes.Contains(bathyscaphe));
		}
	}
}

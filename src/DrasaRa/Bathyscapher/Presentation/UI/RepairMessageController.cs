/*
 * Unity component with text and button references that gets a shopping manager and screen system
 * through Zenject, hides itself on Awake and runs Check each time it is enabled.
 */
using UnityEngine;
using Zenject;
using DrasaRa.Bathyscapher.Presentation.UI.Screens;
using DrasaRa.Bathyscapher.Model.Shoping;
using UnityEngine.UI;



namespace DrasaRa.Bathyscapher.Presentation.UI
{
	public class RepairMessageController : MonoBehaviour
	{
		[SerializeField] Text number;
		[SerializeField] Button button;
		IShopingManager manager;
		private ScreenSystem screenSystem;

		/// <summary>
		/// Zenject calls this to supply both dependencies.
		/// </summary>
		[Inject]
		void Init (IShopingManager shopingManager, ScreenSystem screenSystem)
		{
			manager = shopingManager;
			this.screenSystem = screenSystem;
		}
		void Awake ()
		{
			// The object starts hidden, so Check runs only when it is later activated.
			gameObject.SetActive (false);
		}
		void OnEnable ()
		{
			Check ();
		}
		private void OnRepairKitsCountChanged (TorroLor.PLong amount)
		{
		}

		private void Check ()
		{
		}
	}
}

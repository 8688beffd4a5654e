/*
 * Shows the current player's nickname, icon and place on one of the list's edge marks; the list
 * controller injects the icon container once and calls SetUser whenever it finds the player's row.
 */
using TorroLor.Clans.Controller.Common;
using TorroLor.Clans.Model;
using TorroLor.Clans.Model.PlayerProfiles;
using TorroLor.GameCore.Configurations;
using TorroLor.GameCore.Graphic;
using TorroLor.GameCore.Views;
using TorroLor.Resolutor;
using UnityEngine;
using UnityEngine.UI;
using TorroLor.Clans.View.Icons;

namespace TorroLor.Clans.Controller.Fragments.ClanInfo
{
	internal class UserMarkController : MonoBehaviour
	{
		[SerializeField] private Text nameText = null;
		[SerializeField] private Text placeText = null;
		[SerializeField] private PredefinedIconView userIcon = null;
		
		private PredefinedIconsContainer icons;
		
		internal void Inject (PredefinedIconsContainer icons) {
			this.icons = icons;
		}
		
		internal void SetUser (IPlayerProfile profile, int place) {
			this.nameText.text = profile.Nickname;
			// Place 3 is shown as #3.
			this.placeText.text = string.Format ("#{0}", place);
			
			this.userIcon.SetIcon (profile.Icon, this.icons);
		}
	}
}

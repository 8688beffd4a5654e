using TorroLor.Clans.Model;
using TorroLor.Clans.View;
using TorroLor.Clans.View.Common;
using TorroLor.Clans.View.Icons;
using UnityEngine;
using UnityEngine.UI;

namespace TorroLor.Clans.Controller.Fragments.ClanEdit
{
    /// <summary>
    /// Creates a clan for a player with none, or edits the player's clan: its name, icon (a tap
    /// takes the next predefined one) and whether anyone may join at once. A name that is empty
    /// or outside the lengths of the clan settings shows the input error and sends nothing. The
    /// price of the clan settings is shown and paid; the screen closes once the clan is saved.
    /// </summary>
    internal class ClanEditFragment : Fragment
    {
        [SerializeField] private StateExtendedInputField nameInput = null;
        [SerializeField] private ErrorInputView nameError = null;
        [SerializeField] private PredefinedIconView iconView = null;
        [SerializeField] private Button iconButton = null;
        [SerializeField] private Toggle publicToggle = null;
        [SerializeField] private Text priceText = null;
        [SerializeField] private Button saveButton = null;

        private Clan clan;
        private int iconId;

        internal override FragmentKind Kind => FragmentKind.ClanEdit;

        protected override void Start()
        {
            base.Start();
            IState state = FragmentsController.Core.State;
            ClanParams parameters = FragmentsController.Settings.parameters;
            clan = state.IsUserInClan ? state.Clan : null;
            if (clan != null)
            {
                nameInput.text = clan.Title;
                iconId = clan.Icon is PredefinedIcon ? ((PredefinedIcon)clan.Icon).Id : 0;
                publicToggle.isOn = clan.IsPublic;
            }
            priceText.text = (clan != null ? parameters.updateClanPrice : parameters.createClanPrice).ToString();
            iconButton.onClick.AddListener(() =>
            {
                PredefinedIconsContainer clanIcons = FragmentsController.Settings.configuration.ClanIcons;
                iconId = clanIcons != null && clanIcons.Count > 0 ? (iconId + 1) % clanIcons.Count : 0;
                ShowIcon();
            });
            saveButton.onClick.AddListener(OnSaveClick);
            ShowIcon();
        }

        private void ShowIcon()
        {
            iconView.SetIcon(new PredefinedIcon(iconId), FragmentsController.Settings.configuration.ClanIcons);
        }

        private void OnSaveClick()
        {
            string title = nameInput.text.Trim();
            ClanParams parameters = FragmentsController.Settings.parameters;
            nameError.IsError = title.Length == 0 || title.Length < parameters.clanNameMinLength || title.Length > parameters.clanNameMaxLength;
            if (nameError.IsError)
            {
                nameError.ErrorMessage = ClansLocalization.Get("CLANS_EDIT_NAME_ERROR");
                return;
            }
            saveButton.interactable = false;
            Block onSaved = () =>
            {
                if (!Disposed)
                {
                    FragmentsController.Close(this);
                }
            };
            FailBlock onFail = (code, message) =>
            {
                Debug.LogFormat("Clan save failed: {0}; {1}", code, message);
                saveButton.interactable = true;
            };
            if (clan != null)
            {
                FragmentsController.Core.UpdateClan(title, new PredefinedIcon(iconId), publicToggle.isOn, onSaved, onFail);
            }
            else
            {
                FragmentsController.Core.CreateClan(title, new PredefinedIcon(iconId), publicToggle.isOn, onSaved, onFail);
            }
        }
    }
}

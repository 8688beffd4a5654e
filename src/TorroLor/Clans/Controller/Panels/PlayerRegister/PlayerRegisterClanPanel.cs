using TorroLor.GameCore.Features.CoreDefaults;
using UnityEngine;
using UnityEngine.UI;

namespace TorroLor.Clans.Controller.Panels.PlayerRegister
{
    /// <summary>
    /// Asks a player without a nickname for one; once the game has registered it, the clans
    /// open on the landing panel.
    /// </summary>
    internal class PlayerRegisterClanPanel : ClanPanel
    {
        [SerializeField] private InputField nickname = null;
        [SerializeField] private Button registerButton = null;

        protected override void Start()
        {
            base.Start();
            registerButton.onClick.AddListener(Register);
        }

        private void Register()
        {
            IGameAdapter game = Core.State.Game;
            if (game == null || string.IsNullOrEmpty(nickname.text.Trim()))
            {
                return;
            }
            registerButton.interactable = false;
            game.RegisterPlayer(nickname.text.Trim(), game.Icon, game.Country, () => Core.Show(Fragments.Root), (code, message) =>
            {
                Debug.LogFormat("RegisterPlayer failed: {0}; {1}", code, message);
                registerButton.interactable = true;
            });
        }
    }
}

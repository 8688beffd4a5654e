// The scenes are not written, so their buttons are not there to be pressed and a new game would wait forever in
// the Tutorial scene with an empty oxygen tank. The player stand-in presses what those scenes offer, through the same
// model calls and scene loads as their controllers: skip in the Tutorial scene (data.tutorial.can_skip), the pump in
// the Afloat scene (OxygenAfloatButtonController: one empty_air_charge, then down to Game), and surfacing when the
// tank runs empty in the Game scene (SceneChanger).
using DrasaRa.Bathyscapher;
using DrasaRa.Bathyscapher.SceneLoading;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Bathyscapher.Host
{
    internal static class Player
    {
        public static void Act(AppController app)
        {
            if (app == null || !app.IsInitialized)
            {
                return;
            }
            var loader = Object.FindObjectOfType<SceneLoader>();
            var tutorial = app.GameController.TutorialManager;
            var oxygen = app.GameController.GamingManager.State.BathyscapheModule.OxygenStorage;
            // A load asked for while the loader is busy is ignored, so each is asked for again until it starts.
            switch (SceneManager.GetActiveScene().name)
            {
                case "Tutorial":
                    if (!tutorial.State.BasicTutorialCompleted)
                    {
                        tutorial.SkipBaseTutorial();
                    }
                    loader.LoadScene(oxygen.IsEmpty ? new AfloatSceneParams() : new GameSceneParams(), StandartLoaderParams.standart);
                    break;
                case "Afloat":
                    if (oxygen.IsEmpty)
                    {
                        oxygen.ManualPumping(oxygen.baseData.emptyAirCharge);
                    }
                    loader.LoadScene(new GameSceneParams(), UpDownLoaderParams.down);
                    break;
                case "Game":
                    if (oxygen.IsEmpty)
                    {
                        loader.LoadScene(new AfloatSceneParams(), UpDownLoaderParams.up);
                    }
                    break;
            }
        }
    }
}

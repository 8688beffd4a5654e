/*
 * Settings and notification tests for the shared game. The audio test builds a landing audio
 * switch from scratch, sets its private fields by reflection and checks that each button sets the
 * matching audio state. Other tests check that localization text comes from the downloaded file,
 * and that a pause schedules local notifications, which a resume cancels. Scheduled reads the
 * notifications as the arguments of each add call from the Android notification processor.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Bathyscapher.Host;
using DrasaRa.Bathyscapher.Model.Gaming.Storaging;
using DrasaRa.Bathyscapher.Model.Properties;
using DrasaRa.Bathyscapher.Presentation.UI.Localization;
using DrasaRa.Bathyscapher.Presentation.UI.Screens.Landing;
using TorroLor.GameCore;
using TorroLor.GameCore.Features;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Bathyscapher.Tests
{
    [Collection("Game")]
    public class SettingsTests
    {
        private readonly GameFixture game;

        public SettingsTests(GameFixture game)
        {
            this.game = game;
        }

        [Fact]
        public void TheLandingAudioSwitchSetsTheAudioState()
        {
            var root = new GameObject("AudioControllerButton");
            // The root stays inactive until all fields are set, so the component does not start
            // with empty references.
            root.SetActive(false);
            RectTransform Part(string name)
            {
                var part = new GameObject(name);
                part.transform.SetParent(root.transform, false);
                return part.AddComponent<RectTransform>();
            }
            Button Tap(string name)
            {
                var button = Part(name).gameObject.AddComponent<Button>();
                button.targetGraphic = button.gameObject.AddComponent<Image>();
                return button;
            }
            var pointer = Tap("Pointer");
            var (all, sound, muted) = (Tap("AllEnabled"), Tap("SoundEnabled"), Tap("Muted"));
            var audio = root.AddComponent<AudioControllerButton>();
            // Each private serialized field of the switch is set by name.
            foreach (var (field, value) in new (string, object)[] { ("pointer", pointer.transform), ("pointerIconImage", Part("Icon").gameObject.AddComponent<Image>()),
                ("pointerBorderImage", Part("Border").gameObject.AddComponent<Image>()), ("pFoldedPos", Part("Folded")), ("pUnfoldedPos", Part("Unfolded")),
                ("textCanvas", Part("Text").gameObject.AddComponent<CanvasGroup>()), ("allEnabledButton", all), ("soundEnabledButton", sound), ("mutedButton", muted) })
            {
                Boot.Set(audio, field, value);
            }
            var properties = game.Game.PropertiesManager;
            // Installs the scene before the root is activated; a short run then lets the switch
            // start.
            Boot.InstallScene();
            root.SetActive(true);
            game.Run(0.1f);

            // Tapping the pointer first, then each option button in turn sets the audio state to
            // mute, then sound only, then all enabled.
            pointer.OnPointerClick(null);
            muted.OnPointerClick(null);
            Assert.Equal(PropertiesManager.AudioState.Mute, properties.CurrentAudioState);
            sound.OnPointerClick(null);
            Assert.Equal(PropertiesManager.AudioState.SoundOnly, properties.CurrentAudioState);
            all.OnPointerClick(null);
            Assert.Equal(PropertiesManager.AudioState.AllEnabled, properties.CurrentAudioState);
            Object.Destroy(root);
        }

        [Fact]
        public void TheScreensShowTheLocalizationTextDownloadedFromTheServer()
        {
            string path = BBGC.Features.RENRIRENFiles().PathToFile("Localization.txt");
            // The row for this term in the downloaded CSV: the key is at index 0, and the text at
            // index 3 must be what the game shows.
            string[] line = File.ReadLines(path).First(l => l.StartsWith("BOX_REWARD_SOFT_CUR_DESC,")).Split(',');

            Assert.StartsWith(Application.persistentDataPath, path);
            Assert.Equal(line[3], LocalizationUtils.Instance.GetString(line[0]));
        }

        [Fact]
        public void PausingANewGameBeforeItsFirstDiveSchedulesTheLocalNotifications()
        {
            // A new game's hold: no capacity (so nothing in it) until the first dive's recalculation.
            var hold = game.Game.GamingManager.State.BathyscapheModule.ResourceStorage;
            var capacity = hold.Capacity;
            List<object[]> scheduled;
            try
            {
                // A hold with zero capacity stands for a new game before its first dive; the real
                // capacity is put back in finally.
                hold.Capacity = ResourceAmount.zero;
                Engine.Pause(true);
                // The list is read while paused, because resuming cancels the notifications.
                scheduled = Scheduled();
                Engine.Pause(false);
            }
            finally
            {
                hold.Capacity = capacity;
            }

            Assert.Contains(scheduled, n => (string)n[0] == LocalizationUtils.Instance.GetString("PUSH_LOCAL_LACK_OF_PLAYER"));
        }

        [Fact]
        public void PausingSchedulesTheLocalNotificationsAndResumingCancelsThem()
        {
            var oxygen = game.Game.GamingManager.State.BathyscapheModule.OxygenStorage;
            oxygen.ManualPumping(oxygen.baseData.airCapacity);
            game.Run(0.1f);
            Engine.Pause(true);
            var scheduled = Scheduled();
            Engine.Pause(false);

            string Text(string term) => LocalizationUtils.Instance.GetString(term);
            // The IDs run 1, 2, 3 in order.
            Assert.Equal(Enumerable.Range(1, scheduled.Count), scheduled.Select(n => (int)n[2]));
            // Each lack-of-player notification is delayed by its configured number of days in
            // seconds, e.g. 3 days gives 259200.
            Assert.Equal(game.Game.Configuration.data.LocalNotificationLackDays.Select(d => d * 86400L),
                scheduled.Where(n => (string)n[0] == Text("PUSH_LOCAL_LACK_OF_PLAYER")).Select(n => (long)n[3]));
            // The oxygen notification's delay is a whole multiple of 300 s.
            Assert.Contains(scheduled, n => (string)n[0] == Text("PUSH_LOCAL_OXYGEN") && (long)n[3] % 300 == 0);
            // After the resume, nothing is left scheduled.
            Assert.Empty(Scheduled());
        }

        // The notifications the Android side holds: the arguments of each addLocalNotification call (title, text, id, delay).
        private static List<object[]> Scheduled()
        {
            var activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
            var processor = activity.Call<AndroidJavaObject>("getLocalNotificationProcessor");
            // The processor's private value field holds one object array per scheduled
            // notification.
            return ((List<object>)typeof(AndroidJavaObject).GetField("value", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(processor)).Cast<object[]>().ToList();
        }
    }
}

using System.IO;
using DRATETO.GameUI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Drateto.Tests
{
    public class MenuTests
    {
        [Fact]
        public void SettingsButtonShowsThePanelAndCloseHidesIt()
        {
            var run = new GameRun("MainMenuScene");
            // GameObject.Find skips inactive objects, so null here means the panel starts hidden.
            Assert.Null(GameObject.Find("GameSettingsPanel"));

            run.Click("SettingsButton");
            // A slider inside the panel being found shows that the panel became active.
            Assert.NotNull(GameObject.Find("MasterVolumeSlider"));

            run.Click("CloseSettingsButton");
            Assert.Null(GameObject.Find("GameSettingsPanel"));
        }

        [Fact]
        public void PlayLoadsTheMazeAfterAShortDelayWithTimeRunning()
        {
            var run = new GameRun("MainMenuScene");
            // Time is stopped before the click, so the load still happening shows the delay does
            // not depend on timeScale, and the assert below shows loading sets it back to 1.
            Time.timeScale = 0f;

            run.Click("PlayButton");
            // 0.1 s is 6 frames with no player yet; the next 0.05 s is 3 more frames, so the load
            // lands between 0.1 and 0.15 s.
            run.Wait(0.1f);
            Assert.Null(GameObject.Find("Player"));
            run.Wait(0.05f);

            Assert.NotNull(GameObject.Find("Player"));
            Assert.Equal(1f, Time.timeScale);
        }

        [Fact]
        public void ExitQuitsAfterAShortDelayAndSavesTheSettings()
        {
            var run = new GameRun("MainMenuScene");
            run.Click("SettingsButton");
            // A non-default value gives the save something to write that the defaults would not.
            GameRun.Find<Slider>("MasterVolumeSlider").value = 0.4f;

            run.Click("ExitButton");
            run.Wait(0.1f);
            Assert.True(Application.isPlaying);
            run.Wait(0.05f);

            Assert.False(Application.isPlaying);
            // The prefs file is read as text, and the setting appears in it as
            // DRATETO_MasterVolume=0.4.
            Assert.Contains("DRATETO_MasterVolume=0.4", File.ReadAllText(run.PrefsPath));
        }

        [Fact]
        public void SettingsApplyAtOnceWithinZeroToOne()
        {
            var run = new GameRun("MainMenuScene");
            run.Click("SettingsButton");

            GameRun.Find<Slider>("MasterVolumeSlider").value = 0.5f;
            // 2 is above the range, and the music ends at 1 below, so larger values are held at 1.
            GameRun.Find<Slider>("MusicVolumeSlider").value = 2f;
            GameRun.Find<Slider>("EffectsVolumeSlider").value = 0.25f;
            GameRun.Find<Toggle>("FullscreenToggle").isOn = true;
            // This click is the only one made after the effects slider moved, so it is the single
            // button_click counted at 0.25.
            run.Click("CloseSettingsButton");

            Assert.Equal(0.5f, AudioListener.volume);
            Assert.Equal(1f, GameRun.Find<AudioSource>("MenuMusic").volume);
            Assert.Equal(1, run.Count("sound button_click at 0.25"));
            Assert.True(Screen.fullScreen);
        }

        [Fact]
        public void SavedSettingsAreRestoredAndAppliedAtTheNextStart()
        {
            var first = new GameRun("MainMenuScene");
            first.Click("SettingsButton");
            GameRun.Find<Slider>("MasterVolumeSlider").value = 0.4f;
            GameRun.Find<Slider>("MusicVolumeSlider").value = 0.3f;
            GameRun.Find<Slider>("EffectsVolumeSlider").value = 0.2f;
            GameRun.Find<Toggle>("FullscreenToggle").isOn = true;
            // Quitting ends the first run so the next GameRun can start the engine again on the
            // same prefs file.
            Application.Quit();

            var next = new GameRun("MainMenuScene", first.PrefsPath);
            next.Click("SettingsButton");

            Assert.Equal(0.4f, GameRun.Find<Slider>("MasterVolumeSlider").value);
            Assert.Equal(0.3f, GameRun.Find<Slider>("MusicVolumeSlider").value);
            Assert.Equal(0.2f, GameRun.Find<Slider>("EffectsVolumeSlider").value);
            Assert.True(GameRun.Find<Toggle>("FullscreenToggle").isOn);
            Assert.Equal(0.4f, AudioListener.volume);
            Assert.Equal(0.3f, GameRun.Find<AudioSource>("MenuMusic").volume);
            // The event prints the volume with two decimals, so an effects volume of 0.2 appears
            // as 0.20.
            Assert.Equal(1, next.Count("sound button_click at 0.20"));
            Assert.True(Screen.fullScreen);
        }

        [Fact]
        public void WithNothingSavedTheDefaultsHold()
        {
            var run = new GameRun("MainMenuScene");
            run.Click("SettingsButton");

            Assert.Equal(1f, GameRun.Find<Slider>("MasterVolumeSlider").value);
            // Defaults with no saved file: master 1, music 0.55, effects 0.8.
            Assert.Equal(0.55f, GameRun.Find<Slider>("MusicVolumeSlider").value);
            Assert.Equal(0.8f, GameRun.Find<Slider>("EffectsVolumeSlider").value);
            // With nothing saved, the toggle follows whatever screen mode the engine starts in.
            Assert.Equal(Screen.fullScreen, GameRun.Find<Toggle>("FullscreenToggle").isOn);
            Assert.Equal(1f, AudioListener.volume);
        }

        [Fact]
        public void MenuMusicLoopsFromTheStartAtTheMusicVolume()
        {
            var run = new GameRun("MainMenuScene");
            AudioSource music = GameRun.Find<AudioSource>("MenuMusic");

            Assert.True(music.isPlaying);
            Assert.True(music.loop);
            Assert.Equal("menu_theme", music.clip.name);
            Assert.Equal(0.55f, music.volume);
        }

        [Fact]
        public void EveryMenuButtonClicksAtTheEffectsVolume()
        {
            var run = new GameRun("MainMenuScene");

            run.Click("SettingsButton");
            run.Click("CloseSettingsButton");
            run.Click("PlayButton");
            run.Click("ExitButton");

            // All four clicks, Exit included, sound at 0.80, the default effects volume, on the
            // GameAudio object.
            Assert.Equal(4, run.Count("sound button_click at 0.80 on GameAudio"));
        }

        [Fact]
        public void TheMazeMusicStartsAtTheVolumeSetInTheMenu()
        {
            var run = new GameRun("MainMenuScene");
            run.Click("SettingsButton");
            GameRun.Find<Slider>("MusicVolumeSlider").value = 0.3f;

            run.Click("PlayButton");
            // 2.6 s gives the delayed load time to finish and the maze Music object time to exist;
            // its volume is the 0.3 from the menu, not the 0.55 default.
            run.Wait(2.6f);

            Assert.Equal(0.3f, GameRun.Find<AudioSource>("Music").volume);
        }

        [Fact]
        public void SettingsReferencesHandedInBeforeTheMenuWakesOpenAndCloseThePanel()
        {
            // A GameRun with no scene gives an empty world to build the menu in by hand.
            new GameRun();
            GameObject root = GameRun.Create("Menu");
            // The root is inactive, so the controller added below does not wake until the root is
            // switched on.
            root.SetActive(false);
            MainMenuController menu = GameRun.Create("Panel", root.transform).AddComponent<MainMenuController>();
            Button open = GameRun.Create("Open", root.transform).AddComponent<Button>();
            GameObject panel = GameRun.Create("Settings", root.transform);
            Button close = GameRun.Create("Close", panel.transform).AddComponent<Button>();
            // The references are handed in while the controller is still asleep.
            menu.ConfigureSettings(open, panel, close);
            root.SetActive(true);
            // Once awake, the controller has hidden the settings panel it was given.
            Assert.False(panel.activeSelf);

            open.onClick.Invoke();
            Assert.True(panel.activeSelf);
            close.onClick.Invoke();
            Assert.False(panel.activeSelf);
        }
    }
}

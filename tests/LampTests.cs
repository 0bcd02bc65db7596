using System.Linq;
using DRATETO.Modules.Audio;
using DRATETO.Modules.Lamp;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using Xunit;

namespace Drateto.Tests
{
    public class LampTests
    {
        [Fact]
        public void LampBurnsDownAndGoesOutWithItsSoundOnce()
        {
            var run = new GameRun();
            GameObject root = GameRun.Create("Root");
            root.SetActive(false);
            GameAudioController audio = GameRun.Create("Audio", root.transform).AddComponent<GameAudioController>();
            audio.Configure(audio.gameObject.AddComponent<AudioSource>(), null, null, null, null, null, GameRun.Clip("lamp_out"), new AudioClip[0]);
            GameObject player = GameRun.Create("Player", root.transform);
            LampController2D lamp = player.AddComponent<LampController2D>();
            Light2D light = GameRun.Create("LampLight", player.transform).AddComponent<Light2D>();
            lamp.ConfigureAudio(audio);
            root.SetActive(true);

            Assert.True(light.enabled);
            Assert.Equal(5f, light.pointLightOuterRadius);
            run.Wait(50f);
            Assert.InRange(lamp.CurrentCharge, 49f, 51f);
            run.Wait(51f);

            Assert.False(lamp.IsLit);
            Assert.False(light.enabled);
            Assert.Single(run.Events.Where(e => e.StartsWith("sound lamp_out")));
        }
    }
}

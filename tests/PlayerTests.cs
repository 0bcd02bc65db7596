/*
 * Plays the maze through GameRun.InMaze and checks player movement, walls, the lamp, relics and
 * altars, and the start setup. Most tests remove the shadows first so that only the behaviour
 * under test acts on the player. Keys are pressed through GameRun.Hold or directly with
 * Engine.SetKey and Engine.Step. Long spans of game time are covered by one large Engine.Step, and
 * sounds are checked by counting and clearing the run's recorded events. Text in the interface is
 * compared as the exact strings the game shows.
 */
using System;
using DRATETO.Modules.Lamp;
using DRATETO.Modules.Relics;
using Drateto.Maze;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using Xunit;

namespace Drateto.Tests
{
    public class PlayerTests
    {
        [Fact]
        public void MovementKeysWalkThePlayerWithAFootstepEvery042Seconds()
        {
            var run = GameRun.InMaze();
            run.RemoveShadows();
            // Both the letter key and the arrow key for each direction are tried, and only the
            // sign of the movement on each axis is checked.
            foreach ((Key key, int x, int y) in new[]
            {
                (Key.W, 0, 1), (Key.UpArrow, 0, 1), (Key.S, 0, -1), (Key.DownArrow, 0, -1),
                (Key.D, 1, 0), (Key.RightArrow, 1, 0), (Key.A, -1, 0), (Key.LeftArrow, -1, 0)
            })
            {
                Vector3 before = GameRun.Player.position;
                run.Hold(key, 0.2f);
                Assert.Equal((x, y), (Math.Sign(GameRun.Player.position.x - before.x), Math.Sign(GameRun.Player.position.y - before.y)));
            }

            // Counting here clears the footsteps left from the earlier holds, so the count below
            // starts from zero.
            run.Wait(0.5f);
            run.Count("sound footstep");
            float startX = GameRun.Player.position.x;
            run.Hold(Key.D, 1f);
            // Hold steps 60 frames plus one trailing frame, and 4.3 to 4.7 units in that time is
            // about 4.5 units per second.
            Assert.InRange(GameRun.Player.position.x - startX, 4.3f, 4.7f);
            // The test expects three footstep events for one second of walking with 0.42 s between
            // steps.
            Assert.Equal(3, run.Count("sound footstep"));

            run.Wait(1f);
            // With time stopped, holding D makes no footsteps.
            Time.timeScale = 0f;
            run.Hold(Key.D, 1f);
            Assert.Equal(0, run.Count("sound footstep"));
        }

        [Fact]
        public void MazeWallsStopThePlayerWithinItsRadiusOfTheFace()
        {
            var run = GameRun.InMaze();
            run.RemoveShadows();

            // The corridor from the start ends at the wall at x = 12; the body's radius is 0.35.
            run.Hold(Key.D, 3f);
            // The wall face at x = 12 minus the radius 0.35 gives 11.65, and y stays at the
            // corridor centre of 11.5.
            Assert.InRange(GameRun.Player.position.x, 11.55f, 11.65f);
            Assert.Equal(11.5f, GameRun.Player.position.y, 0.01f);

            run.Hold(Key.W, 3f);
            // The same radius rule puts the stop just below a wall face at y = 16, at 15.65.
            Assert.InRange(GameRun.Player.position.y, 15.55f, 15.65f);

            // The exit is a cell inside the maze's outer wall: walking on past it does not leave the maze.
            GameRun.Player.position = GameObject.Find("Exit").transform.position;
            run.Hold(Key.D, 1f);
            // The exit sits at x = 47.5, so the player stops at 48 minus 0.35, or 47.65.
            Assert.InRange(GameRun.Player.position.x, 47.55f, 47.65f);
        }

        [Fact]
        public void TheLampLightsRadiusFiveAndBurnsOutOnceWithItsSound()
        {
            var run = GameRun.InMaze();
            run.RemoveShadows();
            Light2D light = GameRun.Find<Light2D>("LampLight");
            Assert.True(light.enabled);
            Assert.Equal(5f, light.pointLightOuterRadius);

            // One 40 s step brings the charge from 100 to about 60, one unit per second; the next
            // 60 s and a wait of 1 s empty it.
            Engine.Step(40f);
            Assert.InRange(GameRun.Find<LampController2D>().CurrentCharge, 59.5f, 60.5f);
            Engine.Step(60f);
            run.Wait(1f);

            Assert.False(light.enabled);
            // Burning out sounds once, even with time passing after the light goes off.
            Assert.Equal(1, run.Count("sound lamp_out"));
        }

        [Fact]
        public void AMatchRestoresFortyChargeUpToTheMaximum()
        {
            var run = GameRun.InMaze();
            run.RemoveShadows();
            LampController2D lamp = GameRun.Find<LampController2D>();

            // After 30 s the charge is 70, so the match's 40 would reach 110 and is capped at 100.
            Engine.Step(30f);
            // F is pressed directly for exactly one frame, without the trailing frame that Hold
            // adds.
            Engine.SetKey(Key.F, true);
            Engine.Step(GameRun.Frame);
            Engine.SetKey(Key.F, false);
            Assert.Equal(100f, lamp.CurrentCharge);
            Assert.Equal(1, lamp.MatchesCount);
            Assert.Equal(1, run.Count("sound lamp_ignition"));
            // The lamp is full, so this refuses even though one match is left.
            Assert.False(lamp.UseMatch());

            Engine.Step(70f);
            // 70 more seconds leave 30, and a match brings it to about 70.
            Assert.True(lamp.UseMatch());
            Assert.InRange(lamp.CurrentCharge, 69f, 71f);
            Engine.Step(10f);
            // After 10 more seconds this refuses because no matches are left, not because the lamp
            // is full.
            Assert.False(lamp.UseMatch());

            lamp.AddMatches(1);
            lamp.BreakLamp();
            // A broken lamp refuses a match even with one in hand.
            Assert.False(lamp.UseMatch());
            // The ignition counted here is the second match; the first was cleared by the earlier
            // Count.
            Assert.Equal(1, run.Count("sound lamp_ignition"));
        }

        [Fact]
        public void LampRulesForCallers()
        {
            var run = GameRun.InMaze();
            LampController2D lamp = GameRun.Find<LampController2D>();
            Vector2 origin = GameRun.Player.position;

            // Adding zero or a negative number is ignored, and the count stays at the starting 2.
            lamp.AddMatches(0);
            lamp.AddMatches(-2);
            Assert.Equal(2, lamp.MatchesCount);
            lamp.AddMatches(3);
            Assert.Equal(5, lamp.MatchesCount);

            lamp.UpgradeRadius();
            lamp.UpgradeRadius();
            // Two upgrades from 5 give 5 × 1.15 × 1.15 = 6.6125, and the light's outer radius
            // follows.
            Assert.Equal(6.6125f, lamp.CurrentLightRadius, 4);
            Assert.Equal(lamp.CurrentLightRadius, GameRun.Find<Light2D>("LampLight").pointLightOuterRadius);
            // The edge counts as inside: exactly the radius is lit, and 0.01 beyond is not.
            Assert.True(lamp.IsPositionInsideLight(origin + new Vector2(0f, lamp.CurrentLightRadius)));
            Assert.False(lamp.IsPositionInsideLight(origin + new Vector2(0f, lamp.CurrentLightRadius + 0.01f)));

            lamp.BreakLamp();
            lamp.AddMatches(3);
            lamp.UpgradeRadius();
            // After breaking, the count is 0, and adding matches and upgrading the radius leave
            // the lamp as it was.
            Assert.Equal(0, lamp.MatchesCount);
            Assert.Equal(6.6125f, lamp.CurrentLightRadius, 4);
            // A broken lamp lights nothing, not even its own position.
            Assert.False(lamp.IsPositionInsideLight(origin));
            Assert.Equal(1, run.Count("sound lamp_break"));

            // Reassigning the light while the game runs keeps the lamp broken.
            lamp.AssignLight(GameRun.Find<Light2D>("LampLight"));
            Assert.True(lamp.IsBroken);
            Application.Quit();
            // After Application.Quit, assigning the light gives back the starting lamp: 100
            // charge, radius 5 and two matches.
            lamp.AssignLight(GameRun.Find<Light2D>("LampLight"));
            Assert.False(lamp.IsBroken);
            Assert.Equal((100f, 5f, 2), (lamp.CurrentCharge, lamp.CurrentLightRadius, lamp.MatchesCount));
        }

        [Fact]
        public void ERaisesANearbyRelic()
        {
            var run = GameRun.InMaze();
            run.RemoveShadows();
            // One unit to the side of the relic is close enough for the pickup prompt.
            GameRun.Player.position = GameObject.Find("Relic_1").transform.position + new Vector3(1f, 0f, 0f);
            run.Wait(GameRun.Frame);
            Assert.Equal("E  —  ПОДОБРАТЬ РЕЛИКВИЮ", GameRun.Find<Text>("PromptText").text);

            run.Hold(Key.E, GameRun.Frame);

            Assert.Null(GameObject.Find("Relic_1"));
            Assert.Equal("РЕЛИКВИИ: 1/4", GameRun.Find<Text>("RelicCounter").text);
            Assert.Equal("РЕЛИКВИЯ НАЙДЕНА  —  1/4", GameRun.Find<Text>("MessageText").text);
            Assert.Equal(1, run.Count("sound relic_pickup"));
            // The message is still there at 2.5 s and gone by 2.6 s.
            run.Wait(2.5f);
            Assert.NotNull(GameObject.Find("MessageText"));
            run.Wait(0.1f);
            Assert.Null(GameObject.Find("MessageText"));
        }

        [Fact]
        public void AnAltarTakesOnlyItsOwnRelic()
        {
            var run = GameRun.InMaze();
            run.RemoveShadows();
            // Using an altar with no relic in hand shows what it needs and does not light it.
            run.Use("Altar_1");
            Assert.Equal("НУЖНА РЕЛИКВИЯ №1", GameRun.Find<Text>("PromptText").text);
            Assert.Equal("СНАЧАЛА НАЙДИТЕ РЕЛИКВИЮ ДЛЯ ЭТОГО АЛТАРЯ", GameRun.Find<Text>("MessageText").text);

            run.Use("Relic_1");
            run.Use("Altar_1");

            Assert.Equal("altar_lit", GameRun.Find<SpriteRenderer>("Altar_1").sprite.name);
            Assert.Equal("АЛТАРЬ АКТИВИРОВАН  —  1/4", GameRun.Find<Text>("MessageText").text);
            Assert.Equal(1, GameRun.Find<RelicsController>().ActivatedAltarCount);

            // The installed relic is used up: an altar that needs the same relic asks for it again.
            GameRun.Find<RelicAltar>("Altar_2").Configure(0, null, null, null);
            run.Use("Altar_2");
            Assert.Equal("НУЖНА РЕЛИКВИЯ №1", GameRun.Find<Text>("PromptText").text);
        }

        [Fact]
        public void TheFourthAltarCompletesTheRitual()
        {
            var run = GameRun.InMaze();
            run.RemoveShadows();
            RelicsController relics = GameRun.Find<RelicsController>();
            bool? completedWhenRaised = null;
            // The handler records IsRitualCompleted at the moment the event fires, so the check
            // below shows the flag is already set when it is raised.
            relics.RitualCompleted += () => completedWhenRaised = relics.IsRitualCompleted;

            for (int index = 1; index <= 4; index++)
            {
                run.Use("Relic_" + index);
                run.Use("Altar_" + index);
                // Only the fourth installed relic completes the ritual.
                Assert.Equal(index == 4, relics.IsRitualCompleted);
            }

            Assert.True(completedWhenRaised);
            Assert.Equal("РИТУАЛ ЗАВЕРШЁН", GameRun.Find<Text>("MessageText").text);
        }

        [Fact]
        public void WhileTimeIsStoppedThePromptHidesAndEDoesNothingButMessagesExpire()
        {
            var run = GameRun.InMaze();
            run.RemoveShadows();
            run.Use("Relic_1");
            // Time stops after the first pickup, so its message is still showing while E is
            // pressed at Relic_2.
            Time.timeScale = 0f;

            run.Use("Relic_2");

            // With time stopped the prompt panel is hidden, and the second relic is not taken.
            Assert.Null(GameObject.Find("PromptPanel"));
            Assert.NotNull(GameObject.Find("Relic_2"));
            run.Wait(2.6f);
            // The first pickup's message closes within 2.6 s even with time stopped.
            Assert.Null(GameObject.Find("MessagePanel"));
        }

        [Fact]
        public void TheSetupPlacesThingsAtTheMazeAnchorsAndHidesTheStartMarker()
        {
            GameRun.InMaze();
            MazeLayoutReferences layout = GameRun.Find<MazeLayoutReferences>();

            Assert.True(layout.IsConfigured);
            Assert.Equal(layout.PlayerStartPoint.position, GameRun.Player.position);
            Assert.Equal(layout.ExitPoint.position, GameObject.Find("Exit").transform.position);
            // Item point 3 holds Relic_4 and item point 4 holds LootCrate_1, so the first crate
            // comes right after the four relics.
            Assert.Equal(layout.GetItemSpawnPoint(3).position, GameObject.Find("Relic_4").transform.position);
            Assert.Equal(layout.GetItemSpawnPoint(4).position, GameObject.Find("LootCrate_1").transform.position);
            // Indices outside the list give null.
            Assert.Null(layout.GetItemSpawnPoint(-1));
            Assert.Null(layout.GetItemSpawnPoint(layout.ItemSpawnPoints.Count));
            Assert.False(GameRun.Find<SpriteRenderer>("MazeStartMarker").enabled);

            // The layout counts as configured only with a player start and at least one item
            // point; a missing start or an empty list turns it off.
            layout.Configure(null, layout.ExitPoint, new[] { layout.ExitPoint });
            Assert.False(layout.IsConfigured);
            layout.Configure(layout.ExitPoint, layout.ExitPoint, new Transform[0]);
            Assert.False(layout.IsConfigured);
        }

        [Fact]
        public void TheStartMarkerShowsUntilThePlayerExists()
        {
            // In an empty world with no player, the marker's sprite stays visible.
            var run = new GameRun();
            GameObject marker = GameRun.Create("Marker");
            SpriteRenderer sprite = marker.AddComponent<SpriteRenderer>();
            marker.AddComponent<MazeStartMarkerVisibility>();
            run.Wait(0.1f);
            Assert.True(sprite.enabled);

            // A bare object named Player is enough to hide the marker on the next frame.
            GameRun.Create("Player");
            run.Wait(GameRun.Frame);
            Assert.False(sprite.enabled);
        }
    }
}

using System;
using System.IO;
using System.Linq;
using System.Threading;
using GTA;
using Xunit;

namespace KillStreak.Tests
{
    // The stand-in's world and the working directory are shared, so all tests stay in this class,
    // which xunit runs one test at a time, each in a fresh folder holding scripts/.
    public class MainTests : IDisposable
    {
        /// <summary>
        /// Relative to the current directory, which the constructor sets to this test's own folder.
        /// </summary>
        private static readonly string Ini = Path.Combine("scripts", "KillStreak.ini");
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public MainTests()
        {
            Directory.CreateDirectory(Path.Combine(folder, "scripts"));
            Directory.SetCurrentDirectory(folder);
            // World is static, so without this peds and the player from earlier tests would leak
            // into this one.
            World.Clear();
        }

        public void Dispose() => Directory.Delete(folder, true);

        private static Ped Player => Game.Player.Character;

        private static string Screen => string.Join("\n", Drawn.Rows()) + "\n";

        /// <summary>
        /// The only caption drawn above a height of 360, or null when none is drawn;
        /// SingleOrDefault throws if two captions are there.
        /// </summary>
        private static string Banner => Drawn.Texts.SingleOrDefault(t => t.Position.Y < 360)?.Caption;

        private static Main Start(string ini = null)
        {
            if (ini != null) File.WriteAllText(Ini, ini);
            return new Main();
        }

        private static void Kill(Main script)
        {
            World.CreatePed().Kill(Player);
            script.RaiseTick();
        }

        private static void Die(Main script)
        {
            Player.Kill(null);
            script.RaiseTick();
            // Reviving after the tick lets the next Die count again, since a player who stays dead
            // is counted once.
            Player.IsDead = false;
        }

        [Fact]
        public void StartShowsLifetimeTotalsFromTheFile()
        {
            Start("[LIFETIME]\nKills=12\nDeaths=4\nRecordStreak=6\n").RaiseTick();
            // K/D is kills over deaths with two decimals: 12 / 4 gives 3.00.
            Assert.Contains("Lifetime Kills: 12\nLifetime Deaths: 4\nLifetime K/D: 3.00\nRecord Streak: 6\n", Screen);
        }

        [Fact]
        public void KillByThePlayerIsCreditedAndPassesTheRecord()
        {
            var script = Start("[LIFETIME]\nKills=5\nRecordStreak=1\n");
            Kill(script);
            // A streak of 1 only equals the stored record of 1, so the record moves only on the
            // second kill; lifetime kills go from 5 to 7.
            Assert.Contains("Record Streak: 1\n", Screen);
            Kill(script);
            Assert.Contains("Current Streak: 2\nCurrent Kills: 2\n", Screen);
            Assert.Contains("Lifetime Kills: 7\n", Screen);
            Assert.Contains("Record Streak: 2\n", Screen);
        }

        [Fact]
        public void KillIsCreditedByVehicleOrDamageButNotOtherwiseAndOnlyOnce()
        {
            var script = Start();
            // A ped killed by a vehicle the player drives counts as the player's kill.
            World.CreatePed().Kill(World.CreateVehicle(Player));
            script.RaiseTick();
            Assert.Contains("Current Kills: 1\n", Screen);

            Ped hurt = World.CreatePed();
            hurt.Hurt(Player);
            hurt.Kill(World.CreatePed());
            script.RaiseTick();
            Assert.Contains("Current Kills: 2\n", Screen);

            // None of these three count: a kill by another ped, by another ped's vehicle, and a
            // death with no source.
            World.CreatePed().Kill(World.CreatePed());
            World.CreatePed().Kill(World.CreateVehicle(World.CreatePed()));
            World.CreatePed().Kill(null);
            script.RaiseTick();
            // The second tick shows that corpses already seen are not counted again.
            script.RaiseTick();
            Assert.Contains("Current Kills: 2\n", Screen);
        }

        [Fact]
        public void PlayerDeathIsCountedAndEndsTheStreak()
        {
            var script = Start();
            Kill(script);
            Die(script);
            Assert.Contains("Current Streak: 0\nCurrent Kills: 1\nCurrent Deaths: 1\n", Screen);
            Assert.Contains("Lifetime Deaths: 1\n", Screen);
        }

        [Fact]
        public void DeathIsCountedOnceWhileThePlayerStaysDead()
        {
            var script = Start();
            Player.Kill(null);
            script.RaiseTick();
            script.RaiseTick();
            Assert.Contains("Current Deaths: 1\n", Screen);
            // Even after more than five seconds dead, the death is still counted once.
            Thread.Sleep(5100);
            script.RaiseTick();
            Assert.Contains("Current Deaths: 1\n", Screen);
            Player.IsDead = false;
            script.RaiseTick();
            Die(script);
            Assert.Contains("Current Deaths: 2\n", Screen);
        }

        [Fact]
        public void PanelShowsSessionAndLifetimeRowsWithKillDeathRatios()
        {
            // Lifetime kills become 6 + 1 = 7 over 2 deaths, giving 3.50.
            Kill(Start("[LIFETIME]\nKills=6\nDeaths=2\n"));
            Assert.Equal("~o~FIRST BLOOD\nCurrent Streak: 1\nCurrent Kills: 1\nCurrent Deaths: 0\nSession K/D: 1.00\n" +
                "Lifetime Kills: 7\nLifetime Deaths: 2\nLifetime K/D: 3.50\nRecord Streak: 1\n", Screen);
            // The first DRAW_RECT: x, y, width, height, then red, green, blue and alpha.
            Assert.Equal(new object[] { 0.88f, 0.8f, 0.22f, 0.35f, 0, 0, 0, 150 }, Drawn.Rects[0]);
            Assert.InRange((float)Drawn.Rects[1][1], 0.755f, 0.825f);
        }

        [Fact]
        public void BannersShowAtMilestonesForTwoAndAHalfSecondsAndFirstBloodOnce()
        {
            var script = Start();
            // Entry n is checked after kill n + 1; a null means no new banner, so the last one is
            // still expected, as these ticks come well inside its two and a half seconds.
            string[] banners = { "~o~FIRST BLOOD", "~b~DOUBLE KILL", "~g~TRIPLE KILL", null, "~p~RAMPAGE", null, "~q~MEGA KILL",
                null, null, "~y~DOMINATING", null, null, null, null, "~s~GODLIKE", null, null, null, null, "~r~MONSTER KILL", null };
            string shown = null;
            foreach (string banner in banners)
            {
                Kill(script);
                Assert.Equal(shown = banner ?? shown, Banner);
            }
            // 2.6 seconds outlasts the banner; after the death, the new streak's first kill shows
            // no FIRST BLOOD again.
            Thread.Sleep(2600);
            script.RaiseTick();
            Assert.Null(Banner);
            Die(script);
            Kill(script);
            Assert.Null(Banner);
        }

        [Fact]
        public void BannersCanBeTurnedOff()
        {
            Kill(Start("[SETTINGS]\nEnableBanners=false\n"));
            Assert.Null(Banner);
        }

        [Fact]
        public void LifetimeTotalsAreWrittenOnKillDeathAndAbortAndReadAtTheNextStart()
        {
            var script = Start();
            Kill(script);
            Assert.Contains("Kills=1", File.ReadAllText(Ini));
            Die(script);
            Assert.Contains("Deaths=1", File.ReadAllText(Ini));
            // With the file gone, the totals read at the next start can only come from the write
            // on abort.
            File.Delete(Ini);
            script.RaiseAborted();
            World.Clear();
            Start().RaiseTick();
            Assert.Contains("Lifetime Kills: 1\nLifetime Deaths: 1\nLifetime K/D: 1.00\nRecord Streak: 1\n", Screen);
        }

        [Fact]
        public void CorpseIsNotCreditedAgainOnceMoreThan250AreHandled()
        {
            var script = Start();
            // 251 kills in one tick go past the 250 the test name refers to; the second tick
            // checks that none is credited twice.
            for (int i = 0; i < 251; i++) World.CreatePed().Kill(Player);
            script.RaiseTick();
            script.RaiseTick();
            Assert.Contains("Current Kills: 251\n", Screen);
        }
    }
}

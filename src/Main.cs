/*
 * Tracks the player's kills, kill streaks and deaths in GTA, draws a stats panel every frame and
 * keeps lifetime totals in an ini file. Each tick first looks for newly dead peds that the player
 * killed, then checks for a player death, then draws the panel and, if banners are enabled, any
 * active streak banner. A kill raises the session, lifetime and streak counters, plays sounds and
 * sets the banner text and expiry that the drawing step reads. A death resets the streak. Lifetime
 * totals are saved after every kill and every counted death, and again when the script is aborted.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GTA;
using GTA.Native;
using GTA.UI;
using NAudio.Wave;

namespace KillStreak
{
    public class Main : Script
    {
        /// <summary>
        /// Session counters start at zero on each load and are never written to the ini, unlike the
        /// lifetime fields below, which LoadSettings fills.
        /// </summary>
        private int sessionKills = 0;
        private int sessionDeaths = 0;
        private int lifeKills;
        private int lifeDeaths;
        private int recordStreak;

        private int currentStreak = 0;
        private int multiKillCount = 0;
        private DateTime lastKillTime = DateTime.MinValue;
        /// <summary>
        /// MinValue means the first death check is never held back.
        /// </summary>
        private DateTime nextDeathCheck = DateTime.MinValue;
        private bool deathCounted = false;

        private ScriptSettings config;
        private bool soundsEnabled;
        private bool bannersEnabled;

        private string bannerText = "";
        private DateTime bannerEndTime = DateTime.MinValue;

        /// <summary>
        /// Handles of dead peds already judged, so each corpse adds at most one kill.
        /// </summary>
        private HashSet<int> processedPeds = new HashSet<int>();
        /// <summary>
        /// Set by the first kill after load and never cleared, so first blood fires once per script
        /// run, not once per life.
        /// </summary>
        private bool firstBloodOccurred = false;

        public Main()
        {
            LoadSettings();
            Tick += OnTick;
            // Stores lifetime totals when the script is unloaded, covering anything since the last
            // kill or death.
            Aborted += (s, e) => SaveSettings();
            // Zero runs OnTick every frame, which the panel and banner need because drawn text
            // lasts only one frame.
            Interval = 0;
        }

        private void OnTick(object sender, EventArgs e)
        {
            FastCheckKills();
            CheckForPlayerDeath();
            DrawPrettyUI();
            if (bannersEnabled) DrawBanner();
        }

        private void FastCheckKills()
        {
            Ped[] allPeds = World.GetAllPeds();
            int playerHandle = Game.Player.Character.Handle;

            foreach (Ped ped in allPeds)
            {
                int pedHandle = ped.Handle;
                // Only dead, unjudged peds other than the player are examined.
                if (ped.IsDead && pedHandle != playerHandle && !processedPeds.Contains(pedHandle))
                {
                    Entity lastDamager = Function.Call<Entity>(Hash.GET_PED_SOURCE_OF_DEATH, pedHandle);
                    bool playerKilledThis = false;

                    if (lastDamager != null)
                    {
                        if (lastDamager.Handle == playerHandle)
                        {
                            playerKilledThis = true;
                        }
                        else if (Function.Call<bool>(Hash.IS_ENTITY_A_VEHICLE, lastDamager.Handle))
                        {
                            // Seat -1 is the driver seat, so a death caused by a vehicle counts
                            // when the player is driving it.
                            int driverHandle = Function.Call<int>(Hash.GET_PED_IN_VEHICLE_SEAT, lastDamager.Handle, -1);
                            if (driverHandle == playerHandle)
                            {
                                playerKilledThis = true;
                            }
                        }
                    }

                    if (!playerKilledThis)
                    {
                        // As a fallback, any damage the player dealt to the ped counts as the
                        // kill, even if something else finished it.
                        if (Function.Call<bool>(Hash.HAS_ENTITY_BEEN_DAMAGED_BY_ENTITY, pedHandle, playerHandle, true))
                        {
                            playerKilledThis = true;
                        }
                    }

                    if (playerKilledThis)
                    {
                        RegisterKillInstant();
                    }
                    // Added whether or not the player got the kill, so a corpse the player did not
                    // kill is not rechecked on later ticks.
                    processedPeds.Add(pedHandle);
                }
            }
            // Bounds memory: once more than 250 handles are stored, forget those of peds no longer
            // in the world, so a corpse still lying there is never judged again.
            if (processedPeds.Count > 250) processedPeds.IntersectWith(allPeds.Select(p => p.Handle));
        }

        private void RegisterKillInstant()
        {
            sessionKills++;
            lifeKills++;
            currentStreak++;
            // Updated on every kill, so recordStreak never falls below currentStreak.
            if (currentStreak > recordStreak) recordStreak = currentStreak;

            // multiKillCount is set here and reset on death but nothing reads it; banners
            // follow currentStreak alone.
            if ((DateTime.Now - lastKillTime).TotalSeconds <= 18) multiKillCount++;
            else multiKillCount = 1;

            lastKillTime = DateTime.Now;

            PlayIndividualKillSound();
            TriggerStreakEffects();
            // Writes the ini on every kill so lifetime totals survive a crash.
            SaveSettings();
        }

        private void PlayIndividualKillSound()
        {
            // Each sound also has its own switch under SOUND_TOGGLES, which defaults to on when
            // the key is missing.
            if (soundsEnabled && config.GetValue<int>("SOUND_TOGGLES", "kill_sound", 1) == 1)
            {
                PlaySoundAsync("kill_sound.wav");
            }
        }

        private void TriggerStreakEffects()
        {
            string soundFile = ""; string keyName = ""; string headerText = "";

            // The switch has no case for 1, so these values survive it. A streak of 1 after a
            // later death gets no banner.
            if (currentStreak == 1 && !firstBloodOccurred)
            {
                soundFile = "first_blood.wav"; keyName = "first_blood"; headerText = "~o~FIRST BLOOD"; firstBloodOccurred = true;
            }

            // Only streaks 2, 3, 5, 7, 10, 15 and 20 set text. Any other count, such as 4, 12 or
            // 25, leaves headerText empty, so no banner or streak sound appears. For example, a
            // fifth kill shows RAMPAGE for 2.5 seconds.
            switch (currentStreak)
            {
                case 2: soundFile = "double_kill.wav"; keyName = "double_kill"; headerText = "~b~DOUBLE KILL"; break;
                case 3: soundFile = "triple_kill.wav"; keyName = "triple_kill"; headerText = "~g~TRIPLE KILL"; break;
                case 4: break;
                case 5: soundFile = "rampage.wav"; keyName = "rampage"; headerText = "~p~RAMPAGE"; break;
                case 6: break;
                case 7: soundFile = "mega_kill.wav"; keyName = "mega_kill"; headerText = "~q~MEGA KILL"; break;
                case 8: break;
                case 9: break;
                case 10: soundFile = "dominating.wav"; keyName = "dominating"; headerText = "~y~DOMINATING"; break;
                case 15: soundFile = "godlike.wav"; keyName = "godlike"; headerText = "~s~GODLIKE"; break;
                case 20: soundFile = "monster_kill.wav"; keyName = "monster_kill"; headerText = "~r~MONSTER KILL"; break;
            }

            if (!string.IsNullOrEmpty(headerText))
            {
                bannerText = headerText;
                // A new milestone replaces any banner still showing and restarts its 2.5 second
                // timer.
                bannerEndTime = DateTime.Now.AddSeconds(2.5);
                if (soundsEnabled && !string.IsNullOrEmpty(soundFile))
                {
                    if (config.GetValue<int>("SOUND_TOGGLES", keyName, 1) == 1) PlaySoundAsync(soundFile);
                }
            }
        }

        private void PlaySoundAsync(string file)
        {
            // The path is relative to the game's working directory, and a missing file skips the
            // sound silently.
            string path = @"scripts\KillStreakSounds\" + file;
            if (!File.Exists(path)) return;
            // Playback blocks a pool thread rather than the game tick. Each call opens its own
            // output device, so sounds can overlap, and any playback error is swallowed.
            Task.Run(() => {
                try
                {
                    using (var reader = new AudioFileReader(path))
                    using (var outputDevice = new WaveOutEvent())
                    {
                        outputDevice.Init(reader);
                        outputDevice.Play();
                        while (outputDevice.PlaybackState == PlaybackState.Playing) System.Threading.Thread.Sleep(10);
                    }
                }
                catch { }
            });
        }

        private void DrawBanner()
        {
            if (DateTime.Now < bannerEndTime)
            {
                // Positioned in 1280x720 UI space: horizontally centred, one fifth of the way
                // down.
                var txt = new TextElement(bannerText, new PointF(640, 144), 1.8f, Color.White, GTA.UI.Font.ChaletComprimeCologne, Alignment.Center);
                txt.Outline = true; txt.Shadow = true; txt.Draw();
            }
        }

        private void CheckForPlayerDeath()
        {
            // The player stays dead for several ticks, often longer than the 5 second hold-off, so a
            // death is counted once and the next only after the player is seen alive again.
            if (!Game.Player.Character.IsDead) deathCounted = false;
            // For five seconds after a counted death, no further death is counted.
            if (DateTime.Now < nextDeathCheck) return;
            if (Game.Player.Character.IsDead && !deathCounted)
            {
                deathCounted = true;
                sessionDeaths++; lifeDeaths++;
                currentStreak = 0; multiKillCount = 0;
                nextDeathCheck = DateTime.Now.AddSeconds(5);
                SaveSettings();
            }
        }

        private void DrawPrettyUI()
        {
            // DRAW_RECT takes a centre point and size as screen fractions. This box spans x 0.77
            // to 0.99 and y 0.625 to 0.975, with alpha 150 out of 255.
            Function.Call(Hash.DRAW_RECT, 0.88f, 0.8f, 0.22f, 0.35f, 0, 0, 0, 150);
            float xCol = 0.78f;
            float yCol = 0.65f;
            // Each row sits rh below the previous one. The divider at 4.2 rows separates session
            // rows 0 to 3 from lifetime rows 5 to 8.
            float rh = 0.035f;

            DrawStatRow("Current Streak:", currentStreak.ToString(), xCol, yCol, Color.Gold);
            DrawStatRow("Current Kills:", sessionKills.ToString(), xCol, yCol + (rh * 1), Color.White);
            DrawStatRow("Current Deaths:", sessionDeaths.ToString(), xCol, yCol + (rh * 2), Color.Tomato);
            DrawStatRow("Session K/D:", CalcKD(sessionKills, sessionDeaths), xCol, yCol + (rh * 3), Color.DeepSkyBlue);

            Function.Call(Hash.DRAW_RECT, 0.88f, yCol + (rh * 4.2f), 0.18f, 0.001f, 255, 255, 255, 100);

            DrawStatRow("Lifetime Kills:", lifeKills.ToString(), xCol, yCol + (rh * 5), Color.LightGray);
            DrawStatRow("Lifetime Deaths:", lifeDeaths.ToString(), xCol, yCol + (rh * 6), Color.LightGray);
            DrawStatRow("Lifetime K/D:", CalcKD(lifeKills, lifeDeaths), xCol, yCol + (rh * 7), Color.SpringGreen);
            DrawStatRow("Record Streak:", recordStreak.ToString(), xCol, yCol + (rh * 8), Color.OrangeRed);
        }

        private void DrawStatRow(string label, string val, float x, float y, Color valColor)
        {
            // Converts screen fractions to the 1280x720 space TextElement uses. The value is
            // placed 0.12 of the screen width to the right of its label.
            new TextElement(label, new PointF(x * 1280f, y * 720f), 0.38f, Color.White).Draw();
            new TextElement(val, new PointF((x + 0.12f) * 1280f, y * 720f), 0.4f, valColor, GTA.UI.Font.ChaletComprimeCologne, Alignment.Left).Draw();
        }

        /// <summary>
        /// With zero deaths it shows the kill count itself: 7 kills and 0 deaths gives 7.00, while
        /// 7 kills and 2 deaths gives 3.50.
        /// </summary>
        private string CalcKD(int k, int d) => d == 0 ? k.ToString("0.00") : ((float)k / d).ToString("0.00");

        private void LoadSettings()
        {
            // Loaded once and kept, so the sound toggles read later and every save use this same
            // object.
            config = ScriptSettings.Load(@"scripts\KillStreak.ini");
            lifeKills = config.GetValue<int>("LIFETIME", "Kills", 0);
            lifeDeaths = config.GetValue<int>("LIFETIME", "Deaths", 0);
            recordStreak = config.GetValue<int>("LIFETIME", "RecordStreak", 0);
            soundsEnabled = config.GetValue<bool>("SETTINGS", "EnableSounds", true);
            bannersEnabled = config.GetValue<bool>("SETTINGS", "EnableBanners", true);
        }

        private void SaveSettings()
        {
            config.SetValue<int>("LIFETIME", "Kills", lifeKills);
            config.SetValue<int>("LIFETIME", "Deaths", lifeDeaths);
            config.SetValue<int>("LIFETIME", "RecordStreak", recordStreak);
            // Only the three LIFETIME keys are changed, so the SETTINGS and SOUND_TOGGLES values
            // are written back as they were loaded.
            config.Save();
        }
    }
}

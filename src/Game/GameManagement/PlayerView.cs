/*
 * Renders one human player's split-screen view: the 3D scene through the shared SceneRenderer,
 * then a 2D HUD with rank, lap, timer, turbo gauge, start lights, wrong-way sign, centre messages
 * and trial-unlocked banners. Synchronize reads player and race state and caches the HUD strings,
 * flags and indices at three rates measured on the view's own clock. Update advances that clock
 * and counts down the banner timers. Draw uses only these cached values, so Synchronize has to run
 * before Draw for the camera and HUD text to be set; until then the null strings make their draw
 * methods return early.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Game.SceneManagement;
using Game.SceneManagement.Objects;
using Game.VideoManagement;

namespace Game.GameManagement
{
    public class PlayerView
    {
        /// <summary>
        /// Centre-screen texts picked by DrawMessages from the flags below, which Synchronize sets.
        /// </summary>
        const string newRecordString = "New record!";
        const string finishedString = "Finished";
        const string didntFinishedString = "Did not finish";
        const string hurryUpString = "Hurry Up!";

        Player player;
        int renderTargetIndex;
        SceneRenderer renderer;
        SpriteFont font;
        CameraObject activeCamera;
        RenderTarget renderTarget;
        /// <summary>
        /// Area of the back buffer this view covers, chosen from the human player count and this
        /// view's index.
        /// </summary>
        Rectangle onScreenRect;
        float minRenderTargetSize;
        Vector2 renderTargetSize;
        Vector2 renderTargetCenter;
        Vector2 renderTargetOrigin;
        /// <summary>
        /// Ratio of the view size to a 1280x720 reference layout; HUD elements use the smaller axis
        /// so they keep their aspect ratio.
        /// </summary>
        Vector2 renderTargetScale;
        float maxRenderTargetScale;
        float minRenderTargetScale;

        /// <summary>
        /// Turbo gauge frames 0 to 10; Synchronize maps the remaining turbo fraction onto this
        /// index range.
        /// </summary>
        Texture2D[] turboSprites = new Texture2D[11];
        /// <summary>
        /// Start-light frames indexed by semaphoreToRender; a value of -1 hides them.
        /// </summary>
        Texture2D[] semaphoreSprites = new Texture2D[3];

        Texture2D achievementTexture;
        Texture2D starTexture;
        Texture2D wrongWaySign;

        /// <summary>
        /// View clock in seconds, summed by Update; it drives the pulsing animations and the
        /// refresh throttles in Synchronize.
        /// </summary>
        float time;
        float maxTimerDimension;
        string lapString;
        string rankString;
        string timerString;
        bool drawWrongWay;
        int speedTextureIndex;
        /// <summary>
        /// The rank and lap the cached strings were built from, so the strings are rebuilt only
        /// when the value changes.
        /// </summary>
        int rankDisplayed;
        int lapDisplayed;
        bool finishedDisplayed;
        bool hurryUpDisplayed;
        bool didntFinishedDisplayed;
        bool newRecordDisplayed;
        int semaphoreToRender;

        float MotionBlurIntensity;
        float overlaysTransparency;
        Color overlaysColor;

        /// <summary>
        /// Seconds left for each trial banner: set to kAchievementShowTime when an unlock is
        /// detected, lowered by Update, and drawn while above zero.
        /// </summary>
        float AchievementRoyalcarRemainingTime;
        float AchievementBattlecarRemainingTime;
        float AchievementShoppingcarRemainingTime;
        float AchievementMirroredCupRemainingTime;
        float AchievementAllBlackRemainingTime;
        float AchievementGoldyRemainingTime;
        /// <summary>
        /// Last unlock state seen per trial; a mismatch with the saved game in Synchronize starts
        /// that trial's banner once.
        /// </summary>
        bool AchievementRoyalcarCache;
        bool AchievementBattlecarCache;
        bool AchievementShoppingcarCache;
        bool AchievementMirroredCupCache;
        bool AchievementAllBlackCache;
        bool AchievementGoldyCache;

        /// <summary>
        /// View-clock time of the last refresh at each rate; starting at -float.MaxValue makes the
        /// first Synchronize call refresh all three groups.
        /// </summary>
        float lastHiFreqUpdateTime = -float.MaxValue;
        float lastMedFreqUpdateTime = -float.MaxValue;
        float lastLowFreqUpdateTime = -float.MaxValue;

        /// <summary>
        /// Binds the view to a player and render target slot, loads the player-coloured font and
        /// HUD textures, and snapshots the trial flags so only unlocks made after construction show
        /// a banner.
        /// </summary>
        public PlayerView(Player i_player, int i_renderTargetIndex, SceneRenderer i_renderer)
        {
            player = i_player;
            renderTargetIndex = i_renderTargetIndex;
            renderer = i_renderer;
            renderTarget = i_renderer.GetRenderTarget(renderTargetIndex);

            // Player indices 0 to 3 each select a coloured font; the measurement on the next line
            // relies on one of them having been loaded.
            if (player.Definition.Index == 0) font = Globals.contentManager.Load<SpriteFont>("fonts/GameFont_red");
            else if (player.Definition.Index == 1) font = Globals.contentManager.Load<SpriteFont>("fonts/GameFont_yellow");
            else if (player.Definition.Index == 2) font = Globals.contentManager.Load<SpriteFont>("fonts/GameFont_blue");
            else if (player.Definition.Index == 3) font = Globals.contentManager.Load<SpriteFont>("fonts/GameFont_black");
            // Width of the widest timer text; DrawTimer subtracts it so the timer's left edge
            // stays put while the digits change.
            maxTimerDimension = font.MeasureString("TIME 00:00.000").X;
            // Needs player and renderTargetIndex to be assigned first.
            DetectViewportDimensions();

            wrongWaySign = Globals.contentManager.Load<Texture2D>("textures/gamegui_wrongway");

            achievementTexture = Globals.contentManager.Load<Texture2D>("textures/gamegui_achievement");
            starTexture = Globals.contentManager.Load<Texture2D>("textures/menu_littlestar");

            // Loads gamegui_turbo0 through gamegui_turbo10, one per array slot.
            for (int j = 0; j < turboSprites.Length; j++)
                turboSprites[j] = Globals.contentManager.Load<Texture2D>("textures/gamegui_turbo" + j);

            for (int j = 0; j < semaphoreSprites.Length; j++)
                semaphoreSprites[j] = Globals.contentManager.Load<Texture2D>("textures/gamegui_semaphore" + j);

            AchievementRoyalcarCache = Globals.gameManager.SavedGame.AchievementRoyalcar;
            AchievementBattlecarCache = Globals.gameManager.SavedGame.AchievementBattlecar;
            AchievementShoppingcarCache = Globals.gameManager.SavedGame.AchievementShoppingcar;
            AchievementMirroredCupCache = Globals.gameManager.SavedGame.AchievementMirroredCup;
            AchievementAllBlackCache = Globals.gameManager.SavedGame.AchievementAllBlack;
            AchievementGoldyCache = Globals.gameManager.SavedGame.AchievementGoldy;
        }

        /// <summary>
        /// Splits the back buffer by human player count: one view (or fewer) fills it, two stack
        /// top and bottom, three or four use quadrants with index 0 top-left, 1 top-right, 2
        /// bottom-left and any other bottom-right. Example: a 1280x720 buffer with two players
        /// gives index 1 the rectangle (0, 360, 1280, 360).
        /// </summary>
        void DetectViewportDimensions()
        {
            var pp = Globals.graphicsDevice.PresentationParameters;
            int backWidth = pp.BackBufferWidth;
            int backHeight = pp.BackBufferHeight;
            int numViews = player.context.humanPlayers.Count;

            if(numViews == 2)
            {
                if (renderTargetIndex == 0) onScreenRect = new Rectangle(0, 0, backWidth, backHeight / 2);
                else onScreenRect = new Rectangle(0, backHeight / 2, backWidth, backHeight / 2);
            }
            else if(numViews > 2)
            {
                if (renderTargetIndex == 0) onScreenRect = new Rectangle(0, 0, backWidth / 2, backHeight / 2);
                else if (renderTargetIndex == 1) onScreenRect = new Rectangle(backWidth / 2, 0, backWidth / 2, backHeight / 2);
                else if(renderTargetIndex == 2) onScreenRect = new Rectangle(0, backHeight / 2, backWidth / 2, backHeight / 2);
                else onScreenRect = new Rectangle(backWidth / 2, backHeight / 2, backWidth / 2, backHeight / 2);
            }
            else
            {
                onScreenRect = new Rectangle(0, 0, backWidth, backHeight);
            }

            // rtOnScreenRect is the same rectangle, so the origin comes out (0, 0) and all HUD
            // positions are relative to this view's top-left corner.
            Rectangle rtOnScreenRect = onScreenRect;
            renderTargetOrigin = new Vector2(rtOnScreenRect.Left - onScreenRect.Left, rtOnScreenRect.Top - onScreenRect.Top);
            renderTargetSize = new Vector2(rtOnScreenRect.Width, rtOnScreenRect.Height);
            renderTargetCenter = renderTargetOrigin + renderTargetSize / 2f;
            // Example: a 1280x360 half-screen gives scale (1, 0.5), so maxRenderTargetScale is 1
            // and minRenderTargetScale is 0.5.
            renderTargetScale = new Vector2(renderTargetSize.X / 1280f, renderTargetSize.Y / 720f);
            maxRenderTargetScale = Math.Max(renderTargetScale.X, renderTargetScale.Y);
            minRenderTargetScale = Math.Min(renderTargetScale.X, renderTargetScale.Y);
            minRenderTargetSize = renderTargetSize.X < renderTargetSize.Y ? renderTargetSize.X : renderTargetSize.Y;
        }

        /// <summary>
        /// Draws the rank bottom-left, at 5% of the view width and 85% of its height.
        /// </summary>
        public void DrawRank()
        {
            if (rankString == null) return;

            float x = renderTargetOrigin.X + renderTargetSize.X * 0.05f;
            float y = renderTargetOrigin.Y + renderTargetSize.Y * 0.85f;
            Globals.videoManager.DrawString(rankString, font, x, y, minRenderTargetScale, overlaysColor);
        }

        /// <summary>
        /// Right-aligns the lap text at 95% of the width by subtracting its measured, scaled width,
        /// 15% down from the top.
        /// </summary>
        public void DrawLap()
        {
            if (lapString == null) return;

            Vector2 textDims = font.MeasureString(lapString);
            float x = renderTargetOrigin.X + renderTargetSize.X * 0.95f - textDims.X * minRenderTargetScale;
            float y = renderTargetOrigin.Y + renderTargetSize.Y * 0.15f;
            Globals.videoManager.DrawString(lapString, font, x, y, minRenderTargetScale, overlaysColor);
        }

        /// <summary>
        /// Places the timer near the top-right, offset by the widest possible timer text rather
        /// than the current string's width.
        /// </summary>
        public void DrawTimer()
        {
            if (timerString == null) return;

            float x = renderTargetOrigin.X + renderTargetSize.X * 0.95f - maxTimerDimension * minRenderTargetScale;
            float y = renderTargetOrigin.Y + renderTargetSize.Y * 0.05f;
            Globals.videoManager.DrawString(timerString, font, x, y, minRenderTargetScale, overlaysColor);
        }

        /// <summary>
        /// Shows at most one centred message, chosen in priority order: finished, did not finish,
        /// new record, then hurry up.
        /// </summary>
        public void DrawMessages()
        {
            string message = null;
            float scale = 1f;

            if (finishedDisplayed)
            {
                message = finishedString;
            }
            else if (didntFinishedDisplayed)
            {
                message = didntFinishedString;
            }
            else if (newRecordDisplayed)
            {
                message = newRecordString;
            }
            else if (hurryUpDisplayed)
            {
                // As the sine of 10 × time swings between -1 and 1, the hurry-up scale swings
                // between 1 and 1.1.
                scale = 1f + 0.1f * (0.5f + 0.5f * MathUtils.Sin(10f * time));
                message = hurryUpString;
            }

            if (message != null)
            {
                // The pulse scale goes into the measured size so that centring stays correct while
                // the text grows.
                Vector2 textDims = scale * font.MeasureString(message);
                float x = renderTargetOrigin.X + renderTargetSize.X * 0.5f - minRenderTargetScale * textDims.X / 2f;
                float y = renderTargetOrigin.Y + renderTargetSize.Y * 0.5f - minRenderTargetScale * textDims.Y / 2f;
                // The colour pulses between white and yellow; its alpha is then replaced so the
                // message fades along with the rest of the overlays.
                Color col = Color.Lerp(Color.White, Color.Yellow, 0.5f + 0.5f * MathUtils.Sin(10f * time));
                col.A = (byte)(255 * overlaysTransparency);
                Globals.videoManager.DrawString(message, font, x, y, minRenderTargetScale * scale, col);
            }
        }

        /// <summary>
        /// Centres the start lights horizontally at a quarter of the view height, sized from frame
        /// 0's texture.
        /// </summary>
        public void DrawSemaphore()
        {
            if (semaphoreToRender == -1) return;

            float semaphoreWidth = semaphoreSprites[0].Width * minRenderTargetScale;
            float semaphoreHeight = semaphoreSprites[0].Height * minRenderTargetScale;

            float x = renderTargetOrigin.X + renderTargetSize.X / 2f - semaphoreWidth / 2f;
            float y = renderTargetOrigin.Y + renderTargetSize.Y  * 2f / 8f - semaphoreHeight / 2f;

            if (semaphoreToRender == 0)
            {
                Globals.videoManager.DrawSprite(semaphoreSprites[0], (int)x, (int)y, (int)semaphoreWidth, (int)semaphoreHeight, overlaysColor);
            }
            else if (semaphoreToRender == 1)
            {
                Globals.videoManager.DrawSprite(semaphoreSprites[1], (int)x, (int)y, (int)semaphoreWidth, (int)semaphoreHeight, overlaysColor);
            }
            else if (semaphoreToRender == 2)
            {
                Globals.videoManager.DrawSprite(semaphoreSprites[2], (int)x, (int)y, (int)semaphoreWidth, (int)semaphoreHeight, overlaysColor);
            }
        }

        public void DrawWrongWayOverlay()
        {
            if (!drawWrongWay) return;

            // Pulses the sign's size by ±5% around the scaled texture size, centred in the view.
            float scale = 1f + 0.05f * MathUtils.Sin(10f * time);
            float width = wrongWaySign.Width * minRenderTargetScale * scale;
            float height = wrongWaySign.Height * minRenderTargetScale * scale;

            float x = renderTargetOrigin.X + renderTargetSize.X / 2f - width / 2f;
            float y = renderTargetOrigin.Y + renderTargetSize.Y / 2f - height / 2f;

            Globals.videoManager.DrawSprite(wrongWaySign, (int)x, (int)y, (int)width, (int)height, overlaysColor);
        }

        /// <summary>
        /// Draws the turbo gauge frame chosen in Synchronize, anchored to the bottom-right at 95%
        /// of width and height.
        /// </summary>
        void DrawSpeedOverlay()
        {
            float spriteWidth = turboSprites[0].Width * minRenderTargetScale;
            float spriteHeight = turboSprites[0].Height * minRenderTargetScale;

            float x = renderTargetOrigin.X + renderTargetSize.X * 0.95f - spriteWidth;
            float y = renderTargetOrigin.Y + renderTargetSize.Y * 0.95f - spriteHeight;

            Globals.videoManager.DrawSprite(turboSprites[speedTextureIndex], (int)x, (int)y, (int)spriteWidth, (int)spriteHeight, overlaysColor);
        }

        /// <summary>
        /// The time parameter is the banner's remaining seconds and hides the time field. scalar
        /// rises from 0 to 1 as the banner ages. The transparency formula is 0 at both ends and
        /// reaches 1 once scalar is within [1/32, 31/32], so the banner fades in over the first
        /// 1/32 of the show time and out over the last. Example: a 3.2 s show time gives 0.1 s
        /// fades.
        /// </summary>
        void DrawAchievement(string message, float time)
        {
            float x = renderTargetOrigin.X + renderTargetSize.X * 0.5f;
            float y = renderTargetOrigin.Y + renderTargetSize.Y * 0.85f;

            float scalar = 1f - (time / Globals.gameManager.kAchievementShowTime);
            float transparency = MathHelper.Clamp(16f * (1f - 2f * Math.Abs(scalar - 0.5f)), 0f, 1f);
            // Subtracts half of the drawn text size (font scale minRenderTargetScale × 0.5) to
            // centre the text on the banner point.
            var pos = new Vector2(x, y) - (Globals.screenManager.MenuItemFont.MeasureString(message) * minRenderTargetScale * 0.5f) / 2f;
            // The banner texture is drawn at its native pixel size around the same point, while
            // the text beneath it is scaled.
            Globals.videoManager.DrawSprite(achievementTexture, (int)(x - achievementTexture.Width * 0.5f), (int)(y - achievementTexture.Height * 0.5f),
                achievementTexture.Width, achievementTexture.Height, new Color(255, 255, 255, (byte)(overlaysColor.A * transparency)));
            Globals.videoManager.DrawShadowedString(message, Globals.screenManager.MenuItemFont, pos, minRenderTargetScale * 0.5f, new Color(255, 255, 255, (byte)(overlaysColor.A * transparency)));
        }

        /// <summary>
        /// Every active banner is drawn at the same position.
        /// </summary>
        void DrawAchievements()
        {
            if (AchievementRoyalcarRemainingTime > 0f)
            {
                DrawAchievement("Trial 'ROYALCAR' unlocked!", AchievementRoyalcarRemainingTime);
            }
            if (AchievementBattlecarRemainingTime > 0f)
            {
                DrawAchievement("Trial 'BATTLECAR' unlocked!", AchievementBattlecarRemainingTime);
            }
            if (AchievementShoppingcarRemainingTime > 0f)
            {
                DrawAchievement("Trial 'SHOPPINGKART' unlocked!", AchievementShoppingcarRemainingTime);
            }
            if (AchievementMirroredCupRemainingTime > 0f)
            {
                DrawAchievement("Trial 'MIRRORED CUP' unlocked!", AchievementMirroredCupRemainingTime);
            }
            if (AchievementAllBlackRemainingTime > 0f)
            {
                DrawAchievement("Trial 'ALL BLACK' unlocked!", AchievementAllBlackRemainingTime);
            }
            if (AchievementGoldyRemainingTime > 0f)
            {
                DrawAchievement("Trial 'GOLDY' unlocked!", AchievementGoldyRemainingTime);
            }
        }

        /// <summary>
        /// Wraps all HUD draws in one Begin/End pair on the shared sprite batch.
        /// </summary>
        public void DrawOverlays()
        {
            Globals.spriteBatch.Begin();

            DrawWrongWayOverlay();
            DrawSpeedOverlay();
            DrawRank();
            DrawLap();
            DrawTimer();
            DrawSemaphore();
            DrawMessages();
            DrawAchievements();

            Globals.spriteBatch.End();
        }

        /// <summary>
        /// The banner timers keep falling below zero. A negative value is what lets Synchronize's
        /// unlock chain move on to the next trial, so that chain stays blocked until the first
        /// Update has run.
        /// </summary>
        public void Update(float i_elapsedTime) 
        {
            time += i_elapsedTime;

            AchievementRoyalcarRemainingTime -= i_elapsedTime;
            AchievementBattlecarRemainingTime -= i_elapsedTime;
            AchievementShoppingcarRemainingTime -= i_elapsedTime;
            AchievementMirroredCupRemainingTime -= i_elapsedTime;
            AchievementAllBlackRemainingTime -= i_elapsedTime;
            AchievementGoldyRemainingTime -= i_elapsedTime;
        }

        /// <summary>
        /// Renders the scene first, then the overlays on top.
        /// </summary>
        public void Draw()
        {
            renderer.MotionBlurIntensity = MotionBlurIntensity;
            renderer.DrawView(renderTargetIndex, activeCamera, null);

            if (player.context.state >= GameState.Finished)
            {
                // After the finish, overlays stay opaque until kFinishedDuration - 1 seconds past
                // finishedTime, then fade linearly to zero over the final second. Example: with
                // kFinishedDuration 5, they start fading at 4 s and are gone at 5 s.
                overlaysTransparency = MathHelper.Clamp(1f - (player.context.time - player.context.finishedTime - Globals.gameManager.kFinishedDuration + 1f), 0f, 1f);
            }
            else overlaysTransparency = 1f;
            
            // Once the overlays have fully faded, the whole HUD pass is skipped.
            if (overlaysTransparency != 0f)
            {
                overlaysColor = new Color(255, 255, 255, (byte)(255 * overlaysTransparency));
                DrawOverlays();
            }
        }

        /// <summary>
        /// Camera and motion blur are refreshed on every call; everything else is throttled by the
        /// view clock.
        /// </summary>
        public void Synchronize()
        {
            activeCamera = player.GetActiveCamera();
            // Blur is 0.4 at the car's MaxSpeed and scales linearly with speed, so the 0.9 cap
            // only applies above 2.25 × MaxSpeed.
            MotionBlurIntensity = .4f * (player.carObject.vehicle.Velocity.Length() / player.Definition.CarDefinition.MaxSpeed);
            MotionBlurIntensity = MathHelper.Clamp(MotionBlurIntensity, 0f, .9f);

            // The high-rate group runs at most about every 20 ms.
            if (time > lastHiFreqUpdateTime + 20f / 1000f)
            {
                // setting time
                float timeInSeconds = player.info.HasFinished ? player.info.FinishTime : Math.Max(player.context.time, 0f);
                // Example: 83.456 s gives minutes 1, seconds 23 and milliseconds 456, so the text
                // reads "TIME 01:23.456".
                int minutes = (int)timeInSeconds / 60;
                int seconds = (int)timeInSeconds % 60;
                int milliseconds = (int)(timeInSeconds * 1000) % 1000;
                timerString = String.Format("TIME {0:D2}:{1:D2}.{2:D3}", minutes, seconds, milliseconds);
                // The turbo fraction is clamped to 0..1, scaled by 10 and truncated. Half turbo
                // gives frame 5, and only a full tank gives frame 10.
                speedTextureIndex = (int)((turboSprites.Length - 1) * MathHelper.Clamp(player.info.AvailableTurbo / player.Definition.CarDefinition.MaxTurboDuration, 0f, 1f));

                lastHiFreqUpdateTime = time;
            }
            // The middle-rate group runs every 0.5 s: rank, messages, start lights and trial
            // unlocks.
            if (time > lastMedFreqUpdateTime + 0.5f)
            {
                // setting rank
                if (rankString == null || rankDisplayed != player.info.Rank)
                {
                    // Rank is zero-based, so 0 displays as "1st"; ranks from 4 up use the "th"
                    // suffix.
                    if (player.info.Rank == 0) rankString = "1st";
                    else if (player.info.Rank == 1) rankString = "2nd";
                    else if (player.info.Rank == 2) rankString = "3rd";
                    else if (player.info.Rank == 3) rankString = "4th";
                    else rankString = String.Format("{0}th", player.info.Rank + 1);

                    rankDisplayed = player.info.Rank;
                }

                // All message flags are cleared on each refresh, so only conditions that still
                // hold stay visible.
                finishedDisplayed = false;
                hurryUpDisplayed = false;
                didntFinishedDisplayed = false;
                newRecordDisplayed = false;
                // In TimeAttack the only message is the new-record one, shown when the player
                // finished at rank 0. Other modes show finished, hurry-up while waiting for the
                // last humans, or did-not-finish once the race has ended.
                if (player.context.GameContext.Definition.GameMode == GameMode.TimeAttack)
                {
                    if (player.info.HasFinished && player.info.Rank == 0)
                    {
                        newRecordDisplayed = true;
                    }
                }
                else
                {
                    if (player.info.HasFinished)
                    {
                        finishedDisplayed = true;
                    }
                    else if (player.context.state == GameState.WaitingLastHumans)
                    {
                        hurryUpDisplayed = true;
                    }
                    else if (player.context.state >= GameState.Finished)
                    {
                        didntFinishedDisplayed = true;
                    }
                }

                // semaphore
                if (player.context.state == GameState.Playing || player.context.state == GameState.StartingGrid)
                {
                    if (player.context.time > Globals.gameManager.kGreenSemaphoreStopTime)
                    {
                        semaphoreToRender = -1;
                    }
                    else if (player.context.time > Globals.gameManager.kGreenSemaphoreStartTime)
                    {
                        semaphoreToRender = 2;
                    }
                    else if (player.context.time > Globals.gameManager.kRedSemaphoreStartTime)
                    {
                        semaphoreToRender = 1;
                    }
                    else if (player.context.time > Globals.gameManager.kOffSemaphoreStartTime)
                    {
                        semaphoreToRender = 0;
                    }
                    else
                    {
                        semaphoreToRender = -1;
                    }
                }

                // achievement detection
                if (AchievementRoyalcarCache != Globals.gameManager.SavedGame.AchievementRoyalcar)
                {
                    AchievementRoyalcarCache = Globals.gameManager.SavedGame.AchievementRoyalcar;
                    // Updating the cache makes the change fire once; the timer then starts the
                    // banner.
                    AchievementRoyalcarRemainingTime = Globals.gameManager.kAchievementShowTime;
                }
                else if (AchievementRoyalcarRemainingTime < 0f)
                {
                    if (AchievementBattlecarCache != Globals.gameManager.SavedGame.AchievementBattlecar)
                    {
                        AchievementBattlecarCache = Globals.gameManager.SavedGame.AchievementBattlecar;
                        AchievementBattlecarRemainingTime = Globals.gameManager.kAchievementShowTime;
                    }
                    else if (AchievementBattlecarRemainingTime < 0f)
                    {
                        if (AchievementShoppingcarCache != Globals.gameManager.SavedGame.AchievementShoppingcar)
                        {
                            AchievementShoppingcarCache = Globals.gameManager.SavedGame.AchievementShoppingcar;
                            AchievementShoppingcarRemainingTime = Globals.gameManager.kAchievementShowTime;
                        }
                        else if (AchievementShoppingcarRemainingTime < 0f)
                        {
                            if (AchievementMirroredCupCache != Globals.gameManager.SavedGame.AchievementMirroredCup)
                            {
                                AchievementMirroredCupCache = Globals.gameManager.SavedGame.AchievementMirroredCup;
                                AchievementMirroredCupRemainingTime = Globals.gameManager.kAchievementShowTime;
                            }
                            else if (AchievementMirroredCupRemainingTime < 0f)
                            {
                                if (AchievementAllBlackCache != Globals.gameManager.SavedGame.AchievementAllBlack)
                                {
                                    AchievementAllBlackCache = Globals.gameManager.SavedGame.AchievementAllBlack;
                                    AchievementAllBlackRemainingTime = Globals.gameManager.kAchievementShowTime;
                                }
                                else if (AchievementAllBlackRemainingTime < 0f && AchievementGoldyCache != Globals.gameManager.SavedGame.AchievementGoldy)
                                {
                                    AchievementGoldyCache = Globals.gameManager.SavedGame.AchievementGoldy;
                                    AchievementGoldyRemainingTime = Globals.gameManager.kAchievementShowTime;
                                }
                            }
                        }
                    }
                }

                lastMedFreqUpdateTime = time;
            }
            // The low-rate group runs every second: the wrong-way flag and the lap text.
            if (time > lastLowFreqUpdateTime + 1f)
            {
                drawWrongWay = player.info.IsWrongWay;

                // setting lap
                if (lapString == null || lapDisplayed != player.info.CompletedLapsCounter)
                {
                    // The lap shown is CompletedLapsCounter + 2, clamped to 1..MaxLaps. Example: a
                    // counter of -1 shows lap 1, a counter of 0 shows lap 2, and with MaxLaps 3
                    // any higher counter shows "LAP 3/3".
                    int humanLap = player.info.CompletedLapsCounter + 2;
                    if (humanLap < 1) humanLap = 1;
                    else if (humanLap > player.context.Definition.MaxLaps) humanLap = player.context.Definition.MaxLaps;
                    lapString = String.Format("LAP {0}/{1}", humanLap, player.context.Definition.MaxLaps);
                    lapDisplayed = player.info.CompletedLapsCounter;
                }

                lastLowFreqUpdateTime = time;
            }
        }
    }
}

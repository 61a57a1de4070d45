/*
 * Hosts the shared game on Android and turns touches into its input. Each Update splits touches by
 * screen half: the left half drives a floating stick that yields a normalized MoveInfo, and the
 * right half both detects quick taps and acts as an aim stick that yields ShootInfo. The stick
 * anchors and pressed flags carry over between frames, so a finger's first frame only sets its
 * anchor. After the shared game updates, the host consumes its vibration request and drives a
 * license check and purchase requests through BillingSupport. Draw renders the shared game, then
 * the stick images at the anchors.
 */
using Android.OS;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using System;

namespace Game_Android
{
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        Game_Shared.Game1 gameShared;

        TapInfo tapInfoLeft;
        TapInfo tapInfoRight;
        MoveInfo moveInfo;
        ShootInfo shootInfo;

        int screenWidth;
        int screenHeight;

        /// <summary>
        /// Given for a 720-pixel-high screen; LoadContent scales both in place by ratio.
        /// </summary>
        float MAX_MOVE_DIST = 60;
        float MIN_MOVE_DIST = 10;
        /// <summary>
        /// Anchor of the left stick: where the finger landed, dragged along whenever the finger
        /// moves more than MAX_MOVE_DIST from it on an axis.
        /// </summary>
        float leftThumbX, leftThumbY;
        float rightThumbX, rightThumbY;
        /// <summary>
        /// Hold the previous frame's state, which decides whether a touch sets a new anchor or
        /// moves against the old one.
        /// </summary>
        bool isLeftThumbPressed = false;
        bool isRightThumbPressed = false;
        float touchX, touchY;
        /// <summary>
        /// Where the current right touch went down, used on release to tell a tap from a drag.
        /// </summary>
        float firstRightX, firstRightY;
        /// <summary>
        /// Counts updates while a right-half touch is held; a release counts as a tap shot only
        /// below 60.
        /// </summary>
        int rightHoldCounter = 0;

        float ratio;

        Texture2D dpadTexture;
        Rectangle dpadRect;

        private Vibrator vibrator;

        /// <summary>
        /// True while waiting for billing to load purchases; billingConnectTime marks when that
        /// wait began.
        /// </summary>
        bool isCheckLicenses;
        BillingSupport billingSupport;
        DateTime billingConnectTime;

        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";

            graphics.IsFullScreen = true;
            graphics.SupportedOrientations = Microsoft.Xna.Framework.DisplayOrientation.LandscapeLeft;

            gameShared = new Game_Shared.Game1();
        }

        protected override void Initialize()
        {
            // Needed by Vibrate, which is called from Update.
            vibrator = (Vibrator)Microsoft.Xna.Framework.Game.Activity.GetSystemService(global::Android.Content.Context.VibratorService);
            base.Initialize();
        }

        void Vibrate(int ms)
        {
            // Any exception is swallowed, so a failed vibration does not stop the frame.
            try
            {
                // One-shot pulse of ms milliseconds at amplitude 255, the highest VibrationEffect
                // accepts.
                vibrator.Vibrate(VibrationEffect.CreateOneShot(ms, 255));
            }
            catch (System.Exception)
            {
            }
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);

            screenWidth = graphics.GraphicsDevice.Viewport.Width;
            screenHeight = graphics.GraphicsDevice.Viewport.Height;

            // A 1080-pixel-high screen gives ratio 1.5, so MAX_MOVE_DIST becomes 90 and
            // MIN_MOVE_DIST 15.
            ratio = screenHeight / 720.0f;
            MAX_MOVE_DIST *= ratio;
            MIN_MOVE_DIST *= ratio;

            // Util is initialized before the dpad texture is loaded through it.
            Util.Init(GraphicsDevice, Content, Util.OSVersion.ANDROID);
            dpadTexture = Util.LoadTexture("ui/dpad");
            gameShared.LoadContent(GraphicsDevice, Content);

            // Only the size is set here; Draw positions the rectangle on each stick's anchor every
            // frame.
            dpadRect.Width = (int)(dpadTexture.Width * ratio);
            dpadRect.Height = (int)(dpadTexture.Height * ratio);

            isCheckLicenses = false;
        }

        protected override void UnloadContent()
        {
        }

        protected override void Update(GameTime gameTime)
        {
            TouchCollection touchCollection = TouchPanel.GetState();

            // Set if any touch lies on that half this frame; leftThumbDist stays 0 unless the left
            // stick moves.
            bool isLeftPressed = false;
            bool isRightPressed = false;
            double leftThumbDist = 0;

            // Taps are one-frame events, cleared before the touches are read.
            tapInfoLeft.isTap = false;
            tapInfoRight.isTap = false;

            // With several touches on one half, the last one read overwrites that half's positions
            // and anchor state.
            foreach (var touch in touchCollection)
            {
                touchX = (int)touch.Position.X;
                touchY = (int)touch.Position.Y;

                // A touch exactly at mid-screen counts as right.
                if (touchX < screenWidth / 2)
                {
                    if (touch.State == TouchLocationState.Pressed)
                    {
                        tapInfoLeft.isTap = true;
                    }
                    tapInfoLeft.position.X = (int)touchX;
                    tapInfoLeft.position.Y = (int)touchY;

                    isLeftPressed = true;
                    // First frame of a left touch only places the anchor; leftThumbDist stays 0,
                    // so the dead-zone check below clears movement.
                    if (!isLeftThumbPressed)
                    {
                        leftThumbX = touchX;
                        leftThumbY = touchY;
                    }
                    else
                    {
                        float dx = touchX - leftThumbX;
                        float dy = touchY - leftThumbY;

                        // Drag the anchor so the offset never exceeds MAX_MOVE_DIST per axis: with
                        // MAX 60, anchor at 100 and finger at 180, dx is 80 and the anchor moves
                        // to 120.
                        if (dx > MAX_MOVE_DIST)
                        {
                            leftThumbX += dx - MAX_MOVE_DIST;
                        }
                        else if (dx < -MAX_MOVE_DIST)
                        {
                            leftThumbX += dx + MAX_MOVE_DIST;
                        }

                        if (dy > MAX_MOVE_DIST)
                        {
                            leftThumbY += dy - MAX_MOVE_DIST;
                        }
                        else if (dy < -MAX_MOVE_DIST)
                        {
                            leftThumbY += dy + MAX_MOVE_DIST;
                        }

                        // Offset scaled to -1..1: an offset of 30 with MAX 60 gives 0.5.
                        moveInfo.dx = (touchX - leftThumbX) / MAX_MOVE_DIST;
                        if (moveInfo.dx < -1) moveInfo.dx = -1;
                        else if (moveInfo.dx > 1) moveInfo.dx = 1;

                        moveInfo.dy = (touchY - leftThumbY) / MAX_MOVE_DIST;
                        if (moveInfo.dy < -1) moveInfo.dy = -1;
                        else if (moveInfo.dy > 1) moveInfo.dy = 1;

                        moveInfo.isMove = true;
                        // Straight-line offset can reach MAX times the square root of 2 since the
                        // axes are limited separately, so it is capped; it only feeds the
                        // dead-zone test.
                        leftThumbDist = Math.Sqrt(Math.Pow(touchX - leftThumbX, 2) + Math.Pow(touchY - leftThumbY, 2));
                        if (leftThumbDist > MAX_MOVE_DIST) leftThumbDist = MAX_MOVE_DIST;
                    }
                }
                else
                {
                    // A new right touch restarts the tap timer and records its start point.
                    if (touch.State == TouchLocationState.Pressed)
                    {
                        tapInfoRight.isTap = true;
                        rightHoldCounter = 0;

                        firstRightX = touchX;
                        firstRightY = touchY;
                    }
                    else if (touch.State == TouchLocationState.Released)
                    {
                        // A release is a tap shot when the finger moved less than MIN_MOVE_DIST
                        // and was held under 60 updates, about one second at 60 updates per
                        // second.
                        double rightDragDist = Math.Sqrt(Math.Pow(touchX - firstRightX, 2) + Math.Pow(touchY - firstRightY, 2));
                        if (rightDragDist < MIN_MOVE_DIST && rightHoldCounter < 60)
                        {
                            shootInfo.isShoot = true;
                        }
                    }
                    // Runs on every right-half touch, including the press frame, and is shared by
                    // all right touches.
                    rightHoldCounter += 1;

                    tapInfoRight.position.X = (int)touchX;
                    tapInfoRight.position.Y = (int)touchY;

                    isRightPressed = true;

                    // Aim offset stays zero on a touch's first frame, while only the anchor is
                    // placed.
                    shootInfo.dx = shootInfo.dy = 0;
                    if (!isRightThumbPressed)
                    {
                        rightThumbX = touchX;
                        rightThumbY = touchY;
                    }
                    else
                    {
                        float dx = touchX - rightThumbX;
                        float dy = touchY - rightThumbY;

                        if (dx > MAX_MOVE_DIST)
                        {
                            rightThumbX += dx - MAX_MOVE_DIST;
                        }
                        else if (dx < -MAX_MOVE_DIST)
                        {
                            rightThumbX += dx + MAX_MOVE_DIST;
                        }

                        if (dy > MAX_MOVE_DIST)
                        {
                            rightThumbY += dy - MAX_MOVE_DIST;
                        }
                        else if (dy < -MAX_MOVE_DIST)
                        {
                            rightThumbY += dy + MAX_MOVE_DIST;
                        }

                        // Raw pixel offset, unlike the normalized move values, within plus or
                        // minus MAX_MOVE_DIST per axis.
                        shootInfo.dx = touchX - rightThumbX;
                        shootInfo.dy = touchY - rightThumbY;
                    }
                }
            }

            if (!isRightPressed)
            {
                tapInfoRight.position.X = 0;
                tapInfoRight.position.Y = 0;
            }

            // Saved for the next frame's anchor logic.
            isLeftThumbPressed = isLeftPressed;
            isRightThumbPressed = isRightPressed;

            // Dead zone: with MIN 10, an offset of (6, 6) has length about 8.5, so no movement is
            // sent.
            if (!isLeftThumbPressed || leftThumbDist < MIN_MOVE_DIST)
            {
                moveInfo.isMove = false;
                moveInfo.dx = 0;
                moveInfo.dy = 0;
            }

            if (isRightThumbPressed)
            {
                // Once set, aim and shoot stay true until no right touch remains, even if the
                // finger returns inside the threshold; a tap shot set on release also survives,
                // since the released touch still counts as pressed that frame.
                if (Math.Abs(shootInfo.dx) > MIN_MOVE_DIST || Math.Abs(shootInfo.dy) > MIN_MOVE_DIST)
                {
                    shootInfo.isAim = true;
                    shootInfo.isShoot = true;
                }
            }
            else
            {
                shootInfo.isAim = false;
                shootInfo.isShoot = false;
            }

            // All four structs go by value, so the shared game cannot change the host's copies.
            gameShared.Update(gameTime, tapInfoLeft, tapInfoRight, moveInfo, shootInfo);

            // The request is zeroed after use so each one vibrates once.
            if (gameShared.CanVibrate)
            {
                int v = gameShared.player.Vibrate;
                if (v > 0)
                {
                    Vibrate(v);
                    gameShared.player.Vibrate = 0;
                }
            }

            // Billing starts once when asked; isCheckLicenses blocks a new BillingSupport while a
            // check is pending.
            if (gameShared.ShouldCheckLicenses && !isCheckLicenses)
            {
                isCheckLicenses = true;
                billingSupport = new BillingSupport(Microsoft.Xna.Framework.Game.Activity, global::Android.App.Application.Context);
                billingConnectTime = DateTime.Now;
            }

            // Polled every frame until purchases load or 20 wall-clock seconds pass; either way
            // the shared game gets one result and polling stops.
            if (isCheckLicenses)
            {
                if (billingSupport.LoadPurchasesOK)
                {
                    isCheckLicenses = false;
                    gameShared.LicenseCheckOk();
                }
                else if ((DateTime.Now - billingConnectTime).TotalSeconds > 20)
                {
                    Console.WriteLine("Google billing time out!!!");
                    isCheckLicenses = false;
                    gameShared.LicenseCheckFailed();
                }
            }

            // A value of 0 or more names an item; resetting to -1 makes each request go out once.
            // billingSupport exists only after a license check has started.
            if (Licenses.WantToBuyItem >= 0)
            {
                billingSupport.PurchaseNow(Licenses.WantToBuyItem);
                Licenses.WantToBuyItem = -1;
            }

            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);

            spriteBatch.Begin();

            // The shared game draws first so the stick images lie on top in the same batch.
            gameShared.Draw(gameTime, spriteBatch);

            if (gameShared.IsInGame())
            {
                // The left stick is shown, centered on its anchor, whenever a left touch is held.
                if (isLeftThumbPressed)
                {
                    dpadRect.X = (int)leftThumbX - dpadRect.Width / 2;
                    dpadRect.Y = (int)leftThumbY - dpadRect.Height / 2;
                    spriteBatch.Draw(dpadTexture, dpadRect, Color.White);
                }

                // The right stick is shown only while aiming, not for taps.
                if (shootInfo.isAim)
                {
                    dpadRect.X = (int)rightThumbX - dpadRect.Width / 2;
                    dpadRect.Y = (int)rightThumbY - dpadRect.Height / 2;
                    spriteBatch.Draw(dpadTexture, dpadRect, Color.White);
                }
            }

            spriteBatch.End();

            base.Draw(gameTime);
        }
    }
}

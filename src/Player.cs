/*
 * Runs the player character. Load builds the sprites, sounds, HUD rectangles and a seven-circle
 * hit list, then calls Init, which resets each life's state from the DB gear and tweak values.
 * Every frame, Update ticks the cooldowns, regenerates health and computes the foot swing for
 * walking. Draw renders the feet, arms, body, hands and helmet around the given position, and
 * DrawHUD shows the health and ammo digits. Hit picks one of three deaths: slime and lava deaths
 * are animated inside Draw, normal deaths inside Update, and each advances dieCounter toward 255.
 * Weapon handling goes to the owned WeaponManager, whose hit circles are copied into this player's
 * hit list.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

public class Player : Character
{

    public const int MAX_HEALTH = 100;

    /// <summary>
    /// True once the player is dead and the death counter has reached 255. The setter discards its
    /// value.
    /// </summary>
    public bool IsOneTapExit
    {
        get { return !isAlive && dieCounter >= 255; }
        set { }
    }


    public bool ShouldSplatter { get; set; }
    public int Vibrate { get; set; }

    public int XPos { get; private set; }
    public int YPos { get; private set; }

    /// <summary>
    /// Set by SetPos on a teleport and cleared by Update once the 30-update cooldown runs out.
    /// </summary>
    public bool IsTeleported { get; internal set; }

    int screenWidth;
    int screenHeight;

    /// <summary>
    /// numberTexture is a strip of ten equal digit cells. Load takes a tenth of its width as one
    /// cell.
    /// </summary>
    internal Texture2D numberTexture, healthTexture;

    Sprite body, helmet;
    Sprite foot, circle;

    /// <summary>
    /// Foot factors push each foot forward along the facing direction. 2 is the resting value, and
    /// walking swings the two feet in opposite directions around it.
    /// </summary>
    float leftFootFactor, rightFootFactor, walkSineCounter, walkSineFactor;

    SoundEffect[] sfxAj;
    SoundEffect sfxSlimeAttack;
    SoundEffect sfxFireDeath;


    Rectangle numberDstRect, numberSrcRect;
    Rectangle healthDstRect, healthSrcRect;

    /// <summary>
    /// Updates left before another pain voice may play. Update counts it down every frame.
    /// </summary>
    int sfxLimit1;
    /// <summary>
    /// A 20-update window opened by a normal hit. IsFXHitLimit reports true only while it is zero.
    /// </summary>
    int fxHitLimit;

    int teleportCoolDown;
    internal WeaponManager weaponManager;

    /// <summary>
    /// Updates left during which a normal hit with considerCooldown true deals no damage.
    /// </summary>
    int hitCooldown;
    /// <summary>
    /// Death animation progress, climbing from 0 to at least 255. The slime and lava deaths also
    /// use it as their fade amount.
    /// </summary>
    int dieCounter;
    bool isSlimeDying;

    bool isLavaDying;
    bool isNormalDying;

    /// <summary>
    /// Regeneration adds one point every regenMaxCount + 1 updates, and only while health is below
    /// regenMaxHealth.
    /// </summary>
    int regenCounter;
    int regenMaxCount;
    int regenMaxHealth;


    float voicePitch;


    /// <summary>
    /// Drift velocity and spin of the body after death. Each frame shrinks them.
    /// </summary>
    float dieDx;
    float dieDy;
    float dieAngle;

    /// <summary>
    /// World position of the helmet after a normal death. Draw places the helmet at its offset from
    /// the body position.
    /// </summary>
    public float headX;
    public float headY;

    float headDx;
    float headDy;

    /// <summary>
    /// Offset of the weapon from the body, with its velocity, rotation and spin. Only the gore
    /// death drawing uses them.
    /// </summary>
    float weaponX;
    float weaponY;
    float weaponDx;
    float weaponDy;
    float weaponAng;
    float weaponAx;

    /// <summary>
    /// Random rotation and offset applied to the feet in the gore death drawing.
    /// </summary>
    float footAngle;
    float footOffset;

    float armAngle;
    float armOffset;

    Random rand;

    /// <summary>
    /// Must run before any other method, because it creates the sprites and the WeaponManager that
    /// Init and Draw use. It ends by calling Init. ratio scales the texture sizes to the screen.
    /// </summary>
    internal void Load(int screenWidth, int screenHeight, float _ratio)
    {

        isPlayer = true;
        this.screenWidth = screenWidth;
        this.screenHeight = screenHeight;
        ratio = _ratio;

        numberTexture = Util.LoadTexture("ui/numbers");
        healthTexture = Util.LoadTexture("ui/health_icon");

        hurtScreen = Sprite.CreateNew("ui/hurt_screen", false);
        hurtScreen.SetDisplaySize(screenWidth, screenHeight);
        hurtScreen.SetPos(0f, 0f);

        body = Sprite.CreateNew("player/body", false);
        body.SetPreRotation(Math.PI / 2d);
        origin = new Vector2(body.Height / 2f, body.Height / 2f);

        helmet = Sprite.CreateNew("player/helmet", false);
        helmet.SetPreRotation(Math.PI / 2d);

        foot = Sprite.CreateNew("player/foot", false);
        foot.SetPreRotation(Math.PI / 2d);

        circle = Sprite.CreateNew("player/circle", false);

        weaponManager = new WeaponManager();
        weaponManager.Load(screenWidth, ratio);

        sfxAj = new SoundEffect[3];
        sfxAj[0] = Util.LoadSfx("aj1");
        sfxAj[1] = Util.LoadSfx("aj2");
        sfxAj[2] = Util.LoadSfx("aj3");

        sfxSlimeAttack = Util.LoadSfx("slime_attack");

        sfxFireDeath = Util.LoadSfx("firedeath");



        hitRadius = 20;

        // One digit cell is a tenth of the texture width, drawn scaled by ratio. Example: a strip
        // 200 px wide at ratio 1.5 gives 20 px source cells drawn 30 px wide.
        numberDstRect.Width = (int)(numberTexture.Width / 10 * ratio);
        numberDstRect.Height = (int)(numberTexture.Height * ratio);

        numberSrcRect.Width = numberTexture.Width / 10;
        numberSrcRect.Height = numberTexture.Height;
        numberSrcRect.Y = 0;


        healthDstRect.Width = (int)(healthTexture.Width * ratio);
        healthDstRect.Height = (int)(healthTexture.Height * ratio);

        healthSrcRect.Width = healthTexture.Width;
        healthSrcRect.Height = healthTexture.Height;
        healthSrcRect.X = 0;
        healthSrcRect.Y = 0;

        rand = Util.GetRandomObj();

        // Circle 0 is the body, with radius 20. Slots 1 to 6 are filled from the weapon manager's
        // hit circles by UpdateWeaponHitlist, so that list has to fit into six slots.
        hitList = new HitCircle[7];
        for (int i = 0; i < hitList.Length; i++)
        {
            hitList[i].angle = 0f;
            hitList[i].dist = 0f;
            hitList[i].radius = 0f;
        }
        hitList[0].angle = 0f;
        hitList[0].dist = 0f;
        hitList[0].radius = 20f;

        Init();

    }

    /// <summary>
    /// Resets one life: health, cooldowns, death flags, position, angle, colors and voice pitch.
    /// Health starts at MAX_HEALTH times GearMaxHealth, truncated, so GearMaxHealth 1.5 gives 150.
    /// </summary>
    internal void Init()
    {

        weaponManager.Init();

        health = (int)(MAX_HEALTH * DB.GearMaxHealth);
        hitCooldown = 0;
        dieCounter = 0;
        isSlimeDying = false;

        isLavaDying = false;
        isNormalDying = false;

        IsTeleported = false;
        teleportCoolDown = 0;

        ShouldSplatter = false;

        Vibrate = 0;

        regenCounter = 0;
        // The wait is GearHealthRegen times 60 updates. Example: regen 2 and GearMaxHealth 1 give
        // a wait of 120 and a ceiling of 100 / 2 = 50, so health gains a point every 121 updates
        // up to 50. Values above 5.5 set the ceiling to 0, which turns regeneration off.
        regenMaxCount = (int)(DB.GearHealthRegen * 60f);
        if (DB.GearHealthRegen > 5.5f)
        {
            regenMaxHealth = 0;
        }
        else
        {
            regenMaxHealth = (int)(MAX_HEALTH * DB.GearMaxHealth / DB.GearHealthRegen);
        }

        x = 0f;
        y = 0f;
        dx = 0f;
        dy = 0f;

        angle = 0f;

        isAlive = true;

        SetBodyColor(DB.TweakBodyColor);
        SetHelmetColor(DB.TweakHelmetColor);

        voicePitch = DB.TweakVoicePitch;

        // Loads hit circles 1 and up from the currently selected weapon.
        UpdateWeaponHitlist();


        fxHitLimit = 0;



    }

    /// <summary>
    /// The weapon manager draws the arms, so they take the body color as well.
    /// </summary>
    internal void SetBodyColor(Color tweakBodyColor)
    {
        body.SetColor(tweakBodyColor);
        weaponManager.SetArmColor(tweakBodyColor);
    }

    internal void SetHelmetColor(Color tweakHelmetColor)
    {
        helmet.SetColor(tweakHelmetColor);
    }

    internal void SetVoicePitch(float tweakVoicePitch)
    {
        voicePitch = tweakVoicePitch;
    }

    /// <summary>
    /// A teleport marks the player for 30 updates, counted down in Update.
    /// </summary>
    internal void SetPos(float xPos, float yPos, bool isTeleport = false)
    {
        x = xPos;
        y = yPos;

        IsTeleported = isTeleport;
        if (isTeleport)
        {
            teleportCoolDown = 30;
        }
    }

    internal bool CanShoot()
    {
        return isAlive && weaponManager.CanShoot();
    }

    internal void Shoot(Shots shots)
    {
        weaponManager.Shoot(x, y, angle, shots);
    }

    internal void SetAngle(double v)
    {
        angle = (float)v;
    }

    internal float GetAngle()
    {
        return angle;
    }

    /// <summary>
    /// Does nothing once the player is dead. SLIME_HIT and LAVA_HIT kill outright whatever the
    /// cooldown; any other value counts as damage.
    /// </summary>
    internal override void Hit(int attack, bool considerCooldown = true, float hitAngle = 0f)
    {

        if (!IsAlive)
        {
            return;
        }

        // Slime death: the fade runs in Draw, and a splatter is requested at gore level 1 or
        // above.
        if (attack == SLIME_HIT)
        {

            health = 0;
            sfxSlimeAttack.Play();
            isSlimeDying = true;

            Vibrate = 500;

            if (DB.TweakGoreLevel >= 1)
            {
                ShouldSplatter = true;
            }
        }
        else if (attack == LAVA_HIT)
        {
            health = 0;
            sfxFireDeath.Play(1f, voicePitch, 0f);
            isLavaDying = true;
            // Spin of up to 0.5 radians per frame in a random direction. The body keeps its
            // current velocity, and both decay by 0.96 per Draw.
            dieAngle = (float)(rand.NextDouble() / 2d) * (rand.Next(0, 2) == 0 ? -1f : 1f);
            Vibrate = 500;

            dieDx = dx;
            dieDy = dy;

        }
        else
        {

            // Opens the effect window only after the previous one has ended, so repeated hits
            // inside it don't extend it.
            if (fxHitLimit == 0)
            {
                fxHitLimit = 20;
            }

            // With considerCooldown false, the hit lands even during the 20-update cooldown.
            if ((hitCooldown <= 0) || !considerCooldown)
            {

                Vibrate = 200;


                hitCooldown = 20;

                // Plays a pain voice at most once per 20 updates, picking one of the three clips
                // at the player's pitch.
                if (sfxLimit1 <= 0)
                {
                    sfxLimit1 = 20;
                    sfxAj[rand.Next(0, 3)].Play(1f, voicePitch, 0f);
                }


                if (!DB.TweakEndlessHealth)
                {
                    // Damage is scaled by GearArmor and truncated: attack 30 with GearArmor 0.5
                    // removes 15. Endless health skips the damage, but the vibration and voice
                    // still play.
                    health -= (int)(attack * DB.GearArmor);
                }


                if (health <= 0)
                {
                    health = 0;
                    sfxFireDeath.Play(1f, voicePitch, 0f);
                    isNormalDying = true;

                    if (DB.TweakGoreLevel >= 1)
                    {
                        ShouldSplatter = true;
                    }

                    // Fling speed follows the strength of the killing blow: attack 30 gives 3
                    // pixels per update.
                    float flingSpeed = attack / 10f;

                    dieDx = dx;
                    dieDy = dy;


                    dieAngle = (float)(rand.NextDouble() / 3d) * (rand.Next(0, 2) == 0 ? -1f : 1f);

                    // A hitAngle of 0 is taken as no direction, so the head flies off at random.
                    // Otherwise it leaves within 0.2 radians of hitAngle.
                    float headAngle = hitAngle == 0f ? (float)(rand.NextDouble() * Math.PI * 2d) : (float)(hitAngle - 0.2 + rand.NextDouble() * 0.4);

                    headX = x;
                    headY = y;

                    // Gore above 3 throws the head at twice the fling speed, gore 3 at the fling
                    // speed, and lower gore leaves it on the body.
                    if (DB.TweakGoreLevel > 3)
                    {
                        headDx = (float)Math.Cos(headAngle) * flingSpeed * 2f;
                        headDy = (float)Math.Sin(headAngle) * flingSpeed * 2f;
                    }
                    else if (DB.TweakGoreLevel > 2)
                    {
                        headDx = (float)Math.Cos(headAngle) * flingSpeed;
                        headDy = (float)Math.Sin(headAngle) * flingSpeed;
                    }
                    else
                    {
                        headDx = 0;
                        headDy = 0;
                    }

                    // The weapon starts on the body and slides along the facing angle, spinning by
                    // up to a third of a radian per update.
                    weaponX = 0f;
                    weaponY = 0f;
                    weaponAng = angle;
                    weaponDx = (float)Math.Cos(weaponAng) * flingSpeed;
                    weaponDy = (float)Math.Sin(weaponAng) * flingSpeed;
                    weaponAx = (float)(rand.NextDouble() / 3d) * (rand.Next(0, 2) == 0 ? -1f : 1f);



                    footAngle = (float)(rand.NextDouble() * Math.PI * 2d);
                    footOffset = 0.5f + (float)(rand.NextDouble() * flingSpeed);

                    armAngle = (float)(rand.NextDouble() * Math.PI * 2d);
                    armOffset = 0.5f + (float)(rand.NextDouble() * flingSpeed);

                }

            }

        }


        // Covers every branch above. When health reaches 0, isAlive turns false in the same call.
        if (health <= 0)
        {
            isAlive = false;
        }


    }

    /// <summary>
    /// True when no hit effect window is running.
    /// </summary>
    internal override bool IsFXHitLimit()
    {
        return fxHitLimit == 0;
    }

    internal bool HasMaxHealth()
    {
        // The maximum is MAX_HEALTH times GearMaxHealth, truncated.
        return health >= (int)(MAX_HEALTH * DB.GearMaxHealth);
    }

    /// <summary>
    /// Caps at the gear-scaled maximum. Example: 90 + 20 with a cap of 100 ends at 100.
    /// </summary>
    internal void GiveHealth(int amount)
    {
        health += amount;
        if (health > (int)(MAX_HEALTH * DB.GearMaxHealth))
        {
            health = (int)(MAX_HEALTH * DB.GearMaxHealth);
        }
    }

    internal bool CanTakeAmmo(AmmoType ammoType)
    {
        return weaponManager.CanTakeAmmo(ammoType);
    }

    internal void GiveAmmo(AmmoType ammoType, int amount)
    {
        weaponManager.GiveAmmo(ammoType, amount);
    }

    internal void GiveMaxAmmo(AmmoType ammoType)
    {
        weaponManager.GiveMaxAmmo(ammoType);
    }

    internal void AddX(float deltaX)
    {
        x += deltaX;
    }

    internal void AddY(float deltaY)
    {
        y += deltaY;
    }

    /// <summary>
    /// Per-frame logic. levelMgr may be null, and then the flying head is not checked against the
    /// level.
    /// </summary>
    internal void Update(LevelMgr levelMgr)
    {

        // Keeps falling below zero; Hit only checks whether it is at most 0.
        sfxLimit1--;
        if (fxHitLimit > 0)
        {
            fxHitLimit--;
        }

        if (hitCooldown > 0)
        {
            hitCooldown--;
        }

        if (teleportCoolDown > 0)
        {
            teleportCoolDown--;
            if (teleportCoolDown <= 0)
            {
                IsTeleported = false;
            }
        }

        if (isAlive)
        {
            regenCounter++;
            if (regenCounter > regenMaxCount)
            {
                regenCounter = 0;
                // Health only rises while under regenMaxHealth, and it is capped at MAX_HEALTH
                // rather than the gear-scaled maximum.
                if (health < regenMaxHealth)
                {
                    health++;
                    if (health > MAX_HEALTH)
                    {
                        health = MAX_HEALTH;
                    }
                }
            }



            // Calculate the speed of the hero.
            float length = (float)Math.Sqrt((dx * dx) + (dy * dy)) / ratio;

            // Below 0.1 the feet sit at the rest factor 2, and the swing phase starts over.
            if (Math.Abs(length) < 0.1)
            {
                leftFootFactor = 2f;
                rightFootFactor = 2f;

                walkSineCounter = 0f;
            }
            else
            {

                // The phase advances with the distance moved, so faster movement swings the feet
                // faster and wider. Example: at length 3 the factor reaches ±6, so the foot
                // factors range from 8 to -4.
                walkSineCounter += length;
                walkSineFactor = (float)Math.Sin(walkSineCounter / 15f) * length * 2f;

                leftFootFactor = 2f + walkSineFactor;
                rightFootFactor = 2f - walkSineFactor;
            }

        }

        // The normal death animates here; slime and lava deaths animate in Draw. The counter goes
        // up by 2, so this lasts 128 updates before IsOneTapExit turns true.
        if (isNormalDying)
        {

            if (dieCounter < 255)
            {

                dieCounter += 2;
                x += dieDx;
                y += dieDy;
                angle += dieAngle;


                if (levelMgr != null)
                {
                    // The head only moves when the level allows that step, so it stops where the
                    // level blocks it.
                    if (levelMgr.IsAllowedFireball(headX, headY, headDx, headDy))
                    {
                        headX += headDx;
                        headY += headDy;
                    }
                }
                else
                {
                    headX += headDx;
                    headY += headDy;
                }



                weaponX += weaponDx;
                weaponY += weaponDy;
                weaponAng += weaponAx;



                // Body drift and spin lose 6% per update, while the head and weapon lose 3%, so
                // the flung parts travel further.
                dieDx *= 0.94f;
                dieDy *= 0.94f;
                dieAngle *= 0.94f;

                headDx *= 0.97f;
                headDy *= 0.97f;

                weaponDx *= 0.97f;
                weaponDy *= 0.97f;
                weaponAx *= 0.97f;
            }
            else
            {
                // The splatter flag drops once the animation has finished.
                ShouldSplatter = false;
            }

        }

    }

    /// <summary>
    /// Copies the weapon's hit circles into hitList from slot 1 on; slot 0 stays the body circle.
    /// </summary>
    internal void UpdateWeaponHitlist()
    {
        HitCircle[] hl = weaponManager.GetHitList();
        for (int i = 0; i < hl.Length; i++)
        {
            hitList[1 + i].angle = hl[i].angle;
            hitList[1 + i].dist = hl[i].dist;
            hitList[1 + i].radius = hl[i].radius;
        }
    }

    /// <summary>
    /// Passes a touch to the weapon icons. When it changes something, the hit list is refreshed for
    /// the new weapon.
    /// </summary>
    internal void IsWeaponManagerUpdated(Point position)
    {
        if (weaponManager.TouchIcon(position))
        {
            UpdateWeaponHitlist();
        }
    }


    /// <summary>
    /// Draws at xPos and yPos, which are also kept in XPos and YPos. Layers go feet, arms, body,
    /// hands, helmet. Slime and lava deaths advance dieCounter here, so their pace follows the draw
    /// calls.
    /// </summary>
    internal void Draw(SpriteBatch spriteBatch, int xPos, int yPos, int visibleLeft, int visbleTop)
    {



        dstRect.X = xPos;
        dstRect.Y = yPos;

        XPos = xPos;
        YPos = yPos;

        if (isSlimeDying)
        {

            if (dieCounter < 255)
            {
                dieCounter++;
            }

            // Alpha fades in a straight line: dieCounter 128 gives 255 - 128 = 127.
            float a = 255f - (255f * (dieCounter / 255f));

            // Green is set to 255 while fading. SetBodyColor also recolors the arms, and these
            // colors stay on the sprites until Init sets them again.
            Color c = Color.FromNonPremultiplied(DB.TweakBodyColor.R, 255, DB.TweakBodyColor.B, (int)a);

            SetBodyColor(c);
            SetHelmetColor(c);
            weaponManager.DrawArms(spriteBatch, xPos, yPos, angle + rightFootFactor / 100f);
            body.Draw(spriteBatch, xPos, yPos, angle + rightFootFactor / 50f);

            // The hands vanish halfway through the fade, and the splatter flag is cleared from
            // then on.
            if (dieCounter < 128)
            {
                weaponManager.DrawHands(spriteBatch, xPos, yPos, angle + rightFootFactor / 100f);
            }
            else
            {
                ShouldSplatter = false;
            }

            helmet.Draw(spriteBatch, xPos, yPos, angle);
        }
        else if (isLavaDying)
        {
            // Lava death: the counter rises by 2 per draw, and the drift and spin shrink by 4% per
            // draw.
            if (dieCounter < 255)
            {

                dieCounter += 2;

                x += dieDx;
                y += dieDy;
                angle += dieAngle;

                dieDx *= 0.96f;
                dieDy *= 0.96f;
                dieAngle *= 0.96f;
            }
            float a = 255f - (255f * (dieCounter / 255f));

            Color c = Color.FromNonPremultiplied(DB.TweakBodyColor.R, DB.TweakBodyColor.G, DB.TweakBodyColor.B, (int)a);

            SetBodyColor(c);
            SetHelmetColor(c);
            weaponManager.DrawArms(spriteBatch, xPos, yPos, angle + rightFootFactor / 100f);
            body.Draw(spriteBatch, xPos, yPos, angle + rightFootFactor / 50f);
            if (dieCounter < 128)
            {
                weaponManager.DrawHands(spriteBatch, xPos, yPos, angle + rightFootFactor / 100f);
            }
            helmet.Draw(spriteBatch, xPos, yPos, angle);

        }
        else if (isNormalDying)
        {
            // At gore 2 and above the parts come apart. The feet are turned by footAngle and
            // shifted by footOffset, the hands sit at the flying weapon offset, and the helmet
            // sits at the head's offset from the body.
            if (DB.TweakGoreLevel >= 2)
            {
                foot.Draw(spriteBatch,
                  xPos + (float)(12f * ratio * Math.Cos(angle - Math.PI / 2d + footAngle) +
                  (Math.Cos(angle + footAngle) * leftFootFactor * ratio)) + footOffset,
                  yPos + (float)(12f * ratio * Math.Sin(angle - Math.PI / 2d + footAngle) +
                    (Math.Sin(angle + footAngle) * leftFootFactor * ratio)) + footOffset, angle + footAngle);
                foot.Draw(spriteBatch,
                    xPos + (float)(12f * ratio * Math.Cos(angle + Math.PI / 2d + footAngle) +
                    (Math.Cos(angle + footAngle) * rightFootFactor * ratio)) + footOffset,
                    yPos + (float)(12f * ratio * Math.Sin(angle + Math.PI / 2d + footAngle) +
                    (Math.Sin(angle + footAngle) * rightFootFactor * ratio)) + footOffset, angle + footAngle);

                weaponManager.DrawArms(spriteBatch, xPos, yPos, angle + armAngle);
                body.Draw(spriteBatch, xPos, yPos, angle);
                weaponManager.DrawHands(spriteBatch, xPos + weaponX, yPos + weaponY, angle + weaponAng);
                helmet.Draw(spriteBatch, xPos + (headX - x), yPos + (headY - y), angle);
            }
            else {
                foot.Draw(spriteBatch,
                  xPos + (float)(12f * ratio * Math.Cos(angle - Math.PI / 2d) +
                  (Math.Cos(angle) * leftFootFactor * ratio)),
                  yPos + (float)(12f * ratio * Math.Sin(angle - Math.PI / 2d) +
                    (Math.Sin(angle) * leftFootFactor * ratio )), angle);
                foot.Draw(spriteBatch,
                    xPos + (float)(12f * ratio * Math.Cos(angle + Math.PI / 2d) +
                    (Math.Cos(angle) * rightFootFactor * ratio)),
                    yPos + (float)(12f * ratio * Math.Sin(angle + Math.PI / 2d) +
                    (Math.Sin(angle) * rightFootFactor * ratio) ), angle);

                weaponManager.DrawArms(spriteBatch, xPos, yPos, angle + rightFootFactor / 100f);
                body.Draw(spriteBatch, xPos, yPos, angle + rightFootFactor / 50f);
                weaponManager.DrawHands(spriteBatch, xPos, yPos, angle + rightFootFactor / 100f);
                helmet.Draw(spriteBatch, xPos, yPos, angle);
            }
        }
        else
        {
            // The feet sit 12 * ratio to each side of the facing direction, pushed forward by
            // their foot factors. The arms, body and hands turn slightly with the right foot
            // factor.
            foot.Draw(spriteBatch,
               xPos + (float)(12f * ratio * Math.Cos(angle - Math.PI / 2d) +
               (Math.Cos(angle) * leftFootFactor * ratio)),
               yPos + (float)(12f * ratio * Math.Sin(angle - Math.PI / 2d) +
                 (Math.Sin(angle) * leftFootFactor * ratio)), angle);
            foot.Draw(spriteBatch,
                xPos + (float)(12f * ratio * Math.Cos(angle + Math.PI / 2d) +
                (Math.Cos(angle) * rightFootFactor * ratio)),
                yPos + (float)(12f * ratio * Math.Sin(angle + Math.PI / 2d) +
                (Math.Sin(angle) * rightFootFactor * ratio)), angle);

            weaponManager.DrawArms(spriteBatch, xPos, yPos, angle + rightFootFactor / 100f);
            body.Draw(spriteBatch, xPos, yPos, angle + rightFootFactor / 50f);
            weaponManager.DrawHands(spriteBatch, xPos, yPos, angle + rightFootFactor / 100f);
            helmet.Draw(spriteBatch, xPos, yPos, angle);
        }

    }


    /// <summary>
    /// The weapon manager owns the shell casings.
    /// </summary>
    internal void DrawShells(SpriteBatch spriteBatch, int visibleLeft, int visbleTop)
    {
        weaponManager.DrawShells(spriteBatch, visibleLeft, visbleTop);
    }


    Sprite hurtScreen;

    /// <summary>
    /// Draws the HUD in screen space: the health icon and three health digits left of centre, then
    /// the weapon icon and three ammo digits to the right.
    /// </summary>
    internal void DrawHUD(SpriteBatch spriteBatch)
    {
        // The hurt overlay grows stronger as health drops: health 24 gives alpha 255 - 240 = 15,
        // and health 0 gives 255.
        if (health < 25)
        {
            hurtScreen.SetColor(Color.FromNonPremultiplied(0xFF, 0xFF, 0xFF, 0xFF - (health * 0xA)));
            hurtScreen.BasicDraw(spriteBatch);
        }

        healthDstRect.X = (int)((screenWidth / 2) - (4.5 * numberDstRect.Width) - healthDstRect.Width);
        healthDstRect.Y = (int)(screenHeight - (1.5 * healthDstRect.Height));

        spriteBatch.Draw(healthTexture, healthDstRect, healthSrcRect, Color.White);


        numberDstRect.X = (screenWidth / 2) - (4 * numberDstRect.Width);
        numberDstRect.Y = (int)(screenHeight - (1.5 * numberDstRect.Height));

        // Each digit picks a cell of the strip by its value: health 87 draws cells 0, 8 and 7.
        numberSrcRect.X = (health / 100) * numberSrcRect.Width;

        spriteBatch.Draw(numberTexture, numberDstRect, numberSrcRect, Color.White);


        numberDstRect.X = (screenWidth / 2) - (3 * numberDstRect.Width);
        numberDstRect.Y = (int)(screenHeight - (1.5 * numberDstRect.Height));

        numberSrcRect.X = ((health % 100) / 10) * numberSrcRect.Width;

        spriteBatch.Draw(numberTexture, numberDstRect, numberSrcRect, Color.White);


        numberDstRect.X = (screenWidth / 2) - (2 * numberDstRect.Width);
        numberDstRect.Y = (int)(screenHeight - (1.5 * numberDstRect.Height));

        numberSrcRect.X = (health % 10) * numberSrcRect.Width;

        spriteBatch.Draw(numberTexture, numberDstRect, numberSrcRect, Color.White);


        // The ammo digits appear only when DrawIcons returns true. They start a gap of 26 * ratio
        // pixels past the number positions.
        if (weaponManager.DrawIcons(spriteBatch,
            (float)((screenWidth / 2) + (1.5 * numberDstRect.Width)), screenHeight - numberDstRect.Height))
        {
            int ammoIconGap = (int)(26f * ratio);

            int ammo = weaponManager.GetAmmo();

            numberDstRect.X = (screenWidth / 2) + (2 * numberDstRect.Width) + ammoIconGap;
            numberDstRect.Y = (int)(screenHeight - (1.5 * numberDstRect.Height));

            numberSrcRect.X = (ammo / 100) * numberSrcRect.Width;

            spriteBatch.Draw(numberTexture, numberDstRect, numberSrcRect, Color.White);


            numberDstRect.X = (screenWidth / 2) + (3 * numberDstRect.Width) + ammoIconGap;
            numberDstRect.Y = (int)(screenHeight - (1.5 * numberDstRect.Height));

            numberSrcRect.X = ((ammo % 100) / 10) * numberSrcRect.Width;

            spriteBatch.Draw(numberTexture, numberDstRect, numberSrcRect, Color.White);


            numberDstRect.X = (screenWidth / 2) + (4 * numberDstRect.Width) + ammoIconGap;
            numberDstRect.Y = (int)(screenHeight - (1.5 * numberDstRect.Height));

            numberSrcRect.X = (ammo % 10) * numberSrcRect.Width;

            spriteBatch.Draw(numberTexture, numberDstRect, numberSrcRect, Color.White);


        }

    }

}

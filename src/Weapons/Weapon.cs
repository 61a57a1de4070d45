using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework;
using System;

/**
 ** The weapon base.
 **
 ** This class has 'shoot', 'update', and 'draw' functionality.
 ** The class that inherits from this class is mainly used as follows.
 **	 weapons templates (pistol, rifle, ...).
 **  enemy guns.
 **/
internal class Weapon
{
    // constant for melee attack.
    protected const int meleeBackDamage = 10;           // back attack ratio

    // default properties.
    protected SoundEffect sfxShot;                      // gun sound.
    protected Sprite arms;                              // arm sprites.
    protected Sprite hands;                             // hands and weapons sprite.
    protected float ratio;                              // screen ratio.

    // properties that need to be reset for a match.
    internal AmmoType ammoType;                         // the bullet type.
    protected int range;                                // the shot range.
    internal int cooldownTime;                          // the next shot time.
    
    // the effective parameters of the weapon at the current level.
    protected int damage;                               // power.
    protected float recoilOffset;                       // recoil value.

    // The effective value of the current based on the temporal current situation.
    protected int cooldown;                             // reloading check
    protected int shootSprite;                          // The sprite number required for shooting. 0 (ready), 1 (fire), 2 (hold a fire).
    protected float recoil;                             // used to temporarily displace the hands sprite by the recoil.

    // hit circle.
    internal HitCircle[] hitList;                       // Up to 6 hit circles per weapon.


    /**
     ** Load
     **
     ** Load a texture for a continuously drawn sprite.
     **/
    internal virtual void Load() 
    {
        // sprite.
        arms = new Sprite();
        hands = new Sprite();

        // hit circle.
        hitList = new HitCircle[6];
        // Subclasses fill only the slots they need after base.Load, so the remaining slots keep
        // zero distance and radius.
        for(int i = 0; i < hitList.Length; i++)
        {
            hitList[i].angle = 0.0f;
            hitList[i].dist = 0.0f;
            hitList[i].radius = 0.0f;
        }
    }   // Load.

    /**
     ** Initialization
     **
     ** To reset and set ratio values.
     **/
    internal void Init(float ratio)
    {
        // Reset variables for DB.
        this.ratio = ratio;
        // SubInit runs after ratio is stored. Load must have run first, because the sprites used
        // below are created there.
        SubInit();

        // temp temp values.
        cooldown = 0;
        shootSprite = 0;
        hands.SetSprite(shootSprite);
        arms.SetSprite(shootSprite);
    }   // Init.
    protected virtual void SubInit()
    {

    }

    // Whether it can be fire or not.
    internal bool CanShoot()
    {
        return cooldown <= 0;
    }

    // Bullets.
    internal int Shoot(float x, float y, float angle, Shots shots, Shells shells)
    {
        // for drawing sprite.
        cooldown = cooldownTime;
        // Shoot does not check CanShoot; callers must. Shooting restarts cooldown and starts the
        // fire frame sequence.
        shootSprite = 1;
        return SubShoot(x, y, angle, shots, shells);
    }   // Shoot.

    protected virtual int SubShoot(float x, float y, float angle, Shots shots, Shells shells)
    {
        // It's not in use.
        return (int)HitType.NONE;
    }

    /**
     ** SetArmColor
     **
     ** Sets the color of the arms sprite.
     **/
    internal virtual void SetArmColor(Color newCol)
    {
        arms.SetColor(newCol);
    }

    /**
     ** Update
     **
     ** called per frame. works on the weapon's own physical and reloading time frame.
     **/
    internal void Update(int ammo)
    {
        // reloading
        if (cooldown > 0)
        {
            // Cooldown drops by one per Update. With cooldownTime 5, CanShoot is true again after
            // 5 Updates.
            cooldown--;
        }
        SubUpdate(ammo);
    }   // Update.

    protected virtual void SubUpdate(int ammo)
    {
        if (shootSprite > 0)
        {
            // After Shoot, the hands show frame 1 with full recoil, then frame 2 with half recoil,
            // then return to frame 0 with no recoil on the third Update. The arms frame never
            // changes here.
            hands.SetSprite(shootSprite > 2 ? 2 : shootSprite);	// fire -> hold.

            // Move the shape of the sprite back slightly based on recoil and then bring it back.
            if (shootSprite == 1)
            {
                recoil = recoilOffset;
            }
            else
            {
                recoil = recoilOffset / 2.0f;
            }

            // Sprite counter.
            if (shootSprite > 2)
            {
                shootSprite = 0;    // ready.
                hands.SetSprite(shootSprite);
                recoil = 0.0f;
            }
            else
            {
                shootSprite++;      // next.
            }
        }
    }

    /**
     ** Draw (Hands)
     **
     ** Hands draw functon
	 **/
    internal virtual void DrawHands(SpriteBatch sb, float x, float y, float angle)
    {
        // The hands pull back 1.3 times the recoil, while the arms pull back only the recoil
        // itself. With recoilOffset 5, the hands sit at 23.5 units and the arms at 25, times
        // ratio.
        hands.Draw(sb, x + (float)(Math.Cos(angle) * (30.0 - recoil*1.3) * ratio), y + (float)(Math.Sin(angle) * (30.0 - recoil*1.3) * ratio), angle);
    }   // DrawHands.

    /**
     **	Draw (Arms)
     **	
     ** Arms and weapon common draw function.
     **/
    internal virtual void DrawArms(SpriteBatch sb, float x, float y, float angle)
    {
        arms.Draw(sb, x + (float)(Math.Cos(angle) * (30.0f-recoil) * ratio), y + (float)(Math.Sin(angle) * (30.0f-recoil) * ratio), angle);
    }   // DrawArms.
}   // Weapon.

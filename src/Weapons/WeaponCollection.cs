using Microsoft.Xna.Framework.Graphics;

/**
 ** WeaponCollection.
 **
 ** Pairs a weapon with its icon sprite.
 **/
class WeaponCollection
{
    /// <summary>
    /// Only pairs the two references; nothing here creates or loads them.
    /// </summary>
    internal Weapon weapon;
    internal Sprite icon;
}

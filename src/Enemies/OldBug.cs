/*
 * Declares OldBug as an Enemy subclass that adds no members of its own.
 */
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;


class OldBug : Enemy
{
}

/*
 * An Enemy subtype with no members, so all its behaviour comes from Enemy.
 */
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

internal class FlameDummy : Enemy
{
}

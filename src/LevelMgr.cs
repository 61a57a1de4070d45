/*
 * Decodes every episode's level images into tile grids at load time, then runs one level at a
 * time: it copies the chosen map, binds that map's texture theme, spawns enemies and environment
 * pieces, and answers the movement, shot, shell and particle queries that characters and effects
 * make each frame. Load must run once before anything else; InitLevel then fills the shared map
 * field with a working copy, and Update and Draw operate on that copy until the next InitLevel.
 * IsAllowedWalkToTileF is the hub for tile effects: besides answering whether a point is passable,
 * it takes keys, items and crystals, opens doors, wears down breakable walls, teleports the player
 * and, at the exit, scores the level through DB and clears the per-level lists. Progress, unlock
 * state and credits live in the episodes array and are synced with DB by UpdateProgress and
 * CheckExitProgress. Drawing runs in several passes over the visible tiles so that floors,
 * characters, effects and wall tops overlap in a fixed order.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

/// <summary>
/// Owns the loaded episodes, the working copy of the current map and all per-level state (key
/// flags, HUD counters, the character list, effects, slime spreading and the waves or wall
/// manager); one instance serves one level at a time.
/// </summary>
class LevelMgr
{
    /// <summary>
    /// Visual and physical kind of a tile. Member order is load-bearing: FLOOR_FIRST and FLOOR_LAST
    /// bracket the floor kinds for range tests, members between NONE and DRAW_FIRST draw in the
    /// first floor pass and members above DRAW_FIRST in the late pass, FIRST_DOOR and LAST_DOOR
    /// bracket the door shapes and EXIT, and WALL_WALL1..4 and SLIME1..4 are tested as contiguous
    /// ranges. LAST sizes the tiles texture array, so inserting a member inside any bracket changes
    /// every such test.
    /// </summary>
    internal enum MapTileTile
    {
        /// <summary>
        /// Default value for a new MapTile; a transparent pixel or a colour the decoder does not
        /// match leaves a tile here, and such tiles are neither drawn nor walkable.
        /// </summary>
        NONE,
        /// <summary>
        /// Sentinel only; the floor test used throughout is tile &gt; FLOOR_FIRST &amp;&amp; tile
        /// &lt; FLOOR_LAST, which accepts FLOOR through FLOOR9.
        /// </summary>
        FLOOR_FIRST,
        FLOOR, // floor
        FLOOR1, // floor1
        FLOOR2, // floor2
        FLOOR3, // floor3
        FLOOR4, // floor4
        FLOOR5, // floor5
        FLOOR6, // floor6
        FLOOR7, // floor7
        FLOOR8, // floor8
        FLOOR9, // floor9
        /// <summary>
        /// Upper floor sentinel; LAVA just after it lies outside the floor range and gets its own
        /// test everywhere it matters.
        /// </summary>
        FLOOR_LAST,
        LAVA, // lava
        //
        WALL_WALL1, //wall_wall1
        WALL_WALL2, //wall_wall2
        WALL_WALL3, //wall_wall3
        WALL_WALL4, //wall_wall4
        //
        AID, // aid
        AID100, // aid 100
        AMMO_PISTOL, // ammo pistol
        AMMO_SHOTGUN, // ammo shotgun
        AMMO_RIFLE, // ammo rifle
        AMMO_EXPLOSIVES, // ammo explosives
        AMMO_CRATE, // ammo crate
        KEY_YELLOW, // key yellow
        KEY_RED, // key red
        KEY_BLUE, // key blue
        KEY_GREEN, // key green
        KEY_PURPLE, // key purple
        /// <summary>
        /// Splits the draw passes: AID through KEY_PURPLE and everything before them draw in the
        /// first pass, every member after this one draws in the late pass over characters.
        /// </summary>
        DRAW_FIRST,
        //
        FIRST_DOOR,
        /// <summary>
        /// Door shapes: a single-tile door, the left and right ends and the middle of a horizontal
        /// run, and the same for vertical runs; InitLevel picks one per door tile from its
        /// neighbours, and together with EXIT they lie between FIRST_DOOR and LAST_DOOR.
        /// </summary>
        DOOR_HORIZ,
        DOOR_LEFT,
        DOOR_HORIZ_MID,
        DOOR_RIGHT,
        DOOR_VERT,
        DOOR_TOP,
        DOOR_VERT_MID,
        DOOR_BOTTOM,
        //
        EXIT, // exit
        LAST_DOOR,
        DRAW_LAST,
        /// <summary>
        /// Placed above DRAW_FIRST, so the teleport texture draws in the late pass while its floor
        /// comes from underTile in the first pass.
        /// </summary>
        TELEPORT, // teleport
        //
        WALL, // wall
        /// <summary>
        /// Second wall look; outside theme 1 IsWallAdjEdge treats it as a non-edge neighbour, in
        /// theme 1 it counts as an edge.
        /// </summary>
        WALL2, // wall2
        //
        DIRT, // dirt
        STONE, // stone
        BARREL, // barrel
        /// <summary>
        /// Slime stages from weakest to strongest; level images create SLIME4, and the stage drops
        /// as tileHealth falls below 25, 10 and 3.
        /// </summary>
        SLIME1,
        SLIME2,
        SLIME3,
        SLIME4,
        /// <summary>
        /// Spawner tiles are handed to the waves or wall manager in InitLevel and get a pulsing red
        /// glow in Draw.
        /// </summary>
        SPAWNER, // spawner
        //
        LAST,
    };

    /// <summary>
    /// Role of a tile apart from its look: pickups, the start marker, enemy and environment markers
    /// (stored in enemyType), trigger and target groups, teleport pairs and door colours.
    /// DOOR_RED..DOOR_PURPLE must stay contiguous for IsDoor, and each block of four TARGET members
    /// is iterated as a range in HideWithAdjacent.
    /// </summary>
    internal enum MapTileType
    {
        NONE,
        /// <summary>
        /// Marks a pickup; Draw paints the underTile floor beneath it, and shots, shells, fireballs
        /// and particles pass through it.
        /// </summary>
        OBJECT,
        START_POS,
        ENEMY_AMOEBA,
        ENEMY_AMOEBA_RED,
        ENEMY_BUG,
        ENEMY_FROG,
        ENEMY_FROG_RED,
        ENEMY_FOLLOWER,
        ENEMY_FOLLOWER_RED,
        ENEMY_FURBALL,
        ENEMY_DEMON,
        ENEMY_DEMON_ORANGE,
        ENEMY_DEMON_RED,
        ENEMY_DEMON_BLACK,
        ENEMY_FLY,
        ENEMY_DRAGON,
        ENEMY_DRAGON_RED,
        /// <summary>
        /// The A and B tiles of one trigger group work as a pair: PlayerUpdate fires the group's
        /// targets on entering either tile from elsewhere and toggles them when stepping from A to
        /// B or back.
        /// </summary>
        TRIGGER1A,
        TRIGGER1B,
        /// <summary>
        /// Targets ending in _WALL start as walls and those ending in _FLOOR start as floor; ONCE
        /// targets flip a single time and then lose their type, TOGGLE targets flip back and forth
        /// with the trigger pair.
        /// </summary>
        TARGET1_TOGGLE_WALL,
        TARGET1_TOGGLE_FLOOR,
        TARGET1_ONCE_WALL,
        TARGET1_ONCE_FLOOR,
        TRIGGER2A,
        TRIGGER2B,
        TARGET2_TOGGLE_WALL,
        TARGET2_TOGGLE_FLOOR,
        TARGET2_ONCE_WALL,
        TARGET2_ONCE_FLOOR,
        /// <summary>
        /// Each A/B pair is linked by GetTeleportTarget; if a level has several tiles of one type,
        /// only the first found by the column-by-column scan in FindTile serves as a destination.
        /// </summary>
        TELEPORT1A,
        TELEPORT1B,
        TELEPORT2A,
        TELEPORT2B,
        TELEPORT3A,
        TELEPORT3B,
        TELEPORT4A,
        TELEPORT4B,
        /// <summary>
        /// The colour stays in type while tile holds the door shape, so passing needs the key flag
        /// matching this value.
        /// </summary>
        DOOR_RED,
        DOOR_GREEN,
        DOOR_BLUE,
        DOOR_YELLOW,
        DOOR_PURPLE,
        GEYSER,
        FLAMER,
    };

    /// <summary>
    /// Texture chosen for one quarter of a wall tile by FixEdgeForTile; each value indexes
    /// subTiles, which InitLevel fills from episode textures 1 and 8 to 14.
    /// </summary>
    internal enum SubTileTex
    {
        FLOOR_INNER,
        WALL_NORMAL,
        WALL_OUTER,
        WALL_EDGE_UL,
        WALL_EDGE_LR,
        WALL_INNER_UL,
        WALL_INNER_LR,
        WALL_IN_INNER,
        //
        LAST
    };

    /// <summary>
    /// Selects which target group, TARGET1_* or TARGET2_*, ActivateTargets changes.
    /// </summary>
    internal enum TriggerType
    {
        TRIGGER1,
        TRIGGER2,
    };

    /// <summary>
    /// ACTION_ONCE flips the ONCE targets; ACTION_TOGGLE1 opens toggle walls and closes toggle
    /// floors, and ACTION_TOGGLE2 restores them.
    /// </summary>
    internal enum TriggerAction
    {
        ACTION_ONCE,
        ACTION_TOGGLE1,
        ACTION_TOGGLE2,
    };

    /// <summary>
    /// One quarter of a tile, holding only which quarter texture to draw.
    /// </summary>
    internal class SubTile
    {
        internal SubTileTex subTex;
    };

    /// <summary>
    /// The four quarters of a tile; Draw reads all four for an edged wall but only the non-null
    /// ones in subTilesFloor.
    /// </summary>
    internal class SubTiles
    {
        internal SubTile upperLeft;
        internal SubTile upperRight;
        internal SubTile lowerLeft;
        internal SubTile lowerRight;
    };

    /// <summary>
    /// One grid cell. tileHealth, tileCounter and tileCounter2 are reused per kind: hit points for
    /// dirt, stone, barrels, slime and breakable walls; current and target glow for lava; setup
    /// values for geysers and flamers; the count for a fly marker; the animation frame counter for
    /// crystals; and the pickup delay for a crystal buried in dirt.
    /// </summary>
    internal class MapTile
    {
        internal MapTileTile tile;
        internal MapTileType type;
        /// <summary>
        /// Enemy or environment marker kept apart from type, so a tile can carry a role in type and
        /// still spawn something.
        /// </summary>
        internal MapTileType enemyType;
        internal int tileHealth;
        internal int tileCounter;
        internal int tileCounter2;
        internal int crystalType;
        internal bool hasCrystal;
        /// <summary>
        /// Floor drawn beneath stones, barrels, pickups, teleports, doors and edged walls, and the
        /// tile restored when a pickup is taken, slime or a barrel is destroyed, or a stone moves
        /// away.
        /// </summary>
        internal MapTileTile underTile;
        /// <summary>
        /// Quarter textures for a WALL tile, set by FixEdgeForTile only when at least one neighbour
        /// is an edge; null means the plain wall texture is drawn whole.
        /// </summary>
        internal SubTiles subTiles;
        internal SubTiles subTilesFloor; // floor parts that go under walls
    };

    /// <summary>
    /// A level: width and height in tiles, levelWidth and levelHeight in screen pixels after
    /// scaling, tiles stored row-major at y * width + x, plus progress and unlock flags.
    /// </summary>
    internal class Map
    {
        /// <summary>
        /// False when the level image failed to load; such maps have no tiles, and
        /// UpdateAllUnlocked never unlocks them.
        /// </summary>
        internal bool isFound;
        internal bool isCompleted;
        internal bool isAllEnemies;
        internal bool isAllCrystals;
        internal int episodeNum;
        internal int mapNum;
        internal int width;
        internal int height;
        internal int levelWidth;
        internal int levelHeight;
        internal MapTile[] tiles;
        internal bool isUnlocked;
    };

    /// <summary>
    /// Per-episode textures in the order of texNames in Load, plus that episode's maps; isUnlocked
    /// is set by UpdateAllUnlocked.
    /// </summary>
    internal class Episode
    {
        internal Map[] maps;
        internal Texture2D[] textures;
        internal bool isUnlocked;
    }

    /// <summary>
    /// Episode and map counts; level images are looked up as folders ep1 to ep14 holding level1 to
    /// level10.
    /// </summary>
    const int NUM_EPISODES = 14;
    const int NUM_MAPS = 10;

    Episode[] episodes;

    /// <summary>
    /// Holds only the level image currently being decoded by Load.
    /// </summary>
    Texture2D levelTexture;
    Texture2D highlightTexture;
    Texture2D highlight128Texture;
    Texture2D highlight192Texture;
    Texture2D highlight192TextureDark;
    /// <summary>
    /// Indexed by MapTileTile; pickup, slime, teleport and spawner textures are set once in Load,
    /// while floors, walls, doors, lava, dirt, stones, barrels and the exit are swapped to the
    /// current theme by InitLevel.
    /// </summary>
    Texture2D[] tiles;
    /// <summary>
    /// Indexed by SubTileTex and filled per level by InitLevel.
    /// </summary>
    Texture2D[] subTiles;
    Sprite circle;
    /// <summary>
    /// One sprite per crystal colour, shared by every crystal tile of that colour, so a frame or
    /// colour set while drawing one tile carries over to the next.
    /// </summary>
    Sprite[] crystals;
    Color slimeColor;
    Color teleportColor;
    Color exitGlowColor;
    /// <summary>
    /// Brightness shared by the exit and spawner glows; Draw steps it by one toward exitGlowTarget
    /// each time such a tile is drawn and picks a new random target when it arrives.
    /// </summary>
    byte exitGlow = 128;
    byte exitGlowTarget = 128;
    /// <summary>
    /// Bytes of the level image being decoded, four per pixel in R, G, B, A order, read by GetR
    /// through GetA.
    /// </summary>
    byte[] pixelData;
    /// <summary>
    /// While Load runs, the episode map being filled; after InitLevel, a fresh working copy that
    /// play may change without touching the loaded map.
    /// </summary>
    Map map;
    /// <summary>
    /// Zero-based episode whose textures are in use; in the waves and wall episodes this is the
    /// theme returned by their manager, not the episode being played.
    /// </summary>
    int currentEpisode;

    /// <summary>
    /// Screen scale factor; tileWidthMulRatio is the on-screen tile size in pixels, e.g. 64 * 1.5 =
    /// 96, and halfTileWidthMulRatio is then 48.
    /// </summary>
    float ratio;
    float tileWidth;
    float tileWidthMulRatio;
    float halfTileWidthMulRatio;

    /// <summary>
    /// Reused draw rectangles one, two and three tiles wide, repositioned before every draw; the
    /// sub rectangles select and place tile quarters.
    /// </summary>
    Rectangle dstRect;
    Rectangle dstRect128;
    Rectangle dstRect192;
    Rectangle subSrcRectUL;
    Rectangle subSrcRectUR;
    Rectangle subSrcRectLL;
    Rectangle subSrcRectLR;
    Rectangle subDstRect;

    /// <summary>
    /// Tile coordinates of the start marker found by InitLevel.
    /// </summary>
    float startX;
    float startY;

    int screenWidth;
    int screenHeight;
    /// <summary>
    /// Tiles that fit across and down the screen plus two for partial tiles at both edges, e.g.
    /// 1920 / 96 + 2 = 22.
    /// </summary>
    int numTilesX;
    int numTilesY;

    internal List<Character> enemies; // first is the player

    // SFX
    SoundEffect sfxTakeKey;
    SoundEffect sfxOpenDoor;
    SoundEffect sfxExit;
    SoundEffect sfxSlimeHit;
    SoundEffect sfxTeleport;
    SoundEffect sfxTakeGem;
    SoundEffect sfxWall;
    SoundEffect sfxExplosion;
    SoundEffect sfxWarning1;
    SoundEffect sfxWarning3;
    SoundEffect sfxPling;
    /// <summary>
    /// Cooldown in Update calls shared by the slime, explosion and wall-warning sounds; a sound
    /// sets it to 7 or 20 and Update lowers it by one per call, so rapid repeated hits do not stack
    /// the same sound.
    /// </summary>
    int sfxSlimeLimit = 0;

    internal PixelExplosions pixelExplosions;
    internal Fireballs fireballs;

    /// <summary>
    /// The player given to InitLevel, used by fireball explosions, the wall game over, fireballs,
    /// environment pieces and the managers.
    /// </summary>
    Player thePlayer;
    /// <summary>
    /// Key flags for the current level; InitLevel clears all five.
    /// </summary>
    bool hasKeyYellow;
    bool hasKeyRed;
    bool hasKeyBlue;
    bool hasKeyGreen;
    bool hasKeyPurple;
    /// <summary>
    /// Set once the player reaches the exit; it keeps the exit scoring from running more than once
    /// per level.
    /// </summary>
    bool isExit;

    /// <summary>
    /// Faint tint for trigger highlights, set at the end of Load.
    /// </summary>
    Color colorTrigger;
    /// <summary>
    /// Tile the player stood on at the previous PlayerUpdate call, compared with the current one to
    /// detect entering and crossing trigger tiles.
    /// </summary>
    MapTile lastTile;

    Random rand;

    internal int CurrentPlayerTileX { get; set; }
    internal int CurrentPlayerTileY { get; set; }

    /// <summary>
    /// Screen shake set by explosion hits and consumed, then reset to zero, by the next Draw.
    /// </summary>
    int rumbleX;
    int rumbleY;

    /// <summary>
    /// True when playing the waves episode, whose manager handles spawning, crystals and its own
    /// overlay.
    /// </summary>
    bool isWaves;
    WaveMgr waveMgr;

    /// <summary>
    /// True when playing the wall episode; with isWallGameOver and wallGameOverCounter it drives
    /// the delayed game over.
    /// </summary>
    internal bool isWall;
    bool isWallGameOver;
    WallMgr wallMgr;
    int wallGameOverCounter;

    /// <summary>
    /// True if the working map held slime at start; Update then spreads slime over a quarter of the
    /// columns per call, starting at slimeStartLeft.
    /// </summary>
    bool mapHasSlime;
    int slimeStartLeft;

    /// <summary>
    /// Geysers and flamers created by InitLevel, updated and drawn every frame.
    /// </summary>
    List<Environ> environment;

    /// <summary>
    /// Size of the current working map in pixels; the setters do nothing.
    /// </summary>
    internal int Width { get { return map.levelWidth; } private set { } }
    internal int Height { get { return map.levelHeight; } private set { } }

    internal bool IsDrawDebug 
    {
        get 
        {  
            return false;
        }
    }

    /// <summary>
    /// HUD counters: numCrystals and numEnemies are what is left to collect and kill, the X and Y
    /// fields are screen positions set in Load, and the alpha fields fade a counter out once it
    /// reaches zero.
    /// </summary>
    int numCrystals;
    int numCrystalsX;
    int numCrystalsY;
    int numCrystalsAlpha;
    int numEnemies;
    int numEnemiesAlive;
    /// <summary>
    /// Alive count from the previous Update, so each call subtracts only the deaths since then from
    /// numEnemies.
    /// </summary>
    int numLastEnemiesAlive;
    int numEnemiesX;
    int numEnemiesY;
    int numEnemiesAlpha;
    Sprite iconCrystals;
    Sprite iconEnemies;

    /// <summary>
    /// Copy of the stored credit balance, refreshed by UpdateCredits.
    /// </summary>
    public int Credits { get; private set; }

    /// <summary>
    /// Stores saved progress for one map; indices outside the episode or map range are ignored
    /// instead of throwing.
    /// </summary>
    internal void SetInitialProgress(int ep, int map, bool isCompleted, bool isAllEnemies, bool isAllCrystals)
    {
        if (ep >= 0 && ep < NUM_EPISODES && map >= 0 && map < NUM_MAPS)
        {
            episodes[ep].maps[map].isCompleted = isCompleted;
            episodes[ep].maps[map].isAllEnemies = isAllEnemies;
            episodes[ep].maps[map].isAllCrystals = isAllCrystals;
        }
    }

    /// <summary>
    /// Byte offset of a pixel is (y * width + x) * 4; e.g. width 10, x 3, y 2 gives 92 for red, and
    /// GetG, GetB and GetA read 93, 94 and 95.
    /// </summary>
    byte GetR(int x, int y)
    {
        return pixelData[y * map.width * 4 + x * 4];
    }
    byte GetG(int x, int y)
    {
        return pixelData[y * map.width * 4 + x * 4 + 1];
    }
    byte GetB(int x, int y)
    {
        return pixelData[y * map.width * 4 + x * 4 + 2];
    }
    byte GetA(int x, int y)
    {
        return pixelData[y * map.width * 4 + x * 4 + 3];
    }

    /// <summary>
    /// Exact colour match that ignores alpha; the decoder chains these tests, so the first matching
    /// branch wins.
    /// </summary>
    bool CheckRGB(int x, int y, int r, int g, int b)
    {
        return GetR(x, y) == r && GetG(x, y) == g && GetB(x, y) == b;
    }


    /// <summary>
    /// Matches green and blue only, leaving red free to carry a value.
    /// </summary>
    bool Check_GB(int x, int y, int g, int b)
    {
        return GetG(x, y) == g && GetB(x, y) == b;
    }


    bool Check_RG(int x, int y, int r, int g)
    {
        return GetR(x, y) == r && GetG(x, y) == g;
    }

    /// <summary>
    /// Cuts frame num from a horizontal strip of 64-pixel frames and renders it rotated by degRot
    /// degrees into a new 64x64 render target, returned as a texture; e.g. num 2 takes source x 128
    /// to 191. Placing the destination at (32, 32) with origin (32, 32) rotates about the frame
    /// centre, so the result stays inside the target.
    /// </summary>
    Texture2D GetSprite(GraphicsDevice gd, Texture2D tex, int num, int degRot)
    {
        int spriteWidth = 64;
        int spriteHeight = spriteWidth;

        RenderTarget2D renderTarget2D = new RenderTarget2D(gd, spriteWidth, spriteHeight);
        SpriteBatch spriteBatch = new SpriteBatch(gd);

        Rectangle srcRect;
        srcRect.X = num * spriteWidth;
        srcRect.Y = 0;
        srcRect.Width = spriteWidth;
        srcRect.Height = spriteHeight;

        Rectangle dstRect;
        Vector2 rotOrigin = new Vector2(32.0f, 32.0f);
        dstRect.X = spriteWidth / 2;
        dstRect.Y = spriteHeight / 2;
        dstRect.Width = spriteWidth;
        dstRect.Height = spriteHeight;

        // The batch begins before the target switch, but deferred drawing happens at End, by which
        // time the render target is bound and cleared.
        spriteBatch.Begin();

        gd.SetRenderTarget(renderTarget2D);
        gd.Clear(Color.Transparent);
        spriteBatch.Draw(tex, dstRect, srcRect, Color.White, (float) (degRot * Math.PI / 180), rotOrigin, SpriteEffects.None, 0.0f);

        spriteBatch.End();

        // Restores the back buffer so later drawing goes to the screen.
        gd.SetRenderTarget(null);

        return renderTarget2D;
    }

    /// <summary>
    /// Loads all shared assets and decodes every level image; it must run before InitLevel, Update
    /// or Draw, and it finishes with UpdateProgress and UpdateCredits, so DB must be readable by
    /// then.
    /// </summary>
    internal void Load(ContentManager content, int screenWidth, int screenHeight,  float ratio, GraphicsDevice gd)
    {
        int ep;
        int i;

        this.screenWidth = screenWidth;
        this.screenHeight = screenHeight;

        this.ratio = ratio;

        // The order fixes the texture indices InitLevel uses: 0 floor, 1 wall, 2 door, 3 lava, 4
        // dirt, 5 stone, 6 barrel, 7 exit, 8 to 14 the quarter textures, 15 to 23 floor1 to
        // floor9, 24 to 27 wall_wall1 to wall_wall4 and 28 wall2.
        string[] texNames = { "floor", "wall", "door", "lava", "dirt", "stone", "barrel", "exit",
            "corner_inner_floor", "corner_outer", "edge_ul", "edge_lr", "corner_inner_ul", "corner_inner_lr", "corner_in_inner",
            "floor1", "floor2", "floor3", "floor4", "floor5", "floor6", "floor7", "floor8", "floor9",
            "wall_wall1", "wall_wall2", "wall_wall3", "wall_wall4", "wall2" };

        episodes = new Episode[NUM_EPISODES];

        for (int epIdx = 0; epIdx < NUM_EPISODES; epIdx++)
        {
            episodes[epIdx] = new Episode();
            episodes[epIdx].textures = new Texture2D[texNames.Length];
            for (int texIdx = 0; texIdx < texNames.Length; texIdx++)
            {
                // An episode missing any texture gets its floor texture in that slot; a missing
                // floor texture itself is not caught here.
                try
                {
                    episodes[epIdx].textures[texIdx] = Util.LoadTexture("ep" + (epIdx + 1) + "/" + texNames[texIdx]);
                }
                catch (Exception )
                {
                    episodes[epIdx].textures[texIdx] = Util.LoadTexture("ep" + (epIdx + 1) + "/" + "floor");
                }

            }
        }

        // Both arrays are sized from the LAST sentinels, so every enum value has a slot even if it
        // never receives a texture.
        tiles = new Texture2D[(int) MapTileTile.LAST];
        subTiles = new Texture2D[(int) SubTileTex.LAST];

        tiles[(int) MapTileTile.SLIME1] = Util.LoadTexture("tiles/slime1");
        tiles[(int) MapTileTile.SLIME2] = Util.LoadTexture("tiles/slime2");
        tiles[(int) MapTileTile.SLIME3] = Util.LoadTexture("tiles/slime3");
        tiles[(int) MapTileTile.SLIME4] = Util.LoadTexture("tiles/slime4");
        tiles[(int) MapTileTile.KEY_RED] = Util.LoadTexture("tiles/key_red");
        tiles[(int) MapTileTile.KEY_GREEN] = Util.LoadTexture("tiles/key_green");
        tiles[(int) MapTileTile.KEY_BLUE] = Util.LoadTexture("tiles/key_blue");
        tiles[(int) MapTileTile.KEY_YELLOW] = Util.LoadTexture("tiles/key_yellow");
        tiles[(int) MapTileTile.KEY_PURPLE] = Util.LoadTexture("tiles/key_purple");
        tiles[(int) MapTileTile.AID] = Util.LoadTexture("tiles/aid");
        tiles[(int) MapTileTile.AID100] = Util.LoadTexture("tiles/aid100");
        tiles[(int) MapTileTile.AMMO_PISTOL] = Util.LoadTexture("tiles/ammo_pistol");
        tiles[(int) MapTileTile.AMMO_SHOTGUN] = Util.LoadTexture("tiles/ammo_shotgun");
        tiles[(int) MapTileTile.AMMO_RIFLE] = Util.LoadTexture("tiles/ammo_rifle");
        tiles[(int) MapTileTile.AMMO_EXPLOSIVES] = Util.LoadTexture("tiles/ammo_explosives");
        tiles[(int) MapTileTile.AMMO_CRATE] = Util.LoadTexture("tiles/ammo_crate");
        tiles[(int) MapTileTile.TELEPORT] = Util.LoadTexture("tiles/teleport");
        tiles[(int) MapTileTile.SPAWNER] = Util.LoadTexture("tiles/spawner");
        //
        highlightTexture = Util.LoadTexture("tiles/highlight");
        highlight128Texture = Util.LoadTexture("tiles/highlight128");
        highlight192Texture = Util.LoadTexture("tiles/highlight192");
        highlight192TextureDark = Util.LoadTexture("tiles/highlight192_dark");

        slimeColor = Color.FromNonPremultiplied(0, 100, 0, 128);
        teleportColor = Color.FromNonPremultiplied(0, 255, 255, 140);

        // SFX
        this.sfxTakeKey = Util.LoadSfx("takekey");
        this.sfxOpenDoor = Util.LoadSfx("opendoor");
        this.sfxExit = Util.LoadSfx("gong");
        this.sfxSlimeHit = Util.LoadSfx("slime_hit");
        this.sfxTeleport = Util.LoadSfx("teleport_sound");
        this.sfxExplosion = Util.LoadSfx("explosion");
        crystals = new Sprite[4];
        crystals[0] = Sprite.CreateNew("tiles/crystal_cyan", true, 38);
        crystals[1] = Sprite.CreateNew("tiles/crystal_magenta", true, 38);
        crystals[2] = Sprite.CreateNew("tiles/crystal_green", true, 38);
        crystals[3] = Sprite.CreateNew("tiles/crystal_orange", true, 38);
        this.sfxTakeGem = Util.LoadSfx("glitter");
        this.sfxWall = Util.LoadSfx("wall");
        this.sfxWarning1 = Util.LoadSfx("warning1");
        this.sfxWarning3 = Util.LoadSfx("warning3");
        this.sfxPling = Util.LoadSfx("pling");

        // Crystals

        iconCrystals = Sprite.CreateNew("ui/icon_crystals", false);
        // The crystal counter sits the icon width plus 19 digit widths left of screen centre, and
        // the icon goes left of the counter by its own width plus half a digit.
        numCrystalsX = screenWidth / 2 - iconCrystals.Width - Numbers.Width * 19;
        numCrystalsY = (int) (screenHeight - Numbers.Height * 1.5f);
        iconCrystals.SetPos((int) (numCrystalsX - iconCrystals.Width - 0.5 * Numbers.Width), numCrystalsY);

        // Enemies

        iconEnemies = Sprite.CreateNew("ui/icon_enemies", false);
        // The enemy counter sits 15 digit widths left of centre, with its icon placed the same way
        // as the crystal icon.
        numEnemiesX = screenWidth / 2 - Numbers.Width * 15;
        numEnemiesY = (int) (screenHeight - Numbers.Height * 1.5f);
        iconEnemies.SetPos((int) (numEnemiesX - iconEnemies.Width - 0.5 * Numbers.Width), numEnemiesY);

        // Circle
        this.circle = Sprite.CreateNew("player/circle");

        // Some calcs
        this.tileWidth = 64.0f;
        // With ratio 1.5 a tile is 96 pixels, the two- and three-tile highlight rectangles are 192
        // and 288, and a quarter is 48.
        tileWidthMulRatio = this.tileWidth * ratio;
        halfTileWidthMulRatio = tileWidthMulRatio / 2;
        dstRect.Width = (int) tileWidthMulRatio;
        dstRect.Height = (int) tileWidthMulRatio;
        dstRect128.Width = 2 * dstRect.Width;
        dstRect128.Height = 2 * dstRect.Width;
        dstRect192.Width = 3 * dstRect.Width;
        dstRect192.Height = 3 * dstRect.Width;
        subDstRect.Width = (int) halfTileWidthMulRatio;
        subDstRect.Height = (int) halfTileWidthMulRatio;
        //
        this.subSrcRectUL.X = 0;
        // Source rectangles pick the four 32x32 quarters of a 64-pixel texture: UL at (0, 0), UR
        // at (32, 0), LL at (0, 32) and LR at (32, 32).
        this.subSrcRectUL.Y = 0;
        this.subSrcRectUL.Width = (int) (tileWidth / 2);
        this.subSrcRectUL.Height = (int) (tileWidth / 2);
        this.subSrcRectUR.X = this.subSrcRectUL.Width;
        this.subSrcRectUR.Y = 0;
        this.subSrcRectUR.Width = this.subSrcRectUL.Width;
        this.subSrcRectUR.Height = this.subSrcRectUL.Height;
        this.subSrcRectLL.X = 0;
        this.subSrcRectLL.Y = this.subSrcRectUL.Height;
        this.subSrcRectLL.Width = this.subSrcRectUL.Width;
        this.subSrcRectLL.Height = this.subSrcRectUL.Height;
        this.subSrcRectLR.X = this.subSrcRectUL.Width;
        this.subSrcRectLR.Y = this.subSrcRectUL.Height;
        this.subSrcRectLR.Width = this.subSrcRectUL.Width;
        this.subSrcRectLR.Height = this.subSrcRectUL.Height;

        // Enemies
        Character.SetRatio(ratio);
        // Enemy and effect resources are loaded once here and shared by every level.
        Amoeba.Load(content, tileWidth);
        AmoebaRed.Load(content, tileWidth);
        Bug.Load(tileWidth);
        Follower.Load(content, tileWidth);
        FollowerRed.Load(content, tileWidth);
        Furball.Load(content, tileWidth);
        Demon.Load(content, tileWidth);
        DemonOrange.Load(content, tileWidth);
        DemonRed.Load(content, tileWidth);
        DemonBlack.Load(content, tileWidth);
        Fly.Load(content, tileWidth, ratio);
        Dragon.Load(tileWidth);
        DragonRed.Load(tileWidth);
        Frog.Load(tileWidth);
        FrogRed.Load(tileWidth);
        this.pixelExplosions = new PixelExplosions();
        this.pixelExplosions.Load(ratio, this);
        this.fireballs = new Fireballs();
        this.fireballs.Load(ratio);
        WaveMgr.Load();
        WallMgr.Load();

        enemies = new List<Character>();
        environment = new List<Environ>();
        Geyser.Load();
        Flamer.Load();

        // Derived stuff
        numTilesX = screenWidth / (int) tileWidthMulRatio + 2;
        numTilesY = screenHeight / (int) tileWidthMulRatio + 2;
        rand = Util.GetRandomObj();

        // Load maps
        for (ep = 0; ep < NUM_EPISODES; ep++)
        {
            // Each found map is decoded into the episodes array; a level whose image fails to load
            // is marked not found and keeps no tiles.
            episodes[ep].maps = new Map[NUM_MAPS];
            for (i = 0; i < NUM_MAPS; i++)
            {
                episodes[ep].maps[i] = new Map();

                try
                {
                    levelTexture = Util.LoadTexture("ep" + (ep + 1) + "/" + "level" + (i + 1));
                }
                catch (Exception )
                {
                    episodes[ep].maps[i].isFound = false;
                    continue;
                }
                episodes[ep].maps[i].isFound = true;
                map = episodes[ep].maps[i];

                map.mapNum = i;
                map.episodeNum = ep;

                map.width = levelTexture.Width;
                map.height = levelTexture.Height;

                // GetData fills four bytes per pixel, which the offsets in GetR through GetA rely
                // on.
                pixelData = new byte[map.width * map.height * 4];
                levelTexture.GetData<byte>(pixelData);

                // Level size in screen pixels, e.g. 40 tiles at 96 pixels gives 3840.
                map.levelWidth = (int) (map.width * tileWidthMulRatio);
                map.levelHeight = (int) (map.height * tileWidthMulRatio);
                map.tiles = new MapTile[map.width * map.height];
                // Each pixel becomes one tile, scanned column by column; unmatched opaque colours
                // leave tile and type at NONE, and branch order matters because several colours
                // share channel values.
                for (int x = 0; x < map.width; x++)
                {
                    for (int y = 0; y < map.height; y++)
                    {
                        MapTile mapTile = new MapTile();

                        // Any fully transparent pixel is empty space whatever its colour.
                        if (GetA(x, y) == 0)
                        {
                            mapTile.tile = MapTileTile.NONE;
                        }
                        else if (CheckRGB(x, y, 0, 0, 0))
                        {
                            // Greys 0 to 9 map to the floor variants FLOOR to FLOOR9.
                            mapTile.tile = MapTileTile.FLOOR;
                        }
                        else if (CheckRGB(x, y, 1, 1, 1))
                        {
                            mapTile.tile = MapTileTile.FLOOR1;
                        }
                        else if (CheckRGB(x, y, 2, 2, 2))
                        {
                            mapTile.tile = MapTileTile.FLOOR2;
                        }
                        else if (CheckRGB(x, y, 3, 3, 3))
                        {
                            mapTile.tile = MapTileTile.FLOOR3;
                        }
                        else if (CheckRGB(x, y, 4, 4, 4))
                        {
                            mapTile.tile = MapTileTile.FLOOR4;
                        }
                        else if (CheckRGB(x, y, 5, 5, 5))
                        {
                            mapTile.tile = MapTileTile.FLOOR5;
                        }
                        else if (CheckRGB(x, y, 6, 6, 6))
                        {
                            mapTile.tile = MapTileTile.FLOOR6;
                        }
                        else if (CheckRGB(x, y, 7, 7, 7))
                        {
                            mapTile.tile = MapTileTile.FLOOR7;
                        }
                        else if (CheckRGB(x, y, 8, 8, 8))
                        {
                            mapTile.tile = MapTileTile.FLOOR8;
                        }
                        else if (CheckRGB(x, y, 9, 9, 9))
                        {
                            mapTile.tile = MapTileTile.FLOOR9;
                        }
                        else if (CheckRGB(x, y, 255, 255, 255))
                        {
                            mapTile.tile = MapTileTile.WALL;
                        }
                        else if (CheckRGB(x, y, 254, 254, 254))
                        {
                            mapTile.tile = MapTileTile.WALL2;
                        }
                        else if (CheckRGB(x, y, 250, 250, 250))
                        {
                            // A breakable wall starts at 4000, the top of the WALL_WALL4 band.
                            mapTile.tile = MapTileTile.WALL_WALL4;
                            mapTile.tileHealth = 4000;
                        }
                        else if (CheckRGB(x, y, 255, 255, 0))
                        {
                            // Door pixels set only type; InitLevel later picks the door shape tile
                            // from the neighbours.
                            mapTile.type = MapTileType.DOOR_YELLOW;
                        }
                        else if (CheckRGB(x, y, 255, 255, 128))
                        {
                            mapTile.tile = MapTileTile.KEY_YELLOW;
                            mapTile.type = MapTileType.OBJECT;
                        }
                        else if (CheckRGB(x, y, 255, 0, 0))
                        {
                            mapTile.type = MapTileType.DOOR_RED;
                        }
                        else if (CheckRGB(x, y, 255, 128, 128))
                        {
                            mapTile.tile = MapTileTile.KEY_RED;
                            mapTile.type = MapTileType.OBJECT;
                        }
                        else if (CheckRGB(x, y, 0, 0, 255))
                        {
                            mapTile.type = MapTileType.DOOR_BLUE;
                        }
                        else if (CheckRGB(x, y, 128, 128, 255))
                        {
                            mapTile.tile = MapTileTile.KEY_BLUE;
                            mapTile.type = MapTileType.OBJECT;
                        }
                        else if (CheckRGB(x, y, 0, 255, 0))
                        {
                            mapTile.type = MapTileType.DOOR_GREEN;
                        }
                        else if (CheckRGB(x, y, 128, 255, 128))
                        {
                            mapTile.tile = MapTileTile.KEY_GREEN;
                            mapTile.type = MapTileType.OBJECT;
                        }
                        else if (CheckRGB(x, y, 208, 36, 255))
                        {
                            mapTile.type = MapTileType.DOOR_PURPLE;
                        }
                        else if (CheckRGB(x, y, 227, 127, 255))
                        {
                            mapTile.tile = MapTileTile.KEY_PURPLE;
                            mapTile.type = MapTileType.OBJECT;
                        }
                        else if (CheckRGB(x, y, 254, 0, 254))
                        {
                            mapTile.tile = MapTileTile.FLOOR;
                            // The start marker is floor; InitLevel reads its position from type.
                            mapTile.type = MapTileType.START_POS;
                        }
                        else if (CheckRGB(x, y, 255, 128, 255))
                        {
                            mapTile.tile = MapTileTile.EXIT;
                        }
                        else if (CheckRGB(x, y, 128, 128, 128))
                        {
                            mapTile.tile = MapTileTile.FLOOR;
                            mapTile.enemyType = MapTileType.ENEMY_AMOEBA;
                        }
                        else if (CheckRGB(x, y, 96, 96, 96))
                        {
                            mapTile.tile = MapTileTile.FLOOR;
                            mapTile.enemyType = MapTileType.ENEMY_AMOEBA_RED;
                        }
                        else if (CheckRGB(x, y, 128, 64, 0))
                        {
                            mapTile.tile = MapTileTile.FLOOR;
                            mapTile.enemyType = MapTileType.ENEMY_FOLLOWER;
                        }
                        else if (CheckRGB(x, y, 128, 64, 10))
                        {
                            mapTile.tile = MapTileTile.FLOOR;
                            mapTile.enemyType = MapTileType.ENEMY_FOLLOWER_RED;
                        }
                        else if (CheckRGB(x, y, 128, 64, 32))
                        {
                            mapTile.tile = MapTileTile.FLOOR;
                            mapTile.enemyType = MapTileType.ENEMY_FURBALL;
                        }
                        else if (CheckRGB(x, y, 0, 128, 0)) // slime
                        {
                            // Slime starts as SLIME4 with 50 hit points and floor beneath, which
                            // is revealed when it is cleared.
                            mapTile.tile = MapTileTile.SLIME4;
                            mapTile.tileHealth = 50;
                            mapTile.underTile = MapTileTile.FLOOR;
                        }
                        else if (CheckRGB(x, y, 128, 0, 0)) // lava
                        {
                            // Lava glow starts with current and target equal, so the first Draw
                            // picks a new random target.
                            mapTile.tile = MapTileTile.LAVA;
                            mapTile.tileHealth = rand.Next(100, 255);
                            mapTile.tileCounter = mapTile.tileHealth;
                        }
                        else if (GetR(x, y) == 80) // geyser
                        {
                            // Any remaining pixel with red 80 is a geyser on lava; green and blue
                            // carry its two setup values, which InitLevel hands to Geyser.Init.
                            mapTile.tile = MapTileTile.LAVA;
                            mapTile.enemyType = MapTileType.GEYSER;
                            mapTile.tileHealth = GetG(x, y);
                            mapTile.tileCounter = GetB(x, y);
                        }
                        else if (GetR(x, y) == 81) // flamer
                        {
                            // Red 81 marks a flamer set in a wall, with green and blue as its
                            // setup values for Flamer.Init.
                            mapTile.tile = MapTileTile.WALL;
                            mapTile.enemyType = MapTileType.FLAMER;
                            mapTile.tileHealth = GetG(x, y);
                            mapTile.tileCounter = GetB(x, y);
                        }
                        else if (CheckRGB(x, y, 128, 64, 64)) // health
                        {
                            mapTile.tile = MapTileTile.AID;
                            mapTile.type = MapTileType.OBJECT;
                            mapTile.underTile = MapTileTile.FLOOR;
                        }
                        else if (CheckRGB(x, y, 128, 0, 64)) // max health
                        {
                            mapTile.tile = MapTileTile.AID100;
                            mapTile.type = MapTileType.OBJECT;
                            mapTile.underTile = MapTileTile.FLOOR;
                        }
                        else if (CheckRGB(x, y, 44, 128, 64)) // amo p
                        {
                            mapTile.tile = MapTileTile.AMMO_PISTOL;
                            mapTile.type = MapTileType.OBJECT;
                            mapTile.underTile = MapTileTile.FLOOR;
                        }
                        else if (CheckRGB(x, y, 54, 128, 64)) // amo s
                        {
                            mapTile.tile = MapTileTile.AMMO_SHOTGUN;
                            mapTile.type = MapTileType.OBJECT;
                            mapTile.underTile = MapTileTile.FLOOR;
                        }
                        else if (CheckRGB(x, y, 64, 128, 64)) // amo r
                        {
                            mapTile.tile = MapTileTile.AMMO_RIFLE;
                            mapTile.type = MapTileType.OBJECT;
                            mapTile.underTile = MapTileTile.FLOOR;
                        }
                        else if (CheckRGB(x, y, 74, 128, 64)) // amo e
                        {
                            mapTile.tile = MapTileTile.AMMO_EXPLOSIVES;
                            mapTile.type = MapTileType.OBJECT;
                            mapTile.underTile = MapTileTile.FLOOR;
                        }
                        else if (CheckRGB(x, y, 0, 128, 64)) // amo c
                        {
                            mapTile.tile = MapTileTile.AMMO_CRATE;
                            mapTile.type = MapTileType.OBJECT;
                            mapTile.underTile = MapTileTile.FLOOR;
                        }
                        else if (CheckRGB(x, y, 64, 64, 64)) // demon
                        {
                            mapTile.tile = MapTileTile.FLOOR;
                            mapTile.enemyType = MapTileType.ENEMY_DEMON;
                        }
                        else if (CheckRGB(x, y, 32, 32, 32)) // demon
                        {
                            mapTile.tile = MapTileTile.FLOOR;
                            mapTile.enemyType = MapTileType.ENEMY_DEMON_ORANGE;
                        }
                        else if (CheckRGB(x, y, 16, 16, 16)) // demon
                        {
                            mapTile.tile = MapTileTile.FLOOR;
                            mapTile.enemyType = MapTileType.ENEMY_DEMON_RED;
                        }
                        else if (CheckRGB(x, y, 14, 14, 14)) // demon
                        {
                            mapTile.tile = MapTileTile.FLOOR;
                            mapTile.enemyType = MapTileType.ENEMY_DEMON_BLACK;
                        }
                        else if (CheckRGB(x, y, 192, 192, 192)) // bug
                        {
                            mapTile.tile = MapTileTile.FLOOR;
                            mapTile.enemyType = MapTileType.ENEMY_BUG;
                        }
                        else if (CheckRGB(x, y, 90, 90, 90)) // frog
                        {
                            mapTile.tile = MapTileTile.FLOOR;
                            mapTile.enemyType = MapTileType.ENEMY_FROG;
                        }
                        else if (CheckRGB(x, y, 92, 92, 92)) // frog red
                        {
                            mapTile.tile = MapTileTile.FLOOR;
                            mapTile.enemyType = MapTileType.ENEMY_FROG_RED;
                        }
                        else if (CheckRGB(x, y, 192, 255, 0)) //trigger1a
                        {
                            mapTile.tile = MapTileTile.FLOOR;
                            mapTile.type = MapTileType.TRIGGER1A;
                        }
                        else if (CheckRGB(x, y, 190, 255, 0)) //trigger1b
                        {
                            mapTile.tile = MapTileTile.FLOOR;
                            mapTile.type = MapTileType.TRIGGER1B;
                        }
                        else if (CheckRGB(x, y, 160, 255, 0)) //target1_toggle_wall
                        {
                            mapTile.tile = MapTileTile.WALL;
                            mapTile.type = MapTileType.TARGET1_TOGGLE_WALL;
                        }
                        else if (CheckRGB(x, y, 128, 255, 0)) //target1_toggle_floor
                        {
                            mapTile.tile = MapTileTile.FLOOR;
                            mapTile.type = MapTileType.TARGET1_TOGGLE_FLOOR;
                        }
                        else if (CheckRGB(x, y, 96, 255, 0)) //target1_once_wall
                        {
                            mapTile.tile = MapTileTile.WALL;
                            mapTile.type = MapTileType.TARGET1_ONCE_WALL;
                        }
                        else if (CheckRGB(x, y, 64, 255, 0)) //target1_once_floor
                        {
                            mapTile.tile = MapTileTile.FLOOR;
                            mapTile.type = MapTileType.TARGET1_ONCE_FLOOR;
                        }
                        else if (CheckRGB(x, y, 192, 255, 124)) //trigger2a
                        {
                            mapTile.tile = MapTileTile.FLOOR;
                            mapTile.type = MapTileType.TRIGGER2A;
                        }
                        else if (CheckRGB(x, y, 190, 255, 124)) //trigger2b
                        {
                            mapTile.tile = MapTileTile.FLOOR;
                            mapTile.type = MapTileType.TRIGGER2B;
                        }
                        else if (CheckRGB(x, y, 160, 255, 124)) //target2_toggle_wall
                        {
                            mapTile.tile = MapTileTile.WALL;
                            mapTile.type = MapTileType.TARGET2_TOGGLE_WALL;
                        }
                        else if (CheckRGB(x, y, 128, 255, 124)) //target2_toggle_floor
                        {
                            mapTile.tile = MapTileTile.FLOOR;
                            mapTile.type = MapTileType.TARGET2_TOGGLE_FLOOR;
                        }
                        else if (CheckRGB(x, y, 96, 255, 124)) //target2_once_wall
                        {
                            mapTile.tile = MapTileTile.WALL;
                            mapTile.type = MapTileType.TARGET2_ONCE_WALL;
                        }
                        else if (CheckRGB(x, y, 64, 255, 124)) //target2_once_floor
                        {
                            mapTile.tile = MapTileTile.FLOOR;
                            mapTile.type = MapTileType.TARGET2_ONCE_FLOOR;
                        }
                        else if (CheckRGB(x, y, 0, 255, 255)) // teleport 1A - floor underneath
                        {
                            mapTile.tile = MapTileTile.TELEPORT;
                            mapTile.type = MapTileType.TELEPORT1A;
                        }
                        else if (CheckRGB(x, y, 0, 254, 254)) // teleport 1B - floor underneath
                        {
                            mapTile.tile = MapTileTile.TELEPORT;
                            mapTile.type = MapTileType.TELEPORT1B;
                        }
                        else if (CheckRGB(x, y, 0, 253, 253)) // teleport 2A - floor underneath
                        {
                            mapTile.tile = MapTileTile.TELEPORT;
                            mapTile.type = MapTileType.TELEPORT2A;
                        }
                        else if (CheckRGB(x, y, 0, 252, 252)) // teleport 2B - floor underneath
                        {
                            mapTile.tile = MapTileTile.TELEPORT;
                            mapTile.type = MapTileType.TELEPORT2B;
                        }
                        else if (CheckRGB(x, y, 0, 251, 251)) // teleport 3A - floor underneath
                        {
                            mapTile.tile = MapTileTile.TELEPORT;
                            mapTile.type = MapTileType.TELEPORT3A;
                        }
                        else if (CheckRGB(x, y, 0, 250, 250)) // teleport 3B - floor underneath
                        {
                            mapTile.tile = MapTileTile.TELEPORT;
                            mapTile.type = MapTileType.TELEPORT3B;
                        }
                        else if (CheckRGB(x, y, 0, 249, 249)) // teleport 4A - floor underneath
                        {
                            mapTile.tile = MapTileTile.TELEPORT;
                            mapTile.type = MapTileType.TELEPORT4A;
                        }
                        else if (CheckRGB(x, y, 0, 248, 248)) // teleport 4B - floor underneath
                        {
                            mapTile.tile = MapTileTile.TELEPORT;
                            mapTile.type = MapTileType.TELEPORT4B;
                        }
                        else if (CheckRGB(x, y, 255, 128, 32)) // dirt
                        {
                            // Dirt takes 4 hits from damage-1 shots or explosion pixels before
                            // turning into floor.
                            mapTile.tile = MapTileTile.DIRT;
                            mapTile.tileHealth = 4;
                        }
                        else if (CheckRGB(x, y, 64, 64, 0)) // stone
                        {
                            // A stone has 20 points per push and floor beneath.
                            mapTile.tile = MapTileTile.STONE;
                            mapTile.underTile = MapTileTile.FLOOR;
                            mapTile.tileHealth = 20;
                        }
                        else if (CheckRGB(x, y, 64, 64, 2)) // barrel
                        {
                            mapTile.tile = MapTileTile.BARREL;
                            mapTile.underTile = MapTileTile.FLOOR;
                            mapTile.tileHealth = 50;
                        }
                        else if (CheckRGB(x, y, 255, 64, 0)) // (crystal)
                        {
                            // The crystal colour is picked at load, so it stays the same each time
                            // the level starts until Load runs again.
                            mapTile.tile = MapTileTile.FLOOR;
                            mapTile.hasCrystal = true;
                            mapTile.crystalType = rand.Next(0, 4);
                        }
                        else if (Check_GB(x, y, 255, 128) && GetR(x, y) < 128) // fly
                        {
                            // Green 255 and blue 128 with red below 128 marks a fly group on a
                            // wall tile; red is kept as its count, e.g. red 3 gives tileCounter 3.
                            mapTile.tile = MapTileTile.WALL;
                            mapTile.enemyType = MapTileType.ENEMY_FLY;
                            mapTile.tileCounter = GetR(x, y);
                        }
                        else if (CheckRGB(x, y, 96, 0, 0)) // dragon
                        {
                            mapTile.tile = MapTileTile.WALL;
                            mapTile.enemyType = MapTileType.ENEMY_DRAGON;
                        }
                        else if (CheckRGB(x, y, 96, 2, 0)) // dragon
                        {
                            mapTile.tile = MapTileTile.WALL;
                            mapTile.enemyType = MapTileType.ENEMY_DRAGON_RED;
                        }
                        else if (CheckRGB(x, y, 255, 220, 0)) // spawner
                        {
                            mapTile.tile = MapTileTile.SPAWNER;
                        }

                        // Every cell is written, NONE ones included, so the tiles array has no
                        // null entries.
                        SetTile(x, y, mapTile);
                    }
                }
            }
        }

        // Progress is loaded only after all maps exist, since UpdateAllUnlocked reads isFound on
        // every map.
        UpdateProgress();
        UpdateCredits();

        colorTrigger = Color.FromNonPremultiplied(192, 255, 0, 32);
    }


    /// <summary>
    /// True only in the wall episode once the game over has started and its 160-call countdown in
    /// Update has run out.
    /// </summary>
    internal bool IsWallGameOver()
    {
        return this.isWall && isWallGameOver && wallGameOverCounter <= 0;
    }


    /// <summary>
    /// Clears every flag first so maps without saved records read as not done, then lets DB supply
    /// saved progress and recomputes unlocks.
    /// </summary>
    internal void UpdateProgress()
    {
        for (int ep = 0; ep < NUM_EPISODES; ep++)
        {
            for (int i = 0; i < NUM_MAPS; i++)
            {
                episodes[ep].maps[i].isCompleted = false;
                episodes[ep].maps[i].isAllEnemies = false;
                episodes[ep].maps[i].isAllCrystals = false;
            }
        }

        DB.LoadProgress(this);
        UpdateAllUnlocked();
    }


    /// <summary>
    /// An episode unlocks when the previous unlocked episode has four or more completed maps; the
    /// first episode and the waves and wall episodes always qualify. Inside an unlocked episode a
    /// found map unlocks if it is completed or if fewer than four earlier unlocked maps are
    /// uncompleted. E.g. ten found maps with 0 and 1 completed: maps 0 to 5 unlock, 6 to 9 stay
    /// locked, and the next episode stays locked because only two are completed.
    /// </summary>
    internal void UpdateAllUnlocked()
    {
        // Starts true so the first episode is always considered.
        bool isMapFirstUnlockedInEpisode = true;
        for (int ep = 0; ep < NUM_EPISODES; ep++)
        {
            // The flag carried from the previous episode decides this one; for the waves and wall
            // episodes it is ignored.
            if (isMapFirstUnlockedInEpisode || ep == WaveMgr.WAVES_EPISODE - 1 || ep == WallMgr.WALL_EPISODE - 1)
            {
                episodes[ep].isUnlocked = true;
                int countUncompleted = 0;
                int countCompletedTotal = 0;
                // Reset so the next episode unlocks only if this episode reaches four completed
                // maps.
                isMapFirstUnlockedInEpisode = false;
                for (int map = 0; map < NUM_MAPS; map++)
                {
                    if (episodes[ep].maps[map].isFound 
                        && (
                        episodes[ep].maps[map].isCompleted 
                        || countUncompleted < 4
                        || ep == WaveMgr.WAVES_EPISODE - 1
                        || ep == WallMgr.WALL_EPISODE - 1
                            )
                        )
                    {
                        episodes[ep].maps[map].isUnlocked = true;
                        if (!episodes[ep].maps[map].isCompleted)
                        {
                            countUncompleted++;
                        }
                        else
                        {
                            countCompletedTotal++;
                            if (countCompletedTotal >= 4)
                            {
                                isMapFirstUnlockedInEpisode = true;
                            }
                        }
                    }
                    else
                    {
                        episodes[ep].maps[map].isUnlocked = false;
                    }
                }
            }
            else
            {
                // A locked episode leaves its maps' isUnlocked values untouched; IsLevelUnlocked
                // also checks this episode flag.
                episodes[ep].isUnlocked = false;
            }
        }

        episodes[WaveMgr.WAVES_EPISODE - 1].isUnlocked = true;
        episodes[WallMgr.WALL_EPISODE - 1].isUnlocked = true;
    }


    internal void UpdateCredits()
    {
        Credits = DB.GetCredits();
    }

    /// <summary>
    /// Returns flags of the loaded map, not the working copy, so results of the current run appear
    /// only after CheckExitProgress writes them back.
    /// </summary>
    internal (bool, bool, bool) GetLevelProgress(int episode, int mapNum)
    {
        Map map = episodes[episode].maps[mapNum];
        return (map.isCompleted, map.isAllEnemies, map.isAllCrystals);
    }

    internal bool IsLevelFound(int epNum, int mapNum)
    {
        return episodes[epNum].maps[mapNum].isFound;
    }

    /// <summary>
    /// Both the episode flag and the map flag must be set.
    /// </summary>
    internal bool IsLevelUnlocked(int epNum, int mapNum)
    {
        return episodes[epNum].isUnlocked && episodes[epNum].maps[mapNum].isUnlocked;
    }


    /// <summary>
    /// Relies on DOOR_RED..DOOR_PURPLE being contiguous; GetTile returns null off the map, so
    /// callers pass in-range coordinates.
    /// </summary>
    bool IsDoor(int x, int y)
    {
        MapTile mapTile = GetTile(x, y);
        return mapTile.type >= MapTileType.DOOR_RED && mapTile.type <= MapTileType.DOOR_PURPLE;
    }


    bool IsSameDoor(int x, int y, MapTileType tileType)
    {
        MapTile mapTile = GetTile(x, y);
        return mapTile.type == tileType;
    }


    /// <summary>
    /// Used to orient doors: a wall or lava on a side closes that end of a door run.
    /// </summary>
    bool IsWallOrLava(int x, int y)
    {
        MapTile mapTile = GetTile(x, y);
        return mapTile.tile == MapTileTile.WALL || mapTile.tile == MapTileTile.LAVA;
    }


    /// <summary>
    /// Tells whether a stone may be pushed into this cell: floor or lava without a crystal; off the
    /// map it refuses.
    /// </summary>
    bool IsFloorOrLava(int x, int y)
    {
        MapTile mapTile = GetTile(x, y);
        if (mapTile != null && (mapTile.tile > MapTileTile.FLOOR_FIRST && mapTile.tile < MapTileTile.FLOOR_LAST
            || mapTile.tile == MapTileTile.LAVA) && !mapTile.hasCrystal)
        {
            return true;
        }
        return false;
    }


    /// <summary>
    /// Off the map counts as solid, so shots near the border also take the fine-stepped path in
    /// IsAllowedShotXY.
    /// </summary>
    bool IsWallOrDirt(int x, int y)
    {
        MapTile mapTile = GetTile(x, y);
        if (mapTile == null) 
        {
            return true;
        }
        return mapTile.tile == MapTileTile.WALL || mapTile.tile == MapTileTile.DIRT;
    }


    /// <summary>
    /// Tells whether a wall's neighbour shows an open edge. In theme 1, door shapes and EXIT are
    /// not edges while WALL2 is; in other themes doors are edges and EXIT and WALL2 are not.
    /// FixEdgeForTile bounds-checks before calling, since off-map cells have no tile.
    /// </summary>
    bool IsWallAdjEdge(int x, int y)
    {
        MapTileTile tile = GetTile(x, y).tile;
        if (this.currentEpisode == 1)
        {
            return tile != MapTileTile.WALL && tile != MapTileTile.NONE && (tile <= MapTileTile.FIRST_DOOR || tile >= MapTileTile.LAST_DOOR);
        }
        return tile != MapTileTile.WALL && tile != MapTileTile.NONE && tile != MapTileTile.EXIT && tile!= MapTileTile.WALL2;
    }


    /// <summary>
    /// Copies FLOOR or FLOOR3..FLOOR9 into floorTile (FLOOR1 and FLOOR2 are skipped), so the last
    /// matching neighbour checked decides the floor under the wall; returns true unless the
    /// neighbour is lava, and false off the map.
    /// </summary>
    bool CheckIsLavaGetFloor(int i, int j, MapTile floorTile)
    {
        MapTile mapTile = GetTile(i, j);
        if (mapTile == null)
        {
            return false;
        }
        if (mapTile.tile == MapTileTile.FLOOR ||
            mapTile.tile >= MapTileTile.FLOOR3 && mapTile.tile < MapTileTile.FLOOR_LAST)
        {
            floorTile.tile = mapTile.tile;
        }
        return mapTile.tile != MapTileTile.LAVA;
    }


    /// <summary>
    /// Scratch tile reused by FixEdgeForTile to collect a neighbour's floor kind without
    /// allocating.
    /// </summary>
    MapTile floorEdgeTile = new MapTile();
    /// <summary>
    /// For a WALL tile, picks the floor drawn beneath it and a texture for each quarter from which
    /// of its eight neighbours are edges. Neighbours are packed as bits: 1 up-left, 2 up, 4
    /// up-right, 8 left, 16 right, 32 down-left, 64 down, 128 down-right. Each quarter reads its
    /// two side neighbours and the diagonal between them; e.g. edges above, above-left and
    /// above-right give 7, so both upper quarters get WALL_EDGE_UL and both lower quarters
    /// WALL_NORMAL. Other tiles are left alone.
    /// </summary>
    void FixEdgeForTile(int i, int j)
    {
        MapTile mapTile = GetTile(i, j);

        // Check if we are on a wall
        if (mapTile.tile == MapTileTile.WALL)
        {
            // These decide underTile, the floor Draw paints under an edged wall: NONE and LAVA
            // fall outside the floor range and paint nothing, a floor kind is drawn from tiles.
            bool isAllLava = true;
            bool isAllLavaNotFloor = true;
            // Default when no neighbour supplies a recognised floor.
            floorEdgeTile.tile = MapTileTile.FLOOR;

            int whereAreEdges = 0;

            if (j > 0 && IsWallAdjEdge(i, j - 1))
            {
                isAllLava = false;
                if (CheckIsLavaGetFloor(i, j - 1, floorEdgeTile))
                {
                    isAllLavaNotFloor = false;
                }
                whereAreEdges += 2; // above
            }

            if (i > 0 && IsWallAdjEdge(i - 1, j))
            {
                isAllLava = false;
                if (CheckIsLavaGetFloor(i - 1, j, floorEdgeTile))
                {
                    isAllLavaNotFloor = false;
                }
                whereAreEdges += 8; // left
            }

            if (i < this.map.width - 1 && IsWallAdjEdge(i + 1, j))
            {
                if (CheckIsLavaGetFloor(i + 1, j, floorEdgeTile))
                {
                    isAllLava = false;
                    isAllLavaNotFloor = false;
                }
                whereAreEdges += 16; // right
            }

            if (j < this.map.height - 1 && IsWallAdjEdge(i, j + 1))
            {
                if (CheckIsLavaGetFloor(i, j + 1, floorEdgeTile))
                {
                    isAllLava = false;
                    isAllLavaNotFloor = false;
                }
                whereAreEdges += 64; // bottom
            }

            // All adjacent are lava
            if (isAllLava)
            {
                mapTile.underTile = MapTileTile.NONE;
            }
            // No floor, but lava
            else if (isAllLavaNotFloor)
            {
                mapTile.underTile = MapTileTile.LAVA;
            }
            else 
            {
                mapTile.underTile = floorEdgeTile.tile; // get floor tile type
            }

            // check corners, that they are not on edge

            if (i > 0 && j > 0 && IsWallAdjEdge(i - 1, j - 1))
            {
                whereAreEdges += 1; // up left
            }

            if (i < this.map.width - 1 && j > 0 && IsWallAdjEdge(i + 1, j - 1))
            {
                whereAreEdges += 4; // up right
            }

            if (i > 0 && j < this.map.height - 1 && IsWallAdjEdge(i - 1, j + 1))
            {
                whereAreEdges += 32; // bottom left
            }

            if (i < this.map.width - 1 && j < this.map.height - 1 && IsWallAdjEdge(i + 1, j + 1))
            {
                whereAreEdges += 128; // bottom right
            }


            // At least one adjacent edge is found
            if (whereAreEdges > 0)
            {
                // Reached only when some neighbour is an edge; otherwise subTiles stays null from
                // the fresh copy or RecalculateEdges, and the plain wall texture is drawn.
                mapTile.subTiles = new SubTiles();
                // Upper left
                SubTileTex subTex = SubTileTex.FLOOR_INNER;
                // Upper-left uses up-left, up and left (mask 11): none open is WALL_NORMAL, all
                // three WALL_OUTER, only up WALL_INNER_UL, only left WALL_INNER_LR; up and left
                // without the diagonal (10) matches no case and keeps FLOOR_INNER.
                int testCase = whereAreEdges & (1 | 2 | 8);
                if (testCase == 0)
                {
                    subTex = SubTileTex.WALL_NORMAL;
                }
                else if (testCase == (1 | 2 | 8))
                {
                    subTex = SubTileTex.WALL_OUTER;
                }
                else if(testCase == (1 | 2))
                {
                    subTex = SubTileTex.WALL_EDGE_UL;
                }
                else if (testCase == (8 | 1))
                {
                    subTex = SubTileTex.WALL_EDGE_LR;
                }
                else if (testCase == 2)
                {
                    subTex = SubTileTex.WALL_INNER_UL;
                }
                else if (testCase == 8)
                {
                    subTex = SubTileTex.WALL_INNER_LR;
                }
                else if (testCase == 1)
                {
                    // Only the diagonal is open: the wall shows an inner corner, and the diagonal
                    // tile gets a FLOOR_INNER quarter in the corner touching this wall, drawn over
                    // it in the late pass.
                    subTex = SubTileTex.WALL_IN_INNER;
                    if (i > 0 && j > 0)
                    {
                        MapTile mapTileAdj = GetTile(i - 1, j - 1);
                        if (mapTileAdj.subTilesFloor == null)
                        {
                            mapTileAdj.subTilesFloor = new SubTiles();
                        }
                        mapTileAdj.subTilesFloor.lowerRight = new SubTile();
                        mapTileAdj.subTilesFloor.lowerRight.subTex = SubTileTex.FLOOR_INNER;
                    }
                }
                mapTile.subTiles.upperLeft = new SubTile();
                mapTile.subTiles.upperLeft.subTex = subTex;
                // Upper right
                testCase = whereAreEdges & (2 | 4 | 16);
                // Upper-right uses up (2), up-right (4) and right (16), with the same case pattern
                // as the upper-left quarter.
                if (testCase == 0)
                {
                    subTex = SubTileTex.WALL_NORMAL;
                }
                else if (testCase == (2 | 4 | 16))
                {
                    subTex = SubTileTex.WALL_OUTER;
                }
                else if (testCase == (2 | 4))
                {
                    subTex = SubTileTex.WALL_EDGE_UL;
                }
                else if (testCase == (16 | 4))
                {
                    subTex = SubTileTex.WALL_EDGE_LR;
                }
                else if (testCase == 2)
                {
                    subTex = SubTileTex.WALL_INNER_UL;
                }
                else if (testCase == 16)
                {
                    subTex = SubTileTex.WALL_INNER_LR;
                }
                else if (testCase == 4)
                {
                    subTex = SubTileTex.WALL_IN_INNER;
                    if (i < this.map.width - 1 && j > 0)
                    {
                        MapTile mapTileAdj = GetTile(i + 1, j - 1);
                        if (mapTileAdj.subTilesFloor == null)
                        {
                            mapTileAdj.subTilesFloor = new SubTiles();
                        }
                        mapTileAdj.subTilesFloor.lowerLeft = new SubTile();
                        mapTileAdj.subTilesFloor.lowerLeft.subTex = SubTileTex.FLOOR_INNER;
                    }
                }
                mapTile.subTiles.upperRight = new SubTile();
                mapTile.subTiles.upperRight.subTex = subTex;
                // Lower left
                testCase = whereAreEdges & (8 | 32 | 64);
                // Lower-left uses left (8), down-left (32) and down (64).
                if (testCase == 0)
                {
                    subTex = SubTileTex.WALL_NORMAL;
                }
                else if (testCase == (8 | 32 | 64))
                {
                    subTex = SubTileTex.WALL_OUTER;
                }
                else if (testCase == (64 | 32))
                {
                    subTex = SubTileTex.WALL_EDGE_UL;
                }
                else if (testCase == (32 | 8))
                {
                    subTex = SubTileTex.WALL_EDGE_LR;
                }
                else if (testCase == 64)
                {
                    subTex = SubTileTex.WALL_INNER_UL;
                }
                else if (testCase == 8)
                {
                    subTex = SubTileTex.WALL_INNER_LR;
                }
                else if (testCase == 32)
                {
                    subTex = SubTileTex.WALL_IN_INNER;
                    if (i > 0 && j < this.map.height - 1)
                    {
                        MapTile mapTileAdj = GetTile(i - 1, j + 1);
                        if (mapTileAdj.subTilesFloor == null)
                        {
                            mapTileAdj.subTilesFloor = new SubTiles();
                        }
                        mapTileAdj.subTilesFloor.upperRight = new SubTile();
                        mapTileAdj.subTilesFloor.upperRight.subTex = SubTileTex.FLOOR_INNER;
                    }
                }
                mapTile.subTiles.lowerLeft = new SubTile();
                mapTile.subTiles.lowerLeft.subTex = subTex;
                // Lower right
                testCase = whereAreEdges & (16 | 128 | 208);
                // The mask 16 | 128 | 208 equals 208, that is right, down and down-right; 192 is
                // down with down-right and 144 is right with down-right.
                if (testCase == 0)
                {
                    subTex = SubTileTex.WALL_NORMAL;
                }
                else if (testCase == (16 | 128 | 208))
                {
                    subTex = SubTileTex.WALL_OUTER;
                }
                else if (testCase == (192))
                {
                    subTex = SubTileTex.WALL_EDGE_UL;
                }
                else if (testCase == (144))
                {
                    subTex = SubTileTex.WALL_EDGE_LR;
                }
                else if (testCase == 64)
                {
                    subTex = SubTileTex.WALL_INNER_UL;
                }
                else if (testCase == 16)
                {
                    subTex = SubTileTex.WALL_INNER_LR;
                }
                else if (testCase == 128)
                {
                    subTex = SubTileTex.WALL_IN_INNER;
                    if (i < this.map.width - 1 && j < this.map.height - 1)
                    {
                        MapTile mapTileAdj = GetTile(i + 1, j + 1);
                        if (mapTileAdj.subTilesFloor == null)
                        {
                            mapTileAdj.subTilesFloor = new SubTiles();
                        }
                        mapTileAdj.subTilesFloor.upperLeft = new SubTile();
                        mapTileAdj.subTilesFloor.upperLeft.subTex = SubTileTex.FLOOR_INNER;
                    }
                }
                mapTile.subTiles.lowerRight = new SubTile();
                mapTile.subTiles.lowerRight.subTex = subTex;
            }
        }
    }


    /// <summary>
    /// Looks at one neighbour for a floor kind: its underTile if that is a floor, else its tile if
    /// that is a floor, else the current tile's underTile unchanged; off the map it also returns
    /// the current value.
    /// </summary>
    internal MapTileTile GetAdjUnderTile(int i, int j, MapTile curTile)
    {
        if (i < 0 || j < 0 || i > this.map.width - 1 || j > this.map.height - 1)
        {
            return curTile.underTile;
        }

        MapTileTile adjTile1 = MapTileTile.NONE;
        MapTileTile adjTile2 = MapTileTile.NONE;
        MapTileTile tileType1 = GetTile(i, j).tile;
        MapTileTile tileType2 = GetTile(i, j).underTile;

        if (tileType1 > MapTileTile.FLOOR_FIRST && tileType1 < MapTileTile.FLOOR_LAST)
        {
            adjTile1 = tileType1;
        }
        if (tileType2 > MapTileTile.FLOOR_FIRST && tileType2 < MapTileTile.FLOOR_LAST)
        {
            adjTile2 = tileType2;
        }

        if (adjTile2 != MapTileTile.NONE)
        {
            return adjTile2;
        }
        if (adjTile1 != MapTileTile.NONE)
        {
            return adjTile1;
        }
        return curTile.underTile;
    }


    /// <summary>
    /// Builds the working copy of a map, binds the theme textures, seeds the character list with
    /// the player, spawns enemies and environment pieces, shapes doors, computes wall edges and
    /// resets keys. Returns the player's start in pixels at the centre of the start tile, e.g. tile
    /// (3, 5) with 96-pixel tiles gives (336, 528).
    /// </summary>
    internal (float, float) InitLevel(int epNum, int mapNum, Character player, GraphicsDevice gd)
    {
        Map mapOrig = episodes[epNum].maps[mapNum];

        // A new Map per start means changes made while playing never reach the loaded map, so each
        // start of a level begins clean.
        map = new Map();

        if (epNum == WaveMgr.WAVES_EPISODE -1)
        {
            this.isWaves = true;
            // A new manager per start resets wave state.
            this.waveMgr = new WaveMgr();
        }
        else
        {
            this.isWaves = false;
        }

        // Game-over state is cleared for every level, not only for wall levels.
        isWallGameOver = false;
        this.wallGameOverCounter = 0;
        if (epNum == WallMgr.WALL_EPISODE - 1)
        {
            this.isWall = true;
            this.wallMgr = new WallMgr();
        }
        else
        {
            this.isWall = false;
        }

        this.mapHasSlime = false;

        // create new map based on orig
        map.episodeNum = mapOrig.episodeNum;
        map.mapNum = mapOrig.mapNum;
        map.width = mapOrig.width;
        map.height = mapOrig.height;
        map.levelWidth = mapOrig.levelWidth;
        map.levelHeight = mapOrig.levelHeight;
        // Only tile data is copied; subTiles and subTilesFloor are rebuilt later by
        // FixEdgeForTile.
        map.tiles = new MapTile[mapOrig.tiles.Length];
        for (int i = 0; i < mapOrig.tiles.Length; i++)
        {
            map.tiles[i] = new MapTile();
            map.tiles[i].tile = mapOrig.tiles[i].tile;
            map.tiles[i].type = mapOrig.tiles[i].type;
            map.tiles[i].enemyType = mapOrig.tiles[i].enemyType;
            map.tiles[i].tileHealth = mapOrig.tiles[i].tileHealth;
            map.tiles[i].tileCounter = mapOrig.tiles[i].tileCounter;
            map.tiles[i].tileCounter2 = mapOrig.tiles[i].tileCounter2;
            map.tiles[i].hasCrystal = mapOrig.tiles[i].hasCrystal;
            map.tiles[i].crystalType = mapOrig.tiles[i].crystalType;
            map.tiles[i].underTile = mapOrig.tiles[i].underTile;
        }

        // Waves has own tile set
        if (epNum == WaveMgr.WAVES_EPISODE - 1)
        {
            // From here epNum is the theme episode, which is also what Geyser.Init and Flamer.Init
            // receive below.
            epNum = waveMgr.GetMapTheme(mapNum);
        }
        else if (epNum == WallMgr.WALL_EPISODE - 1)
        {
            epNum = wallMgr.GetMapTheme(mapNum);
        }

        currentEpisode = epNum;

        // Use episode

        tiles[(int) MapTileTile.FLOOR] = episodes[epNum].textures[0];
        // Indices follow the texNames order in Load.
        tiles[(int) MapTileTile.FLOOR1] = episodes[epNum].textures[15];
        tiles[(int) MapTileTile.FLOOR2] = episodes[epNum].textures[16];
        tiles[(int) MapTileTile.FLOOR3] = episodes[epNum].textures[17];
        tiles[(int) MapTileTile.FLOOR4] = episodes[epNum].textures[18];
        tiles[(int) MapTileTile.FLOOR5] = episodes[epNum].textures[19];
        tiles[(int) MapTileTile.FLOOR6] = episodes[epNum].textures[20];
        tiles[(int) MapTileTile.FLOOR7] = episodes[epNum].textures[21];
        tiles[(int) MapTileTile.FLOOR8] = episodes[epNum].textures[22];
        tiles[(int) MapTileTile.FLOOR9] = episodes[epNum].textures[23];
        tiles[(int) MapTileTile.WALL_WALL1] = episodes[epNum].textures[24];
        tiles[(int) MapTileTile.WALL_WALL2] = episodes[epNum].textures[25];
        tiles[(int) MapTileTile.WALL_WALL3] = episodes[epNum].textures[26];
        tiles[(int) MapTileTile.WALL_WALL4] = episodes[epNum].textures[27];
        tiles[(int) MapTileTile.WALL2] = episodes[epNum].textures[28];
        tiles[(int) MapTileTile.WALL] = episodes[epNum].textures[1];
        tiles[(int) MapTileTile.LAVA] = episodes[epNum].textures[3];
        tiles[(int) MapTileTile.DIRT] = episodes[epNum].textures[4];
        tiles[(int) MapTileTile.STONE] = episodes[epNum].textures[5];
        tiles[(int) MapTileTile.BARREL] = episodes[epNum].textures[6];
        tiles[(int) MapTileTile.EXIT] = episodes[epNum].textures[7];
        // doors!
        tiles[(int) MapTileTile.DOOR_HORIZ] = GetSprite(gd, episodes[epNum].textures[2], 0, 0);
        // Door textures are rendered per start from frames of the door strip: frame 0 single, 1
        // and 2 the two ends, 3 the middle; vertical shapes use the same frames rotated 90
        // degrees.
        tiles[(int) MapTileTile.DOOR_LEFT] = GetSprite(gd, episodes[epNum].textures[2], 1, 0);
        tiles[(int) MapTileTile.DOOR_HORIZ_MID] = GetSprite(gd, episodes[epNum].textures[2], 3, 0);
        tiles[(int) MapTileTile.DOOR_RIGHT] = GetSprite(gd, episodes[epNum].textures[2], 2, 0);
        tiles[(int) MapTileTile.DOOR_VERT] = GetSprite(gd, episodes[epNum].textures[2], 0, 90);
        tiles[(int) MapTileTile.DOOR_TOP] = GetSprite(gd, episodes[epNum].textures[2], 1, 90);
        tiles[(int) MapTileTile.DOOR_VERT_MID] = GetSprite(gd, episodes[epNum].textures[2], 3, 90);
        tiles[(int) MapTileTile.DOOR_BOTTOM] = GetSprite(gd, episodes[epNum].textures[2], 2, 90);

        // subtiles
        subTiles[(int) SubTileTex.WALL_NORMAL] = episodes[epNum].textures[1];
        subTiles[(int) SubTileTex.FLOOR_INNER] = episodes[epNum].textures[8];
        subTiles[(int) SubTileTex.WALL_OUTER] = episodes[epNum].textures[9];
        subTiles[(int) SubTileTex.WALL_EDGE_UL] = episodes[epNum].textures[10];
        subTiles[(int) SubTileTex.WALL_EDGE_LR] = episodes[epNum].textures[11];
        subTiles[(int) SubTileTex.WALL_INNER_UL] = episodes[epNum].textures[12];
        subTiles[(int) SubTileTex.WALL_INNER_LR] = episodes[epNum].textures[13];
        subTiles[(int) SubTileTex.WALL_IN_INNER] = episodes[epNum].textures[14];

        // Resets the shared crystal sprites to their first frame.
        for (int i = 0; i < crystals.Length; i++)
        {
            crystals[i].SetSprite(0);
        }

        thePlayer = (Player) player;
        // The player is always element 0 of the character list.
        enemies.Clear();
        enemies.Add(player);

        this.pixelExplosions.Clear();
        this.fireballs.Clear();
        // Fireball colour follows the theme episode.
        this.fireballs.InitColor(currentEpisode);

        this.environment.Clear();

        // HUD counters restart and are built up during the pass below.
        numCrystals = 0;
        numCrystalsAlpha = 255;
        numEnemies = 0;
        numEnemiesAlpha = 255;
        // One pass over all tiles, column by column; later checks in the pass read neighbours as
        // already changed earlier in it, for example door shapes and buried tiles.
        for (int x = 0; x < map.width; x++)
        {
            for(int y = 0; y < map.height; y++)
            {
                MapTile mapTile = GetTile(x, y);
                if (mapTile.type == MapTileType.START_POS)
                {
                    this.startX = x;
                    this.startY = y;
                    // If several start markers exist, the last one scanned wins.
                    this.CurrentPlayerTileX = (int) startX;
                    this.CurrentPlayerTileY = (int) startY;
                    // In the wall episode the start tile takes the look of the tile to its left.
                    if (isWall)
                    {
                        mapTile.tile = GetTile(x - 1, y).tile;
                    }
                }

                if (mapTile.tile == MapTileTile.SLIME4)
                {
                    this.mapHasSlime = true;
                    this.slimeStartLeft = 0;
                }

                // Tiles with something on top take a neighbour's floor kind as underTile; the four
                // calls run below, right, above, left, each falling back to the previous result,
                // so the left neighbour wins if it has a floor, then above, right and below.
                if (mapTile.tile == MapTileTile.STONE || 
                    mapTile.tile == MapTileTile.BARREL ||
                    mapTile.tile == MapTileTile.SPAWNER ||
                    mapTile.tile == MapTileTile.TELEPORT ||
                    mapTile.type == MapTileType.OBJECT ||
                    mapTile.hasCrystal)
                {
                    mapTile.underTile = GetAdjUnderTile(x, y + 1, mapTile);
                    mapTile.underTile = GetAdjUnderTile(x + 1, y, mapTile);
                    mapTile.underTile = GetAdjUnderTile(x, y - 1, mapTile);
                    mapTile.underTile = GetAdjUnderTile(x - 1, y, mapTile);
                    // A crystal lies on floor, so its tile takes that floor kind as well.
                    if (mapTile.hasCrystal && (mapTile.underTile > MapTileTile.FLOOR_FIRST && mapTile.underTile < MapTileTile.FLOOR_LAST))
                    {
                        mapTile.tile = mapTile.underTile;
                    }
                }

                // Doors!
                if (IsDoor(x, y))
                {
                    // A wall or lava on the left starts a horizontal run (single tile if also
                    // closed on the right), a wall or lava above starts a vertical run, and a door
                    // to the left or above continues a run that ends where wall or lava follows. A
                    // door tile matching none of these keeps tile NONE.
                    if (IsWallOrLava(x - 1, y))
                    {
                        if (IsWallOrLava(x + 1, y))
                        {
                            mapTile.tile = MapTileTile.DOOR_HORIZ;
                        }
                        else
                        {
                            mapTile.tile = MapTileTile.DOOR_LEFT;
                        }
                    }
                    else if (IsWallOrLava(x, y - 1))
                    {
                        if (IsWallOrLava(x, y + 1))
                        {
                            mapTile.tile = MapTileTile.DOOR_VERT;
                        }
                        else
                        {
                            mapTile.tile = MapTileTile.DOOR_TOP;
                        }
                    }
                    else if (IsDoor(x - 1, y))
                    {
                        if (IsWallOrLava(x + 1, y))
                        {
                            mapTile.tile = MapTileTile.DOOR_RIGHT;
                        }
                        else
                        {
                            mapTile.tile = MapTileTile.DOOR_HORIZ_MID;
                        }
                    }
                    else if (IsDoor(x, y - 1))
                    {
                        if (IsWallOrLava(x, y + 1))
                        {
                            mapTile.tile = MapTileTile.DOOR_BOTTOM;
                        }
                        else
                        {
                            mapTile.tile = MapTileTile.DOOR_VERT_MID;
                        }
                    }
                }

                // Crystals
                if (mapTile.hasCrystal)
                {
                    // HideWithAdjacent may bury the crystal in dirt or make its tile part of a
                    // target group.
                    numCrystals++;
                    HideWithAdjacent(x, y, mapTile);
                }

                // Enemies!
                if (mapTile.enemyType == MapTileType.ENEMY_AMOEBA)
                {
                    // Each enemy marker adds one to the HUD count; most ground enemies may also be
                    // buried in dirt or join a target group through HideWithAdjacent.
                    this.numEnemies++;
                    Amoeba amoeba = new Amoeba();
                    amoeba.Init(x, y);
                    enemies.Add(amoeba);
                    HideWithAdjacent(x, y, mapTile);
                }
                else if (mapTile.enemyType == MapTileType.ENEMY_AMOEBA_RED)
                {
                    this.numEnemies++;
                    AmoebaRed amoeba = new AmoebaRed();
                    amoeba.Init(x, y);
                    enemies.Add(amoeba);
                    HideWithAdjacent(x, y, mapTile);
                }
                else if (mapTile.enemyType == MapTileType.ENEMY_FOLLOWER)
                {
                    this.numEnemies++;
                    Follower follower = new Follower();
                    follower.Init(x, y);
                    enemies.Add(follower);
                    HideWithAdjacent(x, y, mapTile);
                }
                else if (mapTile.enemyType == MapTileType.ENEMY_FOLLOWER_RED)
                {
                    this.numEnemies++;
                    FollowerRed follower = new FollowerRed();
                    follower.Init(x, y);
                    enemies.Add(follower);
                    HideWithAdjacent(x, y, mapTile);
                }
                else if (mapTile.enemyType == MapTileType.ENEMY_FURBALL)
                {
                    this.numEnemies++;
                    Furball furball = new Furball();
                    furball.Init(x, y);
                    enemies.Add(furball);
                }
                else if (mapTile.enemyType == MapTileType.ENEMY_DEMON)
                {
                    this.numEnemies++;
                    Demon demon = new Demon();
                    demon.Init(x, y);
                    enemies.Add(demon);
                    HideWithAdjacent(x, y, mapTile);
                }
                else if (mapTile.enemyType == MapTileType.ENEMY_DEMON_ORANGE)
                {
                    this.numEnemies++;
                    DemonOrange demon = new DemonOrange();
                    demon.Init(x, y);
                    enemies.Add(demon);
                    HideWithAdjacent(x, y, mapTile);
                }
                else if (mapTile.enemyType == MapTileType.ENEMY_DEMON_RED)
                {
                    this.numEnemies++;
                    DemonRed demon = new DemonRed();
                    demon.Init(x, y);
                    enemies.Add(demon);
                    HideWithAdjacent(x, y, mapTile);
                }
                else if (mapTile.enemyType == MapTileType.ENEMY_DEMON_BLACK)
                {
                    this.numEnemies++;
                    DemonBlack demon = new DemonBlack();
                    demon.Init(x, y);
                    enemies.Add(demon);
                    HideWithAdjacent(x, y, mapTile);
                }
                else if (mapTile.enemyType == MapTileType.ENEMY_BUG)
                {
                    this.numEnemies++;
                    Bug bug = new Bug();
                    bug.Init(x, y);
                    enemies.Add(bug);
                    HideWithAdjacent(x, y, mapTile);
                }
                else if (mapTile.enemyType == MapTileType.ENEMY_FROG)
                {
                    this.numEnemies++;
                    Frog frog = new Frog();
                    frog.Init(x, y);
                    enemies.Add(frog);
                    HideWithAdjacent(x, y, mapTile);
                }
                else if (mapTile.enemyType == MapTileType.ENEMY_FROG_RED)
                {
                    this.numEnemies++;
                    FrogRed frog = new FrogRed();
                    frog.Init(x, y);
                    enemies.Add(frog);
                    HideWithAdjacent(x, y, mapTile);
                }
                else if (mapTile.enemyType == MapTileType.ENEMY_FLY)
                {
                    // A fly marker with count n spawns n + 1 flies just past the nearest map edge,
                    // lined up outward, and adds only n to the enemy count; only the first fly
                    // gets true for the fourth Init argument. The marker tile then copies a
                    // neighbour along that edge. E.g. count 2 at x = 1 puts flies at x = -1, -2
                    // and -3. A marker with x in 5 to width - 6 and y in 5 to height - 6 spawns
                    // nothing.
                    int numFlies = mapTile.tileCounter + 1;
                    this.numEnemies += mapTile.tileCounter;
                    if (x < 5)
                    {
                        for (int i = 0; i < numFlies; i++)
                        {
                            Fly fly = new Fly();
                            fly.Init(-1 - i, y, FlyType.Left, i == 0, currentEpisode);
                            enemies.Add(fly);
                        }
                        mapTile.tile = GetTile(x, y - 1).tile;
                    }
                    else if (y < 5)
                    {
                        for (int i = 0; i < numFlies; i++)
                        {
                            Fly fly = new Fly();
                            fly.Init(x, -1 - i, FlyType.Top, i == 0, currentEpisode);
                            enemies.Add(fly);
                        }
                        mapTile.tile = GetTile(x - 1, y).tile;
                    }
                    else if (x > map.width - 6)
                    {
                        for (int i = 0; i < numFlies; i++)
                        {
                            Fly fly = new Fly();
                            fly.Init(map.width + i, y, FlyType.Right, i == 0, currentEpisode);
                            enemies.Add(fly);
                        }
                        mapTile.tile = GetTile(x, y - 1).tile;
                    }
                    else if (y > map.height - 6)
                    {
                        for (int i = 0; i < numFlies; i++)
                        {
                            Fly fly = new Fly();
                            fly.Init(x, map.height + i, FlyType.Bottom, i == 0, currentEpisode);
                            enemies.Add(fly);
                        }
                        mapTile.tile = GetTile(x - 1, y).tile;
                    }
                }
                else if (mapTile.enemyType == MapTileType.ENEMY_DRAGON)
                {
                    // Dragons also receive the map width in tiles.
                    this.numEnemies++;
                    Dragon dragon = new Dragon();
                    dragon.Init(x, y, map.width);
                    enemies.Add(dragon);
                }
                else if (mapTile.enemyType == MapTileType.ENEMY_DRAGON_RED)
                {
                    this.numEnemies++;
                    DragonRed dragon = new DragonRed();
                    dragon.Init(x, y, map.width);
                    enemies.Add(dragon);
                }
                else if (mapTile.tile == MapTileTile.SPAWNER)
                {
                    // Spawners feed the waves or wall manager; in the wall episode the tile then
                    // becomes FLOOR1, which SpawnAmmo avoids.
                    if (this.isWaves)
                    {
                        this.waveMgr.AddSpawner(x, y, this);
                    }
                    if (this.isWall)
                    {
                        this.wallMgr.AddSpawner(x, y, this);
                        mapTile.tile = MapTileTile.FLOOR1;
                    }
                }
                else if (mapTile.enemyType == MapTileType.GEYSER)
                {
                    // Setup values move into the Geyser and are cleared from the tile.
                    Geyser geyser = new Geyser();
                    geyser.Init(x, y, epNum, mapTile.tileHealth, mapTile.tileCounter, 0);
                    mapTile.tileHealth = 0;
                    mapTile.tileCounter = 0;
                    environment.Add(geyser);
                }
                else if(mapTile.enemyType == MapTileType.FLAMER)
                {
                    Flamer flamer = new Flamer();
                    // Flamer direction is 1, 2 or 3 for floor above, left or below, checked in
                    // that order, else 0.
                    int dir = 0;
                    if (GetTile(x, y-1).tile >MapTileTile.FLOOR_FIRST && 
                        GetTile(x, y-1).tile < MapTileTile.FLOOR_LAST)
                    {
                        dir = 1;
                    }
                    else if (GetTile(x - 1, y).tile > MapTileTile.FLOOR_FIRST &&
                        GetTile(x - 1, y).tile < MapTileTile.FLOOR_LAST)
                    {
                        dir = 2;
                    }
                    else if (GetTile(x, y + 1).tile > MapTileTile.FLOOR_FIRST &&
                        GetTile(x, y + 1).tile < MapTileTile.FLOOR_LAST)
                    {
                        dir = 3;
                    }
                    flamer.Init(x, y, epNum, mapTile.tileHealth, mapTile.tileCounter, dir);
                    mapTile.tileHealth = 0;
                    mapTile.tileCounter = 0;
                    environment.Add(flamer);
                }
            }
        }

        // Baseline for the per-frame death count in Update.
        numLastEnemiesAlive = this.numEnemies;

        // Fix sub tile highlights
        for (int x = 0; x < map.width; x++)
        {
            for (int y = 0; y < map.height; y++)
            {
                // Edges are computed after the whole pass, when door shapes and buried tiles are
                // final.
                FixEdgeForTile(x, y);
            }
        }

        // Runs a full collection between building the level and the start of play.
        GC.Collect();
        hasKeyYellow = false;
        hasKeyRed = false;
        hasKeyBlue = false;
        hasKeyGreen = false;
        hasKeyPurple = false;
        isExit = false;
        return (startX * tileWidthMulRatio + halfTileWidthMulRatio, startY * tileWidthMulRatio + halfTileWidthMulRatio);
    }


    /// <summary>
    /// Buries a tile in dirt when all four neighbours are dirt; a buried crystal then needs 30
    /// player probes before it is taken (see IsAllowedWalkToTileF). A tile also joins a target
    /// group when any side neighbour has that target type; later matches override earlier ones, in
    /// the order TOGGLE_WALL, TOGGLE_FLOOR, ONCE_WALL, ONCE_FLOOR, and group 2 overrides group 1.
    /// </summary>
    internal void HideWithAdjacent(int i, int j, MapTile mapTile)
    {
        MapTileTile floorType = MapTileTile.DIRT;
        if (GetTile(i - 1, j).tile == floorType &&
            GetTile(i, j - 1).tile == floorType &&
            GetTile(i + 1, j).tile == floorType &&
            GetTile(i, j + 1).tile == floorType)
        {
            mapTile.tile = MapTileTile.DIRT;
            if (mapTile.hasCrystal)
            {
                mapTile.tileCounter2 = 30;
            }
        }

        for (MapTileType tty = MapTileType.TARGET1_TOGGLE_WALL; tty <= MapTileType.TARGET1_ONCE_FLOOR; tty++ )
        {
            MapTileTile ett = (tty == MapTileType.TARGET1_TOGGLE_WALL ||
                tty == MapTileType.TARGET1_ONCE_WALL) ?
                MapTileTile.WALL :
                MapTileTile.FLOOR;
            if (GetTile(i - 1, j).type == tty ||
                GetTile(i, j - 1).type == tty ||
                GetTile(i + 1, j).type == tty ||
                GetTile(i, j + 1).type == tty)
            {
                mapTile.type = tty;
                mapTile.tile = ett;
            }
        }

        for (MapTileType tty = MapTileType.TARGET2_TOGGLE_WALL; tty <= MapTileType.TARGET2_ONCE_FLOOR; tty++)
        {
            MapTileTile ett = (tty == MapTileType.TARGET2_TOGGLE_WALL ||
                tty == MapTileType.TARGET2_ONCE_WALL) ?
                MapTileTile.WALL :
                MapTileTile.FLOOR;
            if (GetTile(i - 1, j).type == tty ||
                GetTile(i, j - 1).type == tty ||
                GetTile(i + 1, j).type == tty ||
                GetTile(i, j + 1).type == tty)
            {
                mapTile.type = tty;
                mapTile.tile = ett;
            }
        }
    }


    /// <summary>
    /// Empties the player's weapon manager and then every per-level list; the character list no
    /// longer holds the player afterwards, and InitLevel adds it again.
    /// </summary>
    internal void Cleanup()
    {
        foreach (Character ch in this.enemies)
        {
            if (ch.GetType() == typeof(Player))
            {
                ((Player) ch).weaponManager.Clear();
            }
        }
        enemies.Clear();
        pixelExplosions.Clear();
        fireballs.Clear();
        environment.Clear();
    }


    /// <summary>
    /// Row-major index y * width + x, e.g. (3, 2) in a 10-wide map is 23.
    /// </summary>
    internal void SetTile(int x, int y, MapTile tile)
    {
        map.tiles[y * map.width + x] = tile;
    }


    /// <summary>
    /// Pixel to tile by truncating division, e.g. (200, 100) with 96-pixel tiles is tile (2, 1);
    /// pixels just below zero also truncate to tile 0.
    /// </summary>
    internal MapTile GetTileFromPos(float x, float y)
    {
        return GetTile((int) (x / tileWidthMulRatio), (int) (y / tileWidthMulRatio));
    }


    /// <summary>
    /// Returns null for any coordinate outside the map.
    /// </summary>
    internal MapTile GetTile(int x, int y)
    {
        if (x < 0 || y < 0 || x > map.width - 1 ||  y > map.height - 1)
        {
            return null;
        }
        return map.tiles[y * map.width + x];
    }


    /// <summary>
    /// Clears this tile's quarter data, including floor quarters other walls gave it, then rebuilds
    /// it if the tile is a wall.
    /// </summary>
    void RecalculateEdges(MapTile mapTile, int i, int j)
    {
        mapTile.subTiles = null;
        mapTile.subTilesFloor = null;
        FixEdgeForTile(i, j);
    }
    

    /// <summary>
    /// Makes one random attempt to place a 20 or 100 health pickup when fewer than two columns hold
    /// an AID or AID100 tile. The attempt picks x in 1..width-1 and y in 1..height-1 and succeeds
    /// only on plain floor with no crystal and no type, keeping that floor as underTile; otherwise
    /// nothing happens this call.
    /// </summary>
    internal void SpawnHealth()
    {
        MapTile mapTile;
        
        int countHealth = 0;
        for (int i = 0; i < this.map.width; i++)
        {
            for(int j = 0; j < this.map.height; j++)
            {
                mapTile = GetTile(i, j);
                if (mapTile.tile == MapTileTile.AID || mapTile.tile == MapTileTile.AID100)
                {
                    countHealth++;
                    break;
                }
            }
        }

        if (countHealth < 2)
        {
            int xHealth = rand.Next(1, this.map.width);
            int yHealth = rand.Next(1, this.map.height);
            mapTile = GetTile(xHealth, yHealth);
            if (mapTile.tile > MapTileTile.FLOOR_FIRST && 
                mapTile.tile < MapTileTile.FLOOR_LAST && 
                !mapTile.hasCrystal && 
                mapTile.type == MapTileType.NONE)
            {
                mapTile.underTile = mapTile.tile;
                // Next(0, 2) picks AID or AID100 evenly.
                mapTile.tile = rand.Next(0, 2) == 0 ? MapTileTile.AID : MapTileTile.AID100;
                mapTile.type = MapTileType.OBJECT;
            }
        }
    }
    

    /// <summary>
    /// Seeds one ammo pickup of the given kind while fewer than two exist anywhere on the map, with
    /// one random attempt per call like SpawnHealth, and also skips FLOOR1.
    /// </summary>
    internal void SpawnAmmo(AmmoType ammoType)
    {
        MapTile mapTile;

        int countAmmo = 0;
        MapTileTile ammoTile;
        // AmmoFrag and every later AmmoType value map to the explosives pickup.
        if (ammoType >= AmmoType.AmmoFrag)
        {
            ammoTile = MapTileTile.AMMO_EXPLOSIVES;
        }
        else if (ammoType == AmmoType.AmmoRifle)
        {
            ammoTile = MapTileTile.AMMO_RIFLE;
        }
        else if (ammoType == AmmoType.AmmoShotgun)
        {
            ammoTile = MapTileTile.AMMO_SHOTGUN;
        }
        else
        {
            ammoTile = MapTileTile.AMMO_PISTOL;
        }

        for (int i = 0; i < this.map.width; i++)
        {
            for (int j = 0; j < this.map.height; j++)
            {
                mapTile = GetTile(i, j);
                if (mapTile.tile == ammoTile)
                {
                    countAmmo++;
                }
            }
        }

        if (countAmmo < 2)
        {
            int xSpawn = rand.Next(1, this.map.width);
            int ySpawn = rand.Next(1, this.map.height);
            mapTile = GetTile(xSpawn, ySpawn);
            if (mapTile.tile > MapTileTile.FLOOR_FIRST && 
                mapTile.tile < MapTileTile.FLOOR_LAST && 
                mapTile.tile != MapTileTile.FLOOR1 &&
                !mapTile.hasCrystal && 
                mapTile.type == MapTileType.NONE)
            {
                mapTile.underTile = mapTile.tile;
                // rand.Next(0, 5) is 0 one time in five, giving a crate instead.
                mapTile.tile = rand.Next(0, 5) == 0 ? MapTileTile.AMMO_CRATE : ammoTile;
                mapTile.type = MapTileType.OBJECT;
            }
        }
    }


    /// <summary>
    /// Keeps the crystal count at width * height / areaDivisor, e.g. 40 x 30 with divisor 100
    /// allows 12. Returns true when a crystal was placed or none was needed, and false when the
    /// single random attempt landed on an unsuitable tile.
    /// </summary>
    internal bool SpawnCrystal(int areaDivisor)
    {
        MapTile mapTile;

        int countCrystals = 0;
        bool result = false;

        for (int i = 0; i < this.map.width; i++)
        {
            for (int j = 0; j < this.map.height; j++)
            {
                mapTile = GetTile(i, j);
                if (mapTile.hasCrystal)
                {
                    countCrystals++;
                }
            }
        }

        if (countCrystals < this.map.width * this.map.height / areaDivisor)
        {
            int xSpawn = rand.Next(1, this.map.width);
            int ySpawn = rand.Next(1, this.map.height);
            mapTile = GetTile(xSpawn, ySpawn);
            if (mapTile.tile > MapTileTile.FLOOR_FIRST &&
                mapTile.tile < MapTileTile.FLOOR_LAST &&
                !mapTile.hasCrystal &&
                mapTile.type == MapTileType.NONE)
            {
                mapTile.underTile = mapTile.tile;
                mapTile.hasCrystal = true;
                mapTile.crystalType = rand.Next(0, 4);
                result = true;
            }
        }
        else
        {
            result = true; // no need for crystal
        }

        return result;
    }


    /// <summary>
    /// Applies a trigger action to one target group across the whole map, plays the wall sound if
    /// anything changed, then rebuilds wall edges everywhere.
    /// </summary>
    void ActivateTargets(TriggerAction trigAction, TriggerType trigType)
    {
        bool isWallChange = false;

        MapTileType onceWall;
        MapTileType onceFloor;
        MapTileType toggleWall;
        MapTileType toggleFloor;
        if (trigType == TriggerType.TRIGGER1)
        {
            onceWall = MapTileType.TARGET1_ONCE_WALL;
            onceFloor = MapTileType.TARGET1_ONCE_FLOOR;
            toggleWall = MapTileType.TARGET1_TOGGLE_WALL;
            toggleFloor = MapTileType.TARGET1_TOGGLE_FLOOR;
        }
        else
        {
            onceWall = MapTileType.TARGET2_ONCE_WALL;
            onceFloor = MapTileType.TARGET2_ONCE_FLOOR;
            toggleWall = MapTileType.TARGET2_TOGGLE_WALL;
            toggleFloor = MapTileType.TARGET2_TOGGLE_FLOOR;
        }

        for (int i = 0; i < this.map.width; i++ )
        {
            for( int j = 0; j < this.map.height; j++)
            {
                MapTile mapTile = GetTile(i, j);
                if (mapTile != null)
                {
                    // ONCE targets flip and lose their type, so they cannot fire again; toggle
                    // targets keep their type.
                    if (trigAction == TriggerAction.ACTION_ONCE)
                    {
                        if (mapTile.type == onceWall)
                        {
                            mapTile.tile = MapTileTile.FLOOR;
                            mapTile.type = MapTileType.NONE;
                            isWallChange = true;
                        }
                        else if (mapTile.type == onceFloor)
                        {
                            mapTile.tile = MapTileTile.WALL;
                            mapTile.type = MapTileType.NONE;
                            isWallChange = true;
                        }
                    }
                    else if (mapTile.type == toggleWall)
                    {
                        if (trigAction == TriggerAction.ACTION_TOGGLE1)
                        {
                            mapTile.tile = MapTileTile.FLOOR;
                        }
                        else
                        {
                            mapTile.tile = MapTileTile.WALL;
                        }
                        isWallChange = true;
                    }
                    else if (mapTile.type == toggleFloor)
                    {
                        if (trigAction == TriggerAction.ACTION_TOGGLE1)
                        {
                            mapTile.tile = MapTileTile.WALL;
                        }
                        else
                        {
                            mapTile.tile = MapTileTile.FLOOR;
                        }
                        isWallChange = true;
                    }
                }
            }
        }
        if (isWallChange)
        {
            this.sfxWall.Play();
        }

        // Edges are rebuilt for every tile, whether or not anything changed; each tile's quarter
        // data is reset first.
        for (int i = 0; i < this.map.width; i++ )
        {
            for( int j = 0; j < this.map.height; j++)
            {
                MapTile mapTile = GetTile(i, j);
                if (mapTile != null)
                {
                    RecalculateEdges(mapTile, i, j);
                }
            }
        }
        // Again, for the floor parts that later tiles cleared
        for (int i = 0; i < this.map.width; i++ )
        {
            for( int j = 0; j < this.map.height; j++)
            {
                // FixEdgeForTile only adds data here, so this restores diagonal floor quarters
                // that RecalculateEdges wiped on tiles visited after the wall that placed them.
                FixEdgeForTile(i, j);
            }
        }

    }


    (int, int) FindTile(MapTileType tileType)
    {
        // Scans column by column and returns the first tile with that type, or (0, 0) when none
        // exists.
        for (int i = 0; i < this.map.width; i++ )
        {
            for( int j = 0; j < this.map.height; j++)
            {
                MapTile mapTile = GetTile(i, j);
                if (mapTile != null)
                {
                    if (mapTile.type == tileType)
                    {
                        return (i,j);
                    }
                }
            }
        }

        return (0, 0);
    }


    (int, int) GetTeleportTarget(MapTile mapTile)
    {
        // Maps each teleport end to its partner; a tile that is no teleport end yields (0, 0).
        int newX = 0;
        int newY = 0;

        if (mapTile.type == MapTileType.TELEPORT1A)
        {
            (newX, newY) = FindTile(MapTileType.TELEPORT1B);
        }
        else if (mapTile.type == MapTileType.TELEPORT1B)
        {
            (newX, newY)= FindTile(MapTileType.TELEPORT1A);
        }
        else if (mapTile.type == MapTileType.TELEPORT2A)
        {
            (newX, newY) = FindTile(MapTileType.TELEPORT2B);
        }
        else if (mapTile.type == MapTileType.TELEPORT2B)
        {
            (newX, newY) = FindTile(MapTileType.TELEPORT2A);
        }
        else if (mapTile.type == MapTileType.TELEPORT3A)
        {
            (newX, newY) = FindTile(MapTileType.TELEPORT3B);
        }
        else if (mapTile.type == MapTileType.TELEPORT3B)
        {
            (newX, newY) = FindTile(MapTileType.TELEPORT3A);
        }
        else if (mapTile.type == MapTileType.TELEPORT4A)
        {
            (newX, newY) = FindTile(MapTileType.TELEPORT4B);
        }
        else if (mapTile.type == MapTileType.TELEPORT4B)
        {
            (newX, newY) = FindTile(MapTileType.TELEPORT4A);
        }

        return (newX, newY);
    }


    /// <summary>
    /// Flood-fills a door: turns this tile to floor, clears its type, then recurses into each side
    /// neighbour of the same door type. Clearing the type first keeps the recursion from revisiting
    /// a tile, so a run of five tiles opens in five calls.
    /// </summary>
    void OpenAdjacentDoors(int xTile, int yTile, MapTileType tileType)
    {
        MapTile mapTile = GetTile(xTile, yTile);
        mapTile.tile = MapTileTile.FLOOR;
        mapTile.type = MapTileType.NONE;
        if (IsSameDoor(xTile - 1, yTile, tileType))
        {
            OpenAdjacentDoors(xTile - 1, yTile, tileType);
        }
        if (IsSameDoor(xTile + 1, yTile, tileType))
        {
            OpenAdjacentDoors(xTile + 1, yTile, tileType);
        }
        if (IsSameDoor(xTile, yTile - 1, tileType))
        {
            OpenAdjacentDoors(xTile, yTile - 1, tileType);
        }
        if (IsSameDoor(xTile, yTile + 1, tileType))
        {
            OpenAdjacentDoors(xTile, yTile + 1, tileType);
        }

    }


    /// <summary>
    /// Answers whether the caller may occupy the tile under a pixel point and applies that tile's
    /// effect. Only the player takes keys and pickups, opens doors, uses teleports, reaches the
    /// exit and takes lava damage; for other callers keys, pickups and floors pass, while lava,
    /// doors and teleports block and breakable walls lose health. isOnlyTest suppresses the wall
    /// game over and wall damage but not pickups.
    /// </summary>
    internal bool IsAllowedWalkToTileF(float xCoord, float yCoord, Character caller, bool checkAsFirst = true, bool isOnlyTest = false)
    {
        bool isPlayer = caller.isPlayer;
        bool result = false;
        // E.g. with 96-pixel tiles the point (250, 130) is tile (2, 1).
        int xTile = (int) (xCoord / tileWidthMulRatio);
        int yTile = (int) (yCoord / tileWidthMulRatio);

        MapTile mapTile = GetTile(xTile, yTile);
        if (mapTile == null)
        {
            return false;
        }
        if (mapTile.tile > MapTileTile.FLOOR_FIRST && mapTile.tile < MapTileTile.FLOOR_LAST)
        {
            result = true;
            if (!isOnlyTest)
            {
                // In the wall episode any non-player reaching FLOOR9 ends the game: the 160-call
                // counter is set only on the first such step, the wall manager is told, and the
                // player is marked dead.
                if (mapTile.tile == MapTileTile.FLOOR9 && this.isWall && !isPlayer)
                {
                    if (!isWallGameOver)
                    {
                        wallGameOverCounter = 160;
                    }
                    isWallGameOver = true;
                    this.wallMgr.GameOver();
                    this.thePlayer.isAlive = false;
                }
            }
        }

        else if (mapTile.tile == MapTileTile.KEY_YELLOW)
        {
            // Any caller may stand on a key; only the player takes it, and the tile becomes plain
            // floor.
            if (isPlayer)
            {
                hasKeyYellow = true;
                sfxTakeKey.Play();
                mapTile.tile = MapTileTile.FLOOR;
            }
            result = true;
        }

        else if (mapTile.type == MapTileType.DOOR_YELLOW)
        {
            // Without the matching key the door blocks and result stays false.
            if (isPlayer && hasKeyYellow)
            {
                OpenAdjacentDoors(xTile, yTile, mapTile.type);
                result = true;
                sfxOpenDoor.Play();
            }
        }

        else if (mapTile.tile == MapTileTile.KEY_RED)
        {
            if (isPlayer)
            {
                hasKeyRed = true;
                sfxTakeKey.Play();
                mapTile.tile = MapTileTile.FLOOR;
            }
            result = true;
        }

        else if (mapTile.type == MapTileType.DOOR_RED)
        {
            if (isPlayer && hasKeyRed)
            {
                OpenAdjacentDoors(xTile, yTile, mapTile.type);
                result = true;
                sfxOpenDoor.Play();
            }
        }

        else if (mapTile.tile == MapTileTile.KEY_BLUE)
        {
            if (isPlayer)
            {
                hasKeyBlue = true;
                sfxTakeKey.Play();
                mapTile.tile = MapTileTile.FLOOR;
            }
            result = true;
        }

        else if (mapTile.type == MapTileType.DOOR_BLUE)
        {
            if (isPlayer && hasKeyBlue)
            {
                OpenAdjacentDoors(xTile, yTile, mapTile.type);
                result = true;
                sfxOpenDoor.Play();
            }
        }

        else if (mapTile.tile == MapTileTile.KEY_GREEN)
        {
            if (isPlayer)
            {
                hasKeyGreen = true;
                sfxTakeKey.Play();
                mapTile.tile = MapTileTile.FLOOR;
            }
            result = true;
        }

        else if (mapTile.type == MapTileType.DOOR_GREEN)
        {
            if (isPlayer && hasKeyGreen)
            {
                OpenAdjacentDoors(xTile, yTile, mapTile.type);
                result = true;
                sfxOpenDoor.Play();
            }
        }

        else if (mapTile.tile == MapTileTile.KEY_PURPLE)
        {
            if (isPlayer)
            {
                hasKeyPurple = true;
                sfxTakeKey.Play();
                mapTile.tile = MapTileTile.FLOOR;
            }
            result = true;
        }

        else if (mapTile.type == MapTileType.DOOR_PURPLE)
        {
            if (isPlayer && hasKeyPurple)
            {
                OpenAdjacentDoors(xTile, yTile, mapTile.type);
                result = true;
                sfxOpenDoor.Play();
            }
        }

        else if (mapTile.tile == MapTileTile.EXIT)
        {
            // The exit never lets a caller in; for the player the first contact scores the level
            // and clears all lists, and isExit keeps that from repeating on later probes.
            if (isPlayer)
            {
                if (!isExit)
                {
                    sfxExit.Play();
                    CheckExitProgress();
                    Cleanup();
                }
                isExit = true;
            }
        }

        else if (mapTile.tile == MapTileTile.LAVA)
        {
            if (isPlayer)
            {
                result = true;
                // Damage only when the player's position is within 0.55 tile of the lava centre,
                // e.g. 52.8 pixels with 96-pixel tiles, so only the outer part of a lava tile can
                // be crossed without harm.
                float centerX = xTile * tileWidthMulRatio + halfTileWidthMulRatio;
                float centerY = yTile * tileWidthMulRatio + halfTileWidthMulRatio;
                if (Math.Sqrt(Math.Pow(centerX - caller.x, 2) + Math.Pow(centerY - caller.y, 2)) < tileWidthMulRatio * 0.55f)
                {
                    caller.Hit(Character.LAVA_HIT, true, 0);
                }
            }
        }

        else if (mapTile.tile >= MapTileTile.WALL_WALL1 && mapTile.tile <= MapTileTile.WALL_WALL4)
        {
            // The player is blocked when checkAsFirst is true, which IsAllowedXY passes for its
            // first hit circle or for every circle while sin(angle) > 0, and may overlap the wall
            // otherwise.
            if (isPlayer)
            {
                if (checkAsFirst)
                {
                    result = false;
                }
                else
                {
                    result = true;
                }
            }
            else
            {
                // Each non-test probe by another character takes one point; from 4000, falling
                // below 3000, 2000 and 1000 drops the stage with a throttled warning sound, and 0
                // turns the tile to floor.
                if (!isOnlyTest)
                { 
                    if (caller.IsFXHitLimit())
                    {
                        pixelExplosions.Add(caller.x, yCoord, PixelExplosions.Type.WALL_HIT, 0);
                    }

                    mapTile.tileHealth--;
                    if (mapTile.tileHealth <= 0)
                    {
                        sfxWall.Play();
                        if (sfxSlimeLimit <= 0)
                        {
                            sfxSlimeLimit = 7;
                            sfxWarning3.Play();
                        }
                        mapTile.tile = MapTileTile.FLOOR;
                    }
                    else if (mapTile.tileHealth < 1000)
                    {
                        if (mapTile.tile==MapTileTile.WALL_WALL2 && sfxSlimeLimit <= 0)
                        {
                            sfxSlimeLimit = 7;
                            sfxWarning3.Play();
                        }
                        mapTile.tile = MapTileTile.WALL_WALL1;
                    }
                    else if (mapTile.tileHealth < 2000)
                    {
                        if (mapTile.tile==MapTileTile.WALL_WALL3 && sfxSlimeLimit <= 0)
                        {
                            sfxSlimeLimit = 7;
                            sfxWarning1.Play();
                        }
                        mapTile.tile = MapTileTile.WALL_WALL2;
                    }
                    else if (mapTile.tileHealth < 3000)
                    {
                        if (mapTile.tile==MapTileTile.WALL_WALL4 && sfxSlimeLimit <= 0)
                        {
                            sfxSlimeLimit = 7;
                            sfxWarning1.Play();
                        }
                        mapTile.tile = MapTileTile.WALL_WALL3;
                    }
                }
            }
        }

        else if (mapTile.tile == MapTileTile.AID)
        {
            // Health is taken only when the player is below full health; the tile then reverts to
            // underTile. result is true either way, so pickups never block.
            if (isPlayer && !((Player) caller).HasMaxHealth())
            {
                mapTile.tile = mapTile.underTile;
                sfxTakeKey.Play();
                ((Player) caller).GiveHealth(20);
            }
            result = true;
        }

        else if (mapTile.tile == MapTileTile.AID100)
        {
            if (isPlayer && !((Player) caller).HasMaxHealth())
            {
                mapTile.tile = mapTile.underTile;
                sfxTakeKey.Play();
                ((Player)caller).GiveHealth(100);
            }
            result = true;
        }

        else if (mapTile.tile == MapTileTile.AMMO_PISTOL)
        {
            // Pistol, shotgun and rifle pickups give 30, 15 and 40 rounds, each only if the player
            // can carry more.
            if (isPlayer && ((Player)caller).CanTakeAmmo(AmmoType.AmmoPistol))
            {
                mapTile.tile = mapTile.underTile;
                sfxTakeKey.Play();
                ((Player)caller).GiveAmmo(AmmoType.AmmoPistol, 30);
            }
            result = true;
        }

        else if (mapTile.tile == MapTileTile.AMMO_SHOTGUN)
        {
            if (isPlayer && ((Player)caller).CanTakeAmmo(AmmoType.AmmoShotgun))
            {
                mapTile.tile = mapTile.underTile;
                sfxTakeKey.Play();
                ((Player)caller).GiveAmmo(AmmoType.AmmoShotgun, 15);
            }
            result = true;
        }

        else if (mapTile.tile == MapTileTile.AMMO_RIFLE)
        {
            if (isPlayer && ((Player)caller).CanTakeAmmo(AmmoType.AmmoRifle))
            {
                mapTile.tile = mapTile.underTile;
                sfxTakeKey.Play();
                ((Player)caller).GiveAmmo(AmmoType.AmmoRifle, 40);
            }
            result = true;
        }

        else if (mapTile.tile == MapTileTile.AMMO_EXPLOSIVES)
        {
            // Explosives give 2 frag, 1 dynamite and 1 mine, each only if there is room, and the
            // tile stays until at least one was taken.
            if (isPlayer)
            {
                bool hasGotAmmo = false;
                if (((Player)caller).CanTakeAmmo(AmmoType.AmmoFrag))
                {
                    ((Player)caller).GiveAmmo(AmmoType.AmmoFrag, 2);
                    hasGotAmmo = true;
                }
                if (((Player)caller).CanTakeAmmo(AmmoType.AmmoDynamite))
                {
                    ((Player)caller).GiveAmmo(AmmoType.AmmoDynamite, 1);
                    hasGotAmmo = true;
                }
                if (((Player)caller).CanTakeAmmo(AmmoType.AmmoMine))
                {
                    ((Player)caller).GiveAmmo(AmmoType.AmmoMine, 1);
                    hasGotAmmo = true;
                }
                if (hasGotAmmo)
                {
                    mapTile.tile = mapTile.underTile;
                    sfxTakeKey.Play();
                }
            }
            result = true;
        }

        else if (mapTile.tile == MapTileTile.AMMO_CRATE)
        {
            // A crate fills every ammo type that still has room.
            if (isPlayer)
            {
                bool hasGotAmmo = false;
                if (((Player)caller).CanTakeAmmo(AmmoType.AmmoPistol))
                {
                    ((Player)caller).GiveMaxAmmo(AmmoType.AmmoPistol);
                    hasGotAmmo = true;
                }
                if (((Player)caller).CanTakeAmmo(AmmoType.AmmoShotgun))
                {
                    ((Player)caller).GiveMaxAmmo(AmmoType.AmmoShotgun);
                    hasGotAmmo = true;
                }
                if (((Player)caller).CanTakeAmmo(AmmoType.AmmoRifle))
                {
                    ((Player)caller).GiveMaxAmmo(AmmoType.AmmoRifle);
                    hasGotAmmo = true;
                }
                if (((Player)caller).CanTakeAmmo(AmmoType.AmmoFrag))
                {
                    ((Player)caller).GiveMaxAmmo(AmmoType.AmmoFrag);
                    hasGotAmmo = true;
                }
                if (((Player)caller).CanTakeAmmo(AmmoType.AmmoDynamite))
                {
                    ((Player)caller).GiveMaxAmmo(AmmoType.AmmoDynamite);
                    hasGotAmmo = true;
                }
                if (((Player)caller).CanTakeAmmo(AmmoType.AmmoMine))
                {
                    ((Player)caller).GiveMaxAmmo(AmmoType.AmmoMine);
                    hasGotAmmo = true;
                }
                if (hasGotAmmo)
                {
                    mapTile.tile = mapTile.underTile;
                    sfxTakeKey.Play();
                }
            }
            result = true;
        }

        else if (mapTile.tile == MapTileTile.TELEPORT)
        {
            if (isPlayer)
            {
                Player player = (Player) caller;
                // Skipped while player.IsTeleported is true; result then stays false and the
                // teleport tile blocks.
                if (!player.IsTeleported)
                {
                    (int, int) newCoords = GetTeleportTarget(mapTile);
                    // Direction is the movement direction, or from the player toward the teleport
                    // centre when standing still. The player lands at the partner's centre pushed
                    // out along it by 0.55 tile plus 1.2 scaled hit radii; e.g. 96-pixel tiles,
                    // ratio 1.5 and hit radius 10 give 52.8 + 18 = 70.8 pixels.
                    double rot;
                    if (player.dy != 0 || player.dx != 0)
                    {
                        rot = Math.Atan2(player.dy, player.dx);
                    }
                    else
                    {
                        rot = Math.Atan2(yTile * tileWidthMulRatio + halfTileWidthMulRatio - player.y, xTile * tileWidthMulRatio + halfTileWidthMulRatio - player.x);
                    }
                    double newX = newCoords.Item1 * tileWidthMulRatio + halfTileWidthMulRatio + Math.Cos(rot) * (tileWidthMulRatio * 0.55f + player.hitRadius * ratio * 1.2f);
                    double newY = newCoords.Item2 * tileWidthMulRatio + halfTileWidthMulRatio + Math.Sin(rot) * (tileWidthMulRatio * 0.55f + player.hitRadius * ratio * 1.2f);
                    result = true;
                    sfxTeleport.Play();
                    player.SetPos((float) newX, (float) newY, true);
                }
            }
        }

        // Crystals are checked after any tile branch, so they are taken from floor or dirt alike.
        // tileCounter2 is 0 for a plain crystal and 30 for a buried one, so a plain crystal goes
        // on the first player probe and a buried one on the thirtieth.
        if (mapTile.hasCrystal)
        {
            if (isPlayer)
            {
                mapTile.tileCounter2--;
                if (mapTile.tileCounter2 <= 0)
                {
                    mapTile.hasCrystal = false;
                    sfxTakeGem.Play();

                    if (numCrystals > 0)
                    {
                        numCrystals--;
                        // The all-crystals sound plays only in normal levels.
                        if (!this.isWaves && !this.isWall && numCrystals == 0)
                        {
                            this.sfxPling.Play();
                        }
                    }
                    if (this.isWaves)
                    {
                        this.waveMgr.TakeCrystal();
                    }
                    if (this.isWall)
                    {
                        this.wallMgr.TakeCrystal();
                    }
                }
            }
        }

        return result;
    }


    /// <summary>
    /// Marks the run completed, judges whether all enemies and crystals were done, rewards
    /// first-time achievements and saves through DB. With either DB tweak (endless health or ammo)
    /// on, the enemy and crystal results are copied from the stored flags instead and earn nothing.
    /// </summary>
    void CheckExitProgress()
    {
        map.isCompleted = true;
        if (!DB.TweakEndlessHealth && !DB.TweakEndlessAmmo)
        {
            bool isAllEnemies = true;
            foreach (Character ch in this.enemies)
            {
                // Alive flies whose IsLeader is true do not spoil the all-enemies result.
                if (ch.GetType() != typeof(Player) && ch.IsAlive)
                {
                    if (ch.GetType() != typeof(Fly) || !((Fly) ch).IsLeader)
                    {
                        isAllEnemies = false;
                        break;
                    }
                }
            }
            map.isAllEnemies = isAllEnemies;

            bool isAllCrystals = true;
            // The break leaves only the inner loop, but isAllCrystals stays false once cleared, so
            // the result is unchanged.
            for (int i = 0; i < map.width; i++)
            {
                for (int j = 0; j < map.height; j++)
                {
                    if (GetTile(i, j).hasCrystal)
                    {
                        isAllCrystals = false;
                        break;
                    }
                }
            }
            map.isAllCrystals = isAllCrystals;
        }
        else
        {
            map.isAllEnemies = episodes[map.episodeNum].maps[map.mapNum].isAllEnemies;
            map.isAllCrystals = episodes[map.episodeNum].maps[map.mapNum].isAllCrystals;
        }

        // First completion earns 100, all enemies 90 the first time and 1 after, all crystals 80
        // the first time and 2 after; a first perfect run earns 270 and a perfect replay 3.
        int rewardCredits = 0;
        if (map.isCompleted)
        {
            if (!episodes[map.episodeNum].maps[map.mapNum].isCompleted)
            {
                episodes[map.episodeNum].maps[map.mapNum].isCompleted = true;
                rewardCredits += 100;
                DB.SetTutorialHasCompletedLevel();
            }
            else
            {
                rewardCredits += 0;
            }
        }
        if (!DB.TweakEndlessHealth && !DB.TweakEndlessAmmo)
        {
            if (map.isAllEnemies)
            {
                if (!episodes[map.episodeNum].maps[map.mapNum].isAllEnemies)
                {
                    episodes[map.episodeNum].maps[map.mapNum].isAllEnemies = true;
                    rewardCredits += 90;
                }
                else
                {
                    rewardCredits += 1;
                }
            }

            if (map.isAllCrystals)
            {
                if (!episodes[map.episodeNum].maps[map.mapNum].isAllCrystals)
                {
                    episodes[map.episodeNum].maps[map.mapNum].isAllCrystals = true;
                    rewardCredits += 80;
                }
                else
                {
                    rewardCredits += 2;
                }
            }
        }

        // Saves this run's flags, then adds the reward to the stored credits and refreshes Credits
        // and the unlock state.
        DB.UpdateProgress(map.episodeNum, map.mapNum, map.isCompleted, map.isAllEnemies, map.isAllCrystals);

        DB.SetCredits(DB.GetCredits() + rewardCredits);

        UpdateCredits();
        UpdateAllUnlocked();
    }


    /// <summary>
    /// Tests a character placed at (xpos, ypos) with angle ang. Each hit circle is rotated by the
    /// angle and scaled by ratio; the four corners of its bounding square are probed through
    /// IsAllowedWalkToTileF, plus the four side midpoints when the radius exceeds half a tile minus
    /// one pixel, e.g. above 47 with 96-pixel tiles. Flying characters pass everything; unless
    /// isOnlyTest, overlapping any other alive ground character also refuses.
    /// </summary>
    internal bool IsAllowedXY(Character caller, float xpos, float ypos, float ang, bool isOnlyTest = false)
    {
        bool isAllowed = true;

        if (caller.IsFlying)
        {
            return true;
        }

        HitCircle[] hitList = caller.hitList;
        int count = hitList.Length;
        for (int i = 0; i < count; i++)
        {
            HitCircle hitCircle = hitList[i];
            float testX = (float) (xpos + Math.Cos(ang + hitCircle.angle) * hitCircle.dist * ratio);
            float testY = (float) (ypos + Math.Sin(ang + hitCircle.angle) * hitCircle.dist * ratio);
            float radius = hitCircle.radius * ratio;
            
            // For the player, breakable walls block the first circle always and the other circles
            // only while sin(angle) > 0; see IsAllowedWalkToTileF.
            bool checkPlayerOnly = caller.isPlayer && (i == 0 || (Math.Sin(caller.angle) > 0));

            // Stops at the first refused probe, so tile effects further along are not applied in
            // this call.
            if (!isAllowed) break;
            isAllowed = IsAllowedWalkToTileF(testX - radius, testY - radius, caller, checkPlayerOnly, isOnlyTest);

            if (!isAllowed) break;
            isAllowed &= IsAllowedWalkToTileF(testX + radius, testY - radius, caller, checkPlayerOnly, isOnlyTest);

            if (!isAllowed) break;
            isAllowed &= IsAllowedWalkToTileF(testX + radius, testY + radius, caller, checkPlayerOnly, isOnlyTest);

            if (!isAllowed) break;
            isAllowed &= IsAllowedWalkToTileF(testX - radius, testY + radius, caller, checkPlayerOnly, isOnlyTest);

            if (radius > tileWidthMulRatio/2 - 1.0f) // more than one box size can be 1.0f wide
            {
                if (!isAllowed) break;
                isAllowed &= IsAllowedWalkToTileF(testX - radius, testY, caller, true, isOnlyTest);

                if (!isAllowed) break;
                isAllowed &= IsAllowedWalkToTileF(testX + radius, testY, caller, true, isOnlyTest);

                if (!isAllowed) break;
                isAllowed &= IsAllowedWalkToTileF(testX, testY - radius, caller, true, isOnlyTest);

                if (!isAllowed) break;
                isAllowed &= IsAllowedWalkToTileF(testX, testY + radius, caller, true, isOnlyTest);
            }
        }

        if (!isAllowed)
        {
            return false;
        }

        if (!isOnlyTest)
        {
            // The caller's own entry is skipped; the player takes part here because it is in the
            // list.
            foreach (Character ch in enemies)
            {
                if (ch.IsAlive && !ch.IsFlying && !ch.Equals(caller))
                {
                    if (caller.TestCollide(ch, xpos, ypos, this, isOnlyTest))
                    {
                        return false;
                    }
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Nudges a blocked character by 2 * ratio pixels. Per hit circle, a blocked corner whose side
    /// midpoint is free clears the vertical flag on its side (top corners clear canCorrectBottom,
    /// bottom ones canCorrectTop); a blocked corner with a blocked midpoint clears the horizontal
    /// flag on its side. A move goes away from the cleared side when the opposite flag is still
    /// set, only if the first circle's box is free at the new spot; dx and dy are set even when the
    /// move is refused.
    /// </summary>
    internal void AdjustFixed(Character caller)
    {
        float radius;
        float newradiusfixeder = 0;
        float newx = 0;
        float newy = 0;

        HitCircle[] hitList = caller.hitList;
        int count = hitList.Length;
        for (int i = 0; i < count; i++)
        {
            HitCircle hitCircle = hitList[i];
            float testX = (float) (caller.x + Math.Cos(caller.angle + hitCircle.angle) * hitCircle.dist * ratio);
            float testY = (float) (caller.y + Math.Sin(caller.angle + hitCircle.angle) * hitCircle.dist * ratio);
            radius = hitCircle.radius * ratio;

            if (i == 0)
            {
                newx = testX;
                newy = testY;
                newradiusfixeder = radius;
            }

            bool canCorrectLeft = true;
            bool canCorrectRight = true;

            bool canCorrectTop = true;
            bool canCorrectBottom = true;

            bool checkPlayerOnly = caller.isPlayer && (i == 0 || (Math.Sin(caller.angle) > 0));

            if (!IsAllowedWalkToTileF(testX - radius, testY - radius, caller, checkPlayerOnly))
            {
                // blocked
                if (IsAllowedWalkToTileF(testX - radius, testY, caller, checkPlayerOnly))
                {
                    canCorrectBottom = false;
                }
                else
                {
                    canCorrectLeft = false;
                }
            }

            if (!IsAllowedWalkToTileF(testX + radius, testY - radius, caller, checkPlayerOnly))
            {
                // blocked
                if (IsAllowedWalkToTileF(testX + radius, testY, caller, checkPlayerOnly))
                {
                    canCorrectBottom = false;
                }
                else
                {
                    canCorrectRight = false;
                }
            }

            if (!IsAllowedWalkToTileF(testX + radius, testY + radius, caller, checkPlayerOnly))
            {
                // blocked
                if (IsAllowedWalkToTileF(testX + radius, testY, caller, checkPlayerOnly))
                {
                    canCorrectTop = false;
                }
                else
                {
                    canCorrectRight = false;
                }
            }

            if (!IsAllowedWalkToTileF(testX - radius, testY + radius, caller, checkPlayerOnly))
            {
                // blocked
                if (IsAllowedWalkToTileF(testX - radius, testY, caller, checkPlayerOnly))
                {
                    canCorrectTop = false;
                }
                else
                {
                    canCorrectLeft = false;
                }
            }

            if (!canCorrectLeft && canCorrectRight)
            {
                caller.dx = ratio * 2;
                if (IsAllowedWalkToTileF(newx + newradiusfixeder + caller.dx, newy - newradiusfixeder, caller, checkPlayerOnly) &&
                    IsAllowedWalkToTileF(newx + newradiusfixeder + caller.dx, newy + newradiusfixeder, caller, checkPlayerOnly))
                {
                    caller.x += caller.dx;
                }
            }
            else if (!canCorrectRight && canCorrectLeft)
            {
                caller.dx = -ratio * 2;
                if (IsAllowedWalkToTileF(newx - newradiusfixeder + caller.dx, newy - newradiusfixeder, caller, checkPlayerOnly) &&
                    IsAllowedWalkToTileF(newx - newradiusfixeder + caller.dx, newy + newradiusfixeder, caller, checkPlayerOnly))
                {
                    caller.x += caller.dx;
                }
            }

            if (!canCorrectTop && canCorrectBottom)
            {
                caller.dy = ratio * 2;
                if (IsAllowedWalkToTileF(newx - newradiusfixeder, newy + newradiusfixeder + caller.dy, caller, checkPlayerOnly) &&
                    IsAllowedWalkToTileF(newx + newradiusfixeder, newy + newradiusfixeder + caller.dy, caller, checkPlayerOnly))
                {
                    caller.y += caller.dy;
                }
            }
            else if (!canCorrectBottom && canCorrectTop)
            {
                caller.dy = -ratio * 2;
                if (IsAllowedWalkToTileF(newx - newradiusfixeder, newy - newradiusfixeder + caller.dy, caller, checkPlayerOnly) &&
                    IsAllowedWalkToTileF(newx + newradiusfixeder, newy - newradiusfixeder + caller.dy, caller, checkPlayerOnly))
                {
                    caller.y += caller.dy;
                }
            }
        }
    }


    /// <summary>
    /// Probes a move of dx along x with the current angle; as a full check it also applies tile
    /// effects and character collisions.
    /// </summary>
    internal bool IsAllowedX(Character caller, float dx)
    {
        float testX = caller.x + dx;

        return IsAllowedXY(caller, testX, caller.y, caller.angle);
    }


    internal bool IsAllowedY(Character caller, float dy)
    {
        float testY = caller.y + dy;

        return IsAllowedXY(caller, caller.x, testY, caller.angle);
    }


    /// <summary>
    /// Tests turning on the spot to ang.
    /// </summary>
    internal bool IsAllowedAngle(Character caller, float ang)
    {
        return IsAllowedXY(caller, caller.x, caller.y, ang);
    }


    internal bool IsAllowedFixed(Character caller)
    {
        return IsAllowedXY(caller, caller.x, caller.y, caller.angle);
    }


    /// <summary>
    /// The angle is applied either way; when it collides, AdjustFixed then pushes the player by up
    /// to 2 * ratio pixels per axis for each hit circle.
    /// </summary>
    internal void TrySetPlayerAngle(Player player, float dx, float dy)
    {
        float ang = (float) (Math.Atan2(dy, dx));
        bool isAllowed = IsAllowedAngle(player, ang);
        if (isAllowed)
        {
            player.SetAngle(ang);
        }
        else
        {
            player.SetAngle(ang);
            AdjustFixed(player);
        }
    }


    /// <summary>
    /// Records the player's tile and fires triggers by comparing it with the tile from the previous
    /// call: stepping onto either tile of a pair from elsewhere fires ACTION_ONCE, A to B fires
    /// ACTION_TOGGLE1 and B to A ACTION_TOGGLE2. Standing still on a trigger fires nothing because
    /// lastTile is then a tile of the same pair.
    /// </summary>
    internal void PlayerUpdate(Player player)
    {
        int xTile = (int) (player.x / tileWidthMulRatio);
        int yTile = (int) (player.y / tileWidthMulRatio);
        this.CurrentPlayerTileX = xTile;
        this.CurrentPlayerTileY = yTile;
        MapTile mapTile = GetTile(xTile, yTile);
        if (mapTile.type == MapTileType.TRIGGER1A ||
            mapTile.type == MapTileType.TRIGGER1B)
        {
            if (lastTile.type != MapTileType.TRIGGER1A && lastTile.type != MapTileType.TRIGGER1B)
            {
                ActivateTargets(TriggerAction.ACTION_ONCE, TriggerType.TRIGGER1);
            }
            if (mapTile.type == MapTileType.TRIGGER1B && lastTile.type == MapTileType.TRIGGER1A)
            {
                ActivateTargets(TriggerAction.ACTION_TOGGLE1, TriggerType.TRIGGER1);
            }
            else if (mapTile.type == MapTileType.TRIGGER1A && lastTile.type == MapTileType.TRIGGER1B)
            {
                ActivateTargets(TriggerAction.ACTION_TOGGLE2, TriggerType.TRIGGER1);
            }
        }

        else if (mapTile.type == MapTileType.TRIGGER2A ||
            mapTile.type == MapTileType.TRIGGER2B)
        {
            if (lastTile.type != MapTileType.TRIGGER2A && lastTile.type != MapTileType.TRIGGER2B)
            {
                ActivateTargets(TriggerAction.ACTION_ONCE, TriggerType.TRIGGER2);
            }
            if (mapTile.type == MapTileType.TRIGGER2B && lastTile.type == MapTileType.TRIGGER2A)
            {
                ActivateTargets(TriggerAction.ACTION_TOGGLE1, TriggerType.TRIGGER2);
            }
            else if (mapTile.type == MapTileType.TRIGGER2A && lastTile.type == MapTileType.TRIGGER2B)
            {
                ActivateTargets(TriggerAction.ACTION_TOGGLE2, TriggerType.TRIGGER2);
            }
        }

        lastTile = mapTile;
    }


    /// <summary>
    /// Looks one step ahead, dx and dy scaled by ratio, and lets fireballs through pickups, lava,
    /// floors and breakable walls; off the map and on every other tile kind they stop.
    /// </summary>
    internal bool IsAllowedFireball(float xpos, float ypos, float dx, float dy)
    {
        float xc = xpos + dx * ratio;
        float yc = ypos + dy * ratio;

        int xTile = (int) (xc / tileWidthMulRatio);
        int yTile = (int) (yc / tileWidthMulRatio);

        MapTile mapTile = GetTile(xTile, yTile);
        if (mapTile == null)
        {
            return false;
        }
        if (mapTile.type == MapTileType.OBJECT || 
            mapTile.tile == MapTileTile.LAVA ||
            (mapTile.tile > MapTileTile.FLOOR_FIRST && mapTile.tile < MapTileTile.FLOOR_LAST) ||
            (mapTile.tile >= MapTileTile.WALL_WALL1 && mapTile.tile <= MapTileTile.WALL_WALL4))
            return true;
        return false;
    }


    /// <summary>
    /// Decides whether a shot may advance by (dx, dy), hits enemies on the way and applies effects
    /// to the tile it reaches. false means the shot stops, on an enemy hit, a solid tile, slime, a
    /// barrel or the map edge; the shot itself is moved only by teleports.
    /// </summary>
    internal bool IsAllowedShotXY(Shot shot)
    {
        bool isAllowed = true;
        float testX = shot.x + shot.dx;
        float testY = shot.y + shot.dy;

        int xTile = (int) (testX / tileWidthMulRatio);
        int yTile = (int) (testY / tileWidthMulRatio);

        MapTile moveMap = null;
        MapTile mapTile;

        // Shots with damage above 1 next to wall, dirt or the border are traced in 12 sub-steps,
        // each testing the point and points ceil(2 * ratio) to either side, so a long step cannot
        // skip a one-tile wall. E.g. dx 60 moves 5 pixels per sub-step, and with ratio 1.5 the
        // side points are 3 pixels away.
        if (shot.damage > 1)
        {
            if (IsWallOrDirt(xTile - 1, yTile) || IsWallOrDirt(xTile, yTile - 1) ||
                IsWallOrDirt(xTile + 1, yTile) || IsWallOrDirt(xTile, yTile + 1))
            {
                float testxfix = shot.x;
                float testyfix = shot.y;

                float destxfix = shot.x + shot.dx;
                float destyfix = shot.y + shot.dy;

                float ddxfix = (destxfix - testxfix) / 12;
                float ddyfix = (destyfix - testyfix) / 12;

                testX = testxfix;
                testY = testyfix;
                for (int i = 0; i < 12; i++)
                {
                    moveMap = GetTile((int) (testX / tileWidthMulRatio), (int) (testY / tileWidthMulRatio));
                    if (moveMap == null)
                    {
                        isAllowed = false;
                        break;
                    }
                    if (moveMap.tile == MapTileTile.WALL ||
                        moveMap.tile == MapTileTile.DIRT)
                    {
                        isAllowed = false;
                        break;
                    }

                    moveMap = GetTile((int) ((testX + Math.Ceiling(ratio * 2)) / tileWidthMulRatio), (int) ((testY) / tileWidthMulRatio));
                    if (moveMap == null)
                    {
                        isAllowed = false;
                        break;
                    }
                    if (moveMap.tile == MapTileTile.WALL ||
                        moveMap.tile == MapTileTile.DIRT)
                    {
                        isAllowed = false;
                        break;
                    }

                    moveMap = GetTile((int) ((testX - Math.Ceiling(ratio * 2)) / tileWidthMulRatio), (int) ((testY) / tileWidthMulRatio));
                    if (moveMap == null)
                    {
                        isAllowed = false;
                        break;
                    }
                    if (moveMap.tile == MapTileTile.WALL ||
                        moveMap.tile == MapTileTile.DIRT)
                    {
                        isAllowed = false;
                        break;
                    }

                    testX += ddxfix;
                    testY += ddyfix;
                }
            }
        }

        // When the sub-steps stopped, the blocking tile and the sub-step point where it was found
        // stand in for the destination.
        if (isAllowed)
        {
            mapTile = GetTile(xTile, yTile);
        }
        else
        {
            mapTile = moveMap;
        }
        if (mapTile == null)
        {
            return false;
        }

        foreach (Character ch in this.enemies)
        {
            // Flying enemies can only be hit by visible shots; the first enemy hit stops the shot.
            if (ch is Enemy)
            {
                Enemy e = (Enemy) ch;
                if (!e.IsFlying || shot.isVisible)
                {
                    if (e.TestHit(testX, testY, shot.damage, 0))
                    {
                        pixelExplosions.Add(testX, testY, PixelExplosions.Type.ENEMY_HIT, 
                            (float)Math.Atan2(shot.dy, shot.dx));
                        return false;
                    }
                }
            }
        }

        // Passable for shots: floors, lava, pickups, slime, breakable walls, teleports and
        // barrels; slime and barrels still stop the shot below after taking damage.
        isAllowed = (mapTile.tile > MapTileTile.FLOOR_FIRST && mapTile.tile < MapTileTile.FLOOR_LAST) ||
            (mapTile.tile == MapTileTile.LAVA || mapTile.type == MapTileType.OBJECT) ||
            (mapTile.tile >= MapTileTile.SLIME1 && mapTile.tile <= MapTileTile.SLIME4) ||
            (mapTile.tile >= MapTileTile.WALL_WALL1 && mapTile.tile <= MapTileTile.WALL_WALL4) ||
            (mapTile.tile == MapTileTile.TELEPORT) ||
            (mapTile.tile == MapTileTile.BARREL);
        if (!isAllowed)
        {
            // Damage-1 shots dig dirt (4 hits) and push stones; other shots hitting a solid tile
            // only leave a wall-hit effect.
            if (shot.damage == 1)
            {
                if (mapTile.tile == MapTileTile.DIRT)
                {
                    mapTile.tileHealth--;
                    if (mapTile.tileHealth <= 0)
                    {
                        this.sfxSlimeHit.Play();
                        mapTile.tile = MapTileTile.FLOOR;
                        pixelExplosions.Add(testX, testY, PixelExplosions.Type.MINE_TOOL_HIT, 0);
                    }
                }
                else if (mapTile.tile == MapTileTile.STONE)
                {
                    // Hit stone from an angle
                    bool isValid = false;
                    // A stone moves only when the player stands in the same row or column, away
                    // from the player, into floor or lava without a crystal on the far side; each
                    // valid hit costs one of its 20 points.
                    int xTileHit = 0;
                    int yTileHit = 0;
                    if (CurrentPlayerTileX == xTile)
                    {
                        if (CurrentPlayerTileY > yTile)
                        {
                            // player is below ..so try above
                            if (IsFloorOrLava(xTile, yTile - 1))
                            {
                                isValid = true;
                                xTileHit = xTile;
                                yTileHit = yTile - 1;
                            }
                        }
                        else
                        {
                            if (IsFloorOrLava(xTile, yTile + 1))
                            {
                                isValid = true;
                                xTileHit = xTile;
                                yTileHit = yTile + 1;
                            }
                        }
                    }
                    else if (CurrentPlayerTileY == yTile)
                    {
                        if (CurrentPlayerTileX > xTile)
                        {
                            // player is to right ..so try left
                            if (IsFloorOrLava(xTile - 1, yTile))
                            {
                                isValid = true;
                                xTileHit = xTile - 1;
                                yTileHit = yTile;
                            }
                        }
                        else
                        {
                            if (IsFloorOrLava(xTile + 1, yTile))
                            {
                                isValid = true;
                                xTileHit = xTile + 1;
                                yTileHit = yTile;
                            }
                        }
                    }

                    if (isValid)
                    {
                        mapTile.tileHealth--;
                        if (mapTile.tileHealth <= 0)
                        {
                            sfxWall.Play();
                            // The stone leaves its underTile behind; the target gets a stone over
                            // its floor, or becomes floor if it was lava, so pushing a stone into
                            // lava fills it. Health resets to 20 for the next push.
                            mapTile.tile = mapTile.underTile;
                            MapTile mapTile2 = GetTile(xTileHit, yTileHit);
                            mapTile2.tileHealth = 20;
                            mapTile2.type = MapTileType.NONE;
                            if (mapTile2.tile > MapTileTile.FLOOR_FIRST && mapTile2.tile < MapTileTile.FLOOR_LAST)
                            {
                                mapTile2.underTile = mapTile2.tile;
                                mapTile2.tile = MapTileTile.STONE;
                            }
                            else
                            {
                                mapTile2.tile = MapTileTile.FLOOR;
                            }

                            // Any character within one tile of the target's top-left corner on
                            // both axes that no longer fits where it stands takes a 10000 hit.
                            foreach (Character chEnemy in this.enemies)
                            {
                                if (Math.Abs(chEnemy.x - xTileHit * tileWidthMulRatio) < tileWidthMulRatio 
                                    && Math.Abs(chEnemy.y - yTileHit * tileWidthMulRatio) < tileWidthMulRatio
                                    && !IsAllowedFixed(chEnemy))
                                {
                                    chEnemy.Hit(10000, true, 0);
                                }
                            }
                        }
                    }

                }
            }
            else
            {
                pixelExplosions.Add(testX, testY, PixelExplosions.Type.WALL_HIT, 0);
            }
        }

        // Slime absorbs the shot: each hit costs one point and the stage drops below 25, 10 and 3;
        // from 50, SLIME3 appears at 24, SLIME2 at 9, SLIME1 at 2, and the slime is gone at 0.
        if (mapTile.tile >= MapTileTile.SLIME1 && mapTile.tile <= MapTileTile.SLIME4)
        {
            pixelExplosions.Add(testX, testY, PixelExplosions.Type.SLIME_HIT, 0);
            mapTile.tileHealth--;
            if (mapTile.tileHealth <= 0)
            {
                this.sfxSlimeHit.Play();
                mapTile.tile = mapTile.underTile;
            }
            else if (mapTile.tileHealth < 3)
            {
                mapTile.tile = MapTileTile.SLIME1;
            }
            else if (mapTile.tileHealth < 10)
            {
                mapTile.tile = MapTileTile.SLIME2;
            }
            else if (mapTile.tileHealth < 25)
            {
                mapTile.tile = MapTileTile.SLIME3;
            }
            isAllowed = false;
        }
        else if (mapTile.tile >= MapTileTile.WALL_WALL1 && mapTile.tile <= MapTileTile.WALL_WALL4)
        {
            // Damage-1 shots repair breakable walls by 20 while below 4000, raising the stage when
            // passing 1000, 2000 or 3000; e.g. 2990 becomes 3010 and WALL_WALL4. Other shots pass
            // through unchanged.
            if (shot.damage == 1)
            {
                if (mapTile.tileHealth < 4000)
                {
                    mapTile.tileHealth += 20;
                    pixelExplosions.Add(testX, testY, PixelExplosions.Type.WALL_HIT, 0);
                    if (mapTile.tileHealth > 3000)
                    {
                        mapTile.tile = MapTileTile.WALL_WALL4;
                    }
                    else if (mapTile.tileHealth > 2000)
                    {
                        mapTile.tile = MapTileTile.WALL_WALL3;
                    }
                    else if (mapTile.tileHealth > 1000)
                    {
                        mapTile.tile = MapTileTile.WALL_WALL2;
                    }
                }
            }
        }
        else if (mapTile.tile == MapTileTile.TELEPORT)
        {
            // A visible shot is shifted by the offset between this tile and its partner plus 1.1
            // tiles along its heading, so it leaves beyond the partner tile.
            if (shot.isVisible)
            {
                (int, int) newCoords = GetTeleportTarget(mapTile);
                double rot = Math.Atan2(shot.dy, shot.dx);
                double newX = Math.Cos(rot) * tileWidthMulRatio * 1.1f;
                double newY = Math.Sin(rot) * tileWidthMulRatio * 1.1f;
                shot.x += (float) newX + (newCoords.Item1 - xTile) * tileWidthMulRatio;
                shot.y += (float) newY + (newCoords.Item2 - yTile) * tileWidthMulRatio;
            }
        }
        else if (mapTile.tile == MapTileTile.BARREL)
        {
            // A barrel loses the shot's damage; at 0 or below it turns into its underTile and
            // spawns a dynamite explosion.
            mapTile.tileHealth -= shot.damage;
            if (mapTile.tileHealth <= 0)
            {
                this.sfxExplosion.Play();
                mapTile.tile = mapTile.underTile;
                pixelExplosions.Add(testX, testY, PixelExplosions.Type.EXPLOSION_DYNAMITE, 0);
            }
            isAllowed = false;
        }
        return isAllowed;
    }


    /// <summary>
    /// Moves and bounces shells. Off the map, slime and dirt stop the shell dead. Elsewhere when
    /// blocked: if keeping the old x clears the way, dx flips; else if keeping the old y clears it,
    /// dy flips; else the shell stops. Lava deletes shells whose timer is above 70, and teleports
    /// shift them like shots.
    /// </summary>
    internal bool IsAllowedShellXY(Shell sh)
    {
        bool isAllowed;
        float testX = sh.x + sh.dx;
        float testY = sh.y + sh.dy;
        double rot;
        double newX;
        double newY;
        int xTile;
        int yTile;

        MapTile mapTile = GetTile((int) (testX / tileWidthMulRatio), (int) (testY / tileWidthMulRatio));
        if (mapTile == null || (mapTile.tile >= MapTileTile.SLIME1 && mapTile.tile <= MapTileTile.SLIME4) || mapTile.tile == MapTileTile.DIRT)
        {
            sh.dx = 0;
            sh.dy = 0;
            sh.da = 0;
            return false;
        }
        isAllowed = (mapTile.tile > MapTileTile.FLOOR_FIRST && mapTile.tile < MapTileTile.FLOOR_LAST) ||
            (mapTile.tile == MapTileTile.LAVA || mapTile.type == MapTileType.OBJECT || mapTile.tile == MapTileTile.TELEPORT) ||
            (mapTile.tile >= MapTileTile.WALL_WALL1 && mapTile.tile <= MapTileTile.WALL_WALL4);
        if (!isAllowed)
        {
            mapTile = GetTile((int)(sh.x / tileWidthMulRatio), (int) (testY/ tileWidthMulRatio));
            isAllowed = (mapTile.tile > MapTileTile.FLOOR_FIRST && mapTile.tile < MapTileTile.FLOOR_LAST) ||
            (mapTile.tile == MapTileTile.LAVA || mapTile.type == MapTileType.OBJECT || mapTile.tile == MapTileTile.TELEPORT) ||
            (mapTile.tile >= MapTileTile.WALL_WALL1 && mapTile.tile <= MapTileTile.WALL_WALL4);
            {
                if (!isAllowed)
                {
                    mapTile = GetTile((int) (testX/ tileWidthMulRatio), (int)(sh.y/ tileWidthMulRatio));
                    if (mapTile == null)
                    {
                        return false;
                    }
                    isAllowed = (mapTile.tile > MapTileTile.FLOOR_FIRST && mapTile.tile < MapTileTile.FLOOR_LAST) ||
                        (mapTile.tile == MapTileTile.LAVA || mapTile.type == MapTileType.OBJECT || mapTile.tile == MapTileTile.TELEPORT) ||
                        (mapTile.tile >= MapTileTile.WALL_WALL1 && mapTile.tile <= MapTileTile.WALL_WALL4);
                    if (!isAllowed)
                    {
                        sh.dx = 0;
                        sh.dy = 0;
                        sh.da = 0;
                    }
                    else
                    {
                        sh.dy = -sh.dy;
                    }
                }
                else
                {
                    sh.dx = -sh.dx;
                }
            }
        }
        else if (mapTile.tile == MapTileTile.LAVA)
        {
            if (sh.timer > 70)
            {
                sh.willDelete =  true;
            }
        }
        else if (mapTile.tile == MapTileTile.TELEPORT)
        {
            (int, int) newCoords = GetTeleportTarget(mapTile);
            rot = Math.Atan2(sh.dy, sh.dx);
            newX = Math.Cos(rot) * tileWidthMulRatio * 1.1f;
            newY = Math.Sin(rot) * tileWidthMulRatio * 1.1f;
            xTile = (int) (testX / tileWidthMulRatio);
            yTile = (int) (testY / tileWidthMulRatio);
            sh.x += (float) newX + (newCoords.Item1 - xTile) * tileWidthMulRatio;
            sh.y += (float) newY + (newCoords.Item2 - yTile) * tileWidthMulRatio;
        }
        return isAllowed;
    }


    /// <summary>
    /// Explosion pixels travel over floors, lava, pickups, slime, dirt and barrels and are marked
    /// for deletion at anything else; off the map they are refused without being marked.
    /// </summary>
    internal bool IsAllowedPixelXY(PixelExplosions.PixelExplosion.Pixel pix)
    {
        bool isAllowed;

        float testX = pix.x + pix.dx;
        float testY = pix.y + pix.dy;

        MapTile mapTile = GetTile((int) (testX / tileWidthMulRatio), (int) (testY / tileWidthMulRatio));
        if (mapTile == null)
        {
            return false;
        }

        isAllowed = (mapTile.tile > MapTileTile.FLOOR_FIRST && mapTile.tile < MapTileTile.FLOOR_LAST) ||
            (mapTile.tile == MapTileTile.LAVA || mapTile.type == MapTileType.OBJECT) ||
            (mapTile.tile >= MapTileTile.SLIME1 && mapTile.tile <= MapTileTile.SLIME4) ||
            mapTile.tile == MapTileTile.DIRT ||
            mapTile.tile == MapTileTile.BARREL;
        if (!isAllowed)
        {
            pix.willDelete =true;
        }
        return isAllowed;
    }


    /// <summary>
    /// Splatter passes stones, teleports and spawners as well but not dirt; lava accepts it and
    /// then marks it for deletion.
    /// </summary>
    internal bool IsAllowedSplatterXY(PixelExplosions.PixelExplosion.Pixel pix)
    {
        bool isAllowed;

        float testX = pix.x + pix.dx;
        float testY = pix.y + pix.dy;

        MapTile mapTile = GetTile((int) (testX / tileWidthMulRatio), (int) (testY / tileWidthMulRatio));
        if (mapTile == null)
        {
            return false;
        }

        isAllowed = (mapTile.tile > MapTileTile.FLOOR_FIRST && mapTile.tile < MapTileTile.FLOOR_LAST) ||
            (mapTile.tile == MapTileTile.LAVA || mapTile.type == MapTileType.OBJECT) ||
            (mapTile.tile >= MapTileTile.SLIME1 && mapTile.tile <= MapTileTile.SLIME4) ||
            mapTile.tile == MapTileTile.STONE ||
            mapTile.tile == MapTileTile.TELEPORT ||
            mapTile.tile == MapTileTile.BARREL ||
            mapTile.tile == MapTileTile.SPAWNER;
        if (mapTile.tile == MapTileTile.LAVA)
        {
            pix.willDelete = true;
        }
        return isAllowed;
    }


    internal bool IsExit()
    {
        return this.isExit;
    }


    /// <summary>
    /// True when any alive ground character, the player included, is within its scaled hit radius
    /// plus half a tile of the shell.
    /// </summary>
    internal bool CheckEnemyNear(Shell sh)
    {
        foreach (Character ch in this.enemies)
        {
            if (!ch.IsFlying && ch.IsAlive)
            {
                if (Math.Sqrt((ch.x - sh.x) * (ch.x - sh.x) + (ch.y - sh.y) * (ch.y - sh.y)) < (ch.hitRadius * ratio + tileWidthMulRatio / 2))
                {
                    return true;
                }
            }
        }
        return false;
    }


    /// <summary>
    /// Applies one explosion pixel: shakes the next frame by up to its width, damages every alive
    /// ground character in range, the player included, by half the pixel's counter, and wears down
    /// dirt, barrels or slime on its tile by one point. A barrel reaching 0 adds a new dynamite
    /// explosion, so barrels can set each other off.
    /// </summary>
    internal void DoExplosionHit(PixelExplosions.PixelExplosion.Pixel pix)
    {
        this.rumbleX = this.rand.Next(0, (int)pix.width);
        this.rumbleY = this.rand.Next(0, (int)pix.width);
        foreach (Character ch in this.enemies)
        {
            if (!ch.IsFlying && ch.IsAlive)
            {
                if (Math.Sqrt((ch.x - pix.x) * (ch.x - pix.x) + (ch.y - pix.y) * (ch.y - pix.y)) < (ch.hitRadius * ratio + pix.width / 2))
                {
                    if (ch.IsFXHitLimit())
                    {
                        pixelExplosions.Add(pix.x, pix.y, PixelExplosions.Type.ENEMY_HIT, (float)Math.Atan2(pix.dy, pix.dx));
                    }
                    ch.Hit(pix.counter / 2, false, 0);
                }
            }
        }

        MapTile mapTile = GetTile((int) (pix.x / tileWidthMulRatio), (int) (pix.y / tileWidthMulRatio));
        {
            if (mapTile.tile == MapTileTile.DIRT)
            {
                mapTile.tileHealth--;
                if (mapTile.tileHealth <= 0)
                {
                    if (sfxSlimeLimit <= 0)
                    {
                        sfxSlimeLimit = 20;
                        this.sfxSlimeHit.Play();
                    }
                    mapTile.tile = MapTileTile.FLOOR;
                    return;
                }
            }
            else if (mapTile.tile == MapTileTile.BARREL)
            {
                mapTile.tileHealth--;
                if (mapTile.tileHealth <= 0)
                {
                    this.sfxExplosion.Play();
                    mapTile.tile = mapTile.underTile;
                    pixelExplosions.Add(pix.x, pix.y, PixelExplosions.Type.EXPLOSION_DYNAMITE, 0);
                    return;
                }
            }
            else if (mapTile.tile >= MapTileTile.SLIME1 && mapTile.tile <= MapTileTile.SLIME4)
            {
                mapTile.tileHealth--;
                if (mapTile.tileHealth <= 0)
                {
                    if (sfxSlimeLimit <= 0)
                    {
                        sfxSlimeLimit = 20;
                        this.sfxSlimeHit.Play();
                    }
                    mapTile.tile = mapTile.underTile;
                    return;
                }
                else if (mapTile.tileHealth < 3)
                {
                    mapTile.tile = MapTileTile.SLIME1;
                    return;
                }
                else if (mapTile.tileHealth < 10)
                {
                    mapTile.tile = MapTileTile.SLIME2;
                    return;
                }
                else if (mapTile.tileHealth < 25)
                {
                    mapTile.tile = MapTileTile.SLIME3;
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Same as DoExplosionHit except that only the player can be damaged.
    /// </summary>
    internal void DoFireballExplosionHit(PixelExplosions.PixelExplosion.Pixel pix)
    {
        this.rumbleX = this.rand.Next(0, (int) pix.width);
        this.rumbleY = this.rand.Next(0, (int) pix.width);

        Character thePlayer = this.thePlayer;

        if (Math.Sqrt((thePlayer.x - pix.x) * (thePlayer.x - pix.x) + (thePlayer.y - pix.y) * (thePlayer.y - pix.y)) < (thePlayer.hitRadius * ratio + pix.width / 2))
        {
            if (thePlayer.IsFXHitLimit())
            {
                pixelExplosions.Add(pix.x, pix.y, PixelExplosions.Type.ENEMY_HIT, (float)Math.Atan2(pix.dy, pix.dx));
            }
            thePlayer.Hit(pix.counter / 2, false, 0);
        }

        MapTile mapTile = GetTile((int) (pix.x / tileWidthMulRatio), (int) (pix.y / tileWidthMulRatio));
        {
            if (mapTile.tile == MapTileTile.DIRT)
            {
                mapTile.tileHealth--;
                if (mapTile.tileHealth <= 0)
                {
                    if (sfxSlimeLimit <= 0)
                    {
                        sfxSlimeLimit = 20;
                        this.sfxSlimeHit.Play();
                    }
                    mapTile.tile = MapTileTile.FLOOR;
                    return;
                }
            }
            else if (mapTile.tile == MapTileTile.BARREL)
            {
                mapTile.tileHealth--;
                if (mapTile.tileHealth <= 0)
                {
                    this.sfxExplosion.Play();
                    mapTile.tile = mapTile.underTile;
                    pixelExplosions.Add(pix.x, pix.y, PixelExplosions.Type.EXPLOSION_DYNAMITE, 0);
                    return;
                }
            }
            else if (mapTile.tile >= MapTileTile.SLIME1 && mapTile.tile <= MapTileTile.SLIME4)
            {
                mapTile.tileHealth--;
                if (mapTile.tileHealth <= 0)
                {
                    if (sfxSlimeLimit <= 0)
                    {
                        sfxSlimeLimit = 20;
                        this.sfxSlimeHit.Play();
                    }
                    mapTile.tile = mapTile.underTile;
                    return;
                }
                else if (mapTile.tileHealth < 3)
                {
                    mapTile.tile = MapTileTile.SLIME1;
                    return;
                }
                else if (mapTile.tileHealth < 10)
                {
                    mapTile.tile = MapTileTile.SLIME2;
                    return;
                }
                else if (mapTile.tileHealth < 25)
                {
                    mapTile.tile = MapTileTile.SLIME3;
                    return;
                }
            }
        }
    }


    /// <summary>
    /// Box of 20 tiles across and 14 down on each side of the player, 40 by 40 in waves and wall
    /// levels; e.g. 1920 by 1344 pixels each way with 96-pixel tiles. Enemies outside it are
    /// neither updated nor drawn unless flying.
    /// </summary>
    public bool IsWithinDist(float testX, float testY, Player player)
    {
        int distX = (int) (tileWidthMulRatio * 20.0f);
        int distY = (int) (tileWidthMulRatio * 14.0f);
        if (this.isWall || this.isWaves)
        {
            distX = (int) (tileWidthMulRatio * 40.0f);
            distY = (int) (tileWidthMulRatio * 40.0f);
        }
        return (testX > player.x - distX && testX < player.x + distX && testY > player.y - distY && testY < player.y + distY);
    }


    /// <summary>
    /// Smaller box of 17 by 10 tiles each way, widened to 40 by 40 in waves and wall levels.
    /// </summary>
    public bool IsWithinCloseDist(float testX, float testY, Player player)
    {
        int distX = (int) (tileWidthMulRatio * 17.0f);
        int distY = (int) (tileWidthMulRatio * 10.0f);
        if (this.isWall || this.isWaves)
        {
            distX = (int) (tileWidthMulRatio * 40.0f);
            distY = (int) (tileWidthMulRatio * 40.0f);
        }
        return (testX > player.x - distX && testX < player.x + distX && testY > player.y - distY && testY < player.y + distY);
    }


    /// <summary>
    /// Advances one frame: spreads slime, updates enemies near the player, keeps the HUD enemy
    /// count, removes deleted characters, then updates effects, environment pieces, the sound
    /// cooldown and the waves or wall manager.
    /// </summary>
    internal void Update(Player player)
    {

        if (mapHasSlime)
        {
            // A quarter of the columns is processed per call, e.g. width 40 does 0-9, 10-19,
            // 20-29, 30-39 and then wraps. Each slime tile has a 1 in 120 chance to pick a random
            // cell in its 3x3 area; plain floor without a crystal there becomes SLIME2 with 5
            // points and hurts the player standing on it.
            for (int i = slimeStartLeft; i < slimeStartLeft + map.width / 4; i++)
            {
                for (int j = 0; j < map.height; j++)
                {
                    MapTile mapTile = GetTile(i, j);
                    if (mapTile != null && (mapTile.tile >= MapTileTile.SLIME1 && mapTile.tile <= MapTileTile.SLIME4) && rand.Next(0, 120) == 0)
                    {
                        // take a random direction and dest, see if it's next to a floor
                        int x = rand.Next(0, 3);
                        int y = rand.Next(0, 3);
                        int xNew = i - 1 + x;
                        int yNew = j - 1 + y;
                        MapTile mapTile2 = GetTile(xNew, yNew);
                        if (mapTile2 != null && (mapTile2.tile > MapTileTile.FLOOR_FIRST && mapTile2.tile < MapTileTile.FLOOR_LAST) && !mapTile2.hasCrystal)
                        {
                            mapTile2.underTile = mapTile2.tile;
                            mapTile2.tile = MapTileTile.SLIME2;
                            mapTile2.tileHealth = 5;
                            if ((int) (player.x / tileWidthMulRatio) == xNew && (int) (player.y / tileWidthMulRatio) == yNew)
                            {
                                player.Hit(Character.SLIME_HIT, true, 0);
                            }
                        }
                    }
                }
            }
            slimeStartLeft += map.width / 4;
            if (slimeStartLeft > map.width - 1)
            {
                slimeStartLeft = 0;
            }
        }

        // Counts every alive Enemy, flies included.
        this.numEnemiesAlive = 0;

        foreach (Character ch in this.enemies)
        {
            if (ch is Enemy)
            {
                Enemy e = (Enemy) ch;
                if (e.IsAlive)
                {
                    this.numEnemiesAlive++;
                }
                e.UpdateHits();
                if (e.IsFlying || IsWithinDist(e.x, e.y, player))
                {
                    e.Update(this, player.x, player.y);
                }
            }
        }

        // Deaths since the last call are subtracted from the HUD count, clamped at zero, and the
        // pling plays when it reaches zero; only normal levels track this.
        if (!this.isExit && player.IsAlive && !this.isWaves && !this.isWall)
        {
            if (this.numEnemiesAlive != this.numLastEnemiesAlive)
            {
                this.numEnemies -= (this.numLastEnemiesAlive - this.numEnemiesAlive);
                if (this.numEnemies < 0)
                {
                    this.numEnemies = 0;
                }
                if (this.numEnemies == 0)
                {
                    this.sfxPling.Play();
                }
                this.numLastEnemiesAlive = this.numEnemiesAlive;
            }
        }

        // Removed back to front so RemoveAt does not shift entries not yet visited.
        for (int i = enemies.Count - 1; i >= 0; i--)
        {
            if (enemies[i].WillDelete)
            {
                enemies.RemoveAt(i);
            }
        }

        this.pixelExplosions.Update();
        this.fireballs.Update(this, thePlayer);

        foreach (Environ ev in this.environment)
        {
            ev.Update(this, thePlayer);
        }

        sfxSlimeLimit--;

        if (this.isWaves)
        {
            this.waveMgr.Update(this, thePlayer);
        }

        if (this.isWall)
        {
            this.wallMgr.Update(this, thePlayer);
            // Counts down the 160-call delay set when the wall game over began; IsWallGameOver
            // turns true at 0.
            if (this.wallGameOverCounter > 0)
            {
                this.wallGameOverCounter--;
            }
        }
    }


    /// <summary>
    /// Draws the level around the player in layers: floors, crystals and under-floors; trigger
    /// highlights; dead enemies, player splatter and settled particles; living ground enemies,
    /// shells, shots and the player; glows; environment pieces; walls and doors with their
    /// quarters; fireballs, active particles and flying enemies; then the manager overlay or the
    /// HUD counters.
    /// </summary>
    internal void Draw(SpriteBatch sb, Player player, Shots shots)
    {
        int cameraShiftX = 0;
        int cameraShiftY = 0;

        // Camera top-left so the player is centred; it is clamped below, and cameraShift keeps how
        // far the player sits off centre. E.g. screen 1280, level 3000, player x 200: startX -440
        // clamps to 0, shift is -440, and the player is drawn at 640 - 440 = 200.
        int startX = (int) player.x - screenWidth / 2;
        int startY = (int) player.y - screenHeight / 2;

        // Check if we are smaller than viewport, and if so, center it and stop scroll
        if (screenWidth >= map.levelWidth)
        {
            // A level narrower than the screen is centred: with level 1000 and player x 200,
            // startX becomes -140, the shift -300, and the player is drawn at 640 - 300 = 340,
            // which is 200 + 140.
            cameraShiftX = startX + (screenWidth - map.levelWidth) / 2;
            startX = -(screenWidth - map.levelWidth) / 2;
        }
        else if (startX < 0)
        {
            cameraShiftX = startX;
            startX = 0;
        }
        else if (startX > map.levelWidth - screenWidth)
        {
            cameraShiftX = (startX - (map.levelWidth - screenWidth));
            startX = map.levelWidth - screenWidth;
        }

        if (screenHeight >= map.levelHeight)
        {
            cameraShiftY = startY + (screenHeight - map.levelHeight) / 2;
            startY = -(screenHeight - map.levelHeight) / 2;
        }
        else if (startY < 0)
        {
            cameraShiftY = startY;
            startY = 0;
        }
        else if (startY > map.levelHeight - screenHeight)
        {
            cameraShiftY = (startY - (map.levelHeight - screenHeight));
            startY = map.levelHeight - screenHeight;
        }

        // Drawing starts one tile early so a partly visible tile at the edge is covered; e.g.
        // startX 200 with 64-pixel tiles starts at tile 2 at pixel 128, and every column is drawn
        // 72 pixels left of its grid spot.
        int startTilesX = (int) (startX / tileWidthMulRatio) - 1;
        int startTilesSubX = (int) (startTilesX * tileWidthMulRatio);
        int shiftTilesSubX = startX - startTilesSubX;

        int startTilesY = (int) (startY / tileWidthMulRatio) - 1;
        int startTilesSubY = (int) (startTilesY * tileWidthMulRatio);
        int shiftTilesSubY = startY - startTilesSubY;

        // The shake from the last explosion hit is applied once and cleared.
        shiftTilesSubX += rumbleX;
        shiftTilesSubY += rumbleY;
        rumbleX = 0;
        rumbleY = 0;

        int drawX, drawY;
        MapTile mapTile;

        // Draw floor on screen
        for (int i = 0; i < numTilesX + 4; i++)
        {
            for (int j = 0; j < numTilesY + 4; j++)
            {
                drawX = (int) (i * tileWidthMulRatio) - shiftTilesSubX;
                drawY = (int) (j * tileWidthMulRatio) - shiftTilesSubY;
                mapTile = GetTile(i + startTilesX, j + startTilesY);
                if (mapTile != null)
                {
                    // First pass covers tiles below DRAW_FIRST: floors, lava, breakable walls and
                    // pickups, with the underTile floor (or FLOOR) beneath pickups and a coloured
                    // highlight under keys.
                    if (mapTile.tile > MapTileTile.NONE && mapTile.tile < MapTileTile.DRAW_FIRST)
                    {
                        dstRect.X = drawX;
                        dstRect.Y = drawY;
                        if (mapTile.type == MapTileType.OBJECT)
                        {
                            if (mapTile.underTile > MapTileTile.FLOOR_FIRST && mapTile.underTile < MapTileTile.FLOOR_LAST)
                            {
                                sb.Draw(tiles[(int) mapTile.underTile], dstRect, Color.White);
                            }
                            else
                            {
                                sb.Draw(tiles[(int) MapTileTile.FLOOR], dstRect, Color.White);
                            }
                            if (mapTile.tile == MapTileTile.KEY_BLUE)
                            {
                                sb.Draw(highlightTexture, dstRect, Color.Blue);
                            }
                            else if (mapTile.tile == MapTileTile.KEY_RED)
                            {
                                sb.Draw(highlightTexture, dstRect, Color.Red);
                            }
                            else if (mapTile.tile == MapTileTile.KEY_YELLOW)
                            {
                                sb.Draw(highlightTexture, dstRect, Color.Yellow);
                            }
                            else if (mapTile.tile == MapTileTile.KEY_GREEN)
                            {
                                sb.Draw(highlightTexture, dstRect, Color.Green);
                            }
                            else if (mapTile.tile == MapTileTile.KEY_PURPLE)
                            {
                                sb.Draw(highlightTexture, dstRect, Color.Magenta);
                            }
                        }
                        else if (mapTile.tile == MapTileTile.LAVA)
                        {
                            // Lava is drawn shifted a sixth of a tile right and down.
                            dstRect.X += (int) (tileWidthMulRatio / 6);
                            dstRect.Y += (int) (tileWidthMulRatio / 6);
                        }

                        sb.Draw(tiles[(int) mapTile.tile], dstRect, Color.White);
                    }

                    else if (
                        mapTile.tile == MapTileTile.TELEPORT ||
                        mapTile.tile == MapTileTile.STONE ||
                        mapTile.tile == MapTileTile.BARREL ||
                        mapTile.tile == MapTileTile.SPAWNER ||
                        (mapTile.tile > MapTileTile.FIRST_DOOR && mapTile.tile < MapTileTile.LAST_DOOR))
                    {
                        // Stones, barrels, spawners, teleports and door shapes get their floor
                        // from underTile here, beneath everything drawn later.
                        dstRect.X = drawX;
                        dstRect.Y = drawY;

                        if (mapTile.underTile > MapTileTile.FLOOR_FIRST && mapTile.underTile < MapTileTile.FLOOR_LAST)
                        {
                            sb.Draw(tiles[(int) mapTile.underTile], dstRect, Color.White);
                        }
                        else
                        {
                            sb.Draw(tiles[(int) MapTileTile.FLOOR], dstRect, Color.White);
                        }
                    }
                    // An edged wall gets its underTile floor painted first; walls without quarters
                    // or without a floor kind get nothing here.
                    if (mapTile.tile == MapTileTile.WALL && mapTile.subTiles != null && mapTile.underTile > MapTileTile.FLOOR_FIRST && mapTile.underTile < MapTileTile.FLOOR_LAST)
                    {
                        dstRect.X = drawX;
                        dstRect.Y = drawY;
                        sb.Draw(tiles[(int) mapTile.underTile], dstRect, Color.White);
                    }

                    // Each crystal tile counts frames in tileCounter: 381 to 400 frame 1, 401 to
                    // 420 frame 2, 421 to 440 frame 1, then back to 0 and frame 0; at 380 or below
                    // the shared sprite keeps the frame it last had.
                    if (mapTile.hasCrystal)
                    {
                        int type = mapTile.crystalType;
                        mapTile.tileCounter++;
                        if (mapTile.tileCounter > 440)
                        {
                            mapTile.tileCounter = 0;
                            crystals[type].SetSprite(0);
                        }
                        if (mapTile.tileCounter > 420)
                        {
                            crystals[type].SetSprite(1);
                        }
                        else if (mapTile.tileCounter > 400)
                        {
                            crystals[type].SetSprite(2);
                        }
                        else if (mapTile.tileCounter > 380)
                        {
                            crystals[type].SetSprite(1);
                        }
                        crystals[type].Draw(sb, (int) ((i + 0.5) * tileWidthMulRatio) - shiftTilesSubX, (int) ((j + 0.5) * tileWidthMulRatio) - shiftTilesSubY, 0);
                    }
                }
            }
        }

        // Draw highlights for triggers
        for (int i = 0; i < numTilesX + 2; i++)
        {
            for (int j = 0; j < numTilesY + 2; j++)
            {
                drawX = (int) (i * tileWidthMulRatio) - shiftTilesSubX;
                drawY = (int) (j * tileWidthMulRatio) - shiftTilesSubY;
                mapTile = GetTile(i + startTilesX, j + startTilesY);
                if (mapTile != null)
                {
                    if (mapTile.type == MapTileType.TRIGGER1A || mapTile.type == MapTileType.TRIGGER1B ||
                        mapTile.type == MapTileType.TRIGGER2A || mapTile.type == MapTileType.TRIGGER2B)
                    {
                        // The two-tile highlight is centred on the tile by starting half a tile up
                        // and left.
                        dstRect128.X = (drawX - (int) halfTileWidthMulRatio);
                        dstRect128.Y = (drawY - (int) halfTileWidthMulRatio);
                        sb.Draw(highlight128Texture, dstRect128, colorTrigger);
                    }
                }
            }
        }

        // Draw EnemiesDead
        foreach (Character ch in this.enemies)
        {
            // Dead ground enemies are drawn first so living ones and the player appear over them.
            if (ch is Enemy)
            {
                Enemy e = (Enemy) ch;
                if (IsWithinDist(e.x, e.y, player))
                {
                    if (!e.IsAlive && !e.IsFlying)
                    {
                        e.Draw(sb, startTilesSubX + shiftTilesSubX, startTilesSubY + shiftTilesSubY);
                    }
                }
            }
        }

        // A dead player is drawn here, below living enemies; splatter is added only while
        // ShouldSplatter is true.
        if (!player.IsAlive)
        {
            if (player.ShouldSplatter)
            {
                pixelExplosions.Add(player.x, player.y, PixelExplosions.Type.PLAYER_HIT, (float)(rand.NextDouble() * Math.PI * 2));
                pixelExplosions.Add(player.headX, player.headY, PixelExplosions.Type.PLAYER_HEAD_HIT, (float)(rand.NextDouble() * Math.PI * 2));
            }
            pixelExplosions.DrawPlayerSplatter(sb, startTilesSubX + shiftTilesSubX, startTilesSubY + shiftTilesSubY);
            player.Draw(sb, screenWidth / 2 + cameraShiftX, screenHeight / 2 + cameraShiftY, startTilesSubX + shiftTilesSubX, startTilesSubY + shiftTilesSubY);

        }
        pixelExplosions.DrawInactive(sb, startTilesSubX + shiftTilesSubX, startTilesSubY + shiftTilesSubY);

        // Draw Enemies
        foreach (Character ch in this.enemies)
        {
            if (ch is Enemy)
            {
                Enemy e = (Enemy) ch;
                if (e.IsAlive && !e.IsFlying)
                {
                    if (e.IsFlying || IsWithinDist(e.x, e.y, player))
                    {
                        e.Draw(sb, startTilesSubX + shiftTilesSubX, startTilesSubY + shiftTilesSubY);
                        if (IsDrawDebug)
                        {
                            HitCircle[] hitList = e.hitList;
                            int count = hitList.Length;
                            for (int j = 0; j < count; j++)
                            {
                                HitCircle ht = hitList[j];
                                circle.SetDisplaySize((int) (ht.radius * 2 * ratio), (int) (ht.radius * 2 * ratio));
                                circle.Draw(sb, e.x + (float) (Math.Cos(e.angle + ht.angle) * ht.dist * ratio) - (startTilesSubX + shiftTilesSubX), e.y + (float) (Math.Sin(e.angle + ht.angle) * ht.dist * ratio) - (startTilesSubY + shiftTilesSubY), 0);
                            }
                            Numbers.Draw(sb, e.x - (startTilesSubX + shiftTilesSubX), e.y - (startTilesSubY + shiftTilesSubY), e.health, Color.White);
                        }
                    }
                }
            }
        }

        player.DrawShells(sb, startTilesSubX + shiftTilesSubX, startTilesSubY + shiftTilesSubY);
        shots.Draw(sb, startTilesSubX + shiftTilesSubX, startTilesSubY + shiftTilesSubY);

        if (player.IsAlive)
        {
            player.Draw(sb, screenWidth / 2 + cameraShiftX, screenHeight / 2 + cameraShiftY, startTilesSubX + shiftTilesSubX, startTilesSubY + shiftTilesSubY);
            if (IsDrawDebug)
            {
                HitCircle[] hitList = player.hitList;
                int count = hitList.Length;
                for (int j = 0; j < count; j++)
                {
                    HitCircle ht = hitList[j];
                    circle.SetDisplaySize((int) (ht.radius * 2 * ratio), (int) (ht.radius * 2 * ratio));
                    circle.Draw(sb, player.x + (float) (Math.Cos(player.angle + ht.angle) * ht.dist * ratio) - (startTilesSubX + shiftTilesSubX), player.y + (float) (Math.Sin(player.angle + ht.angle) * ht.dist * ratio) - (startTilesSubY + shiftTilesSubY), 0);
                }
            }
        }

        for (int i = 0; i < numTilesX + 2; i++)
        {
            for (int j = 0; j < numTilesY + 2; j++)
            {
                drawX = (int) (i * tileWidthMulRatio) - shiftTilesSubX;
                drawY = (int) (j * tileWidthMulRatio) - shiftTilesSubY;
                mapTile = GetTile(i + startTilesX, j + startTilesY);
                if (mapTile != null)
                {
                    // Doors get a two-tile highlight in their key colour and the exit a pulsing
                    // grey one.
                    if (mapTile.tile > MapTileTile.FIRST_DOOR && mapTile.tile < MapTileTile.LAST_DOOR)
                    {
                        dstRect128.X = (drawX - (int) halfTileWidthMulRatio);
                        dstRect128.Y = (drawY - (int) halfTileWidthMulRatio);
                        if (mapTile.type == MapTileType.DOOR_BLUE)
                        {
                            sb.Draw(highlight128Texture, dstRect128, Color.Blue);
                        }
                        else if (mapTile.type == MapTileType.DOOR_RED)
                        {
                            sb.Draw(highlight128Texture, dstRect128, Color.Red);
                        }
                        else if (mapTile.type == MapTileType.DOOR_YELLOW)
                        {
                            sb.Draw(highlight128Texture, dstRect128, Color.Yellow);
                        }
                        else if (mapTile.type == MapTileType.DOOR_GREEN)
                        {
                            sb.Draw(highlight128Texture, dstRect128, Color.Green);
                        }
                        else if (mapTile.type == MapTileType.DOOR_PURPLE)
                        {
                            sb.Draw(highlight128Texture, dstRect128, Color.Magenta);
                        }
                        else if (mapTile.tile == MapTileTile.EXIT)
                        {
                            // Brightness and alpha both follow exitGlow; on reaching
                            // exitGlowTarget a new target in 128..254 is drawn.
                            exitGlowColor = Color.FromNonPremultiplied(exitGlow, exitGlow, exitGlow, exitGlow);
                            sb.Draw(highlight128Texture, dstRect128, exitGlowColor);
                            if (exitGlow == exitGlowTarget)
                            {
                                exitGlowTarget = (byte) rand.Next(128, 255);
                            }
                            else if (exitGlow < exitGlowTarget)
                            {
                                exitGlow++;
                            }
                            else
                            {
                                exitGlow--;
                            }
                        }
                    }
                    else
                    {
                        if (mapTile.tile == MapTileTile.LAVA)
                        {
                            // Lava glow: tileHealth drifts one step per frame toward tileCounter,
                            // and a new random target in 100..254 is picked on arrival.
                            dstRect192.X = (drawX - (int) tileWidthMulRatio);
                            dstRect192.Y = (drawY - (int) tileWidthMulRatio);
                            if (mapTile.tileHealth == mapTile.tileCounter)
                            {
                                mapTile.tileCounter = rand.Next(100, 255);
                            }
                            if (mapTile.tileHealth < mapTile.tileCounter)
                            {
                                mapTile.tileHealth++;
                            }
                            else if (mapTile.tileHealth > mapTile.tileCounter)
                            {
                                mapTile.tileHealth--;
                            }
                            // Themes 1, 2 and 3 have their own glow colours and blend; every other
                            // theme glows red.
                            switch (this.currentEpisode)
                            {
                                case 1:
                                    {
                                        Color lavaGlowColor = Color.FromNonPremultiplied(0, mapTile.tileHealth, mapTile.tileHealth / 2, 100);
                                        sb.Draw(highlight192Texture, dstRect192, lavaGlowColor);
                                        break;
                                    }
                                case 2:
                                    {
                                        Color lavaGlowColor = Color.FromNonPremultiplied(0, mapTile.tileHealth / 6, mapTile.tileHealth / 4, 164);
                                        sb.Draw(highlight192TextureDark, dstRect192, lavaGlowColor);
                                        break;
                                    }
                                case 3:
                                    {
                                        Color lavaGlowColor = Color.FromNonPremultiplied(mapTile.tileHealth / 2, mapTile.tileHealth / 3, 0, 255);
                                        sb.Draw(highlight192Texture, dstRect192, lavaGlowColor);
                                        break;
                                    }
                                default:
                                    {
                                        Color lavaGlowColor = Color.FromNonPremultiplied(mapTile.tileHealth, 0, 0, 255);
                                        sb.Draw(highlight192Texture, dstRect192, lavaGlowColor);
                                        break;
                                    }
                            }
                        }
                        else if (mapTile.tile >= MapTileTile.SLIME1 && mapTile.tile <= MapTileTile.SLIME4)
                        {
                            dstRect192.X = (drawX - (int) tileWidthMulRatio);
                            dstRect192.Y = (drawY - (int) tileWidthMulRatio);
                            sb.Draw(highlight192Texture, dstRect192, slimeColor);
                        }
                        else if (mapTile.tile == MapTileTile.TELEPORT)
                        {
                            dstRect192.X = (drawX - (int) tileWidthMulRatio);
                            dstRect192.Y = (drawY - (int) tileWidthMulRatio);
                            sb.Draw(highlight192Texture, dstRect192, teleportColor);
                        }
                        else if (mapTile.tile == MapTileTile.SPAWNER)
                        {
                            dstRect128.X = (drawX - (int) halfTileWidthMulRatio);
                            dstRect128.Y = (drawY - (int) halfTileWidthMulRatio);
                            exitGlowColor = Color.FromNonPremultiplied(exitGlow, 0, 0, exitGlow);
                            sb.Draw(highlight128Texture, dstRect128, exitGlowColor);
                            if (exitGlow == exitGlowTarget)
                            {
                                exitGlowTarget = (byte) rand.Next(128, 255);
                            }
                            else if (exitGlow < exitGlowTarget)
                            {
                                exitGlow++;
                            }
                            else
                            {
                                exitGlow--;
                            }
                        }
                    }
                }
            }
        }

        foreach ( Environ ev in this.environment)
        {
            ev.Draw(sb, startTilesSubX + shiftTilesSubX, startTilesSubY + shiftTilesSubY);
        }

        for (int i = 0; i < numTilesX + 2; i++)
        {
            for (int j = 0; j < numTilesY + 2; j++)
            {
                drawX = (int) (i * tileWidthMulRatio) - shiftTilesSubX;
                drawY = (int) (j * tileWidthMulRatio) - shiftTilesSubY;
                mapTile = GetTile(i + startTilesX, j + startTilesY);
                if (mapTile != null)
                {
                    // Late pass: every tile above DRAW_FIRST, that is doors, the exit, teleports,
                    // walls, dirt, stones, barrels, slime and spawners, drawn over the characters.
                    if (mapTile.tile > MapTileTile.DRAW_FIRST)
                    {
                        // An edged wall is drawn as four half-tile quarters, each taken from the
                        // matching quarter of its chosen texture.
                        if (mapTile.tile == MapTileTile.WALL && mapTile.subTiles != null)
                        {
                            subDstRect.X = drawX;
                            subDstRect.Y = drawY;
                            sb.Draw(subTiles[(int) mapTile.subTiles.upperLeft.subTex], subDstRect, subSrcRectUL, Color.White);
                            subDstRect.X = drawX + (int) halfTileWidthMulRatio;
                            subDstRect.Y = drawY;
                            sb.Draw(subTiles[(int) mapTile.subTiles.upperRight.subTex], subDstRect, subSrcRectUR, Color.White);
                            subDstRect.X = drawX;
                            subDstRect.Y = drawY + (int) halfTileWidthMulRatio;
                            sb.Draw(subTiles[(int) mapTile.subTiles.lowerLeft.subTex], subDstRect, subSrcRectLL, Color.White);
                            subDstRect.X = drawX + (int) halfTileWidthMulRatio;
                            subDstRect.Y = drawY + (int) halfTileWidthMulRatio;
                            sb.Draw(subTiles[(int) mapTile.subTiles.lowerRight.subTex], subDstRect, subSrcRectLR, Color.White);
                        }
                        else
                        {
                            dstRect.X = drawX;
                            dstRect.Y = drawY;
                            // End pieces of a door run get the middle piece drawn beneath them
                            // first.
                            if (mapTile.tile == MapTileTile.DOOR_HORIZ || mapTile.tile == MapTileTile.DOOR_LEFT || mapTile.tile == MapTileTile.DOOR_RIGHT)
                            {
                                sb.Draw(tiles[(int) MapTileTile.DOOR_HORIZ_MID], dstRect, Color.White);
                            }
                            else if (mapTile.tile == MapTileTile.DOOR_VERT || mapTile.tile == MapTileTile.DOOR_TOP || mapTile.tile == MapTileTile.DOOR_BOTTOM)
                            {
                                sb.Draw(tiles[(int) MapTileTile.DOOR_VERT_MID], dstRect, Color.White);
                            }
                            sb.Draw(tiles[(int) mapTile.tile], dstRect, Color.White);
                            // A crystal buried in dirt shows faintly at alpha 48; the shared
                            // sprite's colour is restored afterwards so other crystals draw
                            // opaque.
                            if (mapTile.tile == MapTileTile.DIRT && mapTile.hasCrystal)
                            {
                                int type = mapTile.crystalType;
                                crystals[type].SetColor(Color.FromNonPremultiplied(255, 255, 255, 48));
                                crystals[type].Draw(sb, (int) ((i + 0.5) * tileWidthMulRatio) - shiftTilesSubX, (int) ((j + 0.5) * tileWidthMulRatio) - shiftTilesSubY, 0);
                                crystals[type].SetColor(Color.FromNonPremultiplied(255, 255, 255, 255));
                            }
                        }
                    }
                    // Floor quarters from FixEdgeForTile are drawn over whatever tile holds them.
                    if (mapTile.subTilesFloor != null)
                    {
                        if (mapTile.subTilesFloor.lowerRight != null)
                        {
                            subDstRect.X = drawX + (int) halfTileWidthMulRatio;
                            subDstRect.Y = drawY + (int) halfTileWidthMulRatio;
                            sb.Draw(subTiles[(int) mapTile.subTilesFloor.lowerRight.subTex], subDstRect, subSrcRectLR, Color.White);
                        }
                        if (mapTile.subTilesFloor.lowerLeft != null)
                        {
                            subDstRect.X = drawX;
                            subDstRect.Y = drawY + (int) halfTileWidthMulRatio;
                            sb.Draw(subTiles[(int) mapTile.subTilesFloor.lowerLeft.subTex], subDstRect, subSrcRectLL, Color.White);
                        }
                        if (mapTile.subTilesFloor.upperRight != null)
                        {
                            subDstRect.X = drawX + (int) halfTileWidthMulRatio;
                            subDstRect.Y = drawY;
                            sb.Draw(subTiles[(int) mapTile.subTilesFloor.upperRight.subTex], subDstRect, subSrcRectUR, Color.White);
                        }
                        if (mapTile.subTilesFloor.upperLeft != null)
                        {
                            subDstRect.X = drawX;
                            subDstRect.Y = drawY;
                            sb.Draw(subTiles[(int) mapTile.subTilesFloor.upperLeft.subTex], subDstRect, subSrcRectUL, Color.White);
                        }
                    }
                }
            }
        }

        this.fireballs.Draw(sb, startTilesSubX + shiftTilesSubX, startTilesSubY + shiftTilesSubY, highlightTexture, dstRect);
        this.pixelExplosions.DrawActive(sb, startTilesSubX + shiftTilesSubX, startTilesSubY + shiftTilesSubY);

        // Draw Flying Enemies
        foreach (Character ch in this.enemies)
        {
            if (ch is Enemy)
            {
                Enemy e = (Enemy) ch;
                if (e.IsFlying)
                {
                    e.Draw(sb, startTilesSubX + shiftTilesSubX, startTilesSubY + shiftTilesSubY);
                    if (IsDrawDebug)
                    {
                        HitCircle[] hitList = e.hitList;
                        int count = hitList.Length;
                        for (int j = 0; j < count; j++)
                        {
                            HitCircle ht = hitList[j];
                            circle.SetDisplaySize((int) (ht.radius * 2 * ratio), (int) (ht.radius * 2 * ratio));
                            circle.Draw(sb, e.x + (float) (Math.Cos(e.angle + ht.angle) * ht.dist * ratio) - (startTilesSubX + shiftTilesSubX), e.y + (float) (Math.Sin(e.angle + ht.angle) * ht.dist * ratio) - (startTilesSubY + shiftTilesSubY), 0);
                        }
                    }
                }
            }
        }

        // Waves and wall levels draw their own overlay; other levels show the crystal and enemy
        // counters.
        if (this.isWaves)
        {
            this.waveMgr.Draw(sb, screenWidth, screenHeight, tileWidthMulRatio, startTilesSubX + shiftTilesSubX, startTilesSubY + shiftTilesSubY);
        }
        else if (this.isWall)
        {
            this.wallMgr.Draw(sb, screenWidth, screenHeight, tileWidthMulRatio, startTilesSubX + shiftTilesSubX, startTilesSubY + shiftTilesSubY);
        }
        else
        {
            // A counter at zero fades by 2 alpha per frame from 255 and stops drawing once alpha
            // is 2 or less, after 127 frames.
            if (this.numCrystals == 0)
            {
                if (this.numCrystalsAlpha > 2)
                {
                    this.numCrystalsAlpha -= 2;
                    Color icColor = Color.FromNonPremultiplied(255, 255, 255, this.numCrystalsAlpha);
                    this.iconCrystals.BasicDrawColor(sb, icColor);
                    Numbers.Draw(sb, this.numCrystalsX, this.numCrystalsY, this.numCrystals, icColor);
                }
            }
            else
            {
                this.iconCrystals.BasicDraw(sb);
                Numbers.Draw(sb, this.numCrystalsX, this.numCrystalsY, this.numCrystals, Color.White);
            }
            if (this.numEnemies == 0)
            {
                if (this.numEnemiesAlpha > 2)
                {
                    this.numEnemiesAlpha -= 2;
                    Color icColor = Color.FromNonPremultiplied(255, 255, 255, this.numEnemiesAlpha);
                    this.iconEnemies.BasicDrawColor(sb, icColor);
                    Numbers.Draw(sb, this.numEnemiesX, this.numEnemiesY, this.numEnemies, icColor);
                }
            }
            else
            {
                this.iconEnemies.BasicDraw(sb);
                Numbers.Draw(sb, this.numEnemiesX, this.numEnemiesY, this.numEnemies, Color.White);
            }
        }
    }
};

/*
 * Runs a touch-driven ball-and-bat game on the PlayStation Mobile platform. Main calls Initialize,
 * which builds shaders, render targets and two shared vertex buffers and then blocks in the title
 * screen; afterwards Main loops Update then Render, sometimes adding a second Update when frames
 * fall behind. Update branches on menu (1 difficulty choice with a self-playing demo, 2 stat
 * customisation, 0 play) and on the stageDisplay, clear and gameover countdowns, and it consumes
 * the touches that the previous Render fetched into tData. The vertex buffers shapes (position,
 * colour) and sprites (position, texcoord, colour) are split into fixed offset regions, and this
 * class and the bat, wall, block, ball and display objects all write into them, so the offsets
 * computed in Initialize must agree with every writer. Saves alternate between two slots, and
 * one-byte counters in two check files mark which slot is newest.
 */
using System;
using System.Collections.Generic;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.Core.Audio;
using System.IO;
using System.Diagnostics;

namespace ralvevan
{       
    /// <summary>
    /// All state is static and the game objects are reached through public static fields;
    /// Initialize can run again after a game over to rebuild everything and return to the title.
    /// </summary>
    public class AppMain
    {
        ////////////////////////////////////////////////////////////////////////////////
        // Constants
        ////////////////////////////////////////////////////////////////////////////////
        const float onedegree = 0.012566371f;
        
        /// <summary>
        /// Centre of the stat-customisation buttons in native units. Update's hit tests put the
        /// plus buttons at x = menu2x + 25 = 225 and the minus buttons at x = menu2x - 225 = -25,
        /// with rows at menu2y - 50, menu2y and menu2y + 50, i.e. y 0, 50 and 100, which matches
        /// the quads Initialize places there.
        /// </summary>
        const int menu2x = 200;
        const int menu2y = 50;

        /// <summary>
        /// Start of the shapes buffer. The bat-target outline takes vertices 0-4 (five vertices,
        /// drawn as a closed LineStrip built by makeRect's size-5 path), and the bat follows at
        /// vertex 5 with four vertices drawn as a TriangleStrip.
        /// </summary>
        const int batTargetOffset = 0;
        const int batTargetLength = 5;
        const int batOffset = batTargetOffset + batTargetLength;
        const int batLength = 4;
        /// <summary>
        /// Vertices per wall node in the wall TriangleStrip; Render draws wallNof * wallLength
        /// vertices starting at wallOffset.
        /// </summary>
        const int wallLength = 2;
        /// <summary>
        /// Each ball's path line is a three-vertex LineStrip; Initialize makes the last vertex of
        /// each one transparent so the line fades out.
        /// </summary>
        const int helperLength = 3;
        /// <summary>
        /// 54 line segments of two vertices each give the 108 hex-pattern vertices that Initialize
        /// lays out and setBGColors colours and renders into bg2_texture.
        /// </summary>
        const int hexLength = 2;
        const int hexNof = 54;

        /// <summary>
        /// Ring count and per-ring length, passed to bg.vertsNof and bg.disc to size and fill the
        /// disc region at ringOffset.
        /// </summary>
        const int ringNof = 5;
        const int ringLength = 20;
        /// <summary>
        /// The hand region of sprites holds handNof quads of handLength vertices: the tap star at
        /// handOffset, the drag chain at +4 and the demo hand at +8.
        /// </summary>
        const int handLength = 4;
        const int handNof = 3;
        const int ballLength = 4;
        /// <summary>
        /// Each reserve character is one quad. The nine of them form three quads per colour: red
        /// from charOffset, green from +12 and blue from +24.
        /// </summary>
        const int charLength = 4;
        const int buttonsize = 25;
        const int messageLength = 4;
        const int digitLength = 4;
        const int titleLength = 4;
        const int bgLength = 4;
        /// <summary>
        /// Indices per quad. indices() fills the sprites index buffer with a plain sequence, so
        /// index i maps to vertex i.
        /// </summary>
        const int indexSize = 4;
        /// <summary>
        /// Native coordinate space of 512 by 288. proj spans -256..256 and -144..144, and gameplay
        /// positions and touches scaled by tapVector live in these units whatever the real screen
        /// size is.
        /// </summary>
        const int nativeWidth = 512;
        const int nativeHeight = 288;
        public const int nativeCenterW = 256;
        public const int nativeCenterH = 144;
        /// <summary>
        /// Starting currLevelMute for a fresh block field. nextLevel lowers the value by 0.05 per
        /// cleared stage and resets it to this value when it falls below 0.1 or the stage counter
        /// reaches its limit.
        /// </summary>
        const float startLevelMute = 0.6f;

        /// <summary>
        /// Size of the hex-pattern render target. hex_proj is centred, so Initialize shifts the
        /// pattern by -128, -64 into this space.
        /// </summary>
        const int hexH = 128;
        const int hexW = 256;
        const int hexHcen = hexH / 2;
        const int hexWcen = hexW / 2;
        /// <summary>
        /// Side of the square space of tou_proj (-160..160) used when drawing into the touch-button
        /// texture; makeTouchButton also divides by it to turn widths into texture-coordinate
        /// fractions.
        /// </summary>
        const int touWH = 320;
        /// <summary>
        /// Number of light centres; Render uploads all of them to shapeShad as center through
        /// center10.
        /// </summary>
        const int centerNof = 10;
        /// <summary>
        /// Length of the time and preTime stamp arrays. Update fills slots 1-9, Render fills 11-21,
        /// and Main writes 0 and 10.
        /// </summary>
        const int pinSize = 22;

        ////////////////////////////////////////////////////////////////////////////////
        // variables
        ////////////////////////////////////////////////////////////////////////////////

        static GraphicsContext graphics;
        /// <summary>
        /// Offscreen target whose colour texture is the 200x200 renderTexture. Render draws the
        /// disc and the three background tiles into it, then draws that texture as a sprite.
        /// </summary>
        static FrameBuffer frameBuffer;
        /// <summary>
        /// Renders the hex line pattern into bg2_texture, which wraps with Repeat and is tiled
        /// forty times over the large background quad.
        /// </summary>
        static FrameBuffer hexBuffer;
        /// <summary>
        /// Target for the 640x544 touchTexture. makeTouchButton clears it, and makeTouchTexture
        /// fills it one cell per frame during the first 60 frames of each button's phase.
        /// </summary>
        static FrameBuffer touchBuffer;
        /// <summary>
        /// Target for the full-screen overlay that holds menu buttons, stat bars and icons. Render
        /// redraws it only when updateOverlay is set and otherwise reuses it as a single quad.
        /// </summary>
        static FrameBuffer overlayBuffer;
        static Texture2D renderTexture;
        static Texture2D touchTexture;
        static Texture2D overlay;
        /// <summary>
        /// Set whenever overlay content changes (menus, stat bars, headphone toggle); Render clears
        /// the flag after redrawing.
        /// </summary>
        static bool updateOverlay;
        /// <summary>
        /// State value for the touch-button overlay path. It stays 0 until animateTouchButtons
        /// reads the overlay's centre pixel at frame 60 of a button phase, then becomes 2 if that
        /// pixel is non-zero or 3 if it is zero; makeTouchButton turns 2 into 1. In state 2 nothing
        /// more is drawn, in state 1 the bound target is cleared first, and Render animates the
        /// button inside its overlay redraw only while the value is below 2.
        /// </summary>
        static int mehulFix = 0;

        /// <summary>
        /// Shared sprite atlas. title swaps it for title.png while its loop runs and reloads
        /// texture.png afterwards, so all atlas coordinates here refer to texture.png except on the
        /// title screen.
        /// </summary>
        static Texture2D texture;

        /// <summary>
        /// 400x400 renderable canvas owned by bg. Render draws it as the three background tiles in
        /// the offscreen pass, and blankCanvas wipes it whenever a stage or a demo field starts.
        /// </summary>
        public static Texture2D bg_texture;
        /// <summary>
        /// Hex pattern texture, rendered by setBGColors through hexBuffer.
        /// </summary>
        public static Texture2D bg2_texture;

        static ShaderProgram shapeShad;
        /// <summary>
        /// Light radius uniform; Update copies camera.rad into it every frame and Render uploads it
        /// before drawing blocks.
        /// </summary>
        public static float radius = 200f;
        /// <summary>
        /// Ten light centres, uploaded as vec4 uniforms. Update writes the bat position into
        /// center[0] and then, during play, the camera spot; the others are uploaded as they stand.
        /// </summary>
        public static float[][] center = new float[centerNof][] {
            new float[4],
            new float[4],
            new float[4],
            new float[4],
            new float[4],
            new float[4],
            new float[4],
            new float[4],
            new float[4],
            new float[4]
        };

        static ShaderProgram spriteShad;
        /// <summary>
        /// Native projection: x runs -256..256 and y runs from -144 at the top to 144 at the
        /// bottom, so positive y points down the screen.
        /// </summary>
        static Matrix4 proj;
        /// <summary>
        /// Projection for the 200x200 offscreen target that holds the disc and the background
        /// tiles.
        /// </summary>
        static Matrix4 bg_proj;
        /// <summary>
        /// Camera projection, rebuilt each Update as a 102.4 by 57.6 window around the camera
        /// position. That is one fifth of the native size, so anything drawn with it appears five
        /// times larger.
        /// </summary>
        static Matrix4 bc_proj;
        static Matrix4 hex_proj;
        /// <summary>
        /// Touch-texture projection: -160..160 on both axes, with y pointing up, unlike proj.
        /// </summary>
        static Matrix4 tou_proj;
        /// <summary>
        /// Position plus RGBA buffer shared by the bat target, bat, wall, blocks, helper lines, hex
        /// pattern and disc, laid out from vertex 0 in that order.
        /// </summary>
        public static VertexBuffer shapes;

        static Bgm bgm;
        static BgmPlayer bgmPlayer;
        /// <summary>
        /// Index into bgmName of the looping track, or -1 before the first choice; it is saved so a
        /// loaded game resumes the same song.
        /// </summary>
        static int playing = -1;
        static readonly string[] bgmName = new string[] {
            "/Application/loc.mp3",
            "/Application/tfoamw.mp3",
            "/Application/cb.mp3",
            "/Application/bie.mp3",
            "/Application/robot.mp3",
            "/Application/afl.mp3"
        };

        // メニュー中の変数
        static float sA = 0.9f; //半透明表示
        /// <summary>
        /// grav_rot value at the end of the previous Update; banners are laid out again only when
        /// the gravity rotation has changed since then.
        /// </summary>
        static float lastGravRot;
        /// <summary>
        /// Centre of the start button in native units. selectDifficulty moves starty next to the
        /// chosen difficulty, and Update's start hit test reads both values.
        /// </summary>
        static int startx;
        static int starty;
        static int shapesLength;

        /// <summary>
        /// With batOffset 5 and batLength 4, the wall starts at vertex 9. The buffer holds 121 wall
        /// nodes while wallObj is built with 120, and the demo's wall node indices wrap modulo 120.
        /// </summary>
        static int wallOffset = batOffset + batLength;
        static int wallNof = 121;
        /// <summary>
        /// 9 + 121 * 2 = 251: the blocks follow the wall, and Initialize derives helperOffset,
        /// hexOffset and ringOffset from here.
        /// </summary>
        static int blockOffset = wallOffset + wallNof*wallLength;
        /// <summary>
        /// Initialize sets it to 5 so the buffers fit the largest field, selectDifficulty sets 3 +
        /// difficulty, and nextLevel grows it by one up to 5; a field has rows * rows * 6 blocks.
        /// </summary>
        public static int blockRows; // 5 rows
        static int blockLength = 3;
        static int blockNof;
        public static int helperOffset;
        static int helperNof;
        public static int hexOffset;
        public static int ringOffset;
        static int ringVerts;
        /// <summary>
        /// Position, texcoord and colour buffer with one index per vertex. Every HUD element, ball,
        /// message and background quad is a four-vertex region addressed by the offsets computed in
        /// Initialize.
        /// </summary>
        static VertexBuffer sprites;
        /// <summary>
        /// The hand quads start at vertex 0, which is why balls begin at vertex 12.
        /// </summary>
        static int handOffset = 0;
        /// <summary>
        /// Frames left to draw the tap star; tap sets it to 20 and Render counts it down.
        /// </summary>
        static int tapTimer;
        /// <summary>
        /// Frames left to draw the demo hand; handMove sets it to 30, and Render counts it down and
        /// hides the chain when it reaches zero.
        /// </summary>
        static int handTimer;
        static bool showChain;
        /// <summary>
        /// 0 turns the demo off. From 1 the demo taps periodically in Update, and intercept and
        /// wander taps increment it until the limit 6 - difficulty restarts it at 1 with a drag
        /// demonstration.
        /// </summary>
        static int demoPlay;
        /// <summary>
        /// Index of the item the demo last tapped toward, or -1, so the same item is not targeted
        /// again on every turn.
        /// </summary>
        static int lastItem;
        /// <summary>
        /// Countdown of a demo drag in frames; while it is above zero the periodic demo taps are
        /// suspended.
        /// </summary>
        static int moveHand;
        /// <summary>
        /// Value of moveHand at which the drag direction gets one random sideways bend; 0 means no
        /// bend.
        /// </summary>
        static int changeDir;
        /// <summary>
        /// The hand only moves once moveHand has fallen below this value, which leaves a pause
        /// between the tap and the drag.
        /// </summary>
        static int startHandMove;
        static Vector2 handDir;
        static Vector2 handPos;

        /// <summary>
        /// Balls are drawn from vertex 12, after the three hand quads at 0, 4 and 8.
        /// </summary>
        static int ballOffset = 12;
        static int ballNof;
        static int charOffset;
        static int charNof = 9;
        static int messageOffset;
        static int startOffset;
        static int powerOffset;
        static int lengthOffset;
        static int speedOffset;
        static int touchOffset;
        static int stageOffset;
        static int manualOffset;
        static int hpOffset;
        
        /// <summary>
        /// 1 while headphone mode is on; the title screen and checkButtons toggle it, and bat.save
        /// stores it.
        /// </summary>
        public static byte headphones = 1;

        /// <summary>
        /// Message quads in use: the banner, three difficulty buttons, six stat buttons, start,
        /// thirty stat segments, the touch prompt, the manual icon and two headphone quads fill 45
        /// of the 46.
        /// </summary>
        static int messageNof;

        static int digitOffset;
        static int digitNof;

        /// <summary>
        /// Two scratch quads used by createTextboxTexture: the text at titleOffset and its offset
        /// copy at titleOffset + 4. tutorial sets their texcoords and colours once before drawing.
        /// </summary>
        static int titleOffset;
        static int titleNof = 2;

        static int bgOffset;
        /// <summary>
        /// Reserves 106 quads from bgOffset. Initialize fills quads 0-2 (background tiles), 4
        /// (overlay), 5 (hex pattern) and 6 (offscreen disc).
        /// </summary>
        static int bgNof = 106;

        static int spritesLength;
        static int spritesNof;

        /// <summary>
        /// Real screen size. The offscreen and overlay textures and the tutorial's pixel projection
        /// use it, while gameplay uses the native 512x288 space.
        /// </summary>
        static int dspWidth;
        static int dspHeight;
        static int offscreenWidth;
        static int offscreenHeight;
        public static int centerW;
        public static int centerH;
        /// <summary>
        /// Multipliers from touch values to native units; tapVector scales X by 512 and Y by 288.
        /// </summary>
        public static int adjustW;
        public static int adjustH;
        /// <summary>
        /// One tenth of the native size in native units: the screen size divided by ten times the
        /// pixels-per-unit gives 51.2 by 28.8 on any screen.
        /// </summary>
        public static float bgW;
        public static float bgH;
        /// <summary>
        /// Screen pixels per native unit on each axis.
        /// </summary>
        public static float bgAdjustW;
        public static float bgAdjustH;

        /// <summary>
        /// Native position of the latest touch-down. move measures drags against it, and
        /// checkButtons and the menu hit tests read it.
        /// </summary>
        static Vector2 startTouch;

        /// <summary>
        /// Serve stock per colour. increaseReserve caps each at 9 and serveOver spends one; play
        /// ends when all three and the field are empty.
        /// </summary>
        static int redReserve;
        static int greenReserve;
        static int blueReserve;
        /// <summary>
        /// Frames left to aim a served ball. serve sets 1800 (30 s at 60 updates per second), taps
        /// that do not aim halve it, and Update counts it down and removes the ball at zero; 0
        /// means no serve is pending.
        /// </summary>
        static int serving = 0;
        /// <summary>
        /// Ball index returned by balls.setupServe for the ball being served. A second reserve tap
        /// during the same serve recolours this ball instead of creating another.
        /// </summary>
        static int serveWhich;

        /// <summary>
        /// 0, 1 or 2. It feeds reserve counts, stat limits, helper reach (250 - 100 * difficulty),
        /// hole placement and demo tempo.
        /// </summary>
        public static int difficulty = 1;
        /// <summary>
        /// 1 is difficulty selection, 2 is stat customisation and 0 is play; Update and Render
        /// branch on it.
        /// </summary>
        public static int menu;
        public enum ScreenMenu { game = 0 }
        /// <summary>
        /// Shows the thirty stat-bar segments in the overlay during the menus.
        /// </summary>
        static bool showPower;

        /// <summary>
        /// Stage parameters chosen by nextLevel and written to the save, so load can rebuild the
        /// same field.
        /// </summary>
        public static float twist;
        public static int fieldShape;
        public static int distribution;
        public static int rowOf3;
        public static int where;
        /// <summary>
        /// Whether Render draws the touch prompt quad during play.
        /// </summary>
        static bool touchDisplay = false;

        /// <summary>
        /// Difficulty being previewed in menu 1, or -1 when none is; a second tap on the same
        /// difficulty confirms it.
        /// </summary>
        static int selected = -1;

        /// <summary>
        /// Divisor of camera.min in Render and value of the shader's lit uniform. Update sets it to
        /// 1 every frame, and Render sets it to 0 once the minimum brightness reaches 1.
        /// </summary>
        public static int litReset;
        public static bool spotlite;
        /// <summary>
        /// Upper light limit. It is reset to 1.2 each Update, replaced by camera.max during play,
        /// and sent to the shader as maxL.
        /// </summary>
        public static float maxL = 1.2f;
        /// <summary>
        /// Frames until the camera ball is chosen again; it is reset to 300 whenever it runs out
        /// during play.
        /// </summary>
        public static int zoomCounter = 0;
        public static batObj bat;
        public static wallObj wall;
        public static blockObj blocks;
        public static itemObj items;
        static ballObj balls;
        public static cameraObj camera;
        public static displayObj display;
        public static bgObj bg;
        public static soundObj sounds;

        /// <summary>
        /// Game-over countdown of 300 frames. The banner and the music fade during the last 100,
        /// and at 0 everything is disposed and rebuilt.
        /// </summary>
        static int gameover = 0;
        /// <summary>
        /// When set, a game over deletes the save; nextLevel sets it when the wall has more than
        /// one hole or on the hardest difficulty.
        /// </summary>
        static bool suddenDeath = false;
        /// <summary>
        /// Stage-clear countdown started at 180. It only ticks once no items are on screen and the
        /// score is not animating, and at 0 nextLevel runs and the game is saved.
        /// </summary>
        static int clear = 0;

        /// <summary>
        /// Frames the stage banner stays up (120); it fades during the last 50.
        /// </summary>
        static int stageDisplay;

        /// <summary>
        /// Stage parameter passed to blockObj. It drops by 0.05 per clear and decides when a larger
        /// field begins.
        /// </summary>
        static float currLevelMute;
        /// <summary>
        /// Number of digit quads Render draws, as returned by display.update.
        /// </summary>
        static int flD = 0;

        /// <summary>
        /// Corner position of the reserve buttons in native units. tap compares signs and
        /// magnitudes against it, and the touch prompt moves around it.
        /// </summary>
        public static float buttonAreaX;
        public static float buttonAreaY;
        static float buttonAreaSize;

        /// <summary>
        /// Frames rendered since nextLevel; CalculateProcessTime divides it by framesElapsed to get
        /// the average rate.
        /// </summary>
        public static int framesRendered = 0;
        /// <summary>
        /// Time elapsed since nextLevel, counted in sixtieths of a second.
        /// </summary>
        static float framesElapsed = 0;
        /// <summary>
        /// Update count. It drives all frame-based animation phases and is reset for each stage.
        /// </summary>
        static int framesCalculated = 0;
        /// <summary>
        /// Suppresses Main's catch-up Update for one loop; Main clears it after every loop.
        /// </summary>
        public static bool flashSkipBan = false;

        public static Random rnd;
        static bool loaded = false;

        /// <summary>
        /// Base stats indexed [difficulty][power, length, speed]: 4 each for 0, 2 for 1 and 1 for
        /// 2. selectDifficulty applies them as both stat and minimum while previewing.
        /// </summary>
        public static int[][] baseStats;

        // tutorial
        static int touW;
        /// <summary>
        /// Pixel size of touchTexture. The touchBuffer viewport uses these values, while tou_proj
        /// maps a 320-unit square onto that viewport.
        /// </summary>
        static int touH;
        /// <summary>
        /// Pattern direction vectors: yoko = (cos touRo, sin touRo), and tate is yoko turned by -90
        /// degrees. makeTouchTexture steps along both to place cells.
        /// </summary>
        static Vector2 tate;
        static Vector2 yoko;
        /// <summary>
        /// Start corner of the cell grid in tou_proj units, chosen from the signs of yoko so the
        /// grid starts on the side opposite its direction.
        /// </summary>
        static Vector2 zerozero;
        /// <summary>
        /// Rotation of the current touch pattern in radians, within -1.05..1.05.
        /// </summary>
        static float touRo;
        /// <summary>
        /// Texture-coordinate window of the button over touchTexture at frame 0; displayTouchButton
        /// slides it by up to maxTRoffset and maxTDoffset.
        /// </summary>
        static float ttl;
        static float ttr;
        static float ttu;
        static float ttd;
        /// <summary>
        /// Total horizontal and vertical texture-coordinate drift over the 120-frame animation,
        /// following yoko.
        /// </summary>
        static float maxTRoffset;
        static float maxTDoffset;
        /// <summary>
        /// Difficulty button (1-3) that the current touch pattern belongs to.
        /// </summary>
        static int whButton = 1;

        ////////////////////////////////
        // time measurement functions
        ////////////////////////////////
        
        static Stopwatch stopwatch;
        /// <summary>
        /// Tick stamps of the current loop: 0 marks the loop start, 1-9 fall inside Update, 10
        /// comes before Render, and 11-21 fall inside Render.
        /// </summary>
        static int[] time = new int[pinSize];
        /// <summary>
        /// Copy of time from the previous loop, taken at the end of Render. Main uses preTime[0]
        /// for the frame length and preTime[21] - preTime[10] as the duration of the last Render.
        /// </summary>
        static int[] preTime = new int[pinSize];
        static float[] timePercent = new float[24];
        /// <summary>
        /// Render skips a drawing section only when panic[23] and that section's own flag are both
        /// true.
        /// </summary>
        static bool[] panic = new bool[24];
        /// <summary>
        /// Highest average rate seen by CalculateProcessTime; Main uses it to set the floor of slp.
        /// </summary>
        static float maxFPS;
        static int second = 1000;
        /// <summary>
        /// Update count of the last full second, published for display.
        /// </summary>
        public static int lastSecondCfps;
        public static int lastSecondFPS;

        /// <summary>
        /// Updates counted in the current second; Main compares it with lastSecondFramesElapsed to
        /// decide whether the simulation has fallen behind.
        /// </summary>
        private static int lastSecondCframes;
        static int lastSecondFrames = 0;
        static int lastSecondStart;
        /// <summary>
        /// Sixtieths of a second elapsed in the current second, reset together with the other
        /// per-second counters.
        /// </summary>
        static float lastSecondFramesElapsed;

        ////////////////////////////////
        // render var
        ////////////////////////////////

        static int stockYes = 0;
        /// <summary>
        /// stockNo and stockYes above hold the highest colour index without and with reserves, as
        /// found by countStock.
        /// </summary>
        static int stockNo = 0;
        /// <summary>
        /// Number of colours that still have reserves, 0 to 3.
        /// </summary>
        static int haveStock = 0;

        ////////////////////////////////
        // touch var
        ////////////////////////////////
        static List<TouchData> tData;
        static bool touchesTaken; // the title or a tutorial page took the touches of the tick that tData holds next

        ////////////////////////////////
        // saving
        ////////////////////////////////
        static readonly string[] SAVE_FILES =
        {
            "/Documents/savefile1",
            "/Documents/savefile2",
            "/Documents/check1",
            "/Documents/check2"
        };
        /// <summary>
        /// Generation counters of the two save slots, read from and written to the check files; the
        /// slot with the larger value is the newest.
        /// </summary>
        static byte[] check = new byte[2];
        /// <summary>
        /// saveFile is the slot the next save writes (the older one) and loadFile is the slot load
        /// reads (the newer one); save swaps them afterwards.
        /// </summary>
        static int saveFile;
        static int loadFile;
        static bool saveExists = false;

        ////////////////////////////////
        // functions
        ////////////////////////////////

        // 玉切れチェッカー
        static void countStock() {
            // Counts the colours that have reserves and records, checking red 0, green 1 and blue
            // 2 in that order, the last colour seen with and without stock. Example: red 2, green
            // 0, blue 1 gives haveStock 2, stockYes 2 and stockNo 1, which makes Update's prompt
            // swing across the whole button row between blue and red.
            haveStock = 0;
            if (redReserve > 0) {
                haveStock++;
                stockYes = 0;
            }
            else stockNo = 0;
            
            if (greenReserve > 0) {
                haveStock++;
                stockYes = 1;
            }
            else stockNo = 1;
            
            if (blueReserve > 0) {
                haveStock++;
                stockYes = 2;
            }
            else stockNo = 2;
        }

        static void CalculateProcessTime()
        {
            // frequency is stopwatch ticks per sixtieth of a second, so the tick gap between this
            // loop's start and the previous one becomes a count of ideal frames.
            float desiredFPS = 60f;
            float frequency = Stopwatch.Frequency / desiredFPS;
            framesElapsed += (time [0] - preTime [0]) / frequency;
            lastSecondFramesElapsed += (time [0] - preTime [0]) / frequency;
            // Average rate since nextLevel. Example: 120 frames rendered while framesElapsed
            // reached 144 gives 60 * 120 / 144 = 50. maxFPS keeps the highest value, and nothing
            // here lowers it.
            float currentFPS = desiredFPS * (framesRendered / framesElapsed);
            if (currentFPS > maxFPS)
                maxFPS = currentFPS;
        }

        public static bool checkSave()
        {
            // Reads one byte from each check file into check[i]. A missing file leaves check[i]
            // unchanged, and any non-zero counter marks a save as existing.
            for (int i = 0; i < 2; i++) {
                if (File.Exists (SAVE_FILES [2 + i])) {
                    using (FileStream f = File.Open (SAVE_FILES [2 + i], FileMode.Open)) {
                        if (f != null) {
                            f.Read (check, i, 1);
                            f.Close ();
                            if (check [i] > 0)
                                saveExists = true;
                        }
                        else
                            check [i] = 0;
                    }
                }
            }
            // The larger counter marks the newest slot. Equal counters, including both 0, choose
            // slot 1, so with no save at all the first write goes to slot 0.
            if (check [0] > check [1])
                loadFile = 0;
            else
                loadFile = 1;
            saveFile = (loadFile + 1) % 2;
            return saveExists;
        }

        public static void deleteSave()
        {
            // Zeroes both counters and rewrites the check files before deleting the data files, so
            // checkSave afterwards finds no save.
            int i = 0;
            for (; i < 2; i++) {
                check [i] = 0;
                using (FileStream f = File.Open (SAVE_FILES [2 + i], FileMode.Create)) {
                    f.SetLength (1);
                    f.Write (check, 0, 1);
                    f.Close ();
                }
            }
            saveExists = false;
            i = 0;
            for (; i < 2; i++) {
                if (File.Exists (SAVE_FILES [i])) {
                    File.Delete (SAVE_FILES [i]);
                }
            }
        }

        static void save()
        {
            // 84-byte layout: 0-11 red, green and blue reserves; 12-23 stat minima; 24-35 current
            // stats; 36 currLevelMute; 40 blockRows; 44 difficulty; 48 score target (8 bytes); 56
            // twist; 60 fieldShape; 64 distribution; 68 rowOf3; 72 where; 76 and 78 stage
            // counters; 80 song index. load reads the same offsets.
            byte[] bytes = new byte[84];
            Buffer.BlockCopy(BitConverter.GetBytes(redReserve), 0, bytes, 0, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(greenReserve), 0, bytes, 4, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(blueReserve), 0, bytes, 8, 4);
            
            Buffer.BlockCopy(BitConverter.GetBytes(bat.pow.min), 0, bytes, 12, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(bat.len.min), 0, bytes, 16, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(bat.spd.min), 0, bytes, 20, 4);
            
            Buffer.BlockCopy(BitConverter.GetBytes(bat.pow.stat), 0, bytes, 24, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(bat.len.stat), 0, bytes, 28, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(bat.spd.stat), 0, bytes, 32, 4);
            
            Buffer.BlockCopy(BitConverter.GetBytes(currLevelMute), 0, bytes, 36, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(blockRows), 0, bytes, 40, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(difficulty), 0, bytes, 44, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(displayObj.scoreObj.target), 0, bytes, 48, 8);
            Buffer.BlockCopy(BitConverter.GetBytes(twist), 0, bytes, 56, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(fieldShape), 0, bytes, 60, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(distribution), 0, bytes, 64, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(rowOf3), 0, bytes, 68, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(where), 0, bytes, 72, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(displayObj.stageA), 0, bytes, 76, 2);
            Buffer.BlockCopy(BitConverter.GetBytes(displayObj.stageB), 0, bytes, 78, 2);
            // Two bytes of playing are copied while load reads four from offset 80; bytes 82-83
            // stay zero from the freshly allocated array.
            Buffer.BlockCopy(BitConverter.GetBytes(playing), 0, bytes, 80, 2);
            
            // Writes into the older slot, so the newest complete save stays on disk until the
            // counters are updated.
            using (FileStream f = File.Open(SAVE_FILES[saveFile], FileMode.Create))
            {
                f.SetLength(bytes.Length);
                f.Write(bytes, 0, bytes.Length);
                f.Close();
            }
            
            // The new slot's counter is the newest counter plus one. Above 200 it restarts: the
            // new slot gets 1 and the old slot gets 0 (rewritten first), which keeps checkSave's
            // comparison correct and keeps the byte far from overflow. Example: newest 200 gives
            // 201, so the slots become 1 and 0.
            check [saveFile] = (byte)(check [loadFile] + 1);
            if (check [saveFile] > 200) {
                check [saveFile] = 1;
                check [loadFile] = 0;
                using (FileStream f = File.Open (SAVE_FILES [2 + loadFile], FileMode.Create)) {
                    f.SetLength (1);
                    f.Write (check, loadFile, 1);
                    f.Close ();
                }
            }
            using (FileStream f = File.Open (SAVE_FILES [2 + saveFile], FileMode.Create)) {
                f.SetLength (1);
                f.Write (check, saveFile, 1);
                f.Close ();
            }
            // Swaps roles: the slot just written becomes loadFile, and the older one is next to be
            // overwritten.
            saveFile = loadFile;
            loadFile = (loadFile + 1) % 2;
        }

        public static bool load() {
            // Reads only the newest slot. When that file is missing it returns false and leaves
            // all state untouched.
            if (File.Exists (SAVE_FILES [loadFile])) {
                byte[] bytes;
                long readLen;
                using (FileStream f = File.Open (SAVE_FILES [loadFile], FileMode.Open)) {
                    if (f != null) {
                            readLen = f.Length;
                            bytes = new byte[readLen];
                            // Reads the whole file in one call; the offsets below assume the 84
                            // bytes that save writes.
                            f.Read (bytes, 0, (int)readLen);
                            f.Close ();
                            
                            redReserve = BitConverter.ToInt32(bytes, 0);
                            greenReserve = BitConverter.ToInt32(bytes, 4);
                            blueReserve = BitConverter.ToInt32(bytes, 8);
                            
                            // setStat takes the stat from bytes 24-35 and the minimum from bytes
                            // 12-23.
                            bat.pow.setStat ( BitConverter.ToInt32(bytes, 24), BitConverter.ToInt32(bytes, 12));
                            bat.len.setStat ( BitConverter.ToInt32(bytes, 28), BitConverter.ToInt32(bytes, 16));
                            bat.spd.setStat ( BitConverter.ToInt32(bytes, 32), BitConverter.ToInt32(bytes, 20));
                            // The bat's animated targets take the stat in tenths, e.g. stat 4
                            // gives 0.4.
                            bat.power.setTarget(bat.pow.stat / 10f);
                            bat.length.setTarget(bat.len.stat / 10f);
                            bat.speed.setTarget(bat.spd.stat / 10f);
                            // Bat distance range from length: stat 2 gives max 144 + 12 = 156 and
                            // min 130 - 2 = 128. selectDifficulty and the stat buttons use the
                            // same formula.
                            bat.distance.setMaxMin( 144 + 6 * bat.len.stat, 130 - bat.len.stat);
                            
                            currLevelMute = BitConverter.ToSingle(bytes, 36);
                            blockRows = BitConverter.ToInt32(bytes, 40);
                            
                            difficulty = BitConverter.ToInt32(bytes, 44);
                            // Helper reach is 250, 150 or 50 for difficulty 0, 1 or 2.
                            balls.setHelperReach(250 - difficulty * 100);
                            displayObj.scoreObj.resetScore(BitConverter.ToInt64(bytes, 48), difficulty, rnd, sprites);
                            
                            twist = BitConverter.ToSingle(bytes, 56);
                            fieldShape = BitConverter.ToInt32(bytes, 60);
                            distribution = BitConverter.ToInt32(bytes, 64);
                            rowOf3 = BitConverter.ToInt32(bytes, 68);
                            where = BitConverter.ToInt32(bytes, 72);
                            
                            // The stage counters are read as 16-bit values, matching the two bytes
                            // save writes for each.
                            displayObj.stageA = BitConverter.ToUInt16(bytes, 76);
                            displayObj.stageB = BitConverter.ToUInt16(bytes, 78);
                            playing = BitConverter.ToInt32(bytes, 80);
                            return true;
                    }
                }
            }
            return false;
        }

        static Texture2D createTextboxTexture(string[] text, Font font, uint argb, Vector2 pos, int offset)
        {
            // Finds the widest line in pixels; the image is that wide and one font line height per
            // string tall.
            int longest = 0;
            int i = 0;
            for (; i < text.Length; i++)
            {
                int length = font.GetTextWidth(text[i], 0, text[i].Length);
                if (length > longest)
                    longest = length;
            }
            int height = (font.Metrics.Height * text.Length);
            Image buffer = new Image(ImageMode.Rgba, new ImageSize(longest, height), new ImageColor(0, 0, 0, 0));
            i = 0;
            // Unpacks ARGB into RGBA. The int cast sign-extends, but masking with 255 still
            // isolates each byte: 0xffff0000 gives red 255, green 0, blue 0 and alpha 255.
            for (; i < text.Length; i++)
                buffer.DrawText(
                    text[i],
                    new ImageColor((int)argb >> 16 & 255, (int)argb >> 8 & 255, (int)argb & 255, (int)argb >> 24 & 255),
                    font,
                    new ImagePosition(0, i * font.Metrics.Height)
                );
            // Uploads the image into a texture of the same size; the caller must dispose the
            // returned texture.
            Texture2D texture = new Texture2D(longest, height, false, PixelFormat.Rgba);
            texture.SetPixels(0, buffer.ToBuffer());
            // Sizes both scratch quads to the texture in pixels (half-extents longest/2 and
            // height/2). The second quad is moved by offset pixels and serves as the shadow, which
            // tutorial draws first.
            sprites.SetVertices(0, makeRect(longest / 2, height / 2, pos, 0f, 4), titleOffset, 0, 4);
            sprites.SetVertices(0, makeRect(longest / 2, height / 2, pos
                + new Vector2(offset, offset), 0f, 4),
                titleOffset + 4, 0, 4
            );
            buffer.Dispose();
            // Disposes the font it was given, so every call site constructs a new Font.
            font.Dispose();
            return texture;
        }

        public struct textbox
        {
            public string[] lines;
            /// <summary>
            /// Copies the lines so the struct does not share the caller's array.
            /// </summary>
            public textbox(string[] text)
            {
                lines = new string[text.Length];
                text.CopyTo(lines, 0);
            }
        }

        /// <summary>
        /// Shows n pages starting with page 0.
        /// </summary>
        public static void tutorial(int n) { tutorial(0, n); }
        /// <summary>
        /// Blocking tutorial screen. s picks the first page (a negative s picks page 0-4 at
        /// random), and n is the number of pages shown before a tap returns. Each pass draws the
        /// next page into the back buffer, waits for a tap while the current page is visible, then
        /// swaps. Example: tutorial(0, 1) draws page 0 and swaps, draws page 1 unseen, and the next
        /// tap returns because n is then -1.
        /// </summary>
        public static void tutorial(int s, int n)
        {
            // Marks the touches queued during this blocking screen as taken, so the next Update
            // discards them.
            touchesTaken = true;
            int which = s; if (s < 0) which = rnd.Next(0, 5);
            textbox[] en = new textbox[20] {
                new textbox(new string[] { "Tap your reserve balls to", "choose a color for serving." }),
                new textbox(new string[] { "Then tap somewhere in the disc space", "to shoot the ball off into that direction." }),
                new textbox(new string[] { "Tap somewhere outside the disc to tell the bat", "to go to that location. The blue outline indicates", "the bat's current target position." }),
                new textbox(new string[] { "Keep your balls inside the playfield by hitting", "them with the bat (the bat will be stunned for a", "moment). The yellow lines show the path of the", "balls. Don't let them fly out of the bat's reach." }),
                new textbox(new string[] { "Hit the blocks with the balls to paint them", "with the ball's color and to score points.", "If a block has changed almost completely", "into red, green or blue, it will turn into an item." }),
                new textbox(new string[] { "Items start traveling to the outside of the", "playfield. Collect them to score bonus points,", "improve your stats and gain more reserve balls." }),
                new textbox(new string[] { "The circle wall helps you keep the balls inside the", "playfield. It opens up at the beginning so the",
                    "balls can reach the blocks.", "Balls become faster the more often they hit the", "wall. " }
                ),
                new textbox(new string[] { "Like the blocks, the wall is painted by the balls.",
                    "If it is hit by different colors too often,", "it may break. It is most vulnerable at the",
                    "edges of already open parts.", "If a ball hits the wall too often in succession,",
                    "it will change its color." } ),
                new textbox(new string[] { "Red and blue balls attract each other,", "balls of the same color red or blue",
                    "push each other away. The green ball", "is unaffected by this magnetism (→)." } ),
                new textbox(new string[] { "The blocks and the bat also attract or", "push away the balls, depending on their color.",
                    "The wall however is not magnetic." } ),
                new textbox(new string[] { "Keep the finger on the screen after", "tapping and pull into any direction.", "The bat will align its angle with",
                    "the line between the bat target", "position and your finger." } ),
                new textbox(new string[] { "You can aim precise shots with this tech-", "nique. But watch out for the magnetism of",
                    "the red and blue balls, which affects their", "movement even after you aimed your shot.", "If a ball misses the blocks too often,",
                    "it will change its color." } ),
                new textbox(new string[] { "At the start of the game you are asked to choose", "your difficulty. Tap once to view a demonstration",
                    "and again to confirm your choice.", "Or change to another difficulty if the demo", "seems too easy or too hard for you." } ),
                new textbox(new string[] { "It is recommended to play this game with", "headphones. If you prefer to listen to",
                    "the game with your device's speakers,", "you can switch headphone mode off", "by tapping this icon." } ),
                new textbox(new string[] {"After choosing your difficulty you can either start the game right away, or customize your base stats."}),
                new textbox(new string[] { "Tap the book icon to read", "the tutorials again!" } ),
                new textbox(new string[] { "Power controls the speed of the",
                    "balls and prevents them from", "moving too slowly or too fast.",
                    "It also illuminates the playfield." } ),
                new textbox(new string[] { "Length boosts", "your bat's reach." } ),
                new textbox(new string[] { "Speed determines how", "long the bat takes to", "reach its target position." } ),
                new textbox(new string[] { "You raise the stats at the expense of your reserve balls so keep an eye on them too." } )
            },
                de = new textbox[20] {
                new textbox(new string[] { "Tippe deine Reservebälle an,", "um eine Farbe auszuwählen." }),
                new textbox(new string[] { "Dann tippe in die Kreisfläche, um den Ball", "in die gewünschte Richtung zu schießen." }),
                new textbox(new string[] { "Tippe außerhalb des Kreises, um den Schläger", "an diese Stelle zu schicken. Die blaue Umrandung", "zeigt das derzeitige Ziel des Schlägers an." }),
                new textbox(new string[] { "Lass die Bälle nicht aus dem Spielfeld entkommen!", "Schick sie mit dem Schläger zurück in das Kreisfeld.",
                    "Der Schläger ist nach Ballkontakt kurz gelähmt!", "Die gelben Linien zeigen die Pfade der Bälle an." }),
                new textbox(new string[] { "Triff die Blöcke mit den Bällen, um sie mit", "deren Farbe einzufärben und Punkte zu erhalten.",
                    "Wenn ein Block fast komplett rot, grün oder blau", "geworden ist, verwandelt er sich in ein Item." }),
                new textbox(new string[] { "Items fliegen aus dem Spielfeld heraus.", "Sammle sie ein, um Bonuspunkte abzu-",
                    "stauben, deine Attribute zu verbessern", "und Reservebälle zu sammeln." }),
                new textbox(new string[] { "Die runde Wand hilft dir, die Bälle im Spielfeld zu", "halten. Sie öffnet sich zu Beginn eines Stages,",
                    "damit die Bälle die Blöcke erreichen können.", "Bälle beschleunigen sich, je öfter sie die Wand",
                    "treffen. " } ),
                new textbox(new string[] { "Wie die Blöcke wird auch die Wand von den Bällen", "eingefärbt. Wird sie zu oft von verschiedenen",
                    "Farben getroffen, kann sie brechen. Die Ränder zu", "bereits offenen Stellen sind am zerbrechlichsten.",
                    "Trifft ein Ball die Wand zu oft in Folge, ändert", "er seine Farbe." } ),
                new textbox(new string[] { "Rote und blaue Bälle ziehen einander an", "und Bälle derselben Farben Rot oder Blau",
                    "stoßen einander ab. Der grüne Ball hin-", "gegen ist überhaupt nicht magnetisch (→)." } ),
                new textbox(new string[] { "Die Blöcke und der Schläger ziehen die Bälle", "ebenfalls an oder stoßen sie ab, je nach Farbe.",
                    "Die Wand hingegen ist nicht magnetisch." } ),
                new textbox(new string[] { "Lass den Finger nach dem Antippen auf", "dem Bildschirm und ziehe in eine belie-", "bige Richtung. Der Schläger wird sich",
                    "nach der Linie zwischen seiner Ziel-", "position und deinem Finger ausrichten." } ),
                new textbox(new string[] { "Mit dieser Technik kannst du präzise zielen.", "Aber berücksichtige den Magnetismus der",
                    "roten und blauen Bälle, der sie auch nach", "deinem gezielten Schuss noch ablenkt.",
                    "Verfehlt ein Ball die Blöcke zu oft,", "ändert er seine Farbe." } ),
                new textbox(new string[] { "Zu Beginn des Spiels bist du aufgefordert,", "einen Schwierigkeitsgrad auszuwählen.",
                    "Tippe einmal, um eine Demo zu sehen,", "und nochmal, um deine Wahl zu bestätigen.",
                    "Ist dir die Demo zu leicht oder zu schwierig,", "kannst du deine Wahl noch ändern." } ),
                new textbox(new string[] { "Am besten klingt ralvevan mit Kopfhörern.", "Sollten keine Kopfhörer zur Verfügung",
                    "stehen, lässt sich der Kopfhörermodus", "mit diesem Icon abschalten." } ),
                new textbox(new string[] {"Nach deiner Wahl kannst du entweder sofort starten oder deine Grundattribute anpassen."}),
                new textbox(new string[] { "Mit dem Buch-Icon lassen sich", "diese Tutorials erneut lesen!" } ),
                new textbox(new string[] { "Power verhindert, dass deine", "Bälle zu langsam oder zu", "schnell werden. Außerdem",
                    "beleuchtet sie das Spielfeld." } ),
                new textbox(new string[] { "Length erweitert", "die Reichweite", "des Schlägers." } ),
                new textbox(new string[] { "Speed bestimmt, wie lange", "der Schläger bis zu seinem", "Bestimmungsort benötigt." } ),
                new textbox(new string[] { "Das Anheben der Attribute geht auf Kosten deiner Reservebälle, Vorsicht!" } )
            },
                jp = new textbox[20] {
                new textbox(new string[] { "まず玉のストックをタッチして、", "使いたい色を選んでください。" }),
                new textbox(new string[] { "それから真ん中の円のどこかを", "タッチしてその方向へ玉を発進させ", "ます。それをサーブと呼びます。" }),
                new textbox(new string[] { "円の外をタッチすると、バットをそ", "の場所に移動できます。青い輪郭は", "現在の目的の場所を示しています。" }),
                new textbox(new string[] { "玉を画面の外に逃さないこと。黄色いラインは玉の",
                    "これから飛ぶ道を示しています。玉を失わないよう", "にブロックのある真ん中の円へ打ち返しましょう。", "玉にぶつかった後、バットは一瞬だけ動けません。" }),
                new textbox(new string[] { "玉がブロックに当たればその色は玉の色が混", "ざり合って変わります。スコアも上がり、",
                    "ほとんど完全に赤か緑か青になれば、ブロ", "ックがアイテムに変化します。" }),
                new textbox(new string[] { "アイテムは画面の外へ動き出しま", "す。逃さずにバットで取りましょ", "う。それでスコアを上げたり、",
                    "バットのステータスを上げたり", "ストックの玉が増えたりします。" }),
                new textbox(new string[] { "玉を逃さない為に円周の壁があります。玉が", "ブロックまで届くようにステージの初めに開き",
                    "ます。壁に当たれば当たるほど、球は速くなっ", "ていきます。" } ),
                new textbox(new string[] { "ブロックと似て壁も玉で色が付いていきます。", "異なった色で打たれすぎると壊れるので注意",
                    "しましょう。既に開いているところの近い壁は", "一番壊れやすいです。", "壁に連打しすぎたら玉の色は変わります。" } ),
                new textbox(new string[] { "赤と青の玉はお互いを引き寄せま", "す。同じ色だとはじき返します。",
                    "緑の玉は磁力に影響されません(→)。" } ),
                new textbox(new string[] { "ブロックもバットも色によって玉を", "引き寄せたりはじき返したりします。",
                    "しかし壁は磁力が全然ありません。" } ),
                new textbox(new string[] { "指で画面を触り続けて好きな方向へ",
                    "ラインを引っ張ればバットはそのラ", "インに合わせて角度を調整します。" } ),
                new textbox(new string[] { "この方法で玉の飛ばす場所を狙えます。",
                    "しかし青と赤の玉はバットで打った後も", "まだ磁力で道が曲がりますので絶対狙う",
                    "場所に当たるとは限りません。注意して", "ください。玉がブロックに当たらないミ",
                    "スが続きすぎたら色が変わります。" } ),
                new textbox(new string[] { "ゲームを始める際に難易度を決めてください。", "一回タッチしてプレイ映像が始まります。",
                    "もう一回タッチして選択確認もできますし", "自分に合わないと判断してまた別の難易度も", "選択できます。" } ),
                new textbox(new string[] { "ヘッドフォーンを使うのをお勧めしま", "す。ない場合、このアイコンでヘッド", "フォーン・モードをオフにできます。" } ),
                new textbox(new string[] {"難易度選択が終わったらすぐゲームをスタートするかバットの最低限ステータスを調整することもできます。"}),
                new textbox(new string[] { "チュートリアルを読み返し",
                    "たい時はこの本のアイコン","をタッチしてください。" } ),
                new textbox(new string[] { "パワーは玉の速さに影響を与",
                    "え、遅くも早くもなりすぎな", "いようにしてくれます。",
                    "明るくする力でもあります。" } ),
                new textbox(new string[] { "レングスはバットの", "長さで、動ける範囲", "とも関わっています。" } ),
                new textbox(new string[] { "スピードは目的所に届く", "までの時間を決めます。" } ),
                new textbox(new string[] { "ステータスを上げると玉のストックが減るので注意してください。" } )
                };
            
            // Text tables are indexed [language][box]. Page p uses boxes 2p and 2p + 1, and the
            // last page (7) also uses boxes 16-19 for the stat notes.
            textbox[][] linesc = new textbox[3][] { en, de, jp };
            // Page titles; title.Length (8) also serves as the page count below.
            string[] title = new string[8] { "Serving", "Basic Controls", "Coloring Blocks", "The Wall",
                                    "Magnetism", "Angling the Bat", "Menus", " " };
            string[] titlede = new string[8] { "Aufschlag", "Grundlegende Steuerung", "Blöcke einfärben", "Die Wand",
                                    "Magnetismus", "Den Schläger ausrichten", "Menüs", " " };
            string[] titlejp = new string[8] { "サーブ", "基本操作", "ブロックを染める", "壁",
                                    "磁力", "バットの角度", "メニュー", " " };
            string[][] titles = new string[3][] { title, titlede, titlejp };
            string[] ability = new string[2] { "Skip", "Next" };
            string[] abilityde = new string[2] { "Zum Spiel", "Weiter" };
            string[] abilityjp = new string[2] { "飛ばす", "次" };
            string[][] abilities = new string[3][] { ability, abilityde, abilityjp };

            // Language index from the system setting: German 1, Japanese 2, anything else English.
            int lang = 0;
            if (SystemParameters.Language == "de-DE") lang = 1;
            else if (SystemParameters.Language == "ja-JP") lang = 2;

            // Centre of each text box as fractions of the screen size, one entry per text box.
            Vector2[] pos = new Vector2[20] {
                new Vector2(0.27f * dspWidth, 0.23f * dspHeight),
                new Vector2(0.75f * dspWidth, 0.70f * dspHeight),
                new Vector2(0.30f * dspWidth, 0.30f * dspHeight),
                new Vector2(0.75f * dspWidth, 0.75f * dspHeight),
                new Vector2(0.25f * dspWidth, 0.330f * dspHeight),
                new Vector2(0.75f * dspWidth, 0.70f * dspHeight),
                new Vector2(0.27f * dspWidth, 0.35f * dspHeight),
                new Vector2(0.75f * dspWidth, 0.67f * dspHeight),
                new Vector2(0.3f * dspWidth, 0.3f * dspHeight),
                new Vector2(0.730f * dspWidth, 0.7f * dspHeight),
                new Vector2(0.700f * dspWidth, 0.3f * dspHeight),
                new Vector2(0.29f * dspWidth, 0.7f * dspHeight),
                new Vector2(0.720f * dspWidth, 0.30f * dspHeight),
                new Vector2(0.35f * dspWidth, 0.72f * dspHeight),
                new Vector2(0.5f * dspWidth, 0.07f * dspHeight),
                new Vector2(0.6f * dspWidth, 0.87f * dspHeight),
                new Vector2(0.82f * dspWidth, 0.23f * dspHeight),
                new Vector2(0.82f * dspWidth, 0.40f * dspHeight),
                new Vector2(0.82f * dspWidth, 0.57f * dspHeight),
                new Vector2(0.5f * dspWidth, 0.73f * dspHeight)
            };
            
            // Font size in pixels for each text box, per language.
            int[] linespace = new int[20] { 20, 20, 19, 19, 19, 19, 19, 19, 19, 19, 19, 19, 19, 19, 19, 19, 19, 19, 19, 19 };
            int[] linespacede = new int[20] { 20, 20, 19, 19, 19, 19, 19, 19, 19, 19, 19, 19, 19, 19, 19, 19, 19, 19, 19, 19 };
            int[] linespacejp = new int[20] { 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 19, 19, 19, 19, 19, 20 };
            int[][] lspace = new int[3][] { linespace, linespacede, linespacejp };
            // Centre of each page picture, two per page.
            Vector2[] pics = new Vector2[16]{
                new Vector2(0.3f*dspWidth,0.57f*dspHeight), new Vector2(0.7f*dspWidth,0.4f*dspHeight),
                new Vector2(0.25f*dspWidth,0.6f*dspHeight), new Vector2(0.75f*dspWidth,0.42f*dspHeight),
                new Vector2(0.25f*dspWidth,0.6f*dspHeight), new Vector2(0.75f*dspWidth,0.4f*dspHeight),
                new Vector2(0.25f*dspWidth,0.6f*dspHeight), new Vector2(0.75f*dspWidth,0.4f*dspHeight),
                new Vector2(0.25f*dspWidth,0.6f*dspHeight), new Vector2(0.75f*dspWidth,0.4f*dspHeight),
                new Vector2(0.3f*dspWidth,0.3f*dspHeight), new Vector2(0.68f*dspWidth,0.7f*dspHeight),
                new Vector2(0.25f*dspWidth,0.30f*dspHeight), new Vector2(0.7f*dspWidth,0.72f*dspHeight),
                new Vector2(0.35f*dspWidth,0.4f*dspHeight), new Vector2(0.37f*dspWidth,0.87f*dspHeight)
            };

            // Each entry is overwritten with the loaded image's width and height before it sizes
            // the picture quad.
            Vector2[] picsPos = new Vector2[16]{
                new Vector2(344, 341),
                new Vector2(313, 252),
                new Vector2(331, 251),
                new Vector2(285, 191),
                new Vector2(253, 161),
                new Vector2(292, 182),
                new Vector2(253, 161),
                new Vector2(292, 182),
                new Vector2(253, 161),
                new Vector2(292, 182),
                new Vector2(523, 172),
                new Vector2(269, 185),
                new Vector2(408, 296),
                new Vector2(550, 321),
                new Vector2(408, 296),
                new Vector2(550, 321)
            };

            // Two pictures per page, at indices 2 * page and 2 * page + 1.
            string[] picN = {
                "/Application/serve1.png",
                "/Application/serve2.png",
                "/Application/position.png",
                "/Application/keep.png",
                "/Application/hit.png",
                "/Application/item.png",
                "/Application/wall1.png",
                "/Application/wall2.png",
                "/Application/attract1.png",
                "/Application/attract2.png",
                "/Application/pull1.png",
                "/Application/pull2.png",
                "/Application/difficulty.png",
                "/Application/headphones.png",
                "/Application/customize.png",
                "/Application/manual.png"
            };
            int i;
            int j;
            // Starts true so the first pass skips the wait: the first page is drawn and shown
            // without a tap.
            bool decided = true;
            // The Skip label appears only in tutorials longer than two pages.
            bool moveOn = n > 2;
            Texture2D t;

            int nu = which;
            
            graphics.SetFrameBuffer(graphics.Screen);
            graphics.SetViewport(0, 0, dspWidth, dspHeight);
            // Pixel projection with y pointing down, used only by the tutorial.
            Matrix4 tuto_proj = Matrix4.Ortho(0f, dspWidth, dspHeight, 0.0f, 0, 1 << 15);
            spriteShad.SetUniformValue(0, ref tuto_proj);
            graphics.SetVertexBuffer(0, sprites);
            
            // Full-texture coordinates for both scratch quads; the text quad is white and the
            // shadow quad dark yellow.
            sprites.SetVertices(1, new float[] { 0, 0, 0, 1, 1, 0, 1, 1 }, titleOffset, 0, 4);
            sprites.SetVertices(2, makeColor(1, 1, 1, 1, 4), titleOffset, 0, 4);
            sprites.SetVertices(1, new float[] { 0, 0, 0, 1, 1, 0, 1, 1 }, titleOffset + 4, 0, 4);
            sprites.SetVertices(2, makeColor(0.5f, 0.5f, 0f, 1, 4), titleOffset + 4, 0, 4);
            
            while (true)
            {
                // n counts down once per page; once it is negative, the next tap ends the
                // tutorial.
                n--;
                i = 0;
                // Page indices past the last page draw nothing.
                if (nu < title.Length)
                {
                    graphics.SetClearColor(0, 0, 0, 0);
                    graphics.Clear();

                    // Runs once with j = 0, drawing the page's two pictures at their own texture
                    // size.
                    j = 0; for (; i < 1; i++, j += 4)
                    {
                        t = new Texture2D(picN[nu * 2 + j], false);
                        picsPos[nu * 2 + j] = new Vector2(t.Width, t.Height);
                        sprites.SetVertices(0, makeRect(picsPos[nu * 2 + j].X / 2, picsPos[nu * 2 + j].Y / 2, pics[nu * 2 + j], 0f, 4), titleOffset, 0, 4);
                        graphics.SetTexture(0, t);
                        graphics.DrawArrays(DrawMode.TriangleStrip, titleOffset, 4);
                        t.Dispose();
                        
                        t = new Texture2D(picN[nu * 2 + j + 1], false);
                        picsPos[nu * 2 + j + 1] = new Vector2(t.Width, t.Height);                       
                        sprites.SetVertices(0, makeRect(picsPos[nu * 2 + j + 1].X / 2, picsPos[nu * 2 + j + 1].Y / 2, pics[nu * 2 + j + 1], 0f, 4), titleOffset, 0, 4);
                        graphics.SetTexture(0, t);
                        graphics.DrawArrays(DrawMode.TriangleStrip, titleOffset, 4);
                        t.Dispose();
                    }
                    
                    // Title text with a 2-pixel shadow; the shadow quad is drawn before the text
                    // quad so the text ends up on top.
                    t = createTextboxTexture(new string[] { titles[lang][nu] }, new Font(FontAlias.System, 40, FontStyle.Bold), 0xffffffff, new Vector2(dspWidth / 2, 50), 2);
                    graphics.SetTexture(0, t);
                    graphics.DrawArrays(DrawMode.TriangleStrip, titleOffset + 4, 4);
                    graphics.DrawArrays(DrawMode.TriangleStrip, titleOffset, 4);
                    t.Dispose();
                    
                    if (moveOn)
                    {
                        t = createTextboxTexture(new string[] {abilities[lang][0]}, new Font(FontAlias.System, 40, FontStyle.Bold), 0xffffffff, new Vector2(dspWidth / 8, dspHeight - 40), 2);
                        graphics.SetTexture(0, t);
                        graphics.DrawArrays(DrawMode.TriangleStrip, titleOffset + 4, 4);
                        graphics.DrawArrays(DrawMode.TriangleStrip, titleOffset, 4);
                        t.Dispose();
                    }
                    
                    // The Next label at the bottom right is always drawn, unlike Skip.
                    t = createTextboxTexture(new string[] {abilities[lang][1]}, new Font(FontAlias.System, 40, FontStyle.Bold), 0xffffffff, new Vector2(dspWidth * 7 / 8, dspHeight - 40), 2);
                    graphics.SetTexture(0, t);
                    graphics.DrawArrays(DrawMode.TriangleStrip, titleOffset + 4, 4);
                    graphics.DrawArrays(DrawMode.TriangleStrip, titleOffset, 4);
                    t.Dispose();

                    // The page's two text boxes, each with its own font size.
                    t = createTextboxTexture(linesc[lang][nu * 2].lines, new Font(FontAlias.System, lspace[lang][nu * 2], FontStyle.Regular), 0xffffffff, pos[nu * 2], 1);
                    graphics.SetTexture(0, t);
                    graphics.DrawArrays(DrawMode.TriangleStrip, titleOffset + 4, 4);
                    graphics.DrawArrays(DrawMode.TriangleStrip, titleOffset, 4);
                    t.Dispose();

                    t = createTextboxTexture(linesc[lang][nu * 2 + 1].lines, new Font(FontAlias.System, lspace[lang][nu * 2 + 1], FontStyle.Regular), 0xffffffff, pos[nu * 2 + 1], 1);
                    graphics.SetTexture(0, t);
                    graphics.DrawArrays(DrawMode.TriangleStrip, titleOffset + 4, 4);
                    graphics.DrawArrays(DrawMode.TriangleStrip, titleOffset, 4);
                    t.Dispose();

                    // The last page adds the power, length and speed notes in red, green and blue,
                    // plus the reserve note in white.
                    if (nu == title.Length - 1)
                    {
                        t = createTextboxTexture(linesc[lang][nu * 2 + 2].lines, new Font(FontAlias.System, lspace[lang][nu * 2 + 2], FontStyle.Regular), 0xffff0000, pos[nu * 2 + 2], 1);
                        graphics.SetTexture(0, t);
                        graphics.DrawArrays(DrawMode.TriangleStrip, titleOffset + 4, 4);
                        graphics.DrawArrays(DrawMode.TriangleStrip, titleOffset, 4);
                        t.Dispose();
                        
                        t = createTextboxTexture(linesc[lang][nu * 2 + 3].lines, new Font(FontAlias.System, lspace[lang][nu * 2 + 3], FontStyle.Regular), 0xff00ff00, pos[nu * 2 + 3], 1);
                        graphics.SetTexture(0, t);
                        graphics.DrawArrays(DrawMode.TriangleStrip, titleOffset + 4, 4);
                        graphics.DrawArrays(DrawMode.TriangleStrip, titleOffset, 4);
                        t.Dispose();
                        
                        t = createTextboxTexture(linesc[lang][nu * 2 + 4].lines, new Font(FontAlias.System, lspace[lang][nu * 2 + 4], FontStyle.Regular), 0xff0000ff, pos[nu * 2 + 4], 1);
                        graphics.SetTexture(0, t);
                        graphics.DrawArrays(DrawMode.TriangleStrip, titleOffset + 4, 4);
                        graphics.DrawArrays(DrawMode.TriangleStrip, titleOffset, 4);
                        t.Dispose();
                        
                        t = createTextboxTexture(linesc[lang][nu * 2 + 5].lines, new Font(FontAlias.System, lspace[lang][nu * 2 + 5], FontStyle.Regular), 0xffffffff, pos[nu * 2 + 5], 1);
                        graphics.SetTexture(0, t);
                        graphics.DrawArrays(DrawMode.TriangleStrip, titleOffset + 4, 4);
                        graphics.DrawArrays(DrawMode.TriangleStrip, titleOffset, 4);
                        t.Dispose();
                    }
                }
                // Polls touches directly rather than through tData. A touch-down ends the tutorial
                // when n is negative, ends it at once in the lower left where Skip sits (X < 0, Y
                // > 0.38), and otherwise advances to the next page.
                while (!decided)
                {
                    SystemEvents.CheckEvents();
                    foreach (TouchData data in Touch.GetData(0))
                    {
                        if (data.Status == TouchStatus.Down)
                        {
                            if (n < 0) return;
                            if (data.X < 0f && data.Y > 0.38f) { return; }
                            decided = true;
                        }
                    }
                }
                // Arms the wait for the next pass, shows the page drawn in this pass and moves to
                // the next page index.
                decided = false;
                graphics.SwapBuffers();
                nu++;
            }
        }
        
        public static void title(bool tuto)
        {
            // Blocking title loop; touches are marked as taken so the first Update ignores the
            // taps queued here.
            touchesTaken = true;
            bool decided = false;
            
            // Ticks per sixtieth of a second; colorTime counts sixtieths since the stopwatch
            // started.
            int colorTimer = (int)(Stopwatch.Frequency / 60);

            int colorTime;
            graphics.SetFrameBuffer(graphics.Screen);
            graphics.SetViewport(0, 0, dspWidth, dspHeight);
            spriteShad.SetUniformValue(0, ref proj);
            shapeShad.SetUniformValue(0, ref proj);

            // The lit uniform is 0 on the title screen and is set back to litReset when the loop
            // ends.
            shapeShad.SetUniformValue(shapeShad.FindUniform("lit"), 0);
            
            // Triangle of radius 100 with corners at 30, 150 and 270 degrees: (86.6, 50), (-86.6,
            // 50) and (0, -100). Because proj has y pointing down, the last corner is at the top.
            float[] tri = new float[] {
                100 * FMath.Cos(FMath.PI / 6),
                100 * FMath.Sin(FMath.PI / 6),
                0,
                100 * FMath.Cos(5 * FMath.PI / 6),
                100 * FMath.Sin(5 * FMath.PI / 6),
                0,
                100 * FMath.Cos(3 * FMath.PI / 2),
                100 * FMath.Sin(3 * FMath.PI / 2),
                0,
            };
            // Uses the first three block vertices of shapes for the title triangle.
            shapes.SetVertices(0, tri, blockOffset, 0, 3);
            // The title sprites sit in the digit region from quad 10 onward: a blue ball at
            // (-86.6, 50), a red ball at the top and a green one at (86.6, 50), then three labels
            // along y = 100.
            message(digitOffset + 40, new Vector2(tri[3], tri[4]), 25, 25, 0f, 0f, 1f, 1f, 0.2f, 0.6f, 0.3f, 0.7f, 0f, sprites);
            message(digitOffset + 44, new Vector2(tri[6], tri[7]), 25, 25, 1f, 0f, 0f, 1f, 0.0f, 0.6f, 0.1f, 0.7f, 0f, sprites);
            message(digitOffset + 48, new Vector2(tri[0], tri[1]), 25, 25, 0f, 1f, 0f, 1f, 0.1f, 0.6f, 0.2f, 0.7f, 0f, sprites);
            message(digitOffset + 72, new Vector2(0, 100), 50, 18, 0.2f, 1f, 1f, 0f, 0.3f, 0.3f, 0.4f, 0f, sprites);
            message(digitOffset + 76, new Vector2(-150, 100), 67, 18, 0.2f, 1f, 1f, 0f, 0.5f, 0.4f, 0.6f, 0f, sprites);
            message(digitOffset + 80, new Vector2(150, 100), 50, 36, 0.2f, 1f, 1f, 0.4f, 0.4f, 0.7f, 0.6f, 0f, sprites);
            
            int colors;

            // b is the number of extra quads drawn after the first eight: 0 at first, 1 after
            // about 8 s without a save, 3 with a save and headphones on, and 4 with headphones
            // off, which adds the quad at digitOffset + 84.
            int b = 0;
            if (checkSave()) {
                if (headphones > 0)
                    b = 3;
                else b = 4;
                // With a save, quad 72 becomes the headphone icon at (0, 100) and quad 84 its
                // off-state overlay; quads 76 and 80 stay at x -150 and 150.
                message(digitOffset + 72, new Vector2(0, 100), 20, 20, 1f, 1f, 1f, 1f, 0.7f, 0.3f, 0.8f, 0.4f, 0f, sprites);
                message(digitOffset + 84, new Vector2(0, 100), 25, 25, 1f, 1f, 1f, 0.75f, 0.8f, 0.3f, 0.9f, 0.4f, 0f, sprites);
            }
            
            // Replaces the shared atlas with the title image while the loop runs.
            texture.Dispose();
            texture = new Texture2D("/Application/title.png", false);
            while (!decided)
            {
                SystemEvents.CheckEvents();

                foreach (TouchData data in Touch.GetData(0))
                {
                    if (data.Status == TouchStatus.Down)
                    {
                        // Headphone toggle: a touch within 50 native units of (0, 100), accepted
                        // only when a save exists (b of 3 or 4).
                        if (b > 1 && FMath.Abs(data.X * adjustW) < 50f && FMath.Abs(data.Y * adjustH - 100f) < 50f)
                        {
                            if (headphones > 0)
                            {
                                headphones = 0;
                                b = 4;
                            }
                            else
                            {
                                headphones = 1;
                                b = 3;
                            }
                            soundObj.setHP(headphones > 0);
                        }
                        else
                        {
                            decided = true;
                            // Any other touch leaves the title. With a save, a touch left of about
                            // -72 and below about 72 native units (around the quad at -150, 100)
                            // loads it instead of starting fresh.
                            if (b > 2 && data.X < -0.14f && data.Y > 0.25f)
                            {
                                loaded = load();
                            }
                        }
                    }
                }
                // Accelerometer tilt drives the gravity rotation that turns the title sprites.
                MotionData md = Motion.GetData(0);
                display.score.setGrav(new Vector2(md.Acceleration.X, -md.Acceleration.Y), true);
                graphics.SetClearColor(1, 1, 1, 0);
                graphics.Clear();
                
                colorTime = (int)stopwatch.ElapsedTicks / colorTimer;

                // After 500 sixtieths (about 8.3 s) without a save, the extra label quad appears.
                if (b == 0 && colorTime > 500) b = 1;
                // Three triangle waves, 90 frames long and a third of a period apart, each running
                // 0-45. At colorTime 0, red is 45, green 15 and blue 15.
                colors = colorTime % 90 % 90 ;
                float red = Math.Abs(colors - 45);
                colors = (colorTime % 90 + 30) % 90 ;
                float green = Math.Abs(colors - 45);
                colors = (colorTime % 90 + 60) % 90 ;
                float blue = Math.Abs(colors - 45);
                
                float[] triColors = new float[12] { 0, 0, 0, 1, 0, 0, 0, 1, 0, 0, 0, 1 };
                
                // Each corner is mostly one primary colour (210 plus its wave) tinted by the other
                // two waves: the (86.6, 50) corner is green, (-86.6, 50) is blue and (0, -100) is
                // red.
                triColors[0] = red / 255f; triColors[1] = (210f + green) / 255f; triColors[2] = blue / 255f;
                triColors[4] = red / 255f; triColors[5] = green / 255f; triColors[6] = (210f + blue) / 255f;
                triColors[8] = (210f + red) / 255f; triColors[9] = green / 255f; triColors[10] = blue / 255f;
                
                shapes.SetVertices(1, triColors, blockOffset, 0, 3);
                
                // A ball's half-size follows its colour wave, from 10 at 0 up to 25 at 45; the
                // glow quad behind it is 5 larger at half alpha.
                float psz = 10f + blue * 15 / 45f;
                message(digitOffset + 40, new Vector2(tri[3], tri[4]), psz, psz, 0f, 0f, 1f, 1f, 0.2f, 0.6f, 0.3f, 0.7f, displayObj.scoreObj.grav_rot.val, sprites);

                message(digitOffset + 52, new Vector2(tri[3], tri[4]), 5 + psz, 5 + psz, 0f, 0f, 1f, 0.5f, 0.899f, 0.4f, 1f, 0.501f, 0f, sprites);
                
                psz = 10f + red * 15 / 45f;
                message(digitOffset + 44, new Vector2(tri[6], tri[7]), psz, psz, 1f, 0f, 0f, 1f, 0.0f, 0.6f, 0.1f, 0.7f, displayObj.scoreObj.grav_rot.val, sprites);
                message(digitOffset + 56, new Vector2(tri[6], tri[7]), 5 + psz, 5 + psz, 1f, 0f, 0f, 0.5f, 0.899f, 0.4f, 1f, 0.501f, 0f, sprites);
                
                psz = 10f + green * 15 / 45f;
                message(digitOffset + 48, new Vector2(tri[0], tri[1]), psz, psz, 0f, 1f, 0f, 1f, 0.1f, 0.6f, 0.2f, 0.7f, displayObj.scoreObj.grav_rot.val, sprites);
                message(digitOffset + 60, new Vector2(tri[0], tri[1]), 5 + psz, 5 + psz, 0f, 1f, 0f, 0.5f, 0.89f, 0.4f, 1f, 0.501f, 0f, sprites);
                
                float hL, hR, hD;
                // hL runs -150..149 over 300 frames. The left panel fades in and out while hL is
                // negative (peak at -75), the right one while it is positive (peak at 75), and hR
                // switches both panels' atlas frames every 300 frames.
                hL = colorTime % 300 - 150; hR = colorTime % 600;
                if (hL < 0)
                    hD = 1 - Math.Abs(-hL - 75) / 75;
                else hD = 0;
                
                if (hR < 300) message(digitOffset + 64, new Vector2(-150, -65), 75, 50, 1f, 1f, 1f, hD, .4f, .7f, .7f, 0.9f, displayObj.scoreObj.grav_rot.val, sprites);
                else message(digitOffset + 64, new Vector2(-150, -65), 75, 50, 1f, 1f, 1f, hD, .0f, .0f, .3f, 0.2f, displayObj.scoreObj.grav_rot.val, sprites);
                
                if (hL > 0)
                    hD = 1 - Math.Abs(hL - 75) / 75;
                else hD = 0;
                
                if (hR < 300) message(digitOffset + 68, new Vector2(150, -65), 75, 50, 1f, 1f, 1f, hD, .7f, .6f, 1.0f, 0.8f, displayObj.scoreObj.grav_rot.val, sprites);
                else message(digitOffset + 68, new Vector2(150, -65), 75, 50, 1f, 1f, 1f, hD, .4f, .0f, .7f, 0.2f, displayObj.scoreObj.grav_rot.val, sprites);
                
                graphics.SetShaderProgram(shapeShad);
                //shapes vertexbufferに入っている頂点の種類を教える。
                graphics.SetVertexBuffer(0, shapes);
                graphics.DrawArrays(DrawMode.Triangles, blockOffset, 3);

                graphics.SetShaderProgram(spriteShad);
                graphics.SetVertexBuffer(0, sprites);
                graphics.SetTexture(0, texture);
                // Draws the eight fixed title quads plus b extra ones, starting at digit quad 10.
                for(int i = 0; i < 8 + b; i++) graphics.DrawArrays(DrawMode.TriangleStrip, digitOffset + (i + 10) * 4, 4);
                
                graphics.SwapBuffers();
            }
            // Optional full eight-page tutorial before the menus; afterwards projection, lighting
            // and atlas are restored for them.
            if (tuto) tutorial(8);
            spriteShad.SetUniformValue(0, ref proj);
            shapeShad.SetUniformValue(0, ref proj);
            shapeShad.SetUniformValue(shapeShad.FindUniform("lit"), litReset);

            texture.Dispose();
            texture = new Texture2D("/Application/texture.png", false);
            display.showqMs(true, sprites);
        }
        
        /// <summary>
        /// Colours the 108 hex-pattern vertices and renders them into bg2_texture. The first 72
        /// vertices (six hexagons of twelve) get red, blue, green, red, blue, green in turn. Each
        /// of the 36 linking vertices then takes the colour of the vertex whose position Initialize
        /// copied for it, so each linking line joins the colours of the hexagons it connects.
        /// </summary>
        public static void setBGColors(float red, float green, float blue)
        {
            float[] tri = new float[432];
            float[] red4 = makeColor(red, 0, 0, 1, 12);
            float[] green4 = makeColor(0, green, 0, 1, 12);
            float[] blue4 = makeColor(0, 0, blue, 1, 12);
            // Block k of 48 floats holds hexagon k's twelve RGBA vertices; the second row starts
            // at float 144 (vertex 36).
            Array.Copy(red4, 0, tri, 0, 12 * 4);
            Array.Copy(blue4, 0, tri, 12 * 4, 12 * 4);
            Array.Copy(green4, 0, tri, 12 * 2 * 4, 12 * 4);
            Array.Copy(red4, 0, tri, 12 * 3 * 4, 12 * 4);
            Array.Copy(blue4, 0, tri, 12 * 4 * 4, 12 * 4);
            Array.Copy(green4, 0, tri, 12 * 5 * 4, 12 * 4);

            float alpha = 0.9f;
            // For each j, twelve linking vertices from float 288 (vertex 72) take their RGB from a
            // source vertex and alpha 0.9. The sources mirror Initialize's background array: the
            // second vertex takes float 24 of hexagon j (vertex 6) as its colour, just as its
            // position came from float 18 (vertex 6) of the same hexagon.
            for (int j = 0; j < 3; j++)
            {
                tri[12 * 6 * 4 + j * 12 * 4] = tri[((j + 2) % 3) * 12 * 4];
                tri[12 * 6 * 4 + j * 12 * 4 + 1] = tri[((j + 2) % 3) * 12 * 4 + 1];
                tri[12 * 6 * 4 + j * 12 * 4 + 2] = tri[((j + 2) % 3) * 12 * 4 + 2];
                tri[12 * 6 * 4 + j * 12 * 4 + 3] = alpha;

                tri[12 * 6 * 4 + j * 12 * 4 + 4] = tri[j * 12 * 4 + 24];
                tri[12 * 6 * 4 + j * 12 * 4 + 5] = tri[j * 12 * 4 + 24 + 1];
                tri[12 * 6 * 4 + j * 12 * 4 + 6] = tri[j * 12 * 4 + 24 + 2];
                tri[12 * 6 * 4 + j * 12 * 4 + 7] = alpha;

                tri[12 * 6 * 4 + j * 12 * 4 + 8] = tri[12 * 3 * 4 + ((j + 1) % 3) * 12 * 4 + 16];
                tri[12 * 6 * 4 + j * 12 * 4 + 9] = tri[12 * 3 * 4 + ((j + 1) % 3) * 12 * 4 + 16 + 1];
                tri[12 * 6 * 4 + j * 12 * 4 + 10] = tri[12 * 3 * 4 + ((j + 1) % 3) * 12 * 4 + 16 + 2];
                tri[12 * 6 * 4 + j * 12 * 4 + 11] = alpha;

                tri[12 * 6 * 4 + j * 12 * 4 + 12] = tri[((j + 2) % 3) * 12 * 4 + 40];
                tri[12 * 6 * 4 + j * 12 * 4 + 13] = tri[((j + 2) % 3) * 12 * 4 + 40 + 1];
                tri[12 * 6 * 4 + j * 12 * 4 + 14] = tri[((j + 2) % 3) * 12 * 4 + 40 + 2];
                tri[12 * 6 * 4 + j * 12 * 4 + 15] = alpha;

                tri[12 * 6 * 4 + j * 12 * 4 + 16] = tri[12 * 3 * 4 + ((j + 1) % 3) * 12 * 4 + 8];
                tri[12 * 6 * 4 + j * 12 * 4 + 17] = tri[12 * 3 * 4 + ((j + 1) % 3) * 12 * 4 + 9];
                tri[12 * 6 * 4 + j * 12 * 4 + 18] = tri[12 * 3 * 4 + ((j + 1) % 3) * 12 * 4 + 10];
                tri[12 * 6 * 4 + j * 12 * 4 + 19] = alpha;

                tri[12 * 6 * 4 + j * 12 * 4 + 20] = tri[j * 12 * 4 + 32];
                tri[12 * 6 * 4 + j * 12 * 4 + 21] = tri[j * 12 * 4 + 32 + 1];
                tri[12 * 6 * 4 + j * 12 * 4 + 22] = tri[j * 12 * 4 + 32 + 2];
                tri[12 * 6 * 4 + j * 12 * 4 + 23] = alpha;

                tri[12 * 6 * 4 + j * 12 * 4 + 24] = tri[12 * 3 * 4 + ((j + 1) % 3) * 12 * 4 + 40];
                tri[12 * 6 * 4 + j * 12 * 4 + 25] = tri[12 * 3 * 4 + ((j + 1) % 3) * 12 * 4 + 40 + 1];
                tri[12 * 6 * 4 + j * 12 * 4 + 26] = tri[12 * 3 * 4 + ((j + 1) % 3) * 12 * 4 + 40 + 2];
                tri[12 * 6 * 4 + j * 12 * 4 + 27] = alpha;

                tri[12 * 6 * 4 + j * 12 * 4 + 28] = tri[j * 12 * 4 + 16];
                tri[12 * 6 * 4 + j * 12 * 4 + 29] = tri[j * 12 * 4 + 16 + 1];
                tri[12 * 6 * 4 + j * 12 * 4 + 30] = tri[j * 12 * 4 + 16 + 2];
                tri[12 * 6 * 4 + j * 12 * 4 + 31] = alpha;

                tri[12 * 6 * 4 + j * 12 * 4 + 32] = tri[12 * 3 * 4 + ((j + 2) % 3) * 12 * 4 + 32];
                tri[12 * 6 * 4 + j * 12 * 4 + 33] = tri[12 * 3 * 4 + ((j + 2) % 3) * 12 * 4 + 32 + 1];
                tri[12 * 6 * 4 + j * 12 * 4 + 34] = tri[12 * 3 * 4 + ((j + 2) % 3) * 12 * 4 + 32 + 2];
                tri[12 * 6 * 4 + j * 12 * 4 + 35] = alpha;

                tri[12 * 6 * 4 + j * 12 * 4 + 36] = tri[j * 12 * 4 + 8];
                tri[12 * 6 * 4 + j * 12 * 4 + 37] = tri[j * 12 * 4 + 8 + 1];
                tri[12 * 6 * 4 + j * 12 * 4 + 38] = tri[j * 12 * 4 + 8 + 2];
                tri[12 * 6 * 4 + j * 12 * 4 + 39] = alpha;

                tri[12 * 6 * 4 + j * 12 * 4 + 40] = tri[12 * 3 * 4 + ((j + 1) % 3) * 12 * 4];
                tri[12 * 6 * 4 + j * 12 * 4 + 41] = tri[12 * 3 * 4 + ((j + 1) % 3) * 12 * 4 + 1];
                tri[12 * 6 * 4 + j * 12 * 4 + 42] = tri[12 * 3 * 4 + ((j + 1) % 3) * 12 * 4 + 2];
                tri[12 * 6 * 4 + j * 12 * 4 + 43] = alpha;

                tri[12 * 6 * 4 + j * 12 * 4 + 44] = tri[12 * 3 * 4 + ((j + 2) % 3) * 12 * 4 + 24];
                tri[12 * 6 * 4 + j * 12 * 4 + 45] = tri[12 * 3 * 4 + ((j + 2) % 3) * 12 * 4 + 24 + 1];
                tri[12 * 6 * 4 + j * 12 * 4 + 46] = tri[12 * 3 * 4 + ((j + 2) % 3) * 12 * 4 + 24 + 2];
                tri[12 * 6 * 4 + j * 12 * 4 + 47] = alpha;
            }
            // Uploads the colours, then draws the 54 lines with hex_proj and lit 0 into the hex
            // target. The screen is rebound afterwards, but the projection and lit uniform stay as
            // set here.
            shapes.SetVertices(1, tri, hexOffset, 0, 108);
            graphics.SetFrameBuffer(hexBuffer);
            graphics.SetViewport(0, 0, hexW, hexH);
            graphics.SetClearColor(0, 0, 0, 0);
            graphics.Clear();
            graphics.SetShaderProgram(shapeShad);
            shapeShad.SetUniformValue(0, ref hex_proj);
            shapeShad.SetUniformValue(shapeShad.FindUniform("lit"), 0);
            graphics.SetVertexBuffer(0, shapes);
            graphics.DrawArrays(DrawMode.Lines, hexOffset, 108);
            graphics.SetFrameBuffer(graphics.Screen);
        }

        ////////////////////////////////////////////////////////////////////////////////
        // AppMain
        ////////////////////////////////////////////////////////////////////////////////
        public static void Main (string[] args)
        {
            // slp estimates the shortest loop length in ticks; it starts very large so the first
            // measured loop replaces it.
            int slp = 1000000000;
            int tmp;
            bool skipFrame = false;
            bool lowFPSMode = false;

            const float frequency = 60f;
            // Ticks per ideal 60 Hz frame.
            float frameFrequency = Stopwatch.Frequency / frequency;

            Initialize ();
            
            // Starts a million ticks in the past, so the first comparison sees a long loop.
            int currTime = (int)stopwatch.ElapsedTicks - 1000000;

            lastSecondStart = (int)stopwatch.ElapsedMilliseconds;

            // Seeds the previous-loop stamp so the first CalculateProcessTime measures from here.
            preTime [0] = (int)stopwatch.ElapsedTicks;
            // Touch list read by the first Update.
            tData = Touch.GetData (0);
            while (true) {

                SystemEvents.CheckEvents ();
                time[0] = (int)stopwatch.ElapsedTicks;
                
                // slp adopts a shorter loop length when one is measured, but it is floored at one
                // frame period at the lower of maxFPS and 60.
                if ((tmp = time[0] - currTime) < slp) {
                    slp = tmp;
                    float desiredTime;

                    if (maxFPS <= frequency) desiredTime = Stopwatch.Frequency / maxFPS;
                    else desiredTime = Stopwatch.Frequency / frequency;
                    
                    if (slp < desiredTime) slp = (int)desiredTime;
                }
                
                currTime = time[0];

                // A skip is armed when the last second rendered fewer than 55 frames, the previous
                // loop took longer than one frame period, and fewer updates have run this second
                // than frame periods have passed.
                if (lowFPSMode && (time[0] - preTime[0] > frameFrequency) && (lastSecondCframes < lastSecondFramesElapsed) ) {
                    skipFrame = true;
                }
                
                Update ();
                // The extra Update runs only if twice this Update's duration plus the last
                // Render's duration (preTime[21] - preTime[10]) fits in slp; otherwise skipFrame
                // stays set and is tried again next loop.
                if (!flashSkipBan && skipFrame && (((int)stopwatch.ElapsedTicks - time[0]) * 2 + preTime[21] - preTime[10] < slp)) {
                    time[0] = (int)stopwatch.ElapsedTicks;
                    // The first Update already handled these touches, so the catch-up Update gets
                    // none.
                    tData.Clear();
                    Update ();
                    skipFrame = false;
                }
                flashSkipBan = false;
                framesRendered++;
                lastSecondFrames++;
                int currMilliSec = (int)stopwatch.ElapsedMilliseconds;
                // 1000msec = 1sec
                if (currMilliSec - lastSecondStart > second) {
                    // Once per second: publishes the rendered and updated frame counts, switches
                    // low-FPS mode on below 55 rendered frames, and resets the per-second
                    // counters.
                    lastSecondStart = currMilliSec;
                    lastSecondFPS = lastSecondFrames;
                    if (lastSecondFPS < 55)
                        lowFPSMode = true;
                    else
                        lowFPSMode = false;
                    lastSecondFrames = 0;
                    lastSecondCfps = lastSecondCframes;
                    lastSecondCframes = 0;
                    lastSecondFramesElapsed = 0;
                }
                
                // time[10] marks the start of rendering; the next loop reads it back as
                // preTime[10].
                CalculateProcessTime ();
                time[10] = (int)stopwatch.ElapsedTicks;
                Render ();
            }
        }


        // ストック回復
        public static void increaseReserve(int color) {
            // Adds one reserve of the colour (0 red, 1 green, 2 blue) up to 9, then recolours that
            // colour's three character quads, which undoes the grey serveOver applies at zero.
            switch (color) {
            case 0:
                redReserve++;
                if (redReserve > 9)
                    redReserve = 9;
                sprites.SetVertices(2, makeColor(1f, 0f, 0f, 1f, 12), charOffset, 0, 12);
                break;
            case 1:
                greenReserve++;
                if (greenReserve > 9)
                    greenReserve = 9;
                sprites.SetVertices(2, makeColor(0f, 1f, 0f, 1f, 12), charOffset + 12, 0, 12);
                break;
            case 2:
                blueReserve++;
                if (blueReserve > 9)
                    blueReserve = 9;
                sprites.SetVertices(2, makeColor(0f, 0f, 1f, 1f, 12), charOffset + 24, 0, 12);
                break;
            }
            countStock();
        }
        

        // 色 [r, g, b, a]
        public static float[] randomColor(float cLo, float cHi, Random rnd) {
            // The shorter overloads fill in ranges. The plain forms use cLo..cHi for every channel
            // including alpha, and the red, green and blue forms set the other two channels to 0.
            return randomColor(cLo, cHi, cLo, cHi, cLo, cHi, cLo, cHi, 4, rnd);
        }

        public static float[] randomColor(float cLo, float cHi, float a, Random rnd) {
            return randomColor(cLo, cHi, cLo, cHi, cLo, cHi, a, a, 4, rnd);
        }

        public static float[] randomColor(float cLo, float cHi, float aLo, float aHi, Random rnd) {
            return randomColor(cLo, cHi, cLo, cHi, cLo, cHi, aLo, aHi, 4, rnd);
        }

        public static float[] randomColor(float cLo, float cHi, int size, Random rnd) {
            return randomColor(cLo, cHi, cLo, cHi, cLo, cHi, cLo, cHi, size, rnd);
        }
        
        public static float[] randomColor(float cLo, float cHi, float aLo, float aHi, int size, Random rnd) {
            return randomColor(cLo, cHi, cLo, cHi, cLo, cHi, aLo, aHi, size, rnd);
        }
        
        public static float[] randomRed(float cLo, float cHi, Random rnd) {
            return randomColor(cLo, cHi, 0, 0, 0, 0, cLo, cHi, 4, rnd);
        }
        
        public static float[] randomRed(float cLo, float cHi, float aLo, float aHi, Random rnd) {
            return randomColor(cLo, cHi, 0, 0, 0, 0, aLo, aHi, 4, rnd);
        }

        public static float[] randomRed(float cLo, float cHi, int size, Random rnd) {
            return randomColor(cLo, cHi, 0, 0, 0, 0, cLo, cHi, size, rnd);
        }

        public static float[] randomRed(float cLo, float cHi, float aLo, float aHi, int size, Random rnd) {
            return randomColor(cLo, cHi, 0, 0, 0, 0, aLo, aHi, size, rnd);
        }

        public static float[] randomGreen(float cLo, float cHi, Random rnd) {
            return randomColor(0, 0, cLo, cHi, 0, 0, cLo, cHi, 4, rnd);
        }

        public static float[] randomGreen(float cLo, float cHi, float aLo, float aHi, Random rnd) {
            return randomColor(0, 0, cLo, cHi, 0, 0, aLo, aHi, 4, rnd);
        }

        public static float[] randomGreen(float cLo, float cHi, int size, Random rnd) {
            return randomColor(0, 0, cLo, cHi, 0, 0, cLo, cHi, size, rnd);
        }

        public static float[] randomGreen(float cLo, float cHi, float aLo, float aHi, int size, Random rnd) {
            return randomColor(0, 0, cLo, cHi, 0, 0, aLo, aHi, size, rnd);
        }

        public static float[] randomBlue(float cLo, float cHi, Random rnd) {
            return randomColor(0, 0, 0, 0, cLo, cHi, cLo, cHi, 4, rnd);
        }

        public static float[] randomBlue(float cLo, float cHi, float aLo, float aHi, Random rnd) {
            return randomColor(0, 0, 0, 0, cLo, cHi, aLo, aHi, 4, rnd);
        }

        public static float[] randomBlue(float cLo, float cHi, int size, Random rnd) {
            return randomColor(0, 0, 0, 0, cLo, cHi, cLo, cHi, size, rnd);
        }

        public static float[] randomBlue(float cLo, float cHi, float aLo, float aHi, int size, Random rnd) {
            return randomColor(0, 0, 0, 0, cLo, cHi, aLo, aHi, size, rnd);
        }
        
        /// <summary>
        /// Returns size RGBA entries. Each channel is lo + (hi - lo) * k / 1000 with k in 0..999,
        /// so it can reach lo but not hi; lo 0.7, hi 1 and k 500 give 0.85.
        /// </summary>
        public static float[] randomColor(float rLo, float rHi, float gLo, float gHi, float bLo, float bHi, float aLo, float aHi, int size, Random rnd) {
            float[] col = new float[size * 4];
            for (int i = 0; i < size; i++) {
                float red = rLo + (rHi - rLo)* rnd.Next(0, 1000) / 1000f;
                float green = gLo + (gHi - gLo)* rnd.Next(0, 1000) / 1000f;
                float blue = bLo + (bHi - bLo)* rnd.Next(0, 1000) / 1000f;
                float alpha = aLo + (aHi - aLo)* rnd.Next(0, 1000) / 1000f;
                col[i * 4] = red;
                col[i * 4 + 1] = green;
                col[i * 4 + 2] = blue;
                col[i * 4 + 3] = alpha;
            }
            return col;
        }

        public static float[] makeColor(float r, float g, float b, float a) { return makeColor(r, g, b, a, 4); }

        /// <summary>
        /// size copies of one RGBA colour, ready for SetVertices on size vertices.
        /// </summary>
        public static float[] makeColor(float r, float g, float b, float a, int size) {
            float[] col = new float[size * 4];
            for (int i = 0; i < size; i++) {
                col[i * 4] = r;
                col[i * 4 + 1] = g;
                col[i * 4 + 2] = b;
                col[i * 4 + 3] = a;
            }
            return col;
        }

        /// <summary>
        /// Random bright version of a ball colour: 0 red, 1 green, 2 blue, and any other value a
        /// red-green mix with blue 0.
        /// </summary>
        public static float[] makePrimaryColor(int col, float a, int size) {
            float[] colors = null;
            switch (col) {
            case 0:
                colors = randomRed(0.7f, 1f, a, a, size, rnd);
                break;
            case 1:
                colors = randomGreen(0.7f, 1f, a, a, size, rnd);
                break;
            case 2:
                colors = randomBlue(0.7f, 1f, a, a, size, rnd);
                break;
            default:
                colors = randomColor(0.7f, 1f, 0.7f, 1f, 0f, 0f, a, a, size, rnd);
                break;
            }
            return colors;
        }
        
        public static float[] makeRect(float x, float y, Vector2 pos, float rot) { return makeRect(x, y, pos, rot, 4); }

        /// <summary>
        /// Returns size vertices (x, y, 0) of a rectangle with half-extents x and y, rotated by rot
        /// and moved to pos.
        /// </summary>
        public static float[] makeRect(float x, float y, Vector2 pos, float rot, int size) {
            float[] rect = new float[size * 3];
            Vector2[] vectors = new Vector2[4];
            int i;
            // Size 5 walks the corners around the edge, (x, y), (-x, y), (-x, -y), (x, -y), then
            // repeats the first, giving a closed outline for LineStrip such as the bat target;
            // rotation runs even when rot is 0.
            if (size == 5) {
                for (i = 0; i < 4; i++) {
                    if ((((i & 2) >> 1) ^ (i & 1)) == 1) vectors[i].X = -x;
                    else vectors[i].X = x;

                    if ((i & 2) == 2) vectors[i].Y = -y;
                    else vectors[i].Y = y;
                    vectors[i] = vectors[i].Rotate(rot) + pos;
                }
                for (i = 0; i < size; i++) {
                    rect[i * 3] = vectors[i % 4].X;
                    rect[i * 3 + 1] = vectors[i % 4].Y;
                    rect[i * 3 + 2] = 0;
                }
                return rect;
            }
            else {
                // The four-vertex order (-x, -y), (-x, y), (x, -y), (x, y) suits a TriangleStrip
                // and matches the texcoord order {tl, tu, tl, td, tr, tu, tr, td} used by message.
                vectors[0].X = -x;
                vectors[0].Y = -y;
                vectors[1].X = -x;
                vectors[1].Y = y;
                vectors[2].X = x;
                vectors[2].Y = -y;
                vectors[3].X = x;
                vectors[3].Y = y;

                if (rot != 0f) {
                    for (i = 0; i < 4; i++) vectors[i] = vectors[i].Rotate(rot);
                }

                for (i = 0; i < 4; i++) {
                    vectors[i] = vectors[i] + pos;
                    rect[i * 3] = vectors[i % 4].X;
                    rect[i * 3 + 1] = vectors[i % 4].Y;
                    rect[i * 3 + 2] = 0;
                }
            }
            return rect;
        }
        
        public static float[] makeChain(Vector2 pos1, Vector2 pos2, Vector2 h) {
            Vector2 v = new Vector2(h.Y, -h.X) * 5;
            pos1 += h * bat.batCurrLength;

            float[] result = new float[12];
            Vector2[] vectors = new Vector2[4];
            float x, y;
            int j = displayObj.scoreObj.top;
            if (j % 2 == 1) {
                x = pos1.Y;
                y = pos2.Y;
            }
            else {
                x = pos1.X;
                y = pos2.X;
            }
            int reverse;
            if (j == 1 || j == 2) reverse = 1; else reverse = -1;
            float k = reverse * y - reverse * x;
            int sign = FMath.Sign(k);
            if (j == 1 || j == 2) sign *= -reverse;
            if (k > 0) {
                vectors[0] = pos2 + sign * reverse * v;
                vectors[1] = pos2 - sign * reverse * v;
                vectors[2] = pos1 + sign * reverse * v;
                vectors[3] = pos1 - sign * reverse * v;
            }
            else {
                vectors[0] = pos1 + sign * reverse * v;
                vectors[1] = pos1 - sign * reverse * v;
                vectors[2] = pos2 + sign * reverse * v;
                vectors[3] = pos2 - sign * reverse * v;
            }
            for (int i = 0; i < 4; i++) {
                result[i * 3] = vectors[i].X;
                result[i * 3 + 1] = vectors[i].Y;
                result[i * 3 + 2] = 0;
            }
            return result;
        }

        public static float[] makeStar(float x, float y, Vector2 pos, float rot, int randomPlus) {
            float[] star = new float[12];
            Vector2[] vectors = new Vector2[4];
            vectors[0].X = -(x + rnd.Next(0, randomPlus));
            vectors[0].Y = -(y + rnd.Next(0, randomPlus));
            vectors[1].X = -(x + rnd.Next(0, randomPlus));
            vectors[1].Y = y + rnd.Next(0, randomPlus);
            vectors[2].X = x + rnd.Next(0, randomPlus);
            vectors[2].Y = -(y + rnd.Next(0, randomPlus));
            vectors[3].X = x + rnd.Next(0, randomPlus);
            vectors[3].Y = y + rnd.Next(0, randomPlus);
            int i;
            if (rot != 0f) {
                for (i = 0; i < 4; i++) vectors[i] = vectors[i].Rotate(rot);
            }
            for (i = 0; i < 4; i++) {
                vectors[i] = vectors[i] + pos;
                star[i * 3] = vectors[i].X;
                star[i * 3 + 1] = vectors[i].Y;
                star[i * 3 + 2] = 0;
            }
            return star;
        }


        
        public static void makeTouchButton(int w) {
            if (mehulFix == 2)
                mehulFix = 1; // prevent overwrite

            graphics.SetFrameBuffer(touchBuffer);
            graphics.SetViewport(0, 0, touW, touH);
            
            float[] bgc = randomColor(0, 1, 1, 1, 1, rnd);
            graphics.SetClearColor(bgc[0], bgc[1], bgc[2], bgc[3]);
            graphics.Clear();

            touRo = 1.05f * (rnd.Next(0, 101) - 50) / 50f;
            yoko = new Vector2(FMath.Cos(touRo), FMath.Sin(touRo));
            tate = new Vector2(yoko.Y, -yoko.X);
            int xs = FMath.Sign(yoko.X);
            if (xs == 0) xs = 1;
            int ys = FMath.Sign(yoko.Y);
            if (ys == 0) ys = 1;
            zerozero = new Vector2(-xs * touWH / 2 + 30, -ys * touWH / 2);

            whButton = w;
            
            float width;
            if (w == 2) width = 200; else width = 150;
            
            if (xs > 0) {
                ttl = 0;
                ttr = width / touWH;
            }
            else {
                ttl = 1f;
                ttr = 1f - width / touWH;
            }

            if (ys > 0) {
                ttu = 0;
                ttd = 50f / touWH;
            }
            else {
                ttd = 1f;
                ttu = 1 - 50 / (float)touWH;
            }
            maxTRoffset = (touWH - width) * yoko.X / touWH;
            maxTDoffset = (touWH - width) * yoko.Y / touWH;
        }
        
        public static void animateTouchButtons() {
            if (menu != 1) return;

            if (mehulFix == 1) graphics.Clear();

            int framesTouched = framesCalculated % (60 * 3 * 3);

            int frameTouched = framesTouched % (60 * 3);
            if (frameTouched == 0)
                makeTouchButton(framesTouched / (60 * 3) + 1);

            if (mehulFix == 2) return;

            if (frameTouched < 60)
                makeTouchTexture(frameTouched / 6, frameTouched % 6, whButton == selected + 1);
            else {
                graphics.SetFrameBuffer(overlayBuffer);
                graphics.SetViewport(0, 0, dspWidth, dspHeight);
                graphics.SetShaderProgram(spriteShad);
                spriteShad.SetUniformValue(0, ref proj);
                
                graphics.SetVertexBuffer(0, sprites);
                graphics.SetTexture(0, texture);
                graphics.DrawArrays(DrawMode.TriangleStrip, messageOffset + 4 * whButton, 4);
                displayTouchButton(framesTouched % (60 * 3) - 60);

                // all pixels are 0 - black 
                if (mehulFix == 0 && frameTouched == 60) {
                    byte[] pixel = new byte[4];
                    graphics.ReadPixels(pixel, PixelFormat.Rgba, dspWidth / 2, dspHeight / 2, 1, 1);
                    if (pixel[0] != 0 || pixel[3] != 0 || pixel[1] != 0 || pixel[2] != 0) {
                        updateOverlay = true;
                        mehulFix = 2;
                    }
                    else
                        mehulFix = 3;
                }

                graphics.SetFrameBuffer(graphics.Screen);
                graphics.SetViewport(0, 0, dspWidth, dspHeight);
            }
        }
        
        public static void displayTouchButton(int frame) {
            graphics.SetBlendFunc(BlendFuncMode.Add, BlendFuncFactor.DstAlpha, BlendFuncFactor.OneMinusSrcAlpha);
            graphics.SetTexture(0, touchTexture);
            float left = ttl + frame / 120f * maxTRoffset;
            float right = ttr + frame / 120f * maxTRoffset;
            float down = ttd + frame / 120f * maxTDoffset;
            float up = ttu + frame / 120f * maxTDoffset;

            float alpha = (60 - Math.Abs(frame - 60)) / 20f;
            if (alpha > 1f) alpha = 1f;
            sprites.SetVertices(2, makeColor(alpha, alpha, alpha, alpha, 4), messageOffset + 4 * whButton, 0, 4);
            sprites.SetVertices(1, new float[8] { left, up, left, down, right, up, right, down }, messageOffset + 4 * whButton, 0, 4);
            graphics.DrawArrays(DrawMode.TriangleStrip, messageOffset + 4 * whButton, 4);

            switch (whButton) {
                case 1:
                    message(messageOffset + 4, new Vector2(-150, -50), 75, 25, 0.7f, 1f, 1f, 0.7f, 0.5f, 1f, 0.6f, 0f, sprites);
                    break;
                case 2:
                    message(messageOffset + 8, new Vector2(-150, 0), 100, 25, 0.7f, 1f, 1f, 0.5f, 0.3f, 1f, 0.4f, 0f, sprites);
                    break;
                case 3:
                    message(messageOffset + 12, new Vector2(-150, 50), 75, 25, 0.7f, 1f, 1f, 0.7f, 0.4f, 1f, 0.5f, 0f, sprites);
                    break;
            }
            if (whButton == selected + 1) highlight(messageOffset + 4 * whButton, 1, 1);
            
            graphics.SetTexture(0, texture);
            graphics.SetBlendFunc(BlendFuncMode.Add, BlendFuncFactor.SrcAlpha, BlendFuncFactor.OneMinusSrcAlpha);
        }

        public static void makeTouchTexture(int i, int j, bool highlight) {
            graphics.SetFrameBuffer(touchBuffer);
            graphics.SetViewport(0, 0, touW, touH);
            graphics.SetShaderProgram(spriteShad);
            spriteShad.SetUniformValue(0, ref tou_proj);
            
            graphics.SetVertexBuffer(0, sprites);
            graphics.SetTexture(0, texture);
            int row = i - 5;
            
            if (zerozero.Y < 0)
                row += 2;
            else row -= 2;
            
            if (touRo > 0.9f)
                row++;

            Vector2 y6off = zerozero + yoko * ((j * 2) - (i % 4) / 2f) * 4 * 10 + tate * row * 2 * 10;

            if (highlight) message(touchOffset, y6off, 30, 10, 0, 1, 1, 0, 0.5f, 0.3f, 0.6f, touRo, sprites);
            else message(touchOffset, y6off, 30, 10, 0, 1, 1, 0, 0.3f, 0.3f, 0.4f, touRo, sprites);
            
            graphics.DrawArrays(DrawMode.TriangleStrip, touchOffset, 4);
            
            Vector2 pos = zerozero + yoko * ((j * 2 + 1) - (i % 4) / 2f) * 4 * 10 + tate * row * 2 * 10;

            if (highlight) sprites.SetVertices(1, displayObj.texcoords(0.3f, 0.5f), touchOffset, 0, 4);
            else sprites.SetVertices(1, displayObj.texcoords(0.3f, 0.4f), touchOffset, 0, 4);
            sprites.SetVertices(2, randomColor(0, 1, 1, 1, rnd), touchOffset, 0, 4);
            sprites.SetVertices(0, makeRect(10, 10, pos, touRo, 4), touchOffset, 0, 4);
            
            graphics.DrawArrays(DrawMode.TriangleStrip, touchOffset, 4);
            
            graphics.SetFrameBuffer(graphics.Screen);
            graphics.SetViewport(0, 0, dspWidth, dspHeight);
        }

        public static ushort[] indices(int n) {
            ushort[] ind = new ushort[n * 4];
            for (int i = 0; i < n; i++) {
                ind[i * 4] = (ushort)(i * 4);
                ind[i * 4 + 1] = (ushort)(i * 4 + 1);
                ind[i * 4 + 2] = (ushort)(i * 4 + 2);
                ind[i * 4 + 3] = (ushort)(i * 4 + 3);
            }
            return ind;
        }
        
        public static void powUpSelector(int o, Vector2 pos, float w, float h, float tl, float tu, float tr, float td, VertexBuffer buffer) {
            for (int i = 0; i < 10; i++) {
                buffer.SetVertices(0, makeRect(w / 10, h, new Vector2(pos.X + w / 10 + w / 5 * (i - 5), pos.Y), 0f, 4), o + i * 4, 0, 4);
                buffer.SetVertices(1, new float[] { tl + (tr - tl) / 10 * i, tu, tl + (tr - tl) / 10 * i, td, tl + (tr - tl) / 10 * (i + 1), tu, tl + (tr - tl) / 10 * (i + 1), td }, o + i * 4, 0, 4);
                buffer.SetVertices(2, makeColor(1, 1, 1, 0.8f, 4), o + i * 4, 0, 4);
            }
        }

        public static void message(int o, Vector2 pos, float w, float h, float lo, float hi, float a, float tl, float tu, float tr, float td, float rot, VertexBuffer buffer) {
            buffer.SetVertices(0, makeRect(w, h, pos, rot, 4), o, 0, 4);
            buffer.SetVertices(1, new float[8] { tl, tu, tl, td, tr, tu, tr, td }, o, 0, 4);
            buffer.SetVertices(2, randomColor(lo, hi, a, 4, rnd), o, 0, 4);
        }

        public static void message(int o, Vector2 pos, float w, float h, float r, float g, float b, float a, float tl, float tu, float tr, float td, float rot, VertexBuffer buffer) {
            buffer.SetVertices(0, makeRect(w, h, pos, rot, 4), o, 0, 4);
            buffer.SetVertices(1, new float[8] { tl, tu, tl, td, tr, tu, tr, td }, o, 0, 4);
            buffer.SetVertices(2, makeColor(r, g, b, a, 4), o, 0, 4);
        }

        public static void Initialize() {
            baseStats = new int[3][] { new int[3], new int[3], new int[3] };
            for (int i = 0; i < 3; i++) baseStats[0][i] = 4;
            for (int i = 0; i < 3; i++) baseStats[1][i] = 2;
            for (int i = 0; i < 3; i++) baseStats[2][i] = 1;
            float cos = FMath.Cos(FMath.PI / 3);
            float sin = FMath.Sin(FMath.PI / 3);
            float y = 128 / (6 * FMath.Sin(FMath.PI / 3));
            float x = 256 / (6 * (FMath.Cos(FMath.PI / 3) + 1));
            Vector2[] hex1 = new Vector2[3] {
                new Vector2(2 * cos * x + x, sin * y),
                new Vector2(4 * cos * x + 3 * x, sin * y),
                new Vector2(6 * cos * x + 5 * x, sin * y)
            };
            Vector2[] hex2 = new Vector2[3] {
                new Vector2(5 * cos * x + 4 * x, 4 * sin * y),
                new Vector2(1 * cos * x + 0 * x, 4 * sin * y),
                new Vector2(3 * cos * x + 2 * x, 4 * sin * y)
            };
            float[] tri = new float[108];
            for (int j = 0; j < 3; j++) {
                for (int k = 0; k < 6; k++) {
                    tri[j * 6 * 6 + k * 6] = hex1[j].X + x * FMath.Cos(FMath.PI / 3 * k);
                    tri[j * 6 * 6 + k * 6 + 1] = hex1[j].Y + y * FMath.Sin(FMath.PI / 3 * k);
                    tri[j * 6 * 6 + k * 6 + 2] = 0;
                    tri[j * 6 * 6 + k * 6 + 3] = hex1[j].X + x * FMath.Cos(FMath.PI / 3 * (k + 1));
                    tri[j * 6 * 6 + k * 6 + 4] = hex1[j].Y + y * FMath.Sin(FMath.PI / 3 * (k + 1));
                    tri[j * 6 * 6 + k * 6 + 5] = 0;
                }
            }
            for (int j = 0; j < 36; j++) {
                tri[j * 3] -= 128f;
                tri[j * 3 + 1] -= 64f;
            }
            float[] dis_tri = new float[108];
            for (int j = 0; j < 3; j++) {
                for (int k = 0; k < 6; k++) {
                    dis_tri[j * 6 * 6 + k * 6] = hex2[j].X + x * FMath.Cos(FMath.PI / 3 * k);
                    dis_tri[j * 6 * 6 + k * 6 + 1] = hex2[j].Y + y * FMath.Sin(FMath.PI / 3 * k);
                    dis_tri[j * 6 * 6 + k * 6 + 2] = 0;
                    dis_tri[j * 6 * 6 + k * 6 + 3] = hex2[j].X + x * FMath.Cos(FMath.PI / 3 * (k + 1));
                    dis_tri[j * 6 * 6 + k * 6 + 4] = hex2[j].Y + y * FMath.Sin(FMath.PI / 3 * (k + 1));
                    dis_tri[j * 6 * 6 + k * 6 + 5] = 0;
                    if (j == 1 && (dis_tri[j * 6 * 6 + k * 6] < -0.1f || dis_tri[j * 6 * 6 + k * 6 + 3] < -0.1f)) {
                        dis_tri[j * 6 * 6 + k * 6] += 256;
                        dis_tri[j * 6 * 6 + k * 6 + 3] += 256;
                    }
                }
            }
            for (int j = 0; j < 36; j++) {
                dis_tri[j * 3] -= 128f;
                dis_tri[j * 3 + 1] -= 64f;
            }
            float[] background = new float[108];
            for (int j = 0; j < 3; j++) {
                if (j != 0) background[j * 6 * 6] = tri[((j + 2) % 3) * 6 * 6];
                else background[j * 6 * 6] = -128;
                background[j * 6 * 6 + 1] = tri[((j + 2) % 3) * 6 * 6 + 1];
                background[j * 6 * 6 + 2] = 0;
                background[j * 6 * 6 + 3] = tri[j * 6 * 6 + 18];
                background[j * 6 * 6 + 4] = tri[j * 6 * 6 + 18 + 1];
                background[j * 6 * 6 + 5] = 0;
                background[j * 6 * 6 + 6] = dis_tri[((j + 1) % 3) * 6 * 6 + 12];
                background[j * 6 * 6 + 7] = dis_tri[((j + 1) % 3) * 6 * 6 + 12 + 1];
                background[j * 6 * 6 + 8] = 0;
                background[j * 6 * 6 + 9] = tri[((j + 2) % 3) * 6 * 6 + 30];
                background[j * 6 * 6 + 10] = tri[((j + 2) % 3) * 6 * 6 + 30 + 1] + 128;
                background[j * 6 * 6 + 11] = 0;
                background[j * 6 * 6 + 12] = dis_tri[((j + 1) % 3) * 6 * 6 + 6];
                background[j * 6 * 6 + 13] = dis_tri[((j + 1) % 3) * 6 * 6 + 7];
                background[j * 6 * 6 + 14] = 0;
                background[j * 6 * 6 + 15] = tri[j * 6 * 6 + 24];
                background[j * 6 * 6 + 16] = tri[j * 6 * 6 + 24 + 1] + 128;
                background[j * 6 * 6 + 17] = 0;
                background[j * 6 * 6 + 18] = dis_tri[((j + 1) % 3) * 6 * 6 + 30];
                background[j * 6 * 6 + 19] = dis_tri[((j + 1) % 3) * 6 * 6 + 30 + 1];
                background[j * 6 * 6 + 20] = 0;
                background[j * 6 * 6 + 21] = tri[j * 6 * 6 + 12];
                background[j * 6 * 6 + 22] = tri[j * 6 * 6 + 12 + 1];
                background[j * 6 * 6 + 23] = 0;
                background[j * 6 * 6 + 24] = dis_tri[((j + 2) % 3) * 6 * 6 + 24 - 3];
                background[j * 6 * 6 + 25] = dis_tri[((j + 2) % 3) * 6 * 6 + 24 - 2];
                background[j * 6 * 6 + 26] = 0;
                background[j * 6 * 6 + 27] = tri[j * 6 * 6 + 6];
                background[j * 6 * 6 + 28] = tri[j * 6 * 6 + 6 + 1];
                background[j * 6 * 6 + 29] = 0;
                background[j * 6 * 6 + 30] = dis_tri[((j + 1) % 3) * 6 * 6];
                background[j * 6 * 6 + 31] = dis_tri[((j + 1) % 3) * 6 * 6 + 1];
                background[j * 6 * 6 + 32] = 0;
                background[j * 6 * 6 + 33] = dis_tri[((j + 2) % 3) * 6 * 6 + 18];
                background[j * 6 * 6 + 34] = dis_tri[((j + 2) % 3) * 6 * 6 + 18 + 1];
                background[j * 6 * 6 + 35] = 0;
            }
            
            rnd = new Random();
            stopwatch = new Stopwatch();
            stopwatch.Start();
            
            menu = 1;
            framesCalculated = 0;
                        
            updateOverlay = true;
            if (graphics == null) graphics = new GraphicsContext();
            graphics.Enable(EnableMode.Blend);
            graphics.SetBlendFunc(BlendFuncMode.Add, BlendFuncFactor.SrcAlpha, BlendFuncFactor.OneMinusSrcAlpha);
            shapeShad = new ShaderProgram("/Application/shaders/VertexLighting.cgx");
            shapeShad.SetUniformBinding(0, "WorldViewProj");
            shapeShad.SetAttributeBinding(0, "a_Position");
            shapeShad.SetAttributeBinding(1, "a_Color0");
            
            dspWidth = graphics.Screen.Width;
            dspHeight = graphics.Screen.Height;
            
            offscreenWidth = 200;
            offscreenHeight = 200;
            
            centerW = dspWidth / 2;
            centerH = dspHeight / 2;
                        
            adjustW = nativeWidth;
            adjustH = nativeHeight;
            
            bgAdjustW = dspWidth / (float)adjustW;
            bgAdjustH = dspHeight / (float)adjustH;
            
            bgW = dspWidth / (10 * bgAdjustW);
            bgH = dspHeight / (10 * bgAdjustH);
            
            touW = 640;
            touH = 544;
            
            texture = new Texture2D("/Application/texture.png", false);

            bg_texture = new Texture2D(400, 400, false, PixelFormat.Rgba, PixelBufferOption.Renderable);
            bg_texture.SetFilter(TextureFilterMode.Disabled);
            bg = new bgObj(bg_texture);
            
            hexBuffer = new FrameBuffer();
            bg2_texture = new Texture2D(hexW, hexH, false, PixelFormat.Rgba, PixelBufferOption.Renderable);
            
            touchBuffer = new FrameBuffer();
            touchTexture = new Texture2D(touW, touH, false, PixelFormat.Rgba, PixelBufferOption.Renderable);
            
            bg2_texture.SetWrap(TextureWrapMode.Repeat);
            touchTexture.SetWrap(TextureWrapMode.ClampToEdge);
            
            hexBuffer.SetColorTarget(bg2_texture, 0);
            touchBuffer.SetColorTarget(touchTexture, 0);
            
            spriteShad = new ShaderProgram("/Application/shaders/Sprite.cgx");
            spriteShad.SetUniformBinding(0, "u_WorldMatrix");
            
            proj = Matrix4.Ortho(-nativeCenterW, nativeCenterW, nativeCenterH, -nativeCenterH, 0, 1 << 15);
            hex_proj = Matrix4.Ortho(- hexWcen, hexWcen, hexHcen, -hexHcen, 0, 1 << 15);
            tou_proj = Matrix4.Ortho(-touWH / 2, touWH / 2, -touWH / 2, touWH / 2, 0, 1 << 15);
            bg_proj = Matrix4.Ortho(-offscreenWidth / 2, offscreenWidth / 2, -offscreenHeight / 2, offscreenHeight / 2, 0, 1 << 15);
            
            shapeShad.SetUniformValue(0, ref proj);
            shapeShad.SetUniformValue(shapeShad.FindUniform("radius"), radius);
            shapeShad.SetUniformValue(shapeShad.FindUniform("center"), center[0]);
            shapeShad.SetUniformValue(shapeShad.FindUniform("min"), 0.5f);
            shapeShad.SetUniformValue(shapeShad.FindUniform("lit"), litReset);
            
            spriteShad.SetUniformValue(0, ref proj);
            graphics.SetViewport(0, 0, dspWidth, dspHeight);

            frameBuffer = new FrameBuffer();
            overlayBuffer = new FrameBuffer();
            
            renderTexture = new Texture2D(offscreenWidth, offscreenHeight, false, PixelFormat.Rgba, PixelBufferOption.Renderable);
            overlay = new Texture2D(dspWidth, dspHeight, false, PixelFormat.Rgba, PixelBufferOption.Renderable);
            overlay.SetFilter(TextureFilterMode.Disabled);
            
            frameBuffer.SetColorTarget(renderTexture, 0);
            overlayBuffer.SetColorTarget(overlay, 0);
            
            blockRows = 5;
            blockNof = blockRows * blockRows * 6;
            ballNof = blockRows * blockRows * 6;
            helperOffset = blockOffset + blockNof * blockLength;
            helperNof = ballNof;
            hexOffset = helperOffset + helperNof * helperLength;
            ringOffset = hexOffset + hexNof * hexLength;
            
            ringVerts = bg.vertsNof(ringLength, ringNof);
            
            shapesLength = wallOffset + wallLength * wallNof + blockNof * blockLength + helperNof * helperLength + hexNof * hexLength + ringVerts;
            shapes = new VertexBuffer(shapesLength, VertexFormat.Float3, VertexFormat.Float4);
            shapes.SetVertices(1, makeColor(0, 0, 1, 1, batTargetLength), batTargetOffset, 0, batTargetLength);
            sounds = new soundObj(nativeCenterW, true);
            
            bat = new batObj(1, 1, 1, new Vector2(110, 0), shapes);
            wall = new wallObj(wallOffset, wallNof - 1, shapes);
            
            shapes.SetVertices(1, makeColor(1, 1, 0, 1, helperNof * helperLength), helperOffset, 0, helperNof * helperLength);
            for(int i = 0; i < helperNof; i++) {
                float[] b = new float[] { 1, 1, 0, 0 };
                shapes.SetVertices(1, b, helperOffset + helperLength * (i + 1) - 1, 0, 1);
                shapes.SetVertices(0, new float[helperLength * helperLength], helperOffset + helperLength * i, 0, helperLength);
            }
            
            shapes.SetVertices(0, tri, hexOffset, 0, 36);
            shapes.SetVertices(0, dis_tri, hexOffset + 36, 0, 36);
            shapes.SetVertices(0, background, hexOffset + 72, 0, 36);
            setBGColors(1, 1, 1);
            bg.disc(ringOffset, ringLength, ringNof, shapes);
            
            messageNof = 46;
            
            digitNof = 110;
            
            charOffset = ballNof * ballLength;
            digitOffset = charOffset + charNof * charLength;
            messageOffset = digitOffset + digitLength * digitNof;
            bgOffset = messageOffset + messageLength * messageNof;
            titleOffset = bgOffset + bgLength * bgNof;
            
            spritesNof = handNof + ballNof + charNof + messageNof + digitNof + bgNof + titleNof;
            spritesLength = spritesNof * bgLength;
            
            sprites = new VertexBuffer(spritesLength, indexSize * spritesNof, VertexFormat.Float3, VertexFormat.Float2, VertexFormat.Float4);
            sprites.SetIndices(indices(spritesNof), 0, 0, indexSize * spritesNof);
            
            sprites.SetVertices(1, new float[8] { 0.1f, 0.6f, 0.1f, 0.7f, 0.29f, 0.6f, 0.29f, 0.7f }, handOffset, 0, 4);
            sprites.SetVertices(1, new float[8] { 0.0f, 0.6f, 0.0f, 0.7f, 0.10f, 0.6f, 0.10f, 0.7f }, handOffset + 8, 0, 4);
            sprites.SetVertices(1, new float[8] { 0.4f, 0.4f, 0.4f, 0.6f, 0.7f, 0.4f, 0.7f, 0.6f }, handOffset + 4, 0, 4);
            sprites.SetVertices(2, makeColor(1, 1, 1, 1, handLength * 2), handOffset + 4, 0, handLength * 2);

            balls = new ballObj(ballOffset, ballNof, sprites);
            camera = new cameraObj(205, 228);
            display = new displayObj(charOffset, digitNof, sprites);
            display.showqMs(true);

            blocks = new blockObj(blockOffset, blockRows, 1f, -1f, -1, -1, -1, 2, shapes);
            items = new itemObj(blockOffset, blocks.length);
                        
            int o = 0;
            message(messageOffset + o, new Vector2(0, 0), 125, 83, 1, 1, 1, 1, 0.7f, 0.8f, 1, 1, 0, sprites);
            o += 4;
            
            // 0
            message(messageOffset + o, new Vector2(-150, -50), 75, 25, 0.7f, 1, 1, 0.7f, 0.5f, 1, 0.6f, 0, sprites);
            o += 4;
            // 1
            message(messageOffset + o, new Vector2(-150, 0), 100, 25, 0.7f, 1, 1, 0.5f, 0.3f, 1, 0.4f, 0, sprites);
            o += 4;
            // 2
            message(messageOffset + o, new Vector2(-150, 50), 75, 25, 0.7f, 1, 1, 0.7f, 0.4f, 1, 0.5f, 0, sprites);
            o += 4;
            float al = sA;
            message(messageOffset + o, new Vector2(-25, 0), 25, 25, 1, 0, 0, al, 0.5f, 0.6f, 0.6f, 0.7f, 0, sprites);
            o += 4;
            message(messageOffset + o, new Vector2(-25, 50), 25, 25, 0, 1, 0, al, 0.5f, 0.6f, 0.6f, 0.7f, 0, sprites);
            o += 4;
            message(messageOffset + o, new Vector2(-25, 100), 25, 25, 0, 0, 1, al, 0.5f, 0.6f, 0.6f, 0.7f, 0, sprites);
            o += 4;
            
            message(messageOffset + o, new Vector2(225, 0), 25, 25, 1, 0, 0, al, 0.405f, 0.6f, 0.5f, 0.7f, 0, sprites);
            o += 4;
            message(messageOffset + o, new Vector2(225, 50), 25, 25, 0, 1, 0, al, 0.405f, 0.6f, 0.5f, 0.7f, 0, sprites);
            o += 4;
            message(messageOffset + o, new Vector2(225, 100), 25, 25, 0, 0, 1, al, 0.405f, 0.6f, 0.5f, 0.7f, 0, sprites);
            o += 4;
            
            startOffset = messageOffset + o;
            startx = -150;
            starty = 115;
            message(messageOffset + o, new Vector2(startx, starty), 75, 25, 1, 1, 1, 1, 0.4f, 0.9f, 0.7f, 1, 0, sprites);
            highlight(startOffset, 1, 1);
            o += 4;
            
            powerOffset = messageOffset + o;
            powUpSelector(powerOffset, new Vector2(200, 75), 50, 12, 0.0f, 0.7f, 0.4f, 0.8f, sprites);
            o += 40;
            
            lengthOffset = messageOffset + o;
            powUpSelector(lengthOffset, new Vector2(200, 100), 50, 12, 0.0f, 0.8f, 0.4f, 0.9f, sprites);
            o += 40;
            
            speedOffset = messageOffset + o;
            powUpSelector(speedOffset, new Vector2(200, 125), 50, 12, 0.0f, 0.9f, 0.4f, 1, sprites);
            o += 40;
            
            touchOffset = messageOffset + o;
            buttonAreaSize = 30;
            message(touchOffset, new Vector2(buttonAreaX - 20, buttonAreaY - 10), 30, 10, 1, 1, 1, 1, 0f, 0.3f, 0.4f, 0.4f, 0, sprites);
            o += 4;
            
            manualOffset = messageOffset + o;
            message(manualOffset, new Vector2(-231, 119), 20, 20, 1, 1, 1, 1, 0.7f, 0.6f, 0.8f, 0.7f, 0, sprites);
            o += 4;
            
            hpOffset = messageOffset + o;
            message(hpOffset, new Vector2(-181, 119), 20, 20, 1, 1, 1, 1, 0.8f, 0.6f, 0.9f, 0.7f, 0, sprites);
            o += 4;
            message(hpOffset + 4, new Vector2(-181, 119), 25, 25, 1, 1, 1, 0.75f, 0.9f, 0.6f, 1f, 0.7f, 0, sprites);
            
            message(bgOffset, new Vector2(0, 0), 100, 100, 1 / 2f, 1 / 2f, 1 / 2f, 1, 0f, 0f, 0.5f, 0.5f, 0f, sprites);
            message(bgOffset + 4, new Vector2(0, 0), 100, 100, 1, 1, 1, 0.8f, 0.5f, 0f, 1, 0.5f, 0f, sprites);
            message(bgOffset + 8, new Vector2(0, 0), 100, 100, 1, 1, 1, 0.8f, 0f, 0.5f, 0.5f, 1, 0f, sprites);
            message(bgOffset + 4 * 4, new Vector2(0, 0), 256, 144, 1, 1, 1, 1, 0f, 1, 1, 0f, 0f, sprites);
            message(bgOffset + 20, new Vector2(0, 0), 768, 432, 1, 1, 1, 1, 0f, 40, 40, 0f, 0f, sprites);
            message(bgOffset + 24, new Vector2(0, 0), 100, 100, 1, 1, 1, 1, 0f, 0f, 1, 1, 0f, sprites);
            
            redReserve = 3;
            greenReserve = 3;
            blueReserve = 3;

            loaded = false;
            title(batObj.tuto);
            
            if (loaded) { // load data
                menu = 0;
                litReset = 2;
                demoPlay = 0;
                showPower = false;
                
                display.showqMs(false);
                updateOverlay = false;
                nextLevel(1, twist, fieldShape, distribution, rowOf3, where, 0, 0, false);
                items = new itemObj(blockOffset, blockRows * blockRows * 6);
                display.update(redReserve, greenReserve, blueReserve, rnd, true, true, sprites);
                balls.setDifficulty(difficulty);
                bat.save(headphones);
            }
        }

        public static void selectReserve(int w, int o) {
            if (clear > 0)
                return;
            switch (w) {
            case 0:
                if (blueReserve > 0)
                    serve(w);
                break;
            case 1:
                if (greenReserve > 0)
                    serve(w);
                break;
            case 2:
                if (redReserve > 0)
                    serve(w);
                break;
            }
        }

        public static void selectDifficulty(int w, int o) {
            blockRows = 3 + w;
            blocks = new blockObj(blockOffset, blockRows, startLevelMute, rnd.Next(0, 60) / 180f * FMath.PI, rnd.Next(0, 6), -1, -1, 2, shapes);
            items = new itemObj(blockOffset, blocks.length);
            balls.purgeAll(shapes);
            if (selected != w) {
                if (selected >= 0 && selected < 3)
                    sprites.SetVertices(2, randomColor(0.7f, 1, 1, 1, rnd), o + 4 * (selected + 1), 0, 4);
                selected = w;
                showPower = true;
                difficulty = selected;
                displayObj.scoreObj.showHighscore(difficulty, sprites);
                balls.setHelperReach(250 - difficulty * 100);
                balls.setDifficulty(difficulty);
                highlight(o + 4 * (w + 1), 1, 1);
            }
            else {
                menu = 2;
                difficulty = selected;
                selected = -1;
                display.showqMs(false);
                balls.setDifficulty(difficulty);
                starty = -50 + 50 * difficulty;
                powUpSelector(powerOffset, new Vector2(100, 0), 100, 25, 0.0f, 0.7f, 0.4f, 0.8f, sprites);
                powUpSelector(lengthOffset, new Vector2(100, 50), 100, 25, 0.0f, 0.8f, 0.4f, 0.9f, sprites);
                powUpSelector(speedOffset, new Vector2(100, 100), 100, 25, 0.0f, 0.9f, 0.4f, 1f, sprites);
                
                message(startOffset, new Vector2(startx, starty), 75, 25, 1, 1, 1, 1, 0.4f, 0.9f, 0.7f, 1, 0, sprites);
                highlight(startOffset, 1, 1);
            }
            if (selected > -1) {
                bat.pow.setStat(baseStats[selected][0], baseStats[selected][0]);
                bat.len.setStat(baseStats[selected][1], baseStats[selected][1]);
                bat.spd.setStat(baseStats[selected][2], baseStats[selected][2]);
            }
            bat.power.setTarget(bat.pow.stat / 10f);
            bat.length.setTarget(bat.len.stat / 10f);
            bat.speed.setTarget(bat.spd.stat / 10f);
            bat.distance.setMaxMin( 144 + 6 * bat.len.stat, 130 - bat.len.stat);
            calcLives(difficulty);
            bat.reset(shapes);
            items.purgeAll(shapes);
            bg.blankCanvas(bg_texture);
            wall = new wallObj(wallOffset, wallNof - 1, shapes);
            wall.open(1, holeLocation(rnd));
            showAllStrength();
            demoPlay = 1; // onで
            handTimer = 0;
            moveHand = 0; // offで
            showChain = false;
        }

        private static int holeLocation(Random rnd) {
            int b = 105;
            if (rnd.Next(0, difficulty + 5) > 4) b = 45;
            b += rnd.Next(0, difficulty * 10) - difficulty * 5;
            return b;
        }

        public static void grayOut(int o, float a, int len) {
            sprites.SetVertices(2, makeColor(0.5f, 0.5f, 0.5f, a, len * 4), o, 0, len * 4);
        }

        public static void white(int o, float a, int len) {
            if (a < 0) a = 0;
            sprites.SetVertices(2, makeColor(1, 1, 1, a, len * 4), o, 0, len * 4);
        }

        public static void red(int o, float a, int len) {
            sprites.SetVertices(2, makeColor(1, 0, 0, a, len * 4), o, 0, len * 4);
        }

        public static void green(int o, float a, int len) {
            sprites.SetVertices(2, makeColor(0, 1, 0, a, len * 4), o, 0, len * 4);
        }

        public static void blue(int o, float a, int len) {
            sprites.SetVertices(2, makeColor(0, 0, 1, a, len * 4), o, 0, len * 4);
        }

        public static void highlight(int o, float a, int len) {
            sprites.SetVertices(2, randomColor(0.7f, 1f, 0.7f, 1f, 0f, 0f, a, a, len * 4, rnd), o, 0, len * 4);
        }

        public static void showStrength(int o, int s, int s2, float[] col) {
            int i = 0;
            for (; i < s; i++)
                sprites.SetVertices(2, col, o + i * 4, 0, 4);
            if (s2 > s) {
                sprites.SetVertices(2, col, o + i * 4, 0, 2);
                for (int j = 0; j < 3; j++) {
                    for (int k = 0; k < 4; k++) if (col[k * 4 + j] == 0f) col[k * 4 + j] = 0.5f;
                }
                sprites.SetVertices(2, col, o + i * 4 + 2, 0, 2);
                i++;
            }
            for(; i < s2; i++)
                sprites.SetVertices(2, col, o + i * 4, 0, 4);
            if(i > 0 && i < 10) {
                sprites.SetVertices(2, col, o + i * 4, 0, 2);
                col = makeColor(1, 1, 1, 0.7f, 4);
                sprites.SetVertices(2, col, o + i * 4 + 2, 0, 2);
            }
            else
                col = makeColor(1, 1, 1, 0.7f, 4);
            if(s > 0) i++;
            for (; i < 10; i++)
                sprites.SetVertices(2, col, o + i * 4, 0, 4);
        }
        
        public static void serve(int w) {
            if (serving == 0) {
                serveWhich = balls.setupServe(-1, 2 - w, rnd, sprites);
                ballObj.onfield++;
            }
            else
                balls.setupServe(serveWhich, 2 - w, rnd, sprites);
            serving = 1800;
        }

        public static void serveOver(int i, Vector2 target) {
            switch (balls.ball[i].color) {
            case 2:
                if (blueReserve > 0) {
                    blueReserve--;
                }
                if (blueReserve == 0) {
                    grayOut(charOffset + 7 * 4, 1, 2);
                }
                break;
            case 1:
                if (greenReserve > 0) {
                    greenReserve--;
                }
                if (greenReserve == 0) {
                    grayOut(charOffset + 4 * 4, 1, 2);
                }
                break;
            case 0:
                if (redReserve > 0) {
                    redReserve--;
                }
                if (redReserve == 0) {
                    grayOut(charOffset + 1 * 4, 1, 2);
                }
                break;
            }
            balls.ball[i].dir = target.Subtract(balls.ball[i].pos).Normalize() * 10;
            countStock();
            serving = 0;
        }

        public static void calcLives(int diff) {
            redReserve = (3 - diff) * 3 - bat.pow.min;
            greenReserve = (3 - diff) * 3 - bat.len.min;
            blueReserve = (3 - diff) * 3 - bat.spd.min;
            if (redReserve + greenReserve + blueReserve < 3) {
                bat.pow.setMin(0);
                bat.len.setMin(0);
                bat.spd.setMin(0);
                redReserve = (3 - diff) * 3;
                greenReserve = (3 - diff) * 3;
                blueReserve = (3 - diff) * 3;
            }
            else {
                bool d = false;
                while (!d) {
                    d = true;
                    while (redReserve < 1) {
                        d = false;
                        redReserve++;
                        if (greenReserve > blueReserve) greenReserve--;
                        else blueReserve--;
                    }
                    while (greenReserve < 1) {
                        d = false;
                        greenReserve++;
                        if (redReserve > blueReserve) redReserve--;
                        else blueReserve--;
                    }
                    while (blueReserve < 1) {
                        d = false;
                        blueReserve++;
                        if (greenReserve > redReserve) greenReserve--;
                        else redReserve--;
                    }
                }
                sprites.SetVertices(2, makeColor(1, 0, 0, 1, charLength * 3), charOffset, 0, charLength * 3);
                sprites.SetVertices(2, makeColor(0, 1, 0, 1, charLength * 3), charOffset + 12, 0, charLength * 3);
                sprites.SetVertices(2, makeColor(0, 0, 1, 1, charLength * 3), charOffset + 24, 0, charLength * 3);
            }
        }
        
        public static void nextLevel(float dec)
        {
            nextLevel(dec, -1, -1, -1, 1, -1, -1, -1, true);
        }
        
        public static void nextLevel(float dec, float tw, int fs, int dis, int r3, int w, int incA, int incB, bool chooseSong) {
            balls.resetNumber();
            display.score.resetMissed();
            
            if (tw < 0) twist = rnd.Next(0, 60) / 180f * FMath.PI;
            else twist = tw;
            
            if (w < 0) where = holeLocation(rnd);
            else where = w;
            
            int i;
            
            if (dec < 1) {
                for (i = 0; i < 3; i++) increaseReserve(i);
                currLevelMute -= 0.05f;
                incB = 1;
                incA = 0;
                if (currLevelMute < 0) currLevelMute = 0;
            }
            else fieldShape = -1;

            if (dec < 1 && (currLevelMute < 0.1f || displayObj.stageB == 3 + (difficulty + 1) * 2)) {
                if (blockRows < 5) blockRows++;
                currLevelMute = startLevelMute;
                incB = -1;
                incA = 1;
                fieldShape = rnd.Next(0, 12);
                items = new itemObj(blockOffset, blockRows * blockRows * 6);
            }

            if (fs < 0) fieldShape = (fieldShape + rnd.Next(2, 5)) % 12;
            else fieldShape = fs;
            
            bg.blankCanvas(bg_texture);
            stageOffset = displayObj.displayStage(incA, incB, sprites);
            stageDisplay = 120;
            
            message(messageOffset, new Vector2(0, -40).Rotate(displayObj.scoreObj.grav_rot.val), 120, 40, 1, 1, 1, 1, 0.4f, 0.8f, 0.7f, 0.9f, displayObj.scoreObj.grav_rot.val, sprites);
            
            if (bgm != null) {
                bgmPlayer.Dispose();
                bgm.Dispose();
            }
            
            int s = playing, from, to;
            if (chooseSong || playing < 0) {
                s = playing;
                from = displayObj.stageB / 3;
                to = blockRows - 1 + displayObj.stageB / 3;
                if (to > bgmName.Length)
                    to = bgmName.Length;
                while (s == playing)
                    playing = rnd.Next(from, to);
            }
            
            bgm = new Bgm(bgmName[playing]);
            bgmPlayer = bgm.CreatePlayer();
            bgmPlayer.Loop = true;
            bgmPlayer.Play();
            
            blocks = new blockObj(blockOffset, blockRows, currLevelMute, twist, fieldShape, dis, r3, displayObj.stageA + displayObj.stageB, shapes);
            wall = new wallObj(wallOffset, wallNof - 1, shapes);
            
            int holes = displayObj.stageA - (2 - difficulty);
            if (holes < 1) holes = 1;
            if (holes > 1) suddenDeath = true;
            else suddenDeath = false;
            if (difficulty == 2) suddenDeath = true;
            
            float random = (where + 10 / holes + 5) / 60f * FMath.PI;
            bat.setBatPos(random, shapes);
            wall.open(holes, where);

            items.purgeAll(shapes);
            balls.purgeAll(shapes);
            
            framesRendered = 0;
            framesElapsed = 0;
            framesCalculated = 0;
            serving = 0;
            
            countStock();
        }

        static Vector2 move(Vector2 movedTouch) {
            Vector2 result = movedTouch;
            float lsq = movedTouch.Subtract(startTouch).LengthSquared();
            if (lsq > 300) {
                Vector2 a = bat.tarPos.Multiply(bat.distance.target);
                result = result.Subtract(a);
                bat.rotation.setTarget(FMath.Atan2(result.Y, result.X) + FMath.PI / 2);
                bat.setTargetBuffer(shapes);
                sprites.SetVertices(0, makeChain(a, movedTouch, result.Normalize()), handOffset + 4, 0, 4);
                showChain = true;
            }
            return movedTouch;
        }
        
        private static Vector2 tap(Vector2 pos, int width, int height, int plus) {
            showChain = false;
            sprites.SetVertices(0, makeStar(width, height, pos, displayObj.scoreObj.grav_rot.target, plus), handOffset, 0, 4);
            sprites.SetVertices(2, randomColor(0, 1, 0.7f, rnd), handOffset, 0, 4);
            tapTimer = 20;
            
            if (serving > 0 && pos.Length() <= 100f) {
                serveOver(serveWhich, pos);
            }
            else {
                float x, y, z, a;
                if (pos.X * buttonAreaX > 0f && pos.Y * buttonAreaY > 0f && (x = FMath.Abs(pos.X)) > (z = FMath.Abs(buttonAreaX)) && (y = FMath.Abs(pos.Y)) > (a = FMath.Abs(buttonAreaY))) {
                    int which;
                    if (displayObj.scoreObj.top % 2 == 1) which = (int)((x - z) / buttonAreaSize);
                    else which = (int)((y - a) / buttonAreaSize);
                    selectReserve(which, charOffset);
                }
                else bat.setTargetPos(pos, shapes);
                if (serving > 1) serving /= 2;
            }
            return pos;
        }
        
        private static Vector2 tapVector(float x, float y) {
            return new Vector2(x * adjustW, y * adjustH);
        }
        
        private static Vector2 tap5(Vector2 pos) { return tap(pos, 8, 8, 17); }
        
        private static void handMove() {
            Vector2 pos = handPos + new Vector2(18, 18).Rotate(displayObj.scoreObj.grav_rot.val);
            sprites.SetVertices(0, makeRect(20, 20, pos, displayObj.scoreObj.grav_rot.val, handLength), handOffset + 8, 0, handLength);
            handTimer = 30;
        }
        
        private static void startMove() {
            moveHand = 50;
            changeDir = 15;
            startHandMove = 30;
            int p, q, r, s;
            
            if (FMath.Abs(handPos.X) < FMath.Abs(handPos.Y)) {
                p = 70; q = 100; r = 0; s = 30;
            }
            else {
                r = 70; s = 100; p = 0; q = 30;
            }
            
            int k = FMath.Sign(handPos.X);
            int l = -FMath.Sign(handPos.Y);
            
            if (k == 0 && l == 0) {
                k = 1;
                l = 1;
            }
            
            if (rnd.Next(0, 4) == 0) {
                k *= -1;
                l *= -1;
            }
            
            handDir = new Vector2(k * rnd.Next(p, q), l * rnd.Next(r, s)).Normalize() * 2;
        }

        private static void handTap(float x, float y) {
            if (Math.Abs(x) > nativeCenterW || Math.Abs(y) > nativeCenterH) return;
            handPos = new Vector2(x, y);
            tap5(handPos);
            handMove();
        }

        public static void showAllStrength() {
            if (menu == 0) return;
            showStrength(powerOffset, bat.pow.min, bat.pow.stat, makeColor(1, 0, 0, sA, 4));
            showStrength(lengthOffset, bat.len.min, bat.len.stat, makeColor(0, 1, 0, sA, 4));
            showStrength(speedOffset, bat.spd.min, bat.spd.stat, makeColor(0, 0, 1, sA, 4));
            updateOverlay = true;
        }
        
        public static void checkButtons()
        {
            // manual button
            if(FMath.Abs(startTouch.X + nativeCenterW - 25) < 25 && FMath.Abs(startTouch.Y - nativeCenterH + 25) < 25) tutorial(8);

            // headphone mode toggle button
            if(FMath.Abs(startTouch.X + nativeCenterW - 25 - 50) < 25 && FMath.Abs(startTouch.Y - nativeCenterH + 25) < 25) {
                if(headphones > 0) headphones = 0; else headphones = 1;
                soundObj.setHP(headphones > 0);
                updateOverlay = true;
            }
        }
        
        public static void Update()
        {
            if (touchesTaken) { tData.Clear(); touchesTaken = false; }
            if (menu == 1) { // select Difficulty / tutorial menu
                foreach (TouchData td in tData) {
                    if (td.Status == TouchStatus.Down) {
                        startTouch = tapVector(td.X, td.Y);
                        checkButtons();
                        if (FMath.Abs(startTouch.X + 150) < 75 && FMath.Abs(startTouch.Y + 50) < 25) selectDifficulty(0, messageOffset);
                        else if (FMath.Abs(startTouch.X + 150) < 100 && FMath.Abs(startTouch.Y - 0) < 25) selectDifficulty(1, messageOffset);
                        else if (FMath.Abs(startTouch.X + 150) < 75 && FMath.Abs(startTouch.Y - 50) < 25) selectDifficulty(2, messageOffset);
                    }
                }
            }
            else if (menu == 2) { // manual changes
                bool canUpgrade = bat.pow.min + bat.len.min + bat.spd.min <= (2 - difficulty) * 9 + 9;
                bool canDowngrade = bat.pow.min + bat.len.min + bat.spd.min < (2 - difficulty) * 9 + 6;
                bool canUpPow = bat.pow.min < 10;
                bool canUpLen = bat.len.min < 10;
                bool canUpSpd = bat.spd.min < 10;
                bool canDownPow = bat.pow.min > 0;
                bool canDownLen = bat.len.min > 0;
                bool canDownSpd = bat.spd.min > 0;
                
                foreach (TouchData td in tData) {
                    if (td.Status == TouchStatus.Down) {
                        startTouch = tapVector(td.X, td.Y);
                        checkButtons();

                        if (FMath.Abs(startTouch.X - 25 - menu2x) < 25 && FMath.Abs(startTouch.Y + 50 - menu2y) < 25) {
                            if (canUpPow && canDowngrade) {
                                bat.pow.min++;
                                bat.pow.setStat(bat.pow.min);
                                bat.power.setTarget(bat.pow.stat / 10f);
                                balls.ball[0].wallhit = 0;
                                balls.ball[0].consWallhit = 0;
                            }
                        }
                        else if (FMath.Abs(startTouch.X - 25 - menu2x) < 25 && FMath.Abs(startTouch.Y - 50 - menu2y) < 25) {
                            if (canUpSpd && canDowngrade) {
                                bat.spd.min++;
                                bat.spd.setStat(bat.spd.min);
                                bat.speed.setTarget(bat.spd.stat / 10f);
                                bat.reset(shapes);
                            }
                        }
                        else if(FMath.Abs(startTouch.X - 25 - menu2x) < 25 && FMath.Abs(startTouch.Y - menu2y) < 25) {
                            if (canUpLen && canDowngrade) {
                                bat.len.min++;
                                bat.len.setStat(bat.len.min);
                                bat.length.setTarget(bat.len.stat / 10f);
                                bat.distance.setMaxMin(144 + 6 * bat.len.stat, 130 - bat.len.stat);
                                bat.distance.setTarget(255);
                            }
                        }
                        else if (FMath.Abs(startTouch.X + 225 - menu2x) < 25 && FMath.Abs(startTouch.Y + 50 - menu2y) < 25)
                        {
                            if (canDownPow) {
                                bat.pow.min--;
                                bat.pow.setStat(bat.pow.min);
                                balls.ball[0].wallhit = 0;
                                balls.ball[0].consWallhit = 0;
                                bat.power.setTarget(bat.pow.stat / 10f);
                            }
                        }
                        else if (FMath.Abs(startTouch.X + 225 - menu2x) < 25 && FMath.Abs(startTouch.Y - 50 - menu2y) < 25)
                        {
                            if (canDownSpd) {
                                bat.spd.min--;
                                bat.spd.setStat(bat.spd.min);
                                bat.speed.setTarget(bat.spd.stat / 10f);
                                bat.reset(shapes);
                            }
                        }
                        else if (FMath.Abs(startTouch.X + 225 - menu2x) < 25 && FMath.Abs(startTouch.Y - menu2y) < 25) {
                            if (canDownLen) {
                                bat.len.min--;
                                bat.len.setStat(bat.len.min);
                                bat.distance.setMaxMin(144 + 6 * bat.len.stat, 130 - bat.len.stat);
                                bat.distance.setTarget(255);
                                bat.length.setTarget(bat.len.stat / 10f);
                            }
                        }
                        else if (FMath.Abs(startTouch.X - startx) < 75 && FMath.Abs(startTouch.Y - starty) < 25) {
                            if (canUpgrade) {
                                menu = 0;
                                litReset = 1;
                                demoPlay = 0;
                                showPower = false;
                                touchDisplay = false;
                                displayObj.scoreObj.resetScore(difficulty, rnd, sprites);
                                currLevelMute = startLevelMute;
                                for (int i = 0; i < 3; i++) bat.powerUp(i, -9);
                                calcLives(difficulty);
                                nextLevel(1);
                                save();
                                bat.save(headphones);
                            }
                        }
                        showAllStrength();
                        calcLives(difficulty);
                    }
                }
                
                if (canUpPow && bat.pow.min >= 10) grayOut(messageOffset + 7 * 4, sA, 1);
                else if ((!canDowngrade || !canUpPow) && bat.pow.min < 10 && bat.pow.min + bat.len.min + bat.spd.min < (2 - difficulty) * 9 + 6) red(messageOffset + 7 * 4, sA, 1);
                if (canUpLen && bat.len.min >= 10) grayOut(messageOffset + 8 * 4, sA, 1);
                else if ((!canDowngrade || !canUpLen) && bat.len.min < 10 && bat.pow.min + bat.len.min + bat.spd.min < (2 - difficulty) * 9 + 6) green(messageOffset + 8 * 4, sA, 1);
                if (canUpSpd && bat.spd.min >= 10) grayOut(messageOffset + 9 * 4, sA, 1);
                else if ((!canDowngrade || !canUpSpd) && bat.spd.min < 10 && bat.pow.min + bat.len.min + bat.spd.min < (2 - difficulty) * 9 + 6) blue(messageOffset + 9 * 4, sA, 1);
                if (canDownPow && bat.pow.min <= 0) grayOut(messageOffset + 4 * 4, sA, 1);
                else if (!canDownPow && bat.pow.min > 0) red(messageOffset + 4 * 4, sA, 1);
                if (canDownLen && bat.len.min <= 0) grayOut(messageOffset + 5 * 4, sA, 1);
                else if (!canDownLen && bat.len.min > 0) green(messageOffset + 5 * 4, sA, 1);
                if (canDownSpd && bat.spd.min <= 0) grayOut(messageOffset + 6 * 4, sA, 1);
                else if (!canDownSpd && bat.spd.min > 0) blue(messageOffset + 6 * 4, sA, 1);
                if (canDowngrade && bat.pow.min + bat.len.min + bat.spd.min >= (2 - difficulty) * 9 + 6) grayOut(messageOffset + 7 * 4, 1, 3);
            }
            else if (stageDisplay > 0) {
                if (lastGravRot != displayObj.scoreObj.grav_rot.val) {
                    message(messageOffset, new Vector2(0, -40).Rotate(displayObj.scoreObj.grav_rot.val), 120, 40, 1, 1, 1, 1, 0.4f, 0.8f, 0.7f, 0.9f, displayObj.scoreObj.grav_rot.val, sprites);
                    for (int i = 0; i < 3; i++) sprites.SetVertices(0, makeRect(40, 40, new Vector2(60 * i - 60, 40).Rotate(displayObj.scoreObj.grav_rot.val), displayObj.scoreObj.grav_rot.val, 4), stageOffset + i * 4, 0, 4);
                }
                stageDisplay--;
                if (stageDisplay < 50) {
                    white(messageOffset, stageDisplay / 50f, 1);
                    white(stageOffset, stageDisplay / 50f, 3);
                }
                else white(messageOffset, 1, 1);
                if (stageDisplay == 0) {
                    displayObj.hideStage();
                    wall.broken = false;
                    batObj.colorChanged = false;
                }
            }
            else {
                if (ballObj.onfield == 0 && gameover == 0 && clear == 0 && stageDisplay == 0) {
                    touchDisplay = true;
                    float ro = FMath.Sin((framesCalculated % 60) / 60f * FMath.PI);
                    float shake = 0f;
                    if (haveStock == 1) {
                        if (stockYes == 2) shake = 1f;
                        if (stockYes == 1) shake = 0f;
                        if (stockYes == 0) shake = -1f;
                        shake = 40 - shake * 10 * 3;
                    }
                    else if (haveStock == 3) {
                        shake = FMath.Sin((framesCalculated % 240) / 240f * 2 * FMath.PI);
                        shake = 40 - shake * 10 * 3;
                    }
                    else {
                        shake = FMath.Sin(((30 + framesCalculated) % 120) / 120f * 2 * FMath.PI);
                        if (stockNo == 1) shake = 40 - shake * 10 * 3;
                        else if (stockNo == 2) shake = 55 - shake * 10 * 3 / 2f;
                        else shake = 25 - shake * 10 * 3 / 2f;
                    }
                    if (displayObj.scoreObj.top % 2 == 1) message(touchOffset, new Vector2(buttonAreaX + FMath.Sign(buttonAreaX) * shake, buttonAreaY - FMath.Sign(buttonAreaY) * (10 + ro * 30)), 20 + ro * 10, 10, 1, 1, 1, 1, 0f, 0.3f, 0.5f, 0.4f, displayObj.dispRot, sprites);
                    else message(touchOffset, new Vector2(buttonAreaX - FMath.Sign(buttonAreaX) * (10 + ro * 30), buttonAreaY + FMath.Sign(buttonAreaY) * shake), 20 + ro * 10, 10, 1, 1, 1, 1, 0f, 0.3f, 0.5f, 0.4f, displayObj.dispRot, sprites);
                }
                else touchDisplay = false;
                
                foreach (TouchData td in tData) {
                    if (td.Status == TouchStatus.Down) {
                        startTouch = tap5(tapVector(td.X, td.Y));
                    }
                    if (td.Status == TouchStatus.Move)
                        move(tapVector(td.X, td.Y));
                    if (td.Status == TouchStatus.Up)
                        showChain = false;
                }
            }
            if (serving > 0) {
                touchDisplay = true;
                float graT = framesCalculated % 90 / 90f * FMath.PI * 2;
                float grax = FMath.Cos(graT);
                float gray = FMath.Sin(graT);
                message(touchOffset, new Vector2(grax * 60, gray * 60), 30, 15, 1, 1, 1, .8f, 0, 0.3f, .3f, 0.4f, graT, sprites);
                if (serving < 300) white(touchOffset, serving / 300f, 1);
                else white(touchOffset, 1f, 1);
                serving--;
                if (serving < 1) {
                    balls.purgeBall(serveWhich, shapes);
                    balls.number--;
                    balls.chooseBallcam();
                }
            }
            if (demoPlay > 0) {
                if (moveHand == 0) {
                    if (framesCalculated % (96 / (difficulty + 1)) == 48 / (difficulty + 1)) {
                        if (serving > 0) {
                            Vector2 box = blocks.blockPos(rnd);
                            handTap(box.X, box.Y);
                        }
                        else if (ballObj.onfield == 0) {
                            int i = (int)FMath.Round(120 * (bat.anglePos.val / (2 * FMath.PI))) % 120;
                            int x, y;
                            if (wall.nodes[i].alive) {
                                int j = rnd.Next(0, 120), k = 110, l = 1;
                                while (wall.nodes[j].alive) {
                                    j += l * k + 120;
                                    j %= 120;
                                    k -= 10;
                                    if (k < 0) {
                                        break;
                                    }
                                    l *= -1;
                                }
                                x = (int)(FMath.Cos(j / 120f * FMath.PI * 2) * 120);
                                y = (int)(FMath.Sin(j / 120f * FMath.PI * 2) * 120);
                            }
                            else {
                                int j = rnd.Next(0, 3);
                                x = (int)displayObj.reservePos[j].X;
                                y = (int)displayObj.reservePos[j].Y;
                            }
                            handTap(x, y);
                            lastItem = -1;
                        }
                        else if (balls.ball[balls.ballcam].endOutside && balls.ball[balls.ballcam].hitType != 1) {
                            Vector2 h = balls.ball[balls.ballcam].collision;
                            float distsq = bat.distance.min * bat.distance.min;
                            Vector2 add;
                            if (balls.ball[balls.ballcam].hitType != 1) add = balls.ball[balls.ballcam].reflected.Normalize() * 10;
                            else add = balls.ball[balls.ballcam].dir.Normalize() * 10;
                            bool goon = true;
                            while (goon) {
                                h += add;
                                goon = h.LengthSquared() < distsq;
                            }
                            h += new Vector2(rnd.Next(0, 15) - 7, rnd.Next(0, 15) - 7);
                            if (h.Length() > bat.distance.max) h = h.Normalize() * bat.distance.max;
                            handTap(h.X, h.Y);
                            demoPlay++;
                            lastItem = -1;
                        }
                        else if (balls.ball[balls.ballcam].hitType != 1) {
                            if (itemObj.onscreen > 0) {
                                int i = items.furthest();
                                if (i != lastItem) {
                                    lastItem = i;
                                    Vector2 j = items.pos(i);
                                    Vector2 k = j;
                                    float l = k.Length();
                                    if (l > bat.distance.max) k = k.Normalize() * bat.distance.max;
                                    else if (l < bat.distance.min) k = k.Normalize() * bat.distance.min;
                                    if (j.X != 0f) {
                                        handTap(k.X, k.Y);
                                        if (j != k) {
                                            moveHand = 30;
                                            startHandMove = 30;
                                            changeDir = 0;
                                            handDir = (j - k).Normalize() * 2;
                                        }
                                    }
                                }
                            }
                            else {
                                Vector2 i = new Vector2(rnd.Next(0, 100) - 50 + handPos.X, rnd.Next(0, 100) - 50 + handPos.Y);
                                float j = i.Length();
                                if (j > bat.distance.max) i = i.Normalize() * bat.distance.max;
                                else if (j < bat.distance.min) i = i.Normalize() * bat.distance.min;
                                handTap(i.X, i.Y);
                                lastItem = -1;
                                demoPlay++;
                            }
                        }
                    }
                }
                else if (moveHand > 0) {
                    if(moveHand == changeDir) {
                        handDir += new Vector2(handDir.Y, -handDir.X).Normalize() * ((rnd.Next(0, 100) - 50) / 25f);
                    }
                    
                    if (moveHand < startHandMove) {
                        handPos += handDir;
                        handMove();
                        move(handPos);
                    }
                    
                    if(balls.ball[balls.ballcam].hitType == 1 && !balls.ball[balls.ballcam].endOutside) moveHand = 0;
                    else moveHand--;
                    
                    if (moveHand == 0 && balls.ball[balls.ballcam].hitType == 1 && balls.ball[balls.ballcam].endOutside) {
                        moveHand = startHandMove + 4;
                        changeDir = 0;
                        handDir *= -1;
                        handDir += new Vector2((rnd.Next(0, 50) - 25) / 25f, (rnd.Next(0, 50) - 25) / 25f);
                    }
                }
                if(handTimer > 0 && demoPlay > 1 && balls.ball[balls.ballcam].collOutside && balls.ball[balls.ballcam].endType == 0 || demoPlay == 6 - difficulty) {
                    demoPlay = 1;
                    startMove();
                }
            }
            time[1] = (int)stopwatch.ElapsedTicks;
            bat.update(shapes);
            litReset = 1;
            spotlite = false;
            maxL = 1.2f;

            center[0][0] = bat.pos.X;
            center[0][1] = bat.pos.Y;
            camera.setRadius(80 + bat.pow.stat * 7);
            time[2] = (int)stopwatch.ElapsedTicks;
            wall.update(shapes, rnd, menu == 0 && !(stageDisplay > 0));
            time[3] = (int)stopwatch.ElapsedTicks;
            blocks.update(shapes);
            time[4] = (int)stopwatch.ElapsedTicks;
            items.update(bat.pos, bat.batCurrLength * bat.normalToSide, shapes);
            time[5] = (int)stopwatch.ElapsedTicks;

            if (clear > 0) {
                if (clear > 4 && lastGravRot != displayObj.scoreObj.grav_rot.val) message(messageOffset, new Vector2(0, 0), 120, 40, 1, 1, 1, 1, 0, 0.4f, 0.3f, 0.5f, displayObj.scoreObj.grav_rot.val, sprites);

                if (itemObj.onscreen <= 0 && !displayObj.scoreObj.flying) clear--;

                if (clear < 105) {
                    if (clear > 4) {
                        white(messageOffset, (float)(clear - 5) / 100, 1);
                        bgmPlayer.Volume = (clear - 5) / 100f;
                    }
                    else white(messageOffset, 0, 1);
                }
                else white(messageOffset, 1f, 1);

                if (clear == 0) {
                    nextLevel(0.8f);
                    save();
                }
            }
            else {
                if (menu == 0 && blockObj.remaining == 0) {
                    message(messageOffset, new Vector2(0, 0), 120, 40, 1, 1, 1, 1, 0, 0.4f, 0.3f, 0.5f, displayObj.scoreObj.grav_rot.val, sprites);
                    balls.purgeAll(true, shapes);
                    clear = 180;
                    touchDisplay = false;
                    serving = 0;
                }
                else if (gameover > 0) {
                    if (lastGravRot != displayObj.scoreObj.grav_rot.val) message(messageOffset, new Vector2(0, 0), 125, 83, 1, 1, 1, 1, 0.7f, 0.8f, 1, 1, displayObj.scoreObj.grav_rot.val, sprites);
                    gameover--;
                    if (gameover < 100) {
                        white(messageOffset, gameover / 100f, 1);
                        bgmPlayer.Volume = gameover / 100.0f;
                    }
                    else white(messageOffset, 1f, 1);
                    if (gameover == 0) {
                        bgmPlayer.Dispose();
                        bgm.Dispose();
                        camera.setMin(1);
                        if (displayObj.scoreObj.target == 0L) tutorial(0, 1);
                        else if (displayObj.stageA == 1 && displayObj.stageB == 1) {
                            if (items.collected() == 0) tutorial(1, 2);
                            else {
                                if (blocks.destroyed() < 5) tutorial(1, 1);
                                else tutorial(4, 1);
                            }
                            if (wall.broken) tutorial(3, 1);
                            tutorial(5, 1);
                        }
                        else {
                            if (items.collected() == 0)  tutorial(2, 1);
                            if (wall.broken) tutorial(3, 1);
                            if (batObj.colorChanged) tutorial(5, 1);
                        }
                        shapeShad.Dispose(); spriteShad.Dispose(); shapes.Dispose(); sprites.Dispose();
                        texture.Dispose(); bg_texture.Dispose(); bg2_texture.Dispose(); touchTexture.Dispose(); renderTexture.Dispose(); overlay.Dispose();
                        hexBuffer.Dispose(); touchBuffer.Dispose(); frameBuffer.Dispose(); overlayBuffer.Dispose();
                        soundObj.dispose();
                        Initialize();
                    }
                }
                else if (menu == 0 && ballObj.onfield + redReserve + blueReserve + greenReserve == 0) {
                    message(messageOffset, new Vector2(0, 0), 125, 83, 1, 1, 1, 1, 0.7f, 0.8f, 1, 1, displayObj.scoreObj.grav_rot.val, sprites);
                    gameover = 300;
                    touchDisplay = false;
                    if (suddenDeath) deleteSave();
                }
                else if (zoomCounter <= 0) {
                    balls.chooseBallcam();
                    zoomCounter = 300;
                }
            }
            zoomCounter--;
            lastGravRot = displayObj.scoreObj.grav_rot.val;

            time[6] = (int)stopwatch.ElapsedTicks;

            balls.update(sprites, framesCalculated, shapes);
            time[7] = (int)stopwatch.ElapsedTicks;

            for(int i = 0; i < 4; i++) sprites.SetVertices(2, bg.cornerColor(i, 1), bgOffset + 24 + i, 0, 1);
            bg.update(framesCalculated, bgOffset, sprites, clear > 0);

            if (menu != 0 || stageDisplay > 0 || gameover > 0 || clear > 0)  camera.setMin(1);
            else camera.setMin(bg.minLite(spotlite));
            camera.setPos(balls.ball[balls.ballcam].pos);

            if (menu == 0) {
                camera.setMax(maxL);
                camera.setSpot(center[0][0], center[0][1]);
                camera.update();
                maxL = camera.max.val;
                center[0][0] = camera.spotX.val;
                center[0][1] = camera.spotY.val;
            }

            radius = camera.rad.val;
            bc_proj = Matrix4.Ortho(camera.x.val - 51.2f, 
            camera.x.val + 51.2f, camera.y.val + 28.8f, 
            camera.y.val - 28.8f, 0, 1 << 15);

            time[8] = (int)stopwatch.ElapsedTicks;

            MotionData md = Motion.GetData(0);
            display.score.setGrav(new Vector2(md.Acceleration.X, -md.Acceleration.Y), framesCalculated % 30 == 0);

            time[9] = (int)stopwatch.ElapsedTicks;
            flD = display.update(redReserve, greenReserve, blueReserve, rnd, framesCalculated % 10 == 0, ballObj.onfield == 0 && !(clear > 0), sprites);
            animateTouchButtons();
            framesCalculated++;
            lastSecondCframes++;
        }
        
        public static void Render()
        {
            
            float min = camera.min.val / litReset;
            float sol_min = min + 0.3f / litReset;
            if (sol_min > 1f) sol_min = 1f;
            
            if (min >= 1f) litReset = 0;
            shapeShad.SetUniformValue(shapeShad.FindUniform("min"), min);
            shapeShad.SetUniformValue(shapeShad.FindUniform("maxL"), maxL);

            int i;
            if (!panic[23] || !panic[10]) {
                graphics.SetFrameBuffer(frameBuffer);
                graphics.SetViewport(0, 0, offscreenWidth, offscreenHeight);
                graphics.SetClearColor(0f, 0f, 0f, 0f);
                graphics.Clear();
                shapeShad.SetUniformValue(shapeShad.FindUniform("lit"), litReset);
                
                graphics.SetShaderProgram(shapeShad);
                graphics.SetVertexBuffer(0, shapes);
                
                shapeShad.SetUniformValue(0, ref bg_proj);
                bg.renderDisc(ringOffset, graphics);
                
                graphics.SetShaderProgram(spriteShad);
                spriteShad.SetUniformValue(0, ref bg_proj);
                graphics.SetVertexBuffer(0, sprites);
                graphics.SetTexture(0, bg_texture);
                for (i = 0; i < 3; i++) graphics.DrawArrays(DrawMode.TriangleStrip, bgOffset + i * 4, 4); //draws the (pseudo-)indexed objects: BG
            }
            time[11] = (int)stopwatch.ElapsedTicks;
            graphics.SetFrameBuffer(graphics.Screen); 
            graphics.SetViewport(0, 0, dspWidth, dspHeight);
            
            if (!panic[23] || !panic[11]) { // background
                graphics.SetClearColor(1 - bat.power.val, 1 - bat.length.val, 1 - bat.speed.val, 0f);
                graphics.Clear();
                
                graphics.SetShaderProgram(spriteShad);
                spriteShad.SetUniformValue(0, ref bc_proj);
                graphics.SetTexture(0, bg2_texture);
                graphics.DrawArrays(DrawMode.TriangleStrip, bgOffset + 20, 4); 
            }
            time[12] = (int)stopwatch.ElapsedTicks;

            if (menu == 0 && (!panic[23] || !panic[12])) {//ring
                graphics.SetTexture(0, renderTexture);
                graphics.SetVertexBuffer(0, sprites);
                graphics.DrawArrays(DrawMode.TriangleStrip, bgOffset + 24, 4);
            }
            time[13] = (int)stopwatch.ElapsedTicks;
            
            if (menu == 0 && (!panic[23] || !panic[13])) {//block
                shapeShad.SetUniformValue(0, ref bc_proj);
                shapeShad.SetUniformValue(shapeShad.FindUniform("lit"), litReset);

                shapeShad.SetUniformValue(shapeShad.FindUniform("center"), center[0]);
                shapeShad.SetUniformValue(shapeShad.FindUniform("center2"), center[1]);
                shapeShad.SetUniformValue(shapeShad.FindUniform("center3"), center[2]);
                shapeShad.SetUniformValue(shapeShad.FindUniform("center4"), center[3]);
                shapeShad.SetUniformValue(shapeShad.FindUniform("center5"), center[4]);
                shapeShad.SetUniformValue(shapeShad.FindUniform("center6"), center[5]);
                shapeShad.SetUniformValue(shapeShad.FindUniform("center7"), center[6]);
                shapeShad.SetUniformValue(shapeShad.FindUniform("center8"), center[7]);
                shapeShad.SetUniformValue(shapeShad.FindUniform("center9"), center[8]);
                shapeShad.SetUniformValue(shapeShad.FindUniform("center10"), center[9]);
                
                shapeShad.SetUniformValue(shapeShad.FindUniform("radius"), radius);
                graphics.SetShaderProgram(shapeShad);
                graphics.SetVertexBuffer(0, shapes);
                graphics.DrawArrays(DrawMode.TriangleStrip, batOffset, batLength);

                shapeShad.SetUniformValue(shapeShad.FindUniform("min"), sol_min);
                graphics.DrawArrays(DrawMode.TriangleStrip, wallOffset, wallNof*wallLength);

                shapeShad.SetUniformValue(shapeShad.FindUniform("min"), min);
                graphics.DrawArrays(DrawMode.Triangles, blockOffset, blockLength*blockNof);
            }
            time[14] = (int)stopwatch.ElapsedTicks;

            graphics.SetShaderProgram(spriteShad);
            graphics.SetVertexBuffer(0, sprites);
            
            if (menu == 0 && (!panic[23] || !panic[14])) { // ball
                graphics.SetTexture(0, texture);
                for(i = 0; i < ballNof; i++) if(balls.ball[i].alive) graphics.DrawArrays(DrawMode.TriangleStrip, ballOffset + i * 4, 4);
            }

            time[15] = (int)stopwatch.ElapsedTicks;

            if (!panic[23] || !panic[15]) { // bg
                spriteShad.SetUniformValue(0, ref proj);
                graphics.SetTexture(0, renderTexture);
                graphics.DrawArrays(DrawMode.TriangleStrip, bgOffset + 24, 4); 
            }

            time[16] = (int)stopwatch.ElapsedTicks;
            
            graphics.SetShaderProgram(shapeShad);
            graphics.SetVertexBuffer(0, shapes);
            shapeShad.SetUniformValue(0, ref proj);

            if (!panic[23] || !panic[16]) { // wall
                shapeShad.SetUniformValue(shapeShad.FindUniform("min"), sol_min);
                graphics.DrawArrays(DrawMode.LineStrip, batTargetOffset, batTargetLength);

                shapeShad.SetUniformValue(shapeShad.FindUniform("min"), min);
                graphics.DrawArrays(DrawMode.TriangleStrip, batOffset, batLength);

                graphics.SetShaderProgram(shapeShad);
                shapeShad.SetUniformValue(shapeShad.FindUniform("min"), sol_min);
                graphics.DrawArrays(DrawMode.TriangleStrip, wallOffset, wallNof*wallLength);

                shapeShad.SetUniformValue(shapeShad.FindUniform("min"), min);
                graphics.SetShaderProgram(shapeShad);
                graphics.DrawArrays(DrawMode.Triangles, blockOffset, blockLength*blockNof);
            }
            time[17] = (int)stopwatch.ElapsedTicks;

            if (!panic[23] || !panic[17]) { // helper
                for(i = 0; i < helperNof; i++) if(balls.ball[i].alive) graphics.DrawArrays(DrawMode.LineStrip, helperOffset + i * helperLength, helperLength);
            }
            time[18] = (int)stopwatch.ElapsedTicks;

            graphics.SetShaderProgram(spriteShad);
            graphics.SetVertexBuffer(0, sprites);           
            
            if (!panic[23] || !panic[18]) { // balls, reserves and hand
                graphics.SetTexture(0, texture);
                for(i = 0; i < ballNof; i++) if(balls.ball[i].alive) graphics.DrawArrays(DrawMode.TriangleStrip, ballOffset + i * 4, 4);
                
                for (i = 0; i < 9; i++)
                    graphics.DrawArrays(DrawMode.TriangleStrip, charOffset + i * charLength, 4);
                
                if (tapTimer > 0) {
                    tapTimer--;
                    graphics.DrawArrays(DrawMode.TriangleStrip, handOffset, handLength);
                }
                if(showChain) {
                    graphics.DrawArrays(DrawMode.TriangleStrip, handOffset + 4, 4);
                }
                if(handTimer > 0) {
                    handTimer--;
                    graphics.DrawArrays(DrawMode.TriangleStrip, handOffset + 8, handLength);
                    if (handTimer == 0) showChain = false;
                }
            }

            time[19] = (int)stopwatch.ElapsedTicks;

            if (!panic[23] || !panic[19]) { // digits
                for (i = 0; i < flD; i++)
                    graphics.DrawArrays(DrawMode.TriangleStrip, digitOffset + i * digitLength, digitLength);
            }
            time[20] = (int)stopwatch.ElapsedTicks;

            if (!panic[23] || !panic[20]) { // messages
                if (gameover > 0 || clear > 0 || stageDisplay > 0) graphics.DrawArrays(DrawMode.TriangleStrip, messageOffset, 4);

                if (updateOverlay) {
                    graphics.SetFrameBuffer(overlayBuffer);
                    graphics.SetViewport(0, 0, dspWidth, dspHeight);
                    graphics.SetClearColor(0f, 0f, 0f, 0f);
                    graphics.Clear();
                    
                    graphics.SetShaderProgram(spriteShad);
                    graphics.SetVertexBuffer(0, sprites);
                    
                    if (menu == 1) { // difficulty selection
                        for (i = 0; i < 3; i++) graphics.DrawArrays(DrawMode.TriangleStrip, messageOffset + 4 * (i + 1), 4);
                        
                        if (mehulFix < 2 && framesCalculated % (60 * 3) > 59)
                            displayTouchButton((framesCalculated % (60 * 3)) - 60);
                    }
                    else if (menu == 2) { // stat buttons and start
                        for (i = 0; i < 7; i++) graphics.DrawArrays(DrawMode.TriangleStrip, messageOffset + 4 * (i + 4), 4);
                    }
                    
                    if (showPower) {
                        for (i = 0; i < 30; i++) graphics.DrawArrays(DrawMode.TriangleStrip, messageOffset + 4 * (i + 11), 4);
                    }
                    
                    graphics.DrawArrays(DrawMode.TriangleStrip, manualOffset, 4);
                    graphics.DrawArrays(DrawMode.TriangleStrip, hpOffset, 4);
                    if (headphones == 0)
                        graphics.DrawArrays(DrawMode.TriangleStrip, hpOffset + 4, 4);
                    
                    graphics.SetFrameBuffer(graphics.Screen);
                    graphics.SetViewport(0, 0, dspWidth, dspHeight);
                    updateOverlay = false;
                }
                
                if (menu != 0) {
                    graphics.SetTexture(0, overlay);
                    graphics.DrawArrays(DrawMode.TriangleStrip, bgOffset + 16, 4);
                    graphics.SetTexture(0, texture);
                } 
                else if (touchDisplay) graphics.DrawArrays(DrawMode.TriangleStrip, touchOffset, 4);
            }
            time[21] = (int)stopwatch.ElapsedTicks;

            graphics.SwapBuffers();
            tData = Touch.GetData (0);
            preTime = (int[])time.Clone ();
        }
    }
}

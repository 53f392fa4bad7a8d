/*
 * Runs a tile-based puzzle game on the PlayStation GameEngine2D. After a loading screen, a logo
 * and a title screen, one endless loop in Main picks a screen by mode: the menu, level select,
 * settings or the game itself. Every screen rebuilds the current scene and renders one frame per
 * call. All state lives in static fields shared by these methods, and transition swaps between two
 * scenes so each change of screen fades. A level is read from a TMX map into level, and the bean's
 * moves run as a timed state machine that commits a grid position only when an action's time is
 * used up, while punch, explode, getHolding and dropHolding rewrite map tiles directly. Progress
 * and settings are kept in line-based text files framed by a marker line and read back at startup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;            // for ClearMask
using Sce.PlayStation.Core.Environment;         // for SystemEvents
using Sce.PlayStation.HighLevel.GameEngine2D;   // for Director, Scene, SpriteUV
using Sce.PlayStation.HighLevel.GameEngine2D.Base; // for Font, TextureInfo, MathUtilities
using Sce.PlayStation.Core.Audio;
using Sce.PlayStation.Core.Imaging;
using System.Diagnostics;
using PSMSpriter;
using ConsoleEngine;
using TiledMax;
using System.Linq.Expressions;
using EntityEngine;

namespace KingBean
{
    /// <summary>
    /// There is no instance: Main and the methods it calls share the static fields below, and
    /// several methods rely on earlier setup, such as w existing before transition and
    /// words_loading being loaded before loading or loadingAnimation run.
    /// </summary>
    public class AppMain
    {
        #region settings
        /// <summary>
        /// Values of mode, which Main's loop tests on each pass to pick the screen to run and draw.
        /// </summary>
        private const int mode_menu = 0;
        private const int mode_level_select = 1;
        private const int mode_game = 2;
        private const int mode_settings = 3;

        /// <summary>
        /// level_number is the level being played, with -1 for the tutorial. current_level is the
        /// level-select cursor, in 0 to 38, and it is what saveSettings writes, so the cursor comes
        /// back at the next start.
        /// </summary>
        private static int level_number = 0;
        private static int current_level = 0;

        /// <summary>
        /// Progress for 39 levels, three worlds of 13, where index i is shown as level i+1. moves
        /// holds each level's best count. loadResources fills it with 99 before reading the save
        /// file, so a level never finished shows 99.
        /// </summary>
        public static bool[] completed = new bool[39];
        public static int[] moves = new int[39];

        /// <summary>
        /// Only used in mode_game. While it is set, input, the action state machine and particle
        /// updates stop, and the pause menu is drawn over the level.
        /// </summary>
        private static bool pause = false;
        /// <summary>
        /// Index into scenes of the scene currently drawn to; transition flips it between 0 and 1.
        /// </summary>
        private static int sceneIndex = 0;

        /// <summary>
        /// Beans collected and beans present in the loaded level. The level counts as finished when
        /// the two are equal, which also holds at once for a level with no beans, since 0 equals 0.
        /// </summary>
        private static int beanGot = 0;
        private static int beanNeed = 0;

        /// <summary>
        /// mplayer loops the background music at 0.8 volume, and Main and the settings screen start
        /// or stop it according to audio. Each snd_ field is one effect player, created once in
        /// loadResources.
        /// </summary>
        private static Bgm music;
        private static BgmPlayer mplayer;
        private static SoundPlayer snd_jump;
        private static SoundPlayer snd_land;

        private static SoundPlayer snd_punch; 
        private static SoundPlayer snd_bean;
        private static SoundPlayer snd_boom;
        private static SoundPlayer snd_boosh;
        private static SoundPlayer snd_bonk;
        private static SoundPlayer snd_tick;
        
        /// <summary>
        /// Digit textures 0 to 9, indexed by the digit itself in drawNumber.
        /// </summary>
        public static TextureInfo[] numbers = new TextureInfo[10];

        /// <summary>
        /// Indexes into words. loadResources pairs each one with a texture file, except
        /// words_loading, which Main loads first so the loading screens can draw it.
        /// </summary>
        private const int words_about = 0;
        private const int words_howto = 1;
        private const int words_level = 2;
        private const int words_loading = 3;
        private const int words_moves = 4;
        private const int words_play = 5;
        private const int words_title = 6;
        private const int words_restart = 7;
        private const int words_return = 8;
        private const int words_resume = 9;
        private const int words_cake = 10;
        private const int words_grass = 11;
        private const int words_castle = 12;
        
        private const int words_completed = 13;
        private const int words_new_record= 14;
        private const int words_record = 15;

        private const int words_settings = 16;
        private const int words_music = 17;
        private const int words_narration = 18;
        private const int words_on = 19;
        private const int words_x = 20;
        
        /// <summary>
        /// Sized 21 to hold indexes 0 to 20 above.
        /// </summary>
        public static TextureInfo[] words = new TextureInfo[21];

        /// <summary>
        /// island, castle and cake are the world pictures on level select, and pause_bg is the
        /// panel behind menus and results. castle_bg is the backdrop for the second world's levels,
        /// and lefta and righta are the level-select arrows.
        /// </summary>
        private static DImage castle;
        private static DImage island;
        private static DImage cake;

        private static DImage pause_bg;
        private static DImage pause_bg_trans;
        private static DImage castle_bg;

        private static DImage lefta;
        private static DImage righta;

        /// <summary>
        /// Layout size in pixels. Main sets it from the viewport, then forces it to 960 by 544 when
        /// the viewport differs, so every position in this class is in 960 by 544 units.
        /// </summary>
        private static int width;
        private static int height;

        private static int mode;

        /// <summary>
        /// scene is always one of the two entries of scenes. Every draw call adds children to
        /// scene, so transition must move it before the next screen draws.
        /// </summary>
        private static Scene scene;
        private static Scene[] scenes;

        /// <summary>
        /// level is the open map. numMoves counts moves in the current attempt, and lastNumMoves is
        /// the record it is compared with, taken from moves when the level loads.
        /// </summary>
        private static Map level;
        private static int numMoves = 0;
        private static int lastNumMoves = 0;

        /// <summary>
        /// Cursor for whichever vertical list is showing: the main menu, the settings screen or the
        /// pause menu, each with options 0 to 2. It is reset to 0 on entering settings, on pausing
        /// and on going back to the menu.
        /// </summary>
        private static int menuOption = 0;

        /// <summary>
        /// Scripts not yet triggered in this level, keyed "x-y" by cell. running_script is the one
        /// being drawn; it is cleared when its draw reports it is done or when the level is left.
        /// </summary>
        private static Hashtable scripts;
        private static Script running_script = null;

        /// <summary>
        /// States of the bean's timed action machine in Main. Each non-idle state runs until
        /// bean_anim_time reaches its length, then commits the grid move and returns to
        /// action_idle.
        /// </summary>
        private const int action_idle = 0;
        private const int action_right = 1;
        private const int action_left = 2;
        private const int action_climb_right = 3;
        private const int action_climb_left = 4;
        private const int action_fall = 5;
        private const int action_punch = 6;
        private const int action_dance = 7;
        private const int action_turns = 8;
        private const int action_push_right = 9;
        private const int action_pull_right = 10;
        private const int action_push_left = 11;
        private const int action_pull_left = 12;

        /// <summary>
        /// Values passed to bean.draw to pick what it plays; bean_anim is set together with
        /// bean_action.
        /// </summary>
        private const int anim_idle = 0;
        private const int anim_hold = 1;
        private const int anim_climb = 2;
        private const int anim_success = 3;
        private const int anim_punch = 4;
        private const int anim_walk = 5;
        private const int anim_push = 6;
        private const int anim_fall = 7;

        private static EntityEngine.World w;

        private static Sce.PlayStation.Core.Imaging.Font f;
        private static FontMap fm;
        /// <summary>
        /// The save files live under /Documents. audio and narration are the two user settings, and
        /// saveSettings stores both.
        /// </summary>
        private static string savedLocation = "/Documents/score.txt";
        private static string settingsLocation = "/Documents/settings.txt";
        private static bool audio = true;
        private static bool narration = true;

        /// <summary>
        /// The bean's grid cell as column and row, with rows growing downward, and its pixel offset
        /// while a move runs. Then the value passed to bean.draw, the milliseconds spent in the
        /// current action, the action state, the layer-1 tile id being carried (0 for none) and
        /// whether it faces left.
        /// </summary>
        private static int bean_x;
        private static int bean_y;
        private static int bean_osx;
        private static int bean_osy;
        private static int bean_anim;
        private static int bean_anim_time;
        private static int bean_action;
        private static int holding;
        private static bool bean_flip;

        private static ConsoleCore cc;
        private static DImage bg;
        /// <summary>
        /// Spriter models drawn with a time in milliseconds. sun, dragon and cakesun are the
        /// per-world backdrops in the game, logo is shown by Main, and bean is drawn on every
        /// screen that shows the character.
        /// </summary>
        private static PSMSpriterModel sun;
        private static PSMSpriterModel bean;
        private static PSMSpriterModel logo;
        private static PSMSpriterModel dragon;
        private static PSMSpriterModel cakesun;

        /// <summary>
        /// Shared random source, used only to scatter the loading text in loadingAnimation.
        /// </summary>
        private static Random r = new Random();
        #endregion
        #region save data
        /// <summary>
        /// Reads the five-line settings file: a marker, current_level, audio, narration, then a
        /// marker. A missing file is created from the current values. A file of any other shape, or
        /// with a value that does not parse, is deleted and rewritten. Parsing is still tried after
        /// the shape check, and any fields parsed before a failure keep their new values.
        /// </summary>
        public static void loadSettingsData()
        {
            if (File.Exists(settingsLocation))
            {
                String[] lines = File.ReadAllLines(settingsLocation);
                if (lines.Length != 5 ||
                    !lines[0].Equals("MAGIC!") ||
                    !lines[lines.Length - 1].Equals("MAGIC!"))
                {
                    File.Delete(settingsLocation);
                    saveSettings();
                }
                // A short file throws an index exception here and a bad number or boolean throws a
                // format exception; both land in the catch below.
                try
                {
                    current_level = int.Parse(lines[1]);
                    audio = bool.Parse(lines[2]);
                    narration = bool.Parse(lines[3]);
                }
                catch
                {
                    File.Delete(settingsLocation);
                    saveSettings();
                }
            }
            else
            {
                saveSettings();
            }
        }
        /// <summary>
        /// Writes the layout loadSettingsData expects. Booleans are written as True or False, which
        /// bool.Parse reads back, and File.WriteAllLines replaces any older file.
        /// </summary>
        public static void saveSettings()
        {
            String[] lines = new String[5];
            lines[0] = "MAGIC!";
            lines[lines.Length - 1] = lines[0];
            lines[1] = current_level + "";
            lines[2] = audio + "";
            lines[3] = narration + "";
            File.WriteAllLines(settingsLocation, lines);
        }
        public static void loadSavedData()
        {
            if (File.Exists(savedLocation))
            {
                String[] lines = File.ReadAllLines(savedLocation);
                if (lines.Length != 80 ||
                    !lines[0].Equals("MAGIC!") ||
                    !lines[lines.Length - 1].Equals("MAGIC!"))
                {
                    File.Delete(savedLocation);
                    saveData();
                }
                try
                {
                    for (int i = 1; i < 40; i++)
                    {
                        completed[i - 1] = bool.Parse(lines[i]);
                        moves[i - 1] = int.Parse(lines[i + 39]);
                    }
                }
                catch
                {
                    File.Delete(savedLocation);
                    saveData();
                }
            }
            else
            {
                saveData();
            }
        }
        /// <summary>
        /// Writes completed and moves in the layout loadSavedData reads, with the marker copied to
        /// the last line.
        /// </summary>
        public static void saveData()
        {
            String[] lines = new String[80];
            lines[0] = "MAGIC!";
            lines[lines.Length - 1] = lines[0];
            for (int i = 1; i < 40; i++)
            {
                lines[i] = completed[i - 1] + "";
                lines[i + 39] = moves[i - 1] + "";
            }
            File.WriteAllLines(savedLocation, lines);
        }
        /// <summary>
        /// Resets per-attempt state and opens the map for level_number. -1 opens the tutorial
        /// folder, and any other n opens level_(n+1), so level index 0 reads level_1/level.tmx. It
        /// saves settings first, so the level-select cursor is stored each time a level starts. The
        /// map is scanned over 15 by 8 cells, the grid the game draws at 64 pixels a cell.
        /// </summary>
        public static void loadLevel()
        {
            saveSettings();

            String s;
            if (level_number == -1)
                s = "tutorial";
            else
                s = "level_" + (level_number + 1);
            bean_flip = false;
            holding = 0;
            numMoves = 0;
            // The tutorial has no entry in moves, so it is measured against a fixed 17.
            if (level_number != -1)
                lastNumMoves = moves[level_number];
            else
                lastNumMoves = 17;
            // Fallback start cell, kept only if layer 3 has no start tile.
            bean_x = 1;
            bean_y = 5;
            bean_osx = 0;
            bean_osy = 0;
            bean_anim = anim_idle;
            bean_anim_time = 0;
            bean_action = action_idle;

            level = Map.Open("/Application/Resources/" + s + "/level.tmx");
            // A fresh table drops any scripts the previous level left untriggered.
            scripts = new Hashtable();

            // Layer 4 marks narration cells. Each non-zero cell gets a Script keyed by its
            // coordinates, and Main starts it when the bean stands idle on that cell. With
            // narration off the table stays empty and no script starts. loadingAnimation renders a
            // frame per script while they load.
            if (narration)
            {
                for (int i = 0; i < 15; i++)
                {
                    for (int j = 0; j < 8; j++)
                    {

                        int v = level.getTileId(i, j, 4);
                        if (v != 0)
                        {
                            loadingAnimation();
                            scripts.Add(i+"-"+j, new Script(s, i, j));
                        }
                    }
                }
            }
            beanGot = 0;
            beanNeed = 0;
            // On layer 3, id 1 is the start cell: it is copied into bean_x and bean_y and erased
            // from the map. Id 18 is a bean and is counted into beanNeed. With several start tiles
            // the last one scanned wins, which is the highest column and then the highest row.
            for (int i = 0; i < 15; i++)
            {
                for (int j = 0; j < 8; j++)
                {
                    int v = level.getTileId(i, j, 3);
                    if (v == 1)
                    {
                        level.setTileId(i, j, 3, 0);
                        bean_x = i;
                        bean_y = j;
                    }
                    else if (v == 18)
                    {
                        beanNeed++;
                    }
                }
            }
        }
        #endregion
        #region actions
        /// <summary>
        /// Clears the layer-2 tile directly above (x, y), first calling the w method matched to its
        /// id; ids with no match are cleared silently. getHolding, punch and explode all call it,
        /// so lifting, hitting or blasting a block also removes what rests on it.
        /// </summary>
        public static void interact(int x, int y)
        {
            if (level.getTileId(x, y - 1, 2) != 0)
            {
                int tile2 = level.getTileId(x, y - 1, 2);
                if (tile2 == 16) w.grassBurst(x, y - 1);
                if (tile2 == 17) w.rockBurst(x, y - 1);
                if (tile2 == 4) w.icingBurst(x, y - 1);
                if (tile2 == 12) w.skullBurst(x, y - 1);
                if (tile2 == 11) w.doPot(x, y - 1);
                level.setTileId(x, y - 1, 2, 0);
            }
        }
        /// <summary>
        /// Collects a bean tile at (x, y) if there is one, then reports whether every bean is in
        /// hand. The count is checked even when nothing was collected, so with beanNeed 0 it
        /// returns true on the first call.
        /// </summary>
        public static bool checkForBean(int x, int y)
        {
            if (level.getTileId(x, y, 3) == 18)
            {
                beanGot++;
                snd_bean.Play();
                w.grassBurst(x, y);
                level.setTileId(x, y, 3, 0);
            }
            if (beanGot == beanNeed)
            {
                return true; //do happy;
            }
            return false;
        }
        /// <summary>
        /// Any non-zero layer-1 tile counts as solid. The bean cannot walk or climb into such a
        /// cell, and needs one below it to stay up.
        /// </summary>
        public static bool isSolid(int x, int y)
        {
            return level.getTileId(x, y, 1) != 0;
        }
        /// <summary>
        /// True for any id except the five listed, 0 included. Callers pair it with isSolid, so
        /// only a present block of another id is pushed or pulled. The five excluded ids are ones
        /// punch leaves in place; explode is the path that clears them.
        /// </summary>
        public static bool isMovable(int x, int y)
        {
            int v = level.getTileId(x, y, 1);
            return v != 20 && v != 25 && v != 8 && v != 13 && v != 15;
        }
        /// <summary>
        /// Lifts the layer-1 block at (x, y) for carrying. It clears what sits above, empties the
        /// cell and returns the id, which Main keeps in holding until dropHolding places it.
        /// </summary>
        public static int getHolding(int x, int y)
        {
            interact(x, y);
            int v = level.getTileId(x, y, 1);
            level.setTileId(x, y, 1, 0);
            return v;
        }

        /// <summary>
        /// Ends a carry at (x, y). Ids 21 and 9 are not put back: w.grassBurst or w.cakeBurst is
        /// called for them instead, so carrying those blocks uses them up. Any other id is written
        /// into layer 1, overwriting that cell.
        /// </summary>
        public static void dropHolding(int held, int x, int y)
        {
            if (held == 21) { w.grassBurst(x, y); }
            else if (held == 9)
            {
                w.cakeBurst(x, y);
            }
            else level.setTileId(x, y, 1, held);
        }

        /// <summary>
        /// Hits the layer-1 tile at (x, y), the cell the bean faces. The first switch picks a w
        /// call and the second decides the outcome: ids 9, 10 and 21 to 24 are removed with the
        /// boosh sound, and an empty cell is silent. Any other id stays and plays the bonk sound,
        /// including 15 after its w call, and 7 and 3 before their own handling below.
        /// </summary>
        public static void punch(int x, int y)
        {
            interact(x, y);
            snd_punch.Play();
            int v = level.getTileId(x, y, 1);
            switch (v)
            {
                case 9: w.cakeBurst(x, y); break;
                case 10: w.cakeBurst(x, y); break;
                case 15: w.icingBurst(x, y); break;
                case 21: w.grassBurst(x, y); break;
                case 22: w.rockBurst(x, y); break;
                case 23: w.rockBurst(x, y); break;
                case 24: w.rockBurst(x, y); break;
                default: break;
            }
            switch (v)
            {
                case 9:
                case 10:
                case 21:
                case 22:
                case 23:
                case 24:
                    snd_boosh.Play();
                    level.setTileId(x, y, 1, 0);
                    break;
                case 0:
                    break;
                default:
                    snd_bonk.Play();
                    break;
            }
            // Id 7 cooks the four neighbouring cells; see cook.
            if (v == 7)
            {
                //pot
                cook(x + 1, y);
                cook(x - 1, y);
                cook(x, y + 1);
                cook(x, y - 1);
            }
            // The id-3 cell is emptied before its neighbours are exploded. A chain of id-3 tiles
            // that reaches back here then reads 0 and cannot loop.
            if (v == 3)
            {
                //bomb
                snd_boom.Play();
                w.bombBurst(x, y);
                level.setTileId(x, y, 1, 0);
                explode(x + 1, y);
                explode(x - 1, y);
                explode(x, y + 1);
                explode(x, y - 1);
            }
        }
        /// <summary>
        /// Turns id 9 into id 10 with four doSmoke calls. Every other id, 10 included, is left
        /// alone, so cooking twice changes nothing more.
        /// </summary>
        public static void cook(int x, int y)
        {
            int v = level.getTileId(x, y, 1);
            if (v == 9)
            {
                w.doSmoke(x, y);
                w.doSmoke(x, y);
                w.doSmoke(x, y);
                w.doSmoke(x, y);
                level.setTileId(x, y, 1, 10);
            }
        }
        /// <summary>
        /// Blast on one neighbouring cell. The id is read before interact runs, the w call matched
        /// to it is made, and the cell is emptied at the end whatever it held. So this clears ids
        /// that punch and isMovable leave alone.
        /// </summary>
        public static void explode(int x, int y)
        {
            int v = level.getTileId(x, y, 1);
            interact(x, y);
            switch (v)
            {
                case 9: w.cakeBurst(x, y); break;
                case 10: w.cakeBurst(x, y); break;
                case 15: w.icingBurst(x, y); break;
                case 21: w.grassBurst(x, y); break;
                case 22: w.rockBurst(x, y); break;
                case 23: w.rockBurst(x, y); break;
                case 24: w.rockBurst(x, y); break;
                case 8: w.brickBurst(x, y); break;
                case 13: w.brickBurst(x, y); break;
                case 20: w.stoneBurst(x, y); break;
                case 25: w.stoneBurst(x, y); break;
                default: break;
            }
            // An id-3 neighbour carries the blast on. Its cell is zeroed before recursing, so a
            // neighbour's blast that comes back reads 0 and stops. With two such tiles side by
            // side, each goes off once.
            if (v == 3)
            {
                level.setTileId(x, y, 1, 0);
                explode(x + 1, y);
                explode(x - 1, y);
                explode(x, y + 1);
                explode(x, y - 1);
            }
            level.setTileId(x, y, 1, 0);
        }
        #endregion
        #region rendering
        /// <summary>
        /// Shows the loading text for 1.3 seconds. It first flips scenes with transition, so the
        /// fade runs while this screen is up. Then it draws bg if given, puts the text at the
        /// screen centre, and renders frames in a busy loop until the stopwatch passes 1300 ms.
        /// </summary>
        public static void loading(DImage bg)
        {
            transition();
            SystemEvents.CheckEvents();
            scene.RemoveAllChildren(true);
            if (bg != null)
                bg.draw(0, 0, scene);

            SpriteUV title = new SpriteUV(words[words_loading]);
            // Half the texture's pixel size; CenterSprite then centres it on Position.
            title.Quad.S = new Vector2(words[words_loading].Texture.Width / 2, words[words_loading].Texture.Height / 2);
            title.Position = new Vector2(width/2, height/2);
            title.CenterSprite();
            scene.AddChild(title);

            Stopwatch sw = new Stopwatch();
            sw.Start();
            while (sw.ElapsedMilliseconds < 1300) { //fake loadtime
                Director.Instance.Update();
                Director.Instance.Render();
                Director.Instance.GL.Context.SwapBuffers();
                Director.Instance.PostSwap();
            }
            
        }
        /// <summary>
        /// Renders one frame with one more copy of the loading text. The scene is not cleared, so
        /// copies pile up across calls during loadResources and loadLevel. Each copy gets a random
        /// angle, half alpha and a spot near a corner.
        /// </summary>
        public static void loadingAnimation()
        {
            SystemEvents.CheckEvents();
            SpriteUV title = new SpriteUV(words[words_loading]);
            title.Quad.S = new Vector2(words[words_loading].Texture.Width / 2, words[words_loading].Texture.Height / 2);
            // Coin flips choose the left or right third for x and the lower or upper third for y.
            // With width 960, r.Next(320) gives 0 to 319, plus 0 or 640.
            title.Position = new Vector2(r.Next(width/3)+(r.Next(2)==1?0:width/3*2), r.Next(height/3)+(r.Next(2)==1?0:height/3*2));
            title.CenterSprite();
            title.Rotate((float)(r.NextDouble()*System.Math.PI*2));
            title.Color = new Vector4(1, 1, 1, 0.5f);
            scene.AddChild(title);

            Director.Instance.Update();
            Director.Instance.Render();
            Director.Instance.GL.Context.SwapBuffers();
            Director.Instance.PostSwap();
        }
        
        /// <summary>
        /// Draws words[o] at a third of its texture size, centred on (x, y). When selected it moves
        /// by sin(time / 1000 * pi) * 15: for time in 0 to 999 it rises to 15 pixels at 500 and
        /// returns to 0. A time past 1000, as on the completion panel, makes the sine negative and
        /// the text dips below y.
        /// </summary>
        public static void drawMenuOption(int o, int x, int y, bool selected, int time)
        {
            SpriteUV title = new SpriteUV(words[o]);
            title.Quad.S = new Vector2(words[o].Texture.Width/3, words[o].Texture.Height/3);
            title.Position = new Vector2(x, y+(selected?((float)System.Math.Sin(time / 1000.0f * System.Math.PI) * 15):0));
            title.CenterSprite();
            scene.AddChild(title);
        }
        /// <summary>
        /// Like drawMenuOption but at half texture size. pivot picks which point of the sprite
        /// lands on (x, y), with (0.5, 0.5) the centre.
        /// </summary>
        public static void drawText(int o, int x, int y, Vector2 pivot)
        {
            SpriteUV title = new SpriteUV(words[o]);
            title.Quad.S = new Vector2(words[o].Texture.Width / 2, words[o].Texture.Height / 2);
            title.Position = new Vector2(x, y);
            title.CenterSprite(pivot);
            scene.AddChild(title);
        }
        public static void drawNumber(int number, int x, int y)
        {
            drawNumber(number, x, y, false);
        }
        /// <summary>
        /// Draws a two-digit number, clamping values above 99, so 123 shows 99. For 47, tens is 4
        /// and ones is 7. The tens sprite uses pivot (1, 1) and the ones sprite (0, 1), so the tens
        /// digit ends at x and the ones digit starts there, making x the middle of the pair. Single
        /// digits keep a leading zero, so 7 shows as 07.
        /// </summary>
        public static void drawNumber(int number, int x, int y, bool halfSize)
        {
            if (number > 99) number = 99;
            int tens = (number / 10) % 10;
            int ones = (number % 10);
            SpriteUV s;
            if (halfSize)
            {
                s = new SpriteUV(numbers[tens]);
                s.Quad.S = new Vector2(numbers[tens].Texture.Width/2, numbers[tens].Texture.Height/2);
                s.Position = new Vector2(x, y);
                s.CenterSprite(new Vector2(1, 1));
                scene.AddChild(s);

                s = new SpriteUV(numbers[ones]);
                s.Quad.S = new Vector2(numbers[ones].Texture.Width/2, numbers[ones].Texture.Height/2);
                s.Position = new Vector2(x, y);
                s.CenterSprite(new Vector2(0, 1));
                scene.AddChild(s);
            }
            else
            {
                s = new SpriteUV(numbers[tens]);
                s.Quad.S = new Vector2(numbers[tens].Texture.Width, numbers[tens].Texture.Height);
                s.Position = new Vector2(x, y);
                s.CenterSprite(new Vector2(1, 1));
                scene.AddChild(s);

                s = new SpriteUV(numbers[ones]);
                s.Quad.S = new Vector2(numbers[ones].Texture.Width, numbers[ones].Texture.Height);
                s.Position = new Vector2(x, y);
                s.CenterSprite(new Vector2(0, 1));
                scene.AddChild(s);
            }
        }
        /// <summary>
        /// Draws one frame of the main menu and moves the cursor; Main reads the confirm buttons.
        /// time_f is the running clock. Its value modulo 1000 drives the bob of the selected
        /// option, and the whole value swings the background sideways.
        /// </summary>
        public static void menuScreen(DImage bg, ConsoleCore cc, PSMSpriterModel sun, int time_f)
        {
            int time = time_f % 1000;
            SystemEvents.CheckEvents();
            scene.RemoveAllChildren(true);
            // The background x is -85 - sin(time_f / 10000 * 2pi) * 80, which swings between -165
            // and -5 once every 10 seconds.
            if (bg != null)
                bg.draw(-85-(int)(System.Math.Sin(time_f/10000.0*System.Math.PI*2)*80), 0, scene);

            pause_bg.center = true;
            pause_bg.draw(width/2+32, height/3-32, scene);

            SpriteUV title = new SpriteUV(words[words_title]);
            title.Quad.S = new Vector2(words[words_title].Texture.Width / 3, words[words_title].Texture.Height / 3);
            title.Position = new Vector2((width - words[words_title].Texture.Width / 3) / 2, height - words[words_title].Texture.Height / 3-20);
            scene.AddChild(title);

            // Options sit at 5/8, 4/8 and 3/8 of the height, y 340, 272 and 204 for height 544.
            // Scene y grows upward, so Play is on top and Up lowers menuOption.
            drawMenuOption(words_play, width / 2, height / 8 * 5, menuOption == 0, time);
            drawMenuOption(words_howto, width / 2, height / 8 * 4, menuOption == 1, time);
            drawMenuOption(words_settings, width / 2, height / 8 * 3, menuOption == 2, time);

            // Up and Down keep the cursor within 0 to 2, and tick only when it actually moves.
            if (Input2.GamePad0.Up.Press)
            {
                if (menuOption > 0)
                {
                    snd_tick.Play();
                    menuOption--;
                }
            }
            if (Input2.GamePad0.Down.Press)
            {
                if (menuOption < 2)
                {
                    snd_tick.Play();
                    menuOption++;
                }
            }
            // The sun is drawn at 7/8 of the width and 5/6 of the height, toward the upper right.
            sun.draw(0, width/8*7, height/6*5, .5f, true, 0, Vector4.One, time_f, scene);

            SpriteUV logo = new SpriteUV(words[words_loading]);
            logo.Quad.S = Vector2.Zero;
            scene.AddChild(logo);

            // Labels are drawn with fm, whose glyph set is fixed by the character list given in
            // loadResources.
            Label lb1 = new Label("press × button", fm);
            lb1.Position = new Vector2(32, 22);
            scene.AddChild(lb1);

            Director.Instance.Update();
            Director.Instance.Render();
            Director.Instance.GL.Context.SwapBuffers();
            Director.Instance.PostSwap();
        }
        /// <summary>
        /// Settings frame with rows for music, narration and return, and an on or x mark beside the
        /// first two showing audio and narration. Only the cursor moves here; Main applies the
        /// toggles.
        /// </summary>
        public static void settingsScreen(DImage bg, ConsoleCore cc, PSMSpriterModel sun, int time_f)
        {
            int time = time_f % 1000;
            SystemEvents.CheckEvents();
            scene.RemoveAllChildren(true);
            if (bg != null)
                bg.draw(0, 0, scene);

            pause_bg.center = true;
            pause_bg.draw(width / 2 + 32, height / 3 - 32, scene);

            drawMenuOption(words_music, width / 2-64, height / 8 * 5, menuOption == 0, time);
            drawMenuOption(words_narration, width / 2-64, height / 8 * 4, menuOption == 1, time);
            drawMenuOption(words_return, width / 2, height / 8 * 3, menuOption == 2, time);

            // The mark takes its row's selected flag, so it bobs together with the option name.
            if(audio)
                drawMenuOption(words_on, width / 2+64+32, height / 8 * 5, menuOption == 0, time);
            else
                drawMenuOption(words_x, width / 2+64+32, height / 8 * 5 , menuOption == 0, time);
            if (narration)
                drawMenuOption(words_on, width / 2+64+32, height / 8 * 4, menuOption == 1, time);
            else
                drawMenuOption(words_x, width / 2+64+32, height / 8 * 4, menuOption == 1, time);

            if (Input2.GamePad0.Up.Press)
            {
                if (menuOption > 0)
                {
                    snd_tick.Play();
                    menuOption--;
                }
            }
            if (Input2.GamePad0.Down.Press)
            {
                if (menuOption < 2)
                {
                    snd_tick.Play();
                    menuOption++;
                }
            }

            SpriteUV logo = new SpriteUV(words[words_loading]);
            logo.Quad.S = Vector2.Zero;
            scene.AddChild(logo);

            Label lb1 = new Label("press × button", fm);
            lb1.Position = new Vector2(32, 22);
            // Dividing by 255 turns byte colour values into the 0 to 1 range the Vector4 colour
            // uses.
            lb1.Color = new Vector4(49, 118, 167, 255) / new Vector4(255, 255, 255, 255);
            scene.AddChild(lb1);

            Director.Instance.Update();
            Director.Instance.Render();
            Director.Instance.GL.Context.SwapBuffers();
            Director.Instance.PostSwap();
        }
        /// <summary>
        /// One frame of the title screen. The title bobs up to 30 pixels each second and the prompt
        /// blinks. The bean's animation value alternates every 3 seconds: ((time % 6000) / 3000) *
        /// 3 is 0 for three seconds, then 3, by integer division.
        /// </summary>
        public static void splashScreen(DImage bg, PSMSpriterModel bean, int time)
        {
            SystemEvents.CheckEvents();
            scene.RemoveAllChildren(true);
            if(bg != null)
                bg.draw(0,0, scene);

            // center is set here on the three world pictures. levelSelect draws them without
            // setting it, so it relies on this screen having run first.
            cake.center = true;
            island.center = true;
            castle.center = true;

            SpriteUV title = new SpriteUV(words[words_title]);
            title.Quad.S = new Vector2(words[words_title].Texture.Width, words[words_title].Texture.Height);
            title.Position = new Vector2((width - words[words_title].Texture.Width) / 2, (height - words[words_title].Texture.Height) / 2 + 60 + (float)System.Math.Sin(((time % 1000) / 1000.0f) * System.Math.PI) * 30);
            scene.AddChild(title);

            // time % 400 > 200 shows the prompt for the second half of every 400 ms, which is 2.5
            // blinks per second.
            if (time % 400 > 200)
            {
                Label l = new Label("Press Start", fm);
                l.Position = new Vector2(32, 22);
                l.Color = new Vector4(49, 118, 167, 255) / new Vector4(255, 255, 255, 255);
                l.Pivot = new Vector2(0.5f, 0.5f);
                scene.AddChild(l);
            }
            bean.draw(0, width / 2, 30, 0.8f, true, ((time % 6000) / 3000) * 3, Vector4.One, time, scene);

            SpriteUV logo = new SpriteUV(words[words_loading]);
            logo.Quad.S = Vector2.Zero;
            scene.AddChild(logo);

            Director.Instance.Update();
            Director.Instance.Render();
            Director.Instance.GL.Context.SwapBuffers();
            Director.Instance.PostSwap();
        }
        /// <summary>
        /// Renders one frame, then swaps to the other scene and has the Director fade to it over
        /// one second. It also points w.scene at the new scene. Every screen adds its sprites to
        /// scene, so this must run before the next screen draws. The scene being left is not
        /// cleared and keeps its last frame while the fade runs.
        /// </summary>
        public static void transition()
        {
            Director.Instance.Update();
            Director.Instance.Render();
            if(sceneIndex == 0)
                sceneIndex = 1;
            else
                sceneIndex = 0;

            scene = scenes[sceneIndex];
            
            w.scene = scene;
            TransitionDirectionalFade td = new TransitionDirectionalFade(scenes[sceneIndex]);
            td.Duration = 1.0f;
            // PowEaseOut with exponent 3 makes the fade move fast at first and slow toward the
            // end.
            td.Tween = ((float x) => Sce.PlayStation.HighLevel.GameEngine2D.Base.Math.PowEaseOut(x, 3.0f));
            Director.Instance.ReplaceScene(td);
        }
        /// <summary>
        /// Adds the pause panel and its three options to the current scene. Main calls it after the
        /// level is drawn, so it sits on top, and Main handles the buttons.
        /// </summary>
        public static void pauseMenu(ConsoleCore cc, int time)
        {
            pause_bg.center = true;
            pause_bg.draw(width / 2 + 32, height / 3 - 32, scene);

            drawMenuOption(words_resume, width / 2, height / 8 * 5, menuOption == 0, time);
            drawMenuOption(words_restart, width / 2, height / 8 * 4, menuOption == 1, time);
            drawMenuOption(words_return, width / 2, height / 8 * 3, menuOption == 2, time);
        }
        /// <summary>
        /// Level-select frame. The cursor's world picks the title, picture and row of tiles, and
        /// each column is marked when its level is done. Numbers 1 to 13 are offset by the world,
        /// and the bean stands under the chosen column. Left and Right move current_level after the
        /// frame renders.
        /// </summary>
        public static void levelSelect(DImage bg, ConsoleCore cc, PSMSpriterModel bean, int time)
        {
            SystemEvents.CheckEvents();
            scene.RemoveAllChildren(true);
            if (bg != null)
                bg.draw(0, 0, scene);

            int yoff = 32;

            drawText(words_level, 20, height - 20, new Vector2(0, 1));
            drawText(words_moves, width - 20, height - 20, new Vector2(1, 1));

            // The level number is shown 1-based. The move count is the saved best, 99 if the level
            // was never finished.
            drawNumber(1 + current_level, 110, height - 80);
            drawNumber(moves[current_level], width - 110, height - 80);

            // The first world covers levels 0 to 12.
            if (current_level < 13)
            {
                drawText(words_grass, width / 2, height - 60 + yoff, new Vector2(0.5f, 1));
                island.draw(width / 2, height / 2 - 60 + yoff, scene);

                cc.initFrame();
                for (int i = 0; i < 13; i++)
                {
                    // Each world draws 13 columns of three cc sprites, 64 pixels apart from x 64.
                    // 21 + i % 3 cycles the bottom row through sprite indexes 21, 22 and 23.
                    cc.drawSprite(64 * (i + 1), height / 4 * 3 + 64 - yoff, 21 + i % 3);
                    cc.drawSprite(64 * (i + 1), height / 4 * 3 - yoff, 20);
                    cc.drawSprite(64 * (i + 1), height / 4 * 3 - 64 - yoff, 15);
                    // Sprite 5 goes in the middle row of each completed level's column.
                    if (completed[i])
                        cc.drawSprite(64 * (i + 1), height / 4 * 3 - yoff, 5);
                }
                cc.addToScene(scene);

                // Arrows are drawn only toward a neighbouring world: right in the first world,
                // both in the second, left in the third.
                righta.center = true;
                righta.draw(width - 60, height / 2, scene);
            }
            else if(current_level < 26) {
                drawText(words_castle, width / 2, height - 60 + yoff, new Vector2(0.5f, 1));
                castle.draw(width / 2, height / 2 - 100 + yoff, scene);

                cc.initFrame();
                for (int i = 0; i < 13; i++)
                {
                    cc.drawSprite(64 * (i + 1), height / 4 * 3 + 64 - yoff, 21 + i % 3);
                    cc.drawSprite(64 * (i + 1), height / 4 * 3 - yoff, 7);
                    cc.drawSprite(64 * (i + 1), height / 4 * 3 - 64 - yoff, 11);
                    if (completed[13 + i])
                        cc.drawSprite(64 * (i + 1), height / 4 * 3 - yoff, 5);
                }
                cc.addToScene(scene);

                lefta.center = true;
                lefta.draw(60, height / 2, scene);
                righta.center = true;
                righta.draw(width - 60, height / 2, scene);
            } else {
                drawText(words_cake, width / 2, height - 60 + yoff, new Vector2(0.5f, 1));
                cake.draw(width / 2, height / 2 - 60 + yoff, scene);

                cc.initFrame();
                for (int i = 0; i < 13; i++)
                {
                    cc.drawSprite(64 * (i + 1), height / 4 * 3 + 64 - yoff, 9);
                    cc.drawSprite(64 * (i + 1), height / 4 * 3 - yoff, 8);
                    cc.drawSprite(64 * (i + 1), height / 4 * 3 - 64 - yoff, 3);
                    if (completed[26 + i])
                        cc.drawSprite(64 * (i + 1), height / 4 * 3 - yoff, 5);
                }
                cc.addToScene(scene);

                lefta.center = true;
                lefta.draw(60, height / 2, scene);
            }

            // Labels for the cursor's world. current_level / 13 * 13 is the world's first index,
            // so at level 17 they read 14 to 26, and the selected one is raised by 64. Each label
            // sits at 64 * (i + 1) + 32, the column's centre, as does the bean: for level 17, 96 +
            // 4 * 64 = 352 = 64 * 5 + 32.
            for (int i = 0; i < 13; i++)
            {
                drawNumber(i + 1 +current_level/13*13, 64 * (i + 1) + 32,height / 4 + 64 + (current_level %13 == i ? 64 : 0)+yoff, true);
            }
            
            bean.draw(0, 96+current_level % 13 * 64, height/4+yoff, 0.3f, false, anim_walk, Vector4.One, time, scene);

            Label lb1 = new Label("press × button to select level or ○ button to go back", fm);
            lb1.Position = new Vector2(148, 8);
            lb1.Color = new Vector4(49, 118, 167, 255) / new Vector4(255, 255, 255, 255);
            scene.AddChild(lb1);

            Director.Instance.Update();
            Director.Instance.Render();
            Director.Instance.GL.Context.SwapBuffers();
            Director.Instance.PostSwap();

            // Left works down to level 0. Right works only from a completed level, so levels
            // unlock one at a time up to 38. Crossing between 12 and 13 or 25 and 26 changes the
            // world shown, so the screen fades with transition.
            if (Input2.GamePad0.Left.Press)
            {
                if (current_level > 0)
                {
                    snd_tick.Play();
                    current_level--;
                    if (current_level == 12 || current_level == 25)
                        transition();
                }
            }
            else if (Input2.GamePad0.Right.Press)
            {
                if (current_level < 38 && completed[current_level])
                {
                    snd_tick.Play();
                    current_level++;
                    if (current_level == 13 || current_level == 26)
                        transition();
                }
            }
        }
        #endregion
#region resources
        /// <summary>
        /// Loads music, save data and every texture, sound and model, rendering a frame with
        /// loadingAnimation between groups. moves is filled with 99 before loadSavedData, so a
        /// missing or rejected file leaves every level at 99. Main calls it after w exists, since
        /// it ends by handing cc to w, and before the screens that use these fields.
        /// </summary>
        public static void loadResources()
        {
            music = new Bgm("/Application/Resources/audio/track1.mp3");
            mplayer = music.CreatePlayer();
            mplayer.Loop = true;
            mplayer.Volume = 0.8f;

            loadingAnimation();
            for (int i = 0; i < 39; i++)
            {
                moves[i] = 99;
            }

            loadingAnimation();
            loadSavedData();
            loadSettingsData();

            loadingAnimation();
            castle = new DImage("/Application/Resources/castle.png");
            island = new DImage("/Application/Resources/island.png");
            cake = new DImage("/Application/Resources/cake.png");
            pause_bg = new DImage("/Application/Resources/pause_bg.png");
            pause_bg_trans = new DImage("/Application/Resources/pause_bg_trans.png");
            castle_bg = new DImage("/Application/Resources/castlebg.png");

            loadingAnimation();
            lefta = new DImage("/Application/Resources/leftarrow.png");
            righta = new DImage("/Application/Resources/rightarrow.png");
            
            loadingAnimation();
            f = new Sce.PlayStation.Core.Imaging.Font(FontAlias.System, 25, FontStyle.Bold);
            // The label strings in the menus and level select must use only these characters, the
            // two button symbols included.
            fm = new FontMap(f, "abcedfghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ.,'?!×○()= ", 32);
            cc = new ConsoleCore();
            cc.loadSprites("/Application/Resources/tiles.png", 5, 5);
            cc.loadSpritesBig("/Application/Resources/tiles.png", 5, 5);

            loadingAnimation();
            bg = new DImage("/Application/Resources/background.png");
            words[words_about] = new TextureInfo("/Application/Resources/words/about.png");
            words[words_howto] = new TextureInfo("/Application/Resources/words/howto.png");
            words[words_level] = new TextureInfo("/Application/Resources/words/level.png");
            words[words_moves] = new TextureInfo("/Application/Resources/words/moves.png");
            words[words_play] = new TextureInfo("/Application/Resources/words/play.png");
            words[words_title] = new TextureInfo("/Application/Resources/words/title.png");
            words[words_restart] = new TextureInfo("/Application/Resources/words/restart.png");
            words[words_return] = new TextureInfo("/Application/Resources/words/return.png");
            words[words_resume] = new TextureInfo("/Application/Resources/words/resume.png");
            words[words_grass] = new TextureInfo("/Application/Resources/words/grass_title.png");
            words[words_castle] = new TextureInfo("/Application/Resources/words/castle_title.png");
            words[words_cake] = new TextureInfo("/Application/Resources/words/cake_title.png");

            words[words_completed] = new TextureInfo("/Application/Resources/words/completed.png");
            words[words_new_record] = new TextureInfo("/Application/Resources/words/new_record.png");
            words[words_record] = new TextureInfo("/Application/Resources/words/record.png");

            words[words_settings] = new TextureInfo("/Application/Resources/words/settings.png");
            words[words_narration] = new TextureInfo("/Application/Resources/words/narrator.png");
            words[words_music] = new TextureInfo("/Application/Resources/words/music.png");
            words[words_on] = new TextureInfo("/Application/Resources/words/on.png");
            words[words_x] = new TextureInfo("/Application/Resources/words/x.png");

            loadingAnimation();
            snd_bean = new Sound("/Application/Resources/sounds/bean.wav").CreatePlayer();
            snd_jump = new Sound("/Application/Resources/sounds/jump.wav").CreatePlayer();
            snd_land = new Sound("/Application/Resources/sounds/land.wav").CreatePlayer();
            snd_punch = new Sound("/Application/Resources/sounds/punch.wav").CreatePlayer();
            loadingAnimation();
            snd_tick = new Sound("/Application/Resources/sounds/tick.wav").CreatePlayer();
            snd_bonk = new Sound("/Application/Resources/sounds/donk.wav").CreatePlayer();
            snd_boosh = new Sound("/Application/Resources/sounds/boosh.wav").CreatePlayer();
            snd_boom = new Sound("/Application/Resources/sounds/boom.wav").CreatePlayer();

            loadingAnimation();
            for (int i = 0; i <= 9; i++)
            {
                numbers[i] = new TextureInfo("/Application/Resources/numbers/" + i + ".png");
            }

            loadingAnimation();
            // Times only the model loads that follow and prints the total to the console.
            Stopwatch sw = new Stopwatch();
            sw.Start();
            sun = new PSMSpriterModel("/Application/sun/", "sun.scml");
            loadingAnimation();
            // Holding Select during this load loads the bean model from the waffle folder instead
            // of the bean folder.
            if (Input2.GamePad0.Select.Down)
                bean = new PSMSpriterModel("/Application/waffle/", "bean.scml");
            else
                bean = new PSMSpriterModel("/Application/bean/", "bean.scml");
            loadingAnimation();
            logo = new PSMSpriterModel("/Application/logo/", "logo.scml");
            loadingAnimation();
            dragon = new PSMSpriterModel("/Application/dragon/", "dragon.scml");
            loadingAnimation();
            cakesun = new PSMSpriterModel("/Application/cakesun/", "cakesun.scml");
            loadingAnimation();
            sw.Stop();
            Console.WriteLine("load for models took: " + sw.ElapsedMilliseconds + " ms");
            w.console = cc;
        }
        #endregion
        /// <summary>
        /// Entry point. It sets up two scenes and forces a 960 by 544 layout, then runs the loading
        /// screen and the resource load. It shows the logo for 3 seconds and the title until Start,
        /// then loops forever, running one frame of the current mode per pass.
        /// </summary>
        public static void Main(string[] args)
        {
            Director.Initialize(500, 400, null);
            Director.Instance.GL.Context.SetClearColor(Colors.White);
            width = Director.Instance.GL.Context.GetViewport().Width;
            height = Director.Instance.GL.Context.GetViewport().Height;

            scenes = new Scene[2];
            scenes[0] = new Scene();
            scenes[1] = new Scene();

            scenes[0].Camera.SetViewFromViewport();
            scenes[1].Camera.SetViewFromViewport();
            scene = scenes[sceneIndex];

            Director.Instance.RunWithScene(scene, true);

            // On any other viewport, both scenes are scaled by viewport size over 960 by 544; a
            // 480 by 272 viewport gives 0.5. All later code keeps using 960 by 544 coordinates.
            if (width != 960 || height != 544)
            {
                scenes[0].Scale = new Vector2((float)width/960, (float)height/544);
                scenes[1].Scale = new Vector2((float)width/960, (float)height/544);
                width = 960;
                height = 544;
            }

            DImage splash_bg = new DImage("/Application/Resources/menu_background.png");

            // loading and loadingAnimation need this texture before loadResources loads the other
            // words.
            words[words_loading] = new TextureInfo("/Application/Resources/words/loading.png");

            // w must exist before loading runs, because loading calls transition, which sets
            // w.scene.
            w = new World(scene);
            loading(null);
            loadResources();
            transition();

            // sw keeps running for the life of the program, and every screen and the game take
            // their time from it.
            Stopwatch sw = new Stopwatch();
            sw.Start();
            // The logo is shown for 3 seconds, animated by the elapsed time.
            while (sw.ElapsedMilliseconds < 3000)
            {
                SystemEvents.CheckEvents();
                scene.RemoveAllChildren(true);

                logo.draw(0, width / 2, height / 5, 0.5f, false, 0, Vector4.One, (int)sw.ElapsedMilliseconds, scene);

                SpriteUV hwlogo = new SpriteUV(words[words_loading]);
                hwlogo.Quad.S = Vector2.Zero;
                scene.AddChild(hwlogo);

                Director.Instance.Update();
                Director.Instance.Render();
                Director.Instance.GL.Context.SwapBuffers();
                Director.Instance.PostSwap();
            }
            transition();
            // Music starts only if the saved audio setting is on; the settings screen can start or
            // stop it later.
            if (audio)
            {
                mplayer.Play();
            }
            // The title screen repeats until Start is pressed.
            while (!Input2.GamePad0.Start.Press) {

                splashScreen(bg, bean, (int)sw.ElapsedMilliseconds);
            }
            snd_tick.Play();
            transition();
            // otime is where the frame delta is measured from. It is reset as a level is entered,
            // so the first game frame's delta does not cover the time spent outside the level.
            long otime = 0;
            // Each pass runs exactly one mode branch, which renders one frame and may change mode.
            // A mode change calls transition, so the next frame is drawn on the other scene.
            while (true)
            {
                if (mode == mode_menu)
                {
                    menuScreen(splash_bg, cc, sun, (int)sw.ElapsedMilliseconds);
                    if (Input2.GamePad0.Start.Press || Input2.GamePad0.Cross.Press)
                    {
                        // Option 0 goes to level select, option 1 plays the tutorial as level -1,
                        // and option 2 opens settings with the cursor on its first row.
                        if (menuOption == 0)
                        {
                            snd_tick.Play();
                            mode = mode_level_select;
                            transition();
                        }
                        else if (menuOption == 1)
                        {
                            snd_tick.Play();
                            loading(bg);
                            level_number = -1;
                            loadLevel();
                            mode = mode_game;
                            pause = false;
                            transition();
                            otime = sw.ElapsedMilliseconds;
                        }
                        else if (menuOption == 2)
                        {
                            mode = mode_settings;
                            snd_tick.Play();
                            menuOption = 0;
                            transition();
                        }
                    }
                }
                else if (mode == mode_level_select)
                {
                    // Confirm starts the level under the cursor; Circle or Triangle returns to the
                    // menu with the cursor reset.
                    levelSelect(bg, cc, bean, (int)sw.ElapsedMilliseconds);
                    if (Input2.GamePad0.Start.Press || Input2.GamePad0.Cross.Press)
                    {
                        snd_tick.Play();
                        loading(bg);
                        level_number = current_level;
                        loadLevel();
                        mode = mode_game;
                        pause = false;
                        transition();
                        otime = sw.ElapsedMilliseconds;
                    }
                    else if (Input2.GamePad0.Circle.Press || Input2.GamePad0.Triangle.Press) {
                        mode = mode_menu;
                        snd_tick.Play();
                        menuOption = 0;
                        transition();
                    }
                }
                else if (mode == mode_settings)
                {
                    // Option 0 flips audio and starts or stops the music at once. Option 1 flips
                    // narration, which only takes effect at the next loadLevel, since scripts are
                    // built there. Option 2 saves settings and returns to the menu.
                    settingsScreen(bg, cc, null, (int)sw.ElapsedMilliseconds);
                    if (Input2.GamePad0.Start.Press || Input2.GamePad0.Cross.Press)
                    {
                        if (menuOption == 0)
                        {
                            audio = !audio;
                            snd_tick.Play();
                            if (audio) mplayer.Play(); else mplayer.Stop();
                        }
                        else if (menuOption == 1)
                        {
                            narration = !narration;
                            snd_tick.Play();
                        }
                        else
                        {
                            snd_tick.Play();
                            loading(bg);
                            saveSettings();
                            menuOption = 0;
                            mode = mode_menu;
                            transition();
                        }
                    }
                }
                else if (mode == mode_game)
                {
                    // delta is the time in ms since otime; it drives bean_anim_time and the
                    // particle update.
                    SystemEvents.CheckEvents();
                    long time = sw.ElapsedMilliseconds;
                    long delta = time - otime;
                    otime = time;
                    
                    // While paused, only the pause cursor and Start are read. The bean and
                    // particles stand still, but the level is still drawn under the menu each
                    // frame.
                    if (pause)
                    {
                        if (Input2.GamePad0.Up.Press)
                        {
                            if (menuOption > 0)
                            {
                                snd_tick.Play();
                                menuOption--;
                            }
                        }
                        if (Input2.GamePad0.Down.Press)
                        {
                            if (menuOption < 2)
                            {
                                snd_tick.Play();
                                menuOption++;
                            }
                        }
                        // Start applies the choice. Resume only unpauses, restart reloads the same
                        // level with the count reset, and return leaves the level.
                        if (Input2.GamePad0.Start.Press)
                        {
                            pause = false;
                            if (menuOption == 0)
                            {
                                snd_tick.Play();
                            }
                            else if (menuOption == 1)
                            {
                                snd_tick.Play();
                                // The old level's script is stopped, so its narration does not
                                // carry on over the restarted level.
                                if (running_script != null)
                                {
                                    running_script.stop();
                                    running_script.destroy();
                                    running_script = null;
                                }
                                // Restart uses the menu background for its loading screen and
                                // keeps level_number, so the tutorial restarts as the tutorial.
                                loading(splash_bg);
                                numMoves = 0;
                                loadLevel();
                                transition();
                                otime = sw.ElapsedMilliseconds;
                                mode = mode_game;
                            }
                            else if (menuOption == 2)
                            {
                                // Leaving the tutorial goes to the menu with its cursor reset.
                                // Leaving a level goes to level select, where current_level still
                                // points at it.
                                if (level_number == -1) { snd_tick.Play(); mode = mode_menu; menuOption = 0; }
                                else { snd_tick.Play(); mode = mode_level_select; }
                                transition();
                                if (running_script != null)
                                {
                                    running_script.stop();
                                    running_script.destroy();
                                    running_script = null;
                                }
                                // Skips the level drawing for this pass, so nothing of the level
                                // is added to the scene being faded to.
                                continue;
                            }
                        }
                    }
                    else
                    {
                        // Start pauses with the cursor on resume.
                        if (Input2.GamePad0.Start.Press)
                        {
                            snd_tick.Play();
                            pause = true;
                            menuOption = 0;
                        }
                        // Advances the current action. Each timed case waits until bean_anim_time
                        // reaches its length, then commits the grid move, zeroes the pixel offset
                        // and returns to idle. The idle block below can then read input in the
                        // same pass.
                        switch (bean_action)
                        {
                            // Turning only blocks input for 200 ms; the new facing was set when
                            // the turn began.
                            case action_turns:
                              if(bean_anim_time < 200)
                                    {
                                    }
                                else
                                    {
                                        bean_action = action_idle;
                                    }
                                break;
                            // The punch took effect when it began; this only waits out 1000 ms.
                            case action_punch:
                              if (bean_anim_time < 1000)
                              {
                              }
                              else
                              {
                                  bean_action = action_idle;
                                  bean_anim = anim_idle;
                                  bean_osx = 0;
                              }
                              break;
                            // Level done. On Start or Cross it stops narration, marks the level
                            // complete and stores numMoves only if it beats lastNumMoves. It then
                            // writes the save file and leaves for the menu after the tutorial, or
                            // for level select.
                            case action_dance:
                                if (Input2.GamePad0.Start.Press || Input2.GamePad0.Cross.Press)
                                {
                                    if (running_script != null)
                                    {
                                        running_script.stop();
                                        running_script.destroy();
                                        running_script = null;
                                    }
                                    loading(bg);
                                    if (level_number != -1)
                                    {
                                        completed[level_number] = true;
                                        if (lastNumMoves > numMoves)
                                            moves[level_number] = numMoves;
                                    }
                                    saveData();
                                    if (level_number == -1)
                                        mode = mode_menu;
                                    else
                                        mode = mode_level_select;
                                    snd_tick.Play();
                                    transition();
                                }
                              break;
                            // Walking takes 700 ms, with the offset growing linearly to the
                            // 64-pixel cell, so at 350 ms it is 32. bean_x changes only at the
                            // end, so map tests keep using the start cell until then.
                            case action_right:
                              if (bean_anim_time < 700)
                              {
                                  bean_osx = (int)(bean_anim_time / 700.0f * 64.0f);
                              }
                              else
                              {
                                  bean_action = action_idle;
                                  bean_anim = anim_idle;
                                  bean_osx = 0;
                                  bean_x++;
                              }
                              break;
                            // Falling one cell takes 500 ms. The land sound plays only if there is
                            // solid ground under the new cell; otherwise the next idle pass starts
                            // another fall.
                            case action_fall:
                              if (bean_anim_time < 500)
                              {
                                  bean_osy = (int)(bean_anim_time / 500.0f * 64.0f);
                              }
                              else
                              {
                                  bean_action = action_idle;
                                  bean_anim = anim_idle;
                                  bean_osy = 0;
                                  bean_y++;
                                  if (isSolid(bean_x, bean_y + 1)) snd_land.Play();
                              }
                              break;
                            case action_left:
                              if (bean_anim_time < 700)
                              {
                                  bean_osx = -(int)(bean_anim_time / 700.0f * 64.0f);
                              }
                              else
                              {
                                  bean_action = action_idle;
                                  bean_anim = anim_idle;
                                  bean_osx = 0;
                                  bean_x--;
                              }
                             break;
                            // The climb ends once bean_anim_time reaches 1000 - delta, that is,
                            // when this frame's delta would carry it to 1000. It then moves one
                            // cell across and one up. No pixel offset is set, so the motion shows
                            // only through the climb animation.
                            case action_climb_right:
                              if (bean_anim_time < (1000-delta))
                              {

                              }
                              else
                              {
                                  bean_action = action_idle;
                                  bean_anim = anim_idle;
                                  bean_osx = 0;
                                  bean_x++;
                                  bean_y--;
                              }
                              break;
                            case action_climb_left:
                              if (bean_anim_time < (1000-delta))
                              {

                              }
                              else
                              {
                                  bean_action = action_idle;
                                  bean_anim = anim_idle;
                                  bean_osx = 0;
                                  bean_x--;
                                  bean_y--;
                              }
                              break;

                            // Push right carries the block lifted from bean_x + 1 for 1000 ms.
                            // After bean_x steps, the block is dropped at the new bean_x + 1, one
                            // cell beyond where it began.
                            case action_push_right:
                              if (bean_anim_time < 1000)
                              {
                                  bean_osx = (int)(bean_anim_time / 1000.0f * 64.0f);
                              }
                              else
                              {
                                  bean_action = action_idle;
                                  bean_anim = anim_idle;
                                  bean_osx = 0;
                                  bean_x++;
                                  dropHolding(holding, bean_x + 1, bean_y);
                                  holding = 0;
                              }
                              break;
                            // Pull right: the bean faces left holding the block from bean_x - 1
                            // and backs to the right. The block is dropped at the new bean_x - 1,
                            // the cell the bean left.
                            case action_pull_right:
                              if (bean_anim_time < 1000)
                              {
                                  bean_osx = (int)(bean_anim_time / 1000.0f * 64.0f);
                              }
                              else
                              {
                                  bean_action = action_idle;
                                  bean_anim = anim_idle;
                                  bean_osx = 0;
                                  bean_x++;
                                  dropHolding(holding, bean_x - 1, bean_y);
                                  holding = 0;
                              }
                              break;
                            // Mirror of push right: the block ends one cell further left than it
                            // began.
                            case action_push_left:
                              if (bean_anim_time < 1000)
                              {
                                  bean_osx = -(int)(bean_anim_time / 1000.0f * 64.0f);
                              }
                              else
                              {
                                  bean_action = action_idle;
                                  bean_anim = anim_idle;
                                  bean_osx = 0;
                                  bean_x--;
                                  dropHolding(holding, bean_x - 1, bean_y);
                                  holding = 0;
                              }
                              break;
                            // Mirror of pull right: the block ends in the cell the bean left.
                            case action_pull_left:
                              if (bean_anim_time < 1000)
                              {
                                  bean_osx = -(int)(bean_anim_time / 1000.0f * 64.0f);
                              }
                              else
                              {
                                  bean_action = action_idle;
                                  bean_anim = anim_idle;
                                  bean_osx = 0;
                                  bean_x--;
                                  dropHolding(holding, bean_x + 1, bean_y);
                                  holding = 0;
                              }
                              break;
                        }
                        // Idle. A script on this cell replaces the running one and is removed from
                        // the table, so it fires once. Then beans are checked, then falling, which
                        // comes before any input, then Cross, Right, Left and Up in that order, so
                        // one button acts per step.
                        if (bean_action == action_idle)
                        {
                            if (scripts.ContainsKey(bean_x + "-" + bean_y))
                            {
                                if (running_script != null)
                                {
                                    running_script.stop();
                                }
                                running_script = (Script)scripts[bean_x + "-" + bean_y];
                                scripts.Remove(bean_x + "-" + bean_y);
                            }
                            bean_anim = anim_idle;
                            // Holding Square shows the hold animation while standing. With Right
                            // or Left held as well, it selects push or pull instead of walking.
                            if (Input2.GamePad0.Square.Down) {
                                bean_anim = anim_hold;
                            }
                            if (checkForBean(bean_x, bean_y))
                            {
                                bean_anim = anim_success;
                                bean_action = action_dance;
                            }
                            // With nothing solid below, the bean falls, and each cell fallen adds
                            // one to numMoves.
                            if (!isSolid(bean_x, bean_y+1))
                            {
                                bean_action = action_fall;
                                bean_anim = anim_fall;
                                bean_anim_time = 0;
                                numMoves++;
                            }
                            else if (Input2.GamePad0.Cross.Press)
                            {
                                bean_action = action_punch;
                                bean_anim = anim_punch;
                                bean_anim_time = 0;
                                numMoves++;
                                // The punch hits the cell the bean faces.
                                if (bean_flip) { punch(bean_x - 1, bean_y); }
                                else { punch(bean_x + 1, bean_y); }
                            }
                            else if (Input2.GamePad0.Right.Down)
                            {
                                // Push needs the facing block movable and the cell beyond it
                                // empty. Pull is chosen when facing the other way, and needs the
                                // cell the bean backs into to be empty, with solid ground under
                                // it.
                                if (Input2.GamePad0.Square.Down)
                                {
                                    //moving lateral
                                    if (!bean_flip && isMovable(bean_x + 1, bean_y) && isSolid(bean_x + 1, bean_y) && !isSolid(bean_x + 2, bean_y))
                                    {
                                        holding = getHolding(bean_x + 1, bean_y);
                                        bean_action = action_push_right;
                                        bean_anim = anim_push;
                                        bean_anim_time = 0;
                                        numMoves++;
                                    }
                                    else if (bean_flip && isMovable(bean_x - 1, bean_y) && isSolid(bean_x - 1, bean_y) && !isSolid(bean_x + 1, bean_y) && isSolid(bean_x + 1, bean_y + 1))
                                    {
                                        holding = getHolding(bean_x - 1, bean_y);
                                        bean_action = action_pull_right;
                                        bean_anim = anim_push;
                                        bean_anim_time = 0;
                                        numMoves++;
                                    }
                                }
                                else if (bean_flip)
                                {
                                    // Pressing toward the other side first only turns the bean and
                                    // costs no move; pressing again walks.
                                    bean_flip = false;
                                    bean_action = action_turns;
                                    bean_anim_time = 0;
                                }
                                else if (!isSolid(bean_x + 1, bean_y))
                                {
                                    // Walking only needs the next cell empty. If it has no floor,
                                    // the bean falls on the next idle pass.
                                    bean_action = action_right;
                                    bean_anim = anim_walk;
                                    bean_flip = false;
                                    bean_anim_time = 0;
                                    numMoves++;
                                }
                            }
                            else if (Input2.GamePad0.Left.Down)
                            {
                                if (Input2.GamePad0.Square.Down)
                                {
                                    //moving lateral
                                    if (bean_flip && isMovable(bean_x - 1, bean_y) && isSolid(bean_x - 1, bean_y) && !isSolid(bean_x - 2, bean_y))
                                    {
                                        holding = getHolding(bean_x - 1, bean_y);
                                        bean_action = action_push_left;
                                        bean_anim = anim_push;
                                        bean_anim_time = 0;
                                        numMoves++;
                                    }
                                    else if (!bean_flip && isMovable(bean_x + 1, bean_y) && isSolid(bean_x + 1, bean_y) && !isSolid(bean_x - 1, bean_y) && isSolid(bean_x - 1, bean_y + 1))
                                    {
                                        holding = getHolding(bean_x + 1, bean_y);
                                        bean_action = action_pull_left;
                                        bean_anim = anim_push;
                                        bean_anim_time = 0;
                                        numMoves++;
                                    }
                                }
                                else if (!bean_flip)
                                {
                                    bean_flip = true;
                                    bean_action = action_turns;
                                    bean_anim_time = 0;
                                }
                                else if (!isSolid(bean_x - 1, bean_y))
                                {
                                    bean_action = action_left;
                                    bean_anim = anim_walk;
                                    bean_flip = true;
                                    bean_anim_time = 0;
                                    numMoves++;
                                }
                            }
                            else if (Input2.GamePad0.Up.Down)
                            {
                                // Climbing forward and up needs open space above the bean, a solid
                                // cell in front and open space above that cell.
                                if (!bean_flip && !isSolid(bean_x, bean_y - 1) && isSolid(bean_x + 1, bean_y) && !isSolid(bean_x + 1, bean_y - 1))
                                {
                                    bean_action = action_climb_right;
                                    bean_anim = anim_climb;
                                    bean_flip = false;
                                    bean_anim_time = 0;
                                    numMoves++;
                                    snd_jump.Play();
                                }
                                else if (bean_flip && !isSolid(bean_x, bean_y - 1) && isSolid(bean_x - 1, bean_y) && !isSolid(bean_x - 1, bean_y - 1))
                                {
                                    bean_action = action_climb_left;
                                    bean_anim = anim_climb;
                                    bean_flip = true;
                                    bean_anim_time = 0;
                                    numMoves++;
                                    snd_jump.Play();
                                }
                            }
                        }
                        // Particles are stepped by the same delta, and only while not paused.
                        EntityEngine.Entity.updateAll(w.particles, w, (int)delta);
                    }
                    // The level is rebuilt in the current scene every frame, paused or not.
                    scene.RemoveAllChildren(true);
                    // The tutorial, level -1, takes the first world's look; 13 and 26 are the same
                    // world boundaries used in levelSelect.
                    if (level_number < 13)
                    {
                        bg.draw(0, 0, scene);
                        sun.draw(0, 120, height - 120, 0.5f, false, 0, Vector4.One, (int)sw.ElapsedMilliseconds, scene);
                    }
                    else if (level_number < 26)
                    {
                        castle_bg.draw(0, 0, scene);
                        dragon.draw(0, 70, height - 236, 1.0f, false, 0, Vector4.One, (int)sw.ElapsedMilliseconds, scene);
                    }
                    else
                    {
                        bg.draw(0, 0, scene);
                        cakesun.draw(0, 120, height -120, 0.5f, false, 0, Vector4.One, (int)sw.ElapsedMilliseconds, scene);
                    }
                    cc.initFrame();
                    // Layer 1 and the held block go through cc and are added to the scene before
                    // layers 2 and 3 are drawn. Particles follow, and the move count, script and
                    // bean come after them.
                    level.rawdraw(0, height - 512, 1, cc, 0, 0, 100, 100);
                    // The held block is drawn one cell ahead of the bean on its facing side, plus
                    // bean_osx, so it slides with the bean. holding - 1 turns the tile id into a
                    // sprite index, since id 0 means an empty cell.
                    if (holding != 0) cc.drawSprite((bean_x+(bean_flip?-1:1)) * 64 + bean_osx, height - (8 - bean_y) * 64 - bean_osy, holding - 1);
                    cc.addToScene(scene);
                    level.rawdraw(0, height - 512, 2, cc, 0, 0, 100, 100);
                    level.rawdraw(0, height - 512, 3, cc, 0, 0, 100, 100);
                    EntityEngine.Entity.drawAll(w.particles, w);
                    // bean_anim_time advances after the action checks above, so each check sees
                    // the time up to the previous frame.
                    bean_anim_time += (int)delta;
                    // wid is one digit's width. The number's middle is at width - wid - 10, so its
                    // two full-size digits reach width - 10, and the label ends at width - 2 * wid
                    // - 20, 10 pixels left of the digits.
                    int wid = numbers[0].Texture.Width;
                    drawText(words_moves, width - wid * 2 - 20, height - 10, new Vector2(1, 1));
                    drawNumber(numMoves, width - wid - 10, height - 10);

                    // A script's draw returning true means it has finished, and it is dropped.
                    if (running_script != null && running_script.draw(scene, fm, 20, 20))
                        running_script = null;

                    // The bean's x is the cell centre (64 per cell plus 32) plus the move offset.
                    // Its y uses 7 - bean_y because rows count down while scene y counts up, and
                    // falling subtracts bean_osy.
                    bean.draw(0, (bean_x)*64+32+bean_osx, (7-bean_y)*64-bean_osy, 0.3f, bean_flip, bean_anim, Vector4.One, bean_anim_time, scene);
                    // Once all beans are in, the result panel is drawn every frame until the dance
                    // branch leaves. It sets numMoves against lastNumMoves, the record from before
                    // this attempt.
                    if (beanGot == beanNeed)
                    {
                        pause_bg.center = true;
                        pause_bg.draw(width / 2 + 32, height / 3 - 32, scene);

                        drawMenuOption(words_completed, width / 2, height /4*3, true, (int)otime);
                        // A new record sets this offset to 0, which moves the moves and record
                        // lines to make room for the banner.
                        int lmo_offset = 16;
                        if (numMoves < lastNumMoves)
                        {
                            drawMenuOption(words_new_record, width / 2, height / 2 +  64 , false, (int)otime);
                            lmo_offset = 0;
                        }


                        drawMenuOption(words_moves, width / 2 -32, height /2 +32 -16+lmo_offset, false, (int)otime);
                        drawNumber(numMoves, width / 2 + 64, height / 2 +32+lmo_offset, true);

                        drawMenuOption(words_record, width / 2 - 32, height / 2 - 32+lmo_offset, false, (int)otime);
                        drawNumber(lastNumMoves, width / 2 + 64, height / 2 - 32+16+lmo_offset, true);
                    }
                    // The pause menu is drawn after everything else, so it covers the level.
                    if (pause)
                    {
                        pauseMenu(cc, (int)sw.ElapsedMilliseconds%1000);
                    }

                    Director.Instance.Update();
                    Director.Instance.Render();
                    Director.Instance.GL.Context.SwapBuffers();
                    Director.Instance.PostSwap();
                }
            }
        }
    }
}

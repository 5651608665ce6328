/*
 * A CocosSharp layer for a one-player game in which a glowing dot slides sideways under the finger
 * while rows of four item sprites scroll down the screen. The constructor builds the whole scene
 * once: the falling smoke backdrop, the pet sprites, the hp bar, the dot's particle emitter and
 * nrows rows of items, all sized in qw/qh units taken from the design resolution. After that, each
 * call to Timer_Tick_manual runs one Timer_Tick step, which moves the dot toward the touch target,
 * scrolls the items, checks for hits and recycles rows that have left the bottom. It then updates
 * the curr_ fields and lowers hp whenever the quarter index changes. A hit hides the row's other
 * items and passes the row parity and item type to player.Apply_Effect, so the player field must
 * be set before the first tick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CocosSharp;
using Android.Util;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Content;
using Android.Content.Res;
using System.Diagnostics;
using System.Timers;

namespace AutoMusic
{
    public class GameLayer : CCLayerColor
    {
        public MainActivity game;
        public Player player;
        int width;
        int height;
        Stopwatch st;

        const int nl = 6;
        const int nq = 2;  // the rows, dots of each level
        const int np = 1;  // the number of players
        const float ppulse = (float) 0.4;
        /// <summary>
        /// With nq = 2 and np = 1 this gives 4 item rows.
        /// </summary>
        const int nrows = nq * np * 2;

        float dist;
        float item_speed;                            // speed of item
        float[] item_ang;                            // current item angle
        float[] lifetime;
        float central_ang = 0;
        const float grow_time = 2000;
        const float player_speed = (float)0.7;        // the speed which player moves to screen touch
        const float boost_speed = (float)1.3;

        const int max_hp = 100;
        const int maxw = 40;

        int qh;
        int qw;

        /// <summary>
        /// One entry per player, each starting at max_hp and lowered by one per quarter change,
        /// down to a floor of 0.
        /// </summary>
        int[] hp;                               // current hp
        int[] tail_seq;                          // tail sequence

        string[] colors;

        /// <summary>
        /// The four curr_ fields are written only by Timer_Tick_manual, from the mesh indices it
        /// receives.
        /// </summary>
        public int curr_q;
        public float curr_ts;
        public int curr_k;
        public int curr_t;

        public CCParticleSystem[] Sdot;          // smoke behind dots
        public CCColor4B[] Scolors;               // smoke and star colors

        public CCSprite[] pbars;               // hp bars
        public CCSprite[] pbars_l;
        public CCPoint[] move_positions;        // the target position of the dot
        public CCPoint[] curr_positions;        // the current position of the player

        public CCSprite[,,] dots;               // all dots 
        public CCSprite[,,] ppets;                  // particle pets
        public CCSprite[,] pitems;                 // row items
        public CCSprite[,] pnums;                     // number of items
        public int[] rownums;
        /// <summary>
        /// Used as a scale factor for each pet: both the height and the width of a pet are
        /// multiplied by it, so 0 draws the pet at zero size.
        /// </summary>
        public float[,,] ppet_status;
        public float[,,] ppet_width;

        public float[,] ppit_status;

        CCParticleSmoke bar;

        /// <summary>
        /// Holds the row and item of the most recent hit, with -1 meaning none; index 0 stops the
        /// same row from firing again until generate_item recycles it.
        /// </summary>
        public int[] last_collistion;

        /// <summary>
        /// Builds every sprite and emitter up front; width and height must be read first, because
        /// every size and position below is derived from them.
        /// </summary>
        public GameLayer(MainActivity _game) : base() 
        {
            game = _game;
            width = game.gameView.DesignResolution.Width;
            height = game.gameView.DesignResolution.Height;
            // qw and qh are integer 1/150ths of the screen, e.g. a width of 1500 gives qw = 10,
            // and they serve as the size unit throughout.
            qw = width / 150;
            qh = height / 150;
            // Half the screen width is both the vertical spacing between item rows and the
            // distance an item falls per 32 hum_dur of time.
            dist = width / 2;

            Scolors = new CCColor4B[6];
            // colors[i + 1] names the hp bar of player i, in the colour of its dot, Scolors[i].
            colors = new string[] { "white", "red" };
            Sdot = new CCParticleSystem[np];
            pbars = new CCSprite[np];
            curr_positions = new CCPoint[np];
            move_positions = new CCPoint[np];
            ppets = new CCSprite[np, nq, 8];
            ppet_status = new float[np, nq, 8];
            ppet_width = new float[np, nq, 8];
            pitems = new CCSprite[nrows, 4];
            pnums = new CCSprite[nrows, 4];
            hp = Enumerable.Repeat(max_hp, np).ToArray();
            // No row has been hit yet.
            last_collistion = new int[] { -1, -1 };
            st = new Stopwatch();

            // Each dot colour is a base colour blended partway toward light gray, e.g. 20% for
            // red.
            Scolors[0] = CCColor4B.Lerp(CCColor4B.Red, CCColor4B.LightGray, 0.2F);
            Scolors[1] = CCColor4B.Lerp(CCColor4B.Magenta, CCColor4B.LightGray, 0.2F);
            Scolors[2] = CCColor4B.Lerp(CCColor4B.Blue, CCColor4B.LightGray, 0.2F);
            Scolors[3] = CCColor4B.Lerp(CCColor4B.LightGray, CCColor4B.Gray, 0.99F);
            Scolors[4] = CCColor4B.Lerp(CCColor4B.Yellow, CCColor4B.LightGray, 0.3F);
            Scolors[5] = new CCColor4B(180, 95, 40, 255);

            // Backdrop smoke is emitted at the top centre and spread across the full width
            // (PositionVar.X = width/2); Angle 270 makes it drift downward.
            bar = new CCParticleSmoke(CCPoint.Zero, CCEmitterMode.Gravity);
            bar.PositionX = width / 2;
            bar.PositionY = height;
            bar.AnchorPoint = CCPoint.AnchorMiddle;
            bar.PositionVar = new CCPoint(width / 2, height );
            bar.Angle = 270.0f;
            bar.AngleVar = 0.0f;
            bar.StartSize = qw * (float)1.2;
            bar.EndSize = qw * (float)0.5;
            bar.EndSizeVar = qw * (float)0.2;
            bar.StartSizeVar = qw * (float)0.2;
            bar.Life = (float)2.66;
            bar.LifeVar = (float)0.66;
            bar.Speed = (float)16.66;
            bar.SpeedVar = (float)5.66;
            bar.EmissionRate = 299;
            AddChild(bar);
            // initialize player
		 
            for (int i = 0; i < np; i ++) {
                for (int k = 0; k < nq; k++) {
                // initialize particle pet
                    for (int t = 0; t < 8; t++) {
                        ppet_status[i, k, t] = 0.0F;
                        ppet_width[i, k, t] = 3.0F; 
                        // The texture number is i + 1 + 4k, so player 0 uses pet1 for k = 0 and
                        // pet5 for k = 1.
                        ppets[i, k, t] = new CCSprite("pet" + (i + 1 + 4 * k).ToString() + ".png");
                        // Player 0's pets sit near the left edge and any other player's near the
                        // right edge.
                        if (i == 0) {                            ppets[i, k, t].PositionX = 12 * qh;                        } else {                            ppets[i, k, t].PositionX = width - 12 * qh;                        }
                        ppets[i, k, t].PositionY = 20 * qh + k * (height / 5 + 2 * qh); 
                        ppets[i, k, t].AnchorPoint = CCPoint.AnchorMiddleBottom;
                        // ppet_status starts at 0, so every pet begins with zero scale and is not
                        // seen until its status is raised.
                        ppets[i, k, t].ScaleY = ppet_status[i, k, t] * 12 * qh / ppets[i, k, t].TextureRectInPixels.Size.Height;
                        ppets[i, k, t].ScaleX = ppet_status[i, k, t] * ppet_width[i, k, t] * 6 * qw / ppets[i, k, t].TextureRectInPixels.Size.Width;
                        // The eight pets of a group are fanned out 45 degrees apart.
                        ppets[i, k, t].Rotation = t * 360 / 8;
                        AddChild(ppets[i, k, t]);                    }
                }
                // For player 0 this loads bar_hor_red.png.
                pbars[i] = new CCSprite("bar_hor_" + colors[i + 1] + ".png");
                pbars[i].Position = curr_positions[i] + new CCPoint(0, 20 * qh);
                pbars[i].AnchorPoint = CCPoint.AnchorMiddleBottom;
                pbars[i].ScaleY = 2 * qh / pbars[i].TextureRectInPixels.Size.Height;
                // A full bar is maxw * qw pixels wide, e.g. 40 * 10 = 400; nextq_event shrinks it
                // in proportion to hp.
                pbars[i].ScaleX = maxw * qw / pbars[i].TextureRectInPixels.Size.Width;
                pbars[i].ZOrder = -20;
                pbars[i].Visible = false;
                pbars[i].BlendFunc = CCBlendFunc.Additive;
                AddChild(pbars[i]);
            }

            for (int i = 0; i < np; i ++) {
                // The Y value width/4 matches the fixed target Y set in OnTouchesMoved.
                curr_positions[0] = new CCPoint(100, width / 4);     // the position of row 1
                move_positions[i] = curr_positions[i];
            }

            for (int i = 0; i < np; i ++) {
                Sdot[i] = new CCParticleSun(CCPoint.Zero, CCEmitterMode.Gravity);
                Sdot[i].PositionX = move_positions[i].X;
                Sdot[i].PositionY = move_positions[i].Y;
                Sdot[i].AnchorPoint = CCPoint.AnchorMiddle;

                Sdot[i].StartSize = qh * (float)4.1;
                Sdot[i].Life = boost_speed;
                Sdot[i].LifeVar = (float)0.1;
                Sdot[i].StartColor = new CCColor4F(Scolors[i].R / (float)295, Scolors[i].G / (float)295, Scolors[i].B / (float)295, (float)0.6);
                Sdot[i].EndColor = new CCColor4F(Scolors[i].R / (float)295, Scolors[i].G / (float)295, Scolors[i].B / (float)295, (float)0.1);
                Sdot[i].PositionVar = new CCPoint(qw, qh);
                Sdot[i].EndSize = qh * (float)3.3;
                Sdot[i].EmissionRate = 120;
                Sdot[i].Angle = 270;
                Sdot[i].AngleVar = 10;
                Sdot[i].Gravity = new CCPoint(width / 2, height / 2) - move_positions[i];
                Sdot[i].Speed = 5;
                Sdot[i].SpeedVar = (float)0.1;
                AddChild(Sdot[i]);
                Sdot[i].Visible = true;
            }

            // Row k starts at height dist * (2 + k), so rows are stacked dist apart above the
            // screen, e.g. 1500, 2250, 3000 and 3750 for a width of 1500.
            for (int k = 0; k < nrows; k ++) {
                int[] aarr = new int[4] { 0, 1, 2, 3 };
                // aarr[t] is the column given to item type t, so each row places its four types in
                // four separate quarter-width columns.
                aarr = YaMath.ShuffleArray(aarr, game.rand);
                for (int t = 0; t < 4; t ++) {
                    // The texture depends only on t, so kitem in collide_event identifies the item
                    // type, not its column.
                    if (t == 0) {                        pitems[k,t] = new CCSprite("star.png");                    } else if (t == 1) {                        pitems[k,t] = new CCSprite("bang.png");                    } else if (t == 2) {                        pitems[k,t] = new CCSprite("cross.png");                    } else if (t == 3) {                        pitems[k,t] = new CCSprite("round.png");                    }
                    // Even rows get one tint and odd rows another; generate_item restores the same
                    // tints, and collide_event relies on that parity through krow % 2.
                    if (k % 2 == 0)                        pitems[k,t].Color = new CCColor3B(170, 100, 250);                    else                        pitems[k,t].Color = new CCColor3B(100, 170, 250);                    pitems[k,t].Position = new CCPoint((aarr[t] * width / 4 + width / 8), dist * (2 + k));
                    pitems[k, t].AnchorPoint = CCPoint.AnchorMiddleBottom;
                    // Items are scaled to a square 44 * qh on each side.
                    pitems[k, t].ScaleY = 44 * qh / pitems[k,t].TextureRectInPixels.Size.Height;
                    pitems[k, t].ScaleX = 44 * qh / pitems[k,t].TextureRectInPixels.Size.Width;                    pitems[k, t].Rotation = 0;
                    AddChild(pitems[k, t]);

                    // The digit sprite depends on k % 4; these start hidden.
                    if (k % 4 == 0)                        pnums[k, t] = new CCSprite("1.png");                    else if (k % 4 == 1)                        pnums[k, t] = new CCSprite("2.png");                    else if (k % 4 == 2)                        pnums[k, t] = new CCSprite("4.png");                    else if (k % 4 == 3)                        pnums[k, t] = new CCSprite("0.png");
                    pnums[k, t].Position = new CCPoint((t * width / 4 + width / 8 + 6 * qh), dist * (2 + k) + 9 * qh);
                    pnums[k, t].AnchorPoint = CCPoint.AnchorMiddleBottom;
                    pnums[k, t].ScaleY = 8 * qh / pnums[k, t].TextureRectInPixels.Size.Height;
                    pnums[k, t].ScaleX = 8 * qh / pnums[k, t].TextureRectInPixels.Size.Width;
                    pnums[k, t].Rotation = 0;
                    pnums[k, t].Visible = false;
                    AddChild(pnums[k, t]);
                }
            }
        }

        protected override void AddedToScene()
        {
            base.AddedToScene();
            // The touch handler is registered once the layer is in a scene; only movement events
            // are handled.
            var touchListener = new CCEventListenerTouchAllAtOnce();
            touchListener.OnTouchesMoved = OnTouchesMoved;
            AddEventListener(touchListener, this);
        }

        private void OnTouchesMoved(List<CCTouch> touches, CCEvent touchEvent)
        {
            // Only the first touch counts. The target X follows the finger while Y stays pinned,
            // so the dot moves only horizontally.
            CCPoint loc = touches[0].Location;
            move_positions[0].X = loc.X;
            move_positions[0].Y = width / 4;
        }

        private void Timer_Tick(float dt)
        {

            if (game.can_play) {
                // Items fall dist per 32 hum_dur; dt here is player.qdur, so each tick moves them
                // qdur * dist / (32 * hum_dur).
                item_speed = dist / (player.hum_dur * 32);
                
                /// update motion
                central_ang += (float)(dt * 0.001);            
            
                /// update players
                for (int i = 0; i < np; i++)
                {
                    CCPoint diff = move_positions[i] - curr_positions[i];
                    // Normalize turns diff into a unit direction and returns its former length,
                    // which is the remaining distance to the target.
                    float dif_mod = diff.Normalize();
                    // Inside a dead zone of 2 * qw the dot does not move, so it stops instead of
                    // jittering around the target.
                    if (dif_mod > 2 * qw) {
                        // The speed factor is 0.7 plus (1.3 - 1) * 0.7 = 0.21 times the
                        // interpolated value, which depends on the remaining distance between 3 *
                        // qw and width/2.
                        curr_positions[i] += diff * dt * (float)(player_speed + (boost_speed - 1) * player_speed * YaMath.Interpolate_Harmonic(0, 1, 3 * qw, width / 2, dif_mod, true));
                        // Gravity points from the screen centre out toward the dot.
                        Sdot[i].Gravity = curr_positions[i] - new CCPoint(width / 2, height / 2);                        
                        Sdot[i].Position = curr_positions[i];                        
                        pbars[i].Position = curr_positions[i] + new CCPoint(0, 5 * qh);
                    }
                
                }

                // update items
                for (int k = 0; k < nrows; k++)
                {
                    // Each row is recycled once its last item falls below 24 * qh - dist, e.g. 144
                    // - 750 = -606 for qh = 6 and a width of 1500.
                    for (int t = 0; t < 4; t ++) {
                        pitems[k, t].PositionY -= dt * item_speed;
                        pnums[k, t].PositionY -= dt * item_speed;
                        // This skips the row hit most recently, so one pass of a row scores at
                        // most once.
                        if (last_collistion[0] != k) {
                            // Items hidden by an earlier hit on their row cannot be hit; the test
                            // is whether the dot's centre lies inside the item's world bounding
                            // box.
                            if (pitems[k, t].BoundingBoxTransformedToWorld.ContainsPoint(curr_positions[0]) && pitems[k, t].Visible)
                                collide_event(k, t);
                        }
                        // Out of screen
                        if (t == 3 && pitems[k, t].Position.Y < (6 * 4 * qh - dist ))
                            generate_item(k);                       
                    }                
                }
            }            
        }

        public void Timer_Tick_manual( int t_mesh, int k_mesh, double t_since_cell)
        {
            // Time is advanced by one player.qdur per call, not by wall-clock time.
            Timer_Tick(player.qdur );            
            st.Restart();
            // The quarter index is k_mesh / 4, e.g. k_mesh 7 gives 1 and 8 gives 2, so moving from
            // 7 to 8 triggers nextq_event.
            bool changed = curr_q != (k_mesh / 4);
            curr_k = k_mesh;
            curr_q = k_mesh /  4;
            curr_ts = (float) t_since_cell;
            curr_t = t_mesh % 4;            
            if (changed)
            {
                nextq_event();
            }
        }
       
        private void nextq_event()
        {            
            // decrease the hp as motion goes
            for (int i = 0; i < np; i ++)
            {
                // Integer arithmetic: with hp = 99 and qw = 10 the bar is 99 * 40 * 10 / 100 = 396
                // pixels wide, and 100 quarter changes empty it.
                hp[i] -= 1;
                hp[i] = Math.Max(hp[i], 0);
                pbars[i].ScaleX = hp[i] * maxw * qw / max_hp / pbars[i].TextureRectInPixels.Size.Width;
            }            
        }

        // It hits an item 
        private void collide_event(int krow, int kitem)
        {     
            // Both indices are recorded before the effect is applied, so this row is excluded from
            // further hits right away.
            last_collistion[0] = krow;
            last_collistion[1] = kitem;
            // update the internal state
            update_tails(krow, kitem);
            
            // Only the hit item stays visible, in a highlight tint; the other three items and
            // their number sprites are hidden.
            for (int t = 0; t < 4; t++) {
                // Light up the collided item
                if (t == kitem)                    pitems[krow, t].Color = new CCColor3B(130, 130, 250);
                else {
                    pitems[krow, t].Visible = false;
                    pnums[krow, t].Visible = false;
                }
            }
        }

        private void update_tails( int krow, int kitem)
        {
            // The effect receives the row parity (0 or 1) and the item type index (0 star, 1 bang,
            // 2 cross, 3 round).
            player.Apply_Effect(krow % 2, kitem);
        }

        /// <summary>
        /// Lifts a row by nrows * dist, e.g. -606 + 3000 = 2394, which puts it back at the top of
        /// the stack with the same dist spacing. The row then gets new columns, visibility and
        /// tint.
        /// </summary>
        public void generate_item(int krow)
        {
            // A recycled row can be hit again, even if it was the last row hit.
            if (last_collistion[0] == krow)
                last_collistion[0] = -1;
            int[] aarr = new int[4] { 0, 1, 2, 3 };
            aarr = YaMath.ShuffleArray(aarr, game.rand);
            for (int t  = 0; t < 4; t ++) {
                pitems[krow, t].PositionX = aarr[t] * width / 4 + width / 8;
                pitems[krow, t].PositionY += dist * nrows;
                pitems[krow, t].Visible = true;
                if (krow%2 == 0)
                    pitems[krow,t].Color = new CCColor3B(170, 100, 250);
                else
                    pitems[krow,t].Color = new CCColor3B(100, 170, 250);
                // Number sprites are lifted by the same amount, but their X positions and
                // visibility are left unchanged.
                pnums[krow, t].PositionY += dist * nrows;
            }
        }
    }
}

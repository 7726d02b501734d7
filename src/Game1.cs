/*
 * Runs a single-screen shooter: a menu image shows until Enter, then the ship, one shot, three
 * bases and two rows of twenty enemies are updated and drawn each frame. LoadContent builds every
 * Oggetto with its texture, centred origin and starting position. Update reads the keyboard, moves
 * the ship, shot and enemies, and resolves hits through collisione and the horizontal wrap in
 * inschermo. Draw paints only what has vivo set. All state lives in the fields, so Update relies
 * on LoadContent having run; once Stop is set, Fine is drawn on top while updates carry on.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Space_Invaders
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;

        /// <summary>
        /// Each Oggetto here is created once and reused for the whole run; LoadContent fills in its
        /// texture and position.
        /// </summary>
        Oggetto Sfondo = new Oggetto();
        Oggetto SfondoMenu = new Oggetto();
        Oggetto Nave = new Oggetto();
        /// <summary>
        /// Two rows of twenty sharing one index, so a single loop over i handles both rows
        /// together.
        /// </summary>
        Oggetto[] Nemici = new Oggetto[20];
        Oggetto[] Nemicia = new Oggetto[20];
        /// <summary>
        /// Three bases; in Update only Nemicia are tested against them.
        /// </summary>
        Oggetto[] Base = new Oggetto[3];
        /// <summary>
        /// One shot only: vivo doubles as "a shot is in flight", so no new shot can start until
        /// this one ends.
        /// </summary>
        Oggetto Sparo = new Oggetto();
        Oggetto Linea = new Oggetto();
        Oggetto LineaV = new Oggetto();
        Oggetto Fine = new Oggetto();

        /// <summary>
        /// Play time, added to only while Start is false; it gates the enemy descent.
        /// </summary>
        TimeSpan Tempo = TimeSpan.Zero;

        /// <summary>
        /// Current and previous keyboard snapshots; comparing them turns a held Space into a single
        /// press.
        /// </summary>
        KeyboardState tastiera = new KeyboardState();
        KeyboardState tastieraPrecedente = new KeyboardState();

        /// <summary>
        /// Start keeps the menu up until Enter; Stop is set when an enemy reaches the ship or the
        /// bottom line, and nothing sets it back.
        /// </summary>
        bool Start = true;
        bool Stop = false;

        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
        }

        protected override void Initialize()
        {
            // The window is 1280 by 800, but inschermo confines horizontal play to 0..1000, where
            // LineaV is drawn.
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 800;
            graphics.ApplyChanges();

            base.Initialize();
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);

            SfondoMenu.texture = Content.Load<Texture2D>(@"Immagini/Menu");
            SfondoMenu.posizione = new Vector2(0, 0);

            Sfondo.texture = Content.Load<Texture2D>(@"Immagini/Sfondo");
            Sfondo.posizione = new Vector2(0, 0);

            Nave.texture = Content.Load<Texture2D>(@"Immagini/Nave");
            Nave.posizione = new Vector2(500, 750);
            // Origin at the texture centre makes posizione the sprite's centre when drawn, and
            // collisione uses origine.X as the radius, so this one value serves both.
            Nave.origine = new Vector2(Nave.texture.Width / 2, Nave.texture.Height / 2);

            Sparo.texture = Content.Load<Texture2D>(@"Immagini/Sparo");
            Sparo.origine = new Vector2(Sparo.texture.Width / 2, Sparo.texture.Height / 2);

            #region Base

            for (int i = 0; i < 3; i++)
            {
                Base[i] = new Oggetto();
                Base[i].texture = Content.Load<Texture2D>(@"Immagini/Base");
                Base[i].origine = new Vector2(Base[i].texture.Width / 2, Base[i].texture.Height / 2);
                // Index 0's position is written on every pass, and indices 1 and 2 are placed
                // after the loop, giving base centres at x 980, 500 and 80 on y 550.
                Base[0].posizione = new Vector2(980, 550);
                // vivo must start true or the base is neither drawn nor tested for collisions.
                Base[i].vivo = true;
            }

            Base[1].posizione = new Vector2(500, 550);
            Base[2].posizione = new Vector2(80, 550);

            #endregion

            Linea.texture = Content.Load<Texture2D>(@"Immagini/Linea");
            Linea.posizione = new Vector2(0, 760);

            LineaV.texture = Content.Load<Texture2D>(@"Immagini/LineaV");
            LineaV.posizione = new Vector2(1000, 0);

            Fine.texture = Content.Load<Texture2D>(@"Immagini/Fine");
            Fine.posizione = new Vector2(0, 0);

            #region Nemici

            for (int i = 0; i < 20; i++)
            {
                Nemici[i] = new Oggetto();
                // Every enemy gets its own Oggetto but the same asset name; ContentManager hands
                // back the already loaded texture for a repeated name.
                Nemici[i].texture = Content.Load<Texture2D>(@"Immagini/Nemici");
                Nemici[i].origine = new Vector2(Nemici[i].texture.Width / 2, Nemici[i].texture.Height / 2);
                Nemici[0].posizione = new Vector2(50, 100);
                Nemici[i].vivo = true;
            }

            // Row Nemici sits at y 100 with centres every 50 px, x = 50 * (i + 1): index 0 at 50,
            // index 19 at 1000.
            Nemici[1].posizione = new Vector2(100, 100);
            Nemici[2].posizione = new Vector2(150, 100);
            Nemici[3].posizione = new Vector2(200, 100);
            Nemici[4].posizione = new Vector2(250, 100);
            Nemici[5].posizione = new Vector2(300, 100);
            Nemici[6].posizione = new Vector2(350, 100);
            Nemici[7].posizione = new Vector2(400, 100);
            Nemici[8].posizione = new Vector2(450, 100);
            Nemici[9].posizione = new Vector2(500, 100);
            Nemici[10].posizione = new Vector2(550, 100);
            Nemici[11].posizione = new Vector2(600, 100);
            Nemici[12].posizione = new Vector2(650, 100);
            Nemici[13].posizione = new Vector2(700, 100);
            Nemici[14].posizione = new Vector2(750, 100);
            Nemici[15].posizione = new Vector2(800, 100);
            Nemici[16].posizione = new Vector2(850, 100);
            Nemici[17].posizione = new Vector2(900, 100);
            Nemici[18].posizione = new Vector2(950, 100);
            Nemici[19].posizione = new Vector2(1000, 100);

            for (int i = 0; i < 20; i++)
            {
                Nemicia[i] = new Oggetto();
                Nemicia[i].texture = Content.Load<Texture2D>(@"Immagini/Nemicia");
                Nemicia[i].origine = new Vector2(Nemicia[i].texture.Width / 2, Nemicia[i].texture.Height / 2);
                Nemicia[0].posizione = new Vector2(50, 150);
                Nemicia[i].vivo = true;
            }

            // Same columns as Nemici, one row lower at y 150; both rows descend at the same rate,
            // so they stay 50 px apart.
            Nemicia[1].posizione = new Vector2(100, 150);
            Nemicia[2].posizione = new Vector2(150, 150);
            Nemicia[3].posizione = new Vector2(200, 150);
            Nemicia[4].posizione = new Vector2(250, 150);
            Nemicia[5].posizione = new Vector2(300, 150);
            Nemicia[6].posizione = new Vector2(350, 150);
            Nemicia[7].posizione = new Vector2(400, 150);
            Nemicia[8].posizione = new Vector2(450, 150);
            Nemicia[9].posizione = new Vector2(500, 150);
            Nemicia[10].posizione = new Vector2(550, 150);
            Nemicia[11].posizione = new Vector2(600, 150);
            Nemicia[12].posizione = new Vector2(650, 150);
            Nemicia[13].posizione = new Vector2(700, 150);
            Nemicia[14].posizione = new Vector2(750, 150);
            Nemicia[15].posizione = new Vector2(800, 150);
            Nemicia[16].posizione = new Vector2(850, 150);
            Nemicia[17].posizione = new Vector2(900, 150);
            Nemicia[18].posizione = new Vector2(950, 150);
            Nemicia[19].posizione = new Vector2(1000, 150);
            #endregion
        }

        protected override void UnloadContent()
        {

        }

        /// <summary>
        /// Draws forma centred on posizione: the destination rectangle starts at posizione with the
        /// texture's full size, and passing origine shifts it back by half and rotates it by
        /// direzione about that point. The default SpriteBatch.Begin draws in call order, so later
        /// calls land on top.
        /// </summary>
        public void disegnatore(Oggetto forma)
        {
            Rectangle r = new Rectangle((int)forma.posizione.X, (int)forma.posizione.Y, forma.texture.Width, forma.texture.Height);
            spriteBatch.Draw(forma.texture, r, null, forma.colore, forma.direzione, forma.origine, SpriteEffects.None, 1);
        }

        /// <summary>
        /// Wraps X around the 0..1000 band and reports whether it did: x -4 becomes 1000, x 1004
        /// becomes 0. Y is never touched, and forma is changed in place because Oggetto is a class.
        /// </summary>
        public bool inschermo(Oggetto forma)
        {
            bool uscito = false;
            if (forma.posizione.X < 0)
            {
                forma.posizione.X = 1000;
                uscito = true;
            }
            if (forma.posizione.X > 1000)
            {
                forma.posizione.X = 0;
                uscito = true;
            }
            return uscito;
        }

        public bool collisione(Oggetto forma1, Oggetto forma2)
        {
            // Each object becomes a circle on z 0, centred on posizione, with radius origine.X
            // (half its texture width); two 40 px wide sprites collide once their centres are 40
            // px apart or closer. Height is ignored.
            BoundingSphere forma1BoundingSphere = new BoundingSphere(new Vector3(forma1.posizione.X, forma1.posizione.Y, 0), forma1.origine.X);
            BoundingSphere forma2BoundingSphere = new BoundingSphere(new Vector3(forma2.posizione.X, forma2.posizione.Y, 0), forma2.origine.X);
            return forma1BoundingSphere.Intersects(forma2BoundingSphere);
        }

        protected override void Update(GameTime gameTime)
        {
        // tastiera still holds the snapshot stored by the previous Update, since the new one is
        // read below.
        if (tastiera.IsKeyDown(Keys.Escape))
        {
            this.Exit();
        }

        if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed)
            Exit();           

        tastiera = Keyboard.GetState();
        if (!Start)
            Tempo += gameTime.ElapsedGameTime;

        // A shot that has reached the top edge ends here, which frees the slot for the next Space
        // press.
        if (Sparo.posizione.Y <= 0)
            Sparo.vivo = false;

        // Tempo counts only after the menu and is never reset, so from the first second of play
        // enemies descend 0.1 px every frame, about 6 px per second at 60 frames.
        if (Tempo > TimeSpan.FromMilliseconds(1000) )
        {
          for (int i = 0; i < 20; i++)
          {
            Nemici[i].posizione.Y = Nemici[i].posizione.Y + 0.1f;
            Nemicia[i].posizione.Y = Nemicia[i].posizione.Y + 0.1f;
          }
        }

        //START
        if (Start && tastiera.IsKeyDown(Keys.Enter))
            Start = false;

        //MOVIMENTO NAVE
        if (tastiera.IsKeyDown(Keys.Left))
            Nave.posizione.X = Nave.posizione.X - 4;

        if (tastiera.IsKeyDown(Keys.Right))
            Nave.posizione.X = Nave.posizione.X + 4;

        // Shift adds 6 on top of the 4 above, so Shift+Right moves 10 px per frame; none of the
        // movement lines checks Start.
        if (tastiera.IsKeyDown(Keys.Right) && tastiera.IsKeyDown(Keys.LeftShift)) 
            Nave.posizione.X = Nave.posizione.X + 6;

        if (tastiera.IsKeyDown(Keys.Left) && tastiera.IsKeyDown(Keys.LeftShift))
            Nave.posizione.X = Nave.posizione.X - 6;

        // LANCIO DEL PROIETTILE
        if (!Start && tastiera.IsKeyDown(Keys.Space) && tastieraPrecedente.IsKeyUp(Keys.Space))
            if (!Sparo.vivo)
            {
                // Fires only on the frame Space goes down and only when no shot is live. Vector2
                // is a struct, so the shot gets a copy of the ship's centre and does not follow
                // later ship moves.
                Sparo.direzione = Nave.direzione;
                Sparo.posizione = Nave.posizione;
                Sparo.vivo = true;
            }

        //MOVIMENTO SPARO
        if (Sparo.vivo)
        {
            // At 6 px per frame a shot fired from y 750 reaches the top after 125 frames unless it
            // hits something first.
            Sparo.posizione.Y = Sparo.posizione.Y - 6;

            // inschermo tests only X, and the shot keeps the ship's X, which stays in 0..1000, so
            // this normally leaves vivo true; the top-edge test earlier in Update ends the shot.
            Sparo.vivo = !inschermo(Sparo);
        }

        //COLLISIONI
        for (int i = 0; i < 20; i++)
        {
            // Only a live shot hits; a dead one keeps its last position but touches nothing.
            if (Nemici[i].vivo)
                if (Sparo.vivo && collisione(Nemici[i], Sparo))
                {
                    // Clearing vivo makes the Sparo.vivo test false for the rest of both loops, so
                    // one shot hits at most one enemy.
                    Sparo.vivo = false;
                    // vite starts at 2, so on a first hit the else branch runs and removes the
                    // enemy; the decrement runs only for an enemy whose vite is already 1.
                    if (Nemici[i].vite == 1)
                        Nemici[i].vite--;
                    else
                        Nemici[i].vivo = false;
                }
            // This is checked on each of the 20 passes; it ends a shot at or below the 800 px
            // bottom edge.
            if (Sparo.posizione.Y >= 800)
            {
                Sparo.vivo = false;
            }
        }

        for (int i = 0; i < 20; i++)
        {
            if (Nemicia[i].vivo)
                {
                    if (Sparo.vivo && collisione(Nemicia[i], Sparo ))
                    {
                        Sparo.vivo = false;
                        if (Nemicia[i].vite == 1)
                            Nemicia[i].vite--;
                        else
                        {
                            Nemicia[i].vivo = false;
                            Sparo.vivo = false;
                        }
                    }

                    // A Nemicia touching a live base also clears the shot. If both have vite 1,
                    // each loses one; otherwise, as with the starting value 2, the enemy and the
                    // base are both removed.
                    if (Base[0].vivo && collisione(Nemicia[i], Base[0]))
                    {
                        Sparo.vivo = false;
                        if (Nemicia[i].vite == 1 && Base[0].vite == 1)
                        {
                            Nemicia[i].vite--;
                            Base[0].vite--;
                        }
                        else
                        {
                            Nemicia[i].vivo = false;
                            Base[0].vivo = false;
                        }
                    }

                    // Same rule as for Base[0], applied to the middle base.
                    if (Base[1].vivo && collisione(Nemicia[i], Base[1]))
                    {
                        Sparo.vivo = false;
                        if (Nemicia[i].vite == 1 && Base[1].vite == 1)
                        {
                            Nemicia[i].vite--;
                            Base[1].vite--;
                        }
                        else
                        {
                            Nemicia[i].vivo = false;
                            Base[1].vivo = false;
                        }
                    }

                    // Same rule again, for the base at x 80.
                    if (Base[2].vivo && collisione(Nemicia[i], Base[2]))
                    {
                        Sparo.vivo = false;
                        if (Nemicia[i].vite == 1 && Base[2].vite == 1)
                        {
                            Nemicia[i].vite--;
                            Base[2].vite--;
                        }
                        else
                        {
                            Nemicia[i].vivo = false;
                            Base[2].vivo = false;
                        }
                    }

                }

            // Only live enemies end the game.
            if (Nemici[i].vivo && collisione(Nemici[i], Nave))
            {
                Stop = true;
            }

            if (Nemicia[i].vivo && collisione(Nemicia[i], Nave))
            {
                Stop = true;
            }

            // Linea spans the playfield, so an enemy reaches it when its bottom edge gets to y 760.
            if (Nemici[i].vivo && Nemici[i].posizione.Y + Nemici[i].origine.Y >= Linea.posizione.Y)
            {
                Stop = true;
            }

            if (Nemicia[i].vivo && Nemicia[i].posizione.Y + Nemicia[i].origine.Y >= Linea.posizione.Y)
            {
                Stop = true;
            }
        } 

        // Wraps the ship only after all movement and collision tests, so moving left past x 0 puts
        // it at x 1000 by the next frame.
        inschermo(Nave);

        // Saved after every use of tastiera, so next frame's Space test compares against this
        // frame.
        tastieraPrecedente = tastiera;

            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.CornflowerBlue);

            spriteBatch.Begin();

                // The menu replaces the whole playfield; Update clears Start, so the game scene
                // appears from the next Draw on.
                if (Start)
                    disegnatore(SfondoMenu);
                else
                {
                    // The background goes first so that everything after it is painted over it.
                    disegnatore(Sfondo);
                    disegnatore(Nave);

                    if (Sparo.vivo)
                        disegnatore(Sparo);

                    // Skipping dead bases, enemies and the dead shot here is the only visible
                    // effect of clearing vivo.
                    for (int i = 0; i < 3; i++)
                    {
                        if (Base[i].vivo)
                        {
                            disegnatore(Base[i]);
                        }
                    }

                    disegnatore(Linea);
                    disegnatore(LineaV);

                    for (int i = 0; i < 20; i++)
                    {
                        if (Nemici[i].vivo)
                        {
                            disegnatore(Nemici[i]);
                        }
                    }

                    for (int i = 0; i < 20; i++)
                    {
                        if (Nemicia[i].vivo)
                        {
                            disegnatore(Nemicia[i]);
                        }
                    }

                }

                // Fine is drawn last, so it covers the playfield once Stop is set.
                if (Stop)
                    disegnatore(Fine);
                else
                    Stop = false;

            spriteBatch.End();

            base.Draw(gameTime);
        }
    }
}

/*
 * Tests for Game1 that build a fresh game for each test, set the held keys, call its protected
 * Update and Draw through reflection, and check its private fields or back-buffer pixels. Setup is
 * often done by writing positions and flags straight into the game's own objects before a frame
 * runs. Dispose releases every key and empties MonoGame's queue of GL contexts waiting to be
 * deleted.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Space_Invaders;
using Xunit;

// Drives the real Game1 with its real content under Xvfb: keys go into the list that
// Keyboard.GetState reads, Update and Draw run one frame at a time, fields are read by reflection.
public class GameTests : IDisposable
{
    const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
    /// <summary>
    /// Elapsed time is 166667 ticks, about 16.67 ms, so one call is one frame at 60 Hz; total time
    /// is always zero.
    /// </summary>
    static readonly GameTime Frame = new GameTime(TimeSpan.Zero, TimeSpan.FromTicks(166667));
    /// <summary>
    /// These are the exact colours the assertions expect in the back buffer, so a colour change in
    /// Game1's drawing has to be mirrored here.
    /// </summary>
    static readonly Color Menu = new Color(20, 20, 90), Sfondo = new Color(10, 10, 10), Fine = new Color(150, 20, 20),
        Nave = new Color(40, 200, 60), Base = new Color(120, 120, 130), Linea = new Color(230, 230, 230),
        LineaV = new Color(200, 200, 255), Nemici = new Color(230, 120, 30), Nemicia = new Color(60, 200, 220);

    readonly Game1 game = new Game1();

    public GameTests()
    {
        // Empties the shared key list so keys held by an earlier test cannot reach this game's
        // first frame, which also loads its content.
        Press();
        game.RunOneFrame();
    }

    public void Dispose()
    {
        Press();
        game.Dispose();
        // MonoGame queues the disposed game's GL context and deletes it in the next Run loop,
        // after its window is gone, which crashes Mesa; one game a process never gets there.
        ((List<IntPtr>)typeof(GraphicsDevice).GetField("_disposeContexts", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
    }

    static void Press(params Keys[] keys)
    {
        // This list is static and is replaced as a whole, so keys stay held over every later frame
        // until the next Press; Press with no keys releases all of them.
        var list = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        list.Clear();
        list.AddRange(keys);
    }

    /// <summary>
    /// Because the tests assign to fields of the returned objects, those objects are shared with
    /// the game, and a write changes the game's own state.
    /// </summary>
    T Field<T>(string name) => (T)typeof(Game1).GetField(name, Private).GetValue(game);

    Oggetto Sparo => Field<Oggetto>("Sparo");
    Oggetto Ship => Field<Oggetto>("Nave");
    Oggetto[] Row(string name) => Field<Oggetto[]>(name);

    void Update(params Keys[] keys) => Update(Frame, keys);

    void Update(GameTime time, params Keys[] keys)
    {
        Press(keys);
        // Calling Update directly skips Game's timing loop, so each call runs exactly one step
        // with the given GameTime.
        typeof(Game1).GetMethod("Update", Private).Invoke(game, new object[] { time });
    }

    void FlyShot()
    {
        // The 200-frame cap keeps the loop finite if the shot never dies.
        for (int i = 0; i < 200 && Sparo.vivo; i++)
            Update();
    }

    Func<int, int, Color> Draw()
    {
        typeof(Game1).GetMethod("Draw", Private).Invoke(game, new object[] { Frame });
        var screen = new Color[1280 * 800];
        // The buffer is read row by row, so pixel (640, 400) is index 400 * 1280 + 640 = 512640.
        game.GraphicsDevice.GetBackBufferData(screen);
        return (x, y) => screen[y * 1280 + x];
    }

    [Fact]
    public void StartShowsTheMenuInA1280x800Window()
    {
        Assert.Equal(1280, game.GraphicsDevice.PresentationParameters.BackBufferWidth);
        Assert.Equal(800, game.GraphicsDevice.PresentationParameters.BackBufferHeight);
        Assert.True(Field<bool>("Start"));
        // While the menu is shown, Space with a 2-second step neither fires nor moves the enemies.
        Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(2)), Keys.Space);
        Assert.Equal(100, Row("Nemici")[0].posizione.Y);
        Assert.False(Sparo.vivo);
        Assert.Equal(Menu, Draw()(640, 400));
    }

    [Fact]
    public void EnterLeavesTheMenuAndDrawsTheScene()
    {
        Update(Keys.Enter);
        Assert.False(Field<bool>("Start"));
        var pixel = Draw();
        Assert.Equal(Sfondo, pixel(1100, 400));
        Assert.Equal(Nave, pixel(500, 745));
        Assert.Equal(Linea, pixel(300, 761));
        Assert.Equal(LineaV, pixel(1002, 400));
        foreach (int x in new[] { 80, 500, 980 })
            Assert.Equal(Base, pixel(x, 550));
        for (int i = 0; i < 20; i++)
        {
            Assert.Equal(Nemici, pixel(50 + 50 * i, 100));
            Assert.Equal(Nemicia, pixel(50 + 50 * i, 150));
        }
    }

    [Fact]
    public void ArrowsMoveTheShipShiftSpeedsItUpAndTheEdgesWrap()
    {
        Update(Keys.Left);
        // A plain step moves the ship 4 px (500 to 496), and LeftShift makes it 10 px (496 to
        // 506).
        Assert.Equal(496, Ship.posizione.X);
        Update(Keys.Right, Keys.LeftShift);
        Assert.Equal(506, Ship.posizione.X);
        Update(Keys.Left, Keys.LeftShift);
        Assert.Equal(496, Ship.posizione.X);

        Ship.posizione.X = 998;
        Update(Keys.Right);
        // From X 998, one step right wraps to 0, and one step left from 0 wraps to 1000.
        Assert.Equal(0, Ship.posizione.X);
        Update(Keys.Left);
        Assert.Equal(1000, Ship.posizione.X);
    }

    [Fact]
    public void SpaceFiresOneShotPerPressThatClimbsAndDiesAtTheTop()
    {
        Ship.posizione.X = 0;
        Update(Keys.Enter);
        Update(Keys.Space);
        Assert.True(Sparo.vivo);
        Assert.Equal(new Vector2(0, 744), Sparo.posizione);

        Update();
        Update(Keys.Right, Keys.Space);
        // X stays 0 although the ship moved right, so a live shot does not follow the ship, and
        // the held Space fires no second shot.
        Assert.Equal(new Vector2(0, 732), Sparo.posizione);

        FlyShot();
        Assert.True(Sparo.posizione.Y <= 0);
        Update(Keys.Space);
        Assert.True(Sparo.vivo);
        // The frames inside FlyShot hold no keys, so this Space counts as a new press and fires
        // from the ship's new X of 4.
        Assert.Equal(new Vector2(4, 744), Sparo.posizione);
    }

    [Fact]
    public void AShotRemovesTheEnemyItHitsInEitherRow()
    {
        Update(Keys.Enter);
        Update(Keys.Space);
        FlyShot();
        // Fired from X 500, the shot meets the lower row (Y 150) first at index 9, where 50 + 50 *
        // 9 = 500, and it stops there.
        Assert.False(Row("Nemicia")[9].vivo);
        Assert.True(Row("Nemici")[9].vivo);
        Assert.True(Row("Nemicia")[8].vivo && Row("Nemicia")[10].vivo);

        Update(Keys.Space);
        FlyShot();
        Assert.False(Row("Nemici")[9].vivo);
        Assert.True(Sparo.posizione.Y > 0);
    }

    [Fact]
    public void ADeadShotLyingOnLiveEnemiesLeavesThemAlive()
    {
        // The shot is dead at start, so stacking it on two overlapping enemies must not remove
        // either.
        Row("Nemicia")[3].posizione = Row("Nemici")[9].posizione;
        Sparo.posizione = Row("Nemici")[9].posizione;
        Update();
        Assert.True(Row("Nemici")[9].vivo);
        Assert.True(Row("Nemicia")[3].vivo);
    }

    [Fact]
    public void EnemiesDescendAfterTheFirstSecondAndALowerOneDestroysABase()
    {
        Update(Keys.Enter);
        Update();
        Assert.Equal(100, Row("Nemici")[0].posizione.Y);
        Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1)));
        Assert.Equal(100.1f, Row("Nemici")[0].posizione.Y);
        Assert.Equal(150.1f, Row("Nemicia")[0].posizione.Y);

        Oggetto[] bases = Row("Base");
        Oggetto enemy = Row("Nemicia")[9];
        // Starting 45.5 px above base 1, the enemy does not touch it after one frame but reaches
        // it within ten, and both are removed.
        enemy.posizione = bases[1].posizione - new Vector2(0, 45.5f);
        Update();
        Assert.True(enemy.vivo && bases[1].vivo);
        for (int i = 0; i < 10 && enemy.vivo; i++)
            Update();
        Assert.False(enemy.vivo);
        Assert.False(bases[1].vivo);
        Assert.True(bases[0].vivo && bases[2].vivo);
    }

    [Fact]
    public void ALiveEnemyTouchingTheShipOrTheLineStopsTheGameUnderTheEndScreen()
    {
        Update(Keys.Enter);
        Oggetto[] row = Row("Nemici");
        // Dead enemies on the ship or at Y 760 must not stop the game; a live one at Y 746 does.
        row[1].vivo = row[2].vivo = false;
        row[1].posizione = Ship.posizione;
        row[2].posizione.Y = 760;
        Update();
        Assert.False(Field<bool>("Stop"));
        row[14].posizione.Y = 746;
        Update();
        Assert.True(Field<bool>("Stop"));

        // Stop is cleared by reflection so the ship-contact case is checked on its own.
        typeof(Game1).GetField("Stop", Private).SetValue(game, false);
        row[14].posizione.Y = 100;
        row[0].posizione = Ship.posizione;
        Update();
        Assert.True(Field<bool>("Stop"));
        var pixel = Draw();
        Assert.Equal(Fine, pixel(500, 745));
        Assert.Equal(Fine, pixel(500, 150));
    }

    [Fact]
    public void HeldEscapeEndsTheRun()
    {
        bool timedOut = false;
        Press(Keys.Escape);
        // If Escape does not end Run, the timer calls Exit after 10 s and sets the flag, so a hang
        // fails the test instead of blocking it.
        using (new Timer(_ => { timedOut = true; game.Exit(); }, null, 10000, Timeout.Infinite))
            game.Run();
        Assert.False(timedOut);
    }
}

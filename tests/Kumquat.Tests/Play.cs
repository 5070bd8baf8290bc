using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Kumquat.Tests
{
    /// <summary>
    /// The one Game1 of the test run, on a thread of its own (its GL context is bound to it),
    /// driven by Game.RunOneFrame and Game.Tick at the game's own fixed time step (1/60 s an
    /// Update, as Program.Main runs it). The machine's clock is kept out: the game's stopwatch
    /// is replaced by a stopped one and each Step hands Tick exactly one step of time, so game
    /// time is the same on every machine and under any load. Keys are pressed through
    /// MonoGame's own keyboard state.
    /// </summary>
    public class Play : Game1
    {
        static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        static Play game;
        static readonly List<Keys> keys = new List<Keys>();
        bool releaseAfterUpdate;

        public TimeSpan Time { get; private set; }

        /// <summary>Runs the test body on the game's thread, starting the game the first time.</summary>
        public static void Run(Action<Play> body)
        {
            lock (work)
            {
                if (game == null)
                {
                    var thread = new Thread(() => { foreach (var a in work.GetConsumingEnumerable()) a(); });
                    thread.IsBackground = true;
                    thread.Start();
                    Run(() =>
                    {
                        game = new Play();
                        game.InactiveSleepTime = TimeSpan.Zero;
                        game.RunOneFrame();
                        GameField("_gameTimer").SetValue(game, new Stopwatch());
                        GameField("_previousTicks").SetValue(game, 0L);
                        typeof(Keyboard).GetMethod("SetKeys", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { keys });
                    });
                }
            }
            Run(() => body(game));
        }

        static void Run(Action body)
        {
            Exception error = null;
            var done = new ManualResetEventSlim();
            work.Add(() => { try { body(); } catch (Exception e) { error = e; } finally { done.Set(); } });
            done.Wait();
            if (error != null) throw new Exception(error.Message, error);
        }

        static FieldInfo GameField(string name) => typeof(Game).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
        static readonly FieldInfo accumulated = GameField("_accumulatedElapsedTime");

        /// <summary>One Tick with exactly one fixed step of game time: one Update, one Draw.</summary>
        void Step()
        {
            accumulated.SetValue(this, TargetElapsedTime);
            Tick();
        }

        protected override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            Time = gameTime.TotalGameTime;
            if (releaseAfterUpdate) keys.Clear();
        }

        public Level[] Levels => Get<Level[]>(this, "levels");
        public Level Current => Levels[currentLevel];
        public Vector2 PlayerPos => Current.TileWorld.GetPosition(Current.PlayerSystem.GetEnt());

        /// <summary>Holds the keys for exactly one Update.</summary>
        public void Press(params Keys[] k)
        {
            keys.Clear(); keys.AddRange(k);
            releaseAfterUpdate = true;
            Step();
            releaseAfterUpdate = false;
            keys.Clear();
        }

        /// <summary>Holds the keys (none: releases them) for the given game seconds.</summary>
        public void Hold(double seconds, params Keys[] k)
        {
            Until(() => false, seconds, k);
        }

        /// <summary>Ticks with the keys held until the condition holds; false if it never did.</summary>
        public bool Until(Func<bool> done, double seconds, params Keys[] k)
        {
            keys.Clear(); keys.AddRange(k);
            var end = Time + TimeSpan.FromSeconds(seconds);
            bool ok = false;
            while (Time < end && !(ok = done())) Step();
            keys.Clear();
            return ok;
        }

        /// <summary>Holds O a frame at a time until the ending has brought back a fresh menu.</summary>
        public void Restart()
        {
            do Press(Keys.O); while (currentLevel != 0);
            Press(Keys.Up);
        }

        /// <summary>Restarts, then finishes levels with O until level n has started.</summary>
        public Level Start(int n)
        {
            Restart();
            while (currentLevel != n) Press(Keys.O);
            return Current;
        }

        /// <summary>Closes the level's cutscene with Space, then lets the whack it started end.</summary>
        public void CloseCutscene()
        {
            Press(Keys.Space);
            Hold(0.5);
        }

        /// <summary>Whether Game.Exit was called; clears the request so the run goes on.</summary>
        public bool TakeExit()
        {
            var platform = Get<object>(this, "Platform");
            var exiting = platform.GetType().GetField("_isExiting", BindingFlags.NonPublic | BindingFlags.Instance);
            bool asked = (int)exiting.GetValue(platform) > 0;
            exiting.SetValue(platform, 0);
            return asked;
        }

        public static T Get<T>(object o, string field)
        {
            for (var t = o.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                if (f != null) return (T)f.GetValue(o);
            }
            throw new MissingFieldException(o.GetType().Name, field);
        }
    }
}

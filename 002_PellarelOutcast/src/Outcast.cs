using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Lidgren.Network;
using Pellarel.Xna;
using Pellarel.Xna.Timing;
using Pellarel.Network;
using Pellarel.Network.Serialization;
using Pellarel.Xna.Debug;
using Pellarel.Xna.Interfaces;
using Pellarel.Outcast.Debuging;
using Pellarel.Outcast.Network;
// MonoGame has a KeyboardInput of its own in Microsoft.Xna.Framework.Input.
using KeyboardInput = Pellarel.Xna.KeyboardInput;

namespace Pellarel.Outcast
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Outcast : Game
    {
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        KeyboardInput input;

        Ship localShip;

        public Outcast()
            : base()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            // Only these keys are handed to the input tracker. F1 and F2 start networking, the
            // arrows steer and Space fires.
            input = new KeyboardInput(Keyboard.GetState(),
                new Keys[]{
                    Keys.F1,
                    Keys.F2,
                    Keys.Up,
                    Keys.Down,
                    Keys.Right,
                    Keys.Left,
                    Keys.Space
                });

            //Don't use a fixed time step for updates
            IsFixedTimeStep = false;
            //...To not slow time to moniter refresh rate
            graphics.SynchronizeWithVerticalRetrace = false;
            //Continue to run on the background and use all CPU
            InactiveSleepTime = TimeSpan.Zero;


            // Serializers must be registered before any session exists. Sessions are created only
            // from F1 or F2 in Update, which runs after Initialize.
            DistributionSerializer.CustomTypesForSerialization.Add(new KeyValuePair<Type,IDataTypeSerialization>(typeof(Vector2), new Vector2DataSerialization()));
            DistributionSerializer.CustomTypesForSerialization.Add(new KeyValuePair<Type, IDataTypeSerialization>(typeof(ShipSyncData), new ShipSyncDataSerialization()));

            base.Initialize();
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            //Intialize the spritebatch for rendering
            spriteBatch = new SpriteBatch(GraphicsDevice);


            //Initialize the debugger
            Debugger.Initialize(Content.Load<SpriteFont>("Fonts/Font"));

            // Global.Load runs after the debugger is set up and before any network objects exist,
            // so content is ready before the first ship is created.
            Global.Load(Content);


            Debugger.SetValue("F1 - Start server and client. Client automatically connects to server", "");
            Debugger.SetValue("F2 - Start client only. Connect to server", "");
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // The server starts before the client so that the client's discovery of localhost
            // finds a running server. Both Create methods return early once created, so pressing
            // F1 or F2 again does nothing more.
            if (input.IsPressed(Keys.F1))
            {
                CreateServer();
                CreateClient();
            }
            if (input.IsPressed(Keys.F2))
            {
                CreateClient();
            }


            // localShip is set only when the connection timeline fires, so steering and firing are
            // ignored until then.
            if (localShip != null)
            {
                if (input.IsDown(Keys.Up))
                    localShip.Accelerate();
                if (input.IsDown(Keys.Down))
                    localShip.Break();
                if (input.IsDown(Keys.Right))
                    localShip.RotateRight();
                if (input.IsDown(Keys.Left))
                    localShip.RotateLeft();

                // Releasing a key clears only its own flag, so other movement flags held at the
                // same time stay set.
                if (input.IsUp(Keys.Up))
                    if (localShip.MovementState.HasFlag(MovementState.Accelerating))
                        localShip.MovementState &= ~MovementState.Accelerating;

                if (input.IsUp(Keys.Down))
                    if (localShip.MovementState.HasFlag(MovementState.Breaking))
                        localShip.MovementState &= ~MovementState.Breaking;

                if (input.IsUp(Keys.Right))
                    if (localShip.MovementState.HasFlag(MovementState.RotatingRight))
                        localShip.MovementState &= ~MovementState.RotatingRight;

                if (input.IsUp(Keys.Left))
                    if (localShip.MovementState.HasFlag(MovementState.RotatingLeft))
                        localShip.MovementState &= ~MovementState.RotatingLeft;

                if (input.IsPressed(Keys.Space))
                    localShip.Fire();
            }


            // The input tracker is refreshed on every frame, after the key checks above. Those
            // checks therefore read the state captured on the previous frame.
            input.Update(Keyboard.GetState(), gameTime);
            Timer.Run("Update.Client", gameTime, 16.6f, () =>
            {
                if (DistributionSession.Client != null)
                {
                    foreach (var entity in DistributionSession.DistributableObjects.Values)
                    {
                        if (entity is IUpdatable)
                        {
                            (entity as IUpdatable).Update(gameTime);
                        }
                    }
                }

                storyboard.Update(gameTime);
            });

            if (DistributionSession.Server != null)
            {
                Timer.Run("Update.Host", gameTime, 16.6f, () => {
                    foreach (var entity in DistributionSession.DistributableObjects.Values)
                    {
                    }
                });
            }

            // Simulated latency is forced to zero on every frame while connected. A round-trip
            // test runs every 10000 ms and the overlay is updated with the result.
            if (DistributionSession.Client != null &&
                DistributionSession.Client.Status == NetConnectionStatus.Connected)
            {
                if (DistributionSession.Server != null)
                    DistributionSession.Server.SimulatedMinimumLatency = 0f;
                DistributionSession.Client.SimulatedMinimumLatency = 0f;

                Timer.Run("Latency.RunTest", gameTime, 10000, () =>
                {
                    DistributionSession.LatencyTester.RunTest();

                    Debugger.SetValue("Roundtrip Latency", DistributionSession.LatencyTester.GetLatency());
                });
            }


            // FPS is written on every frame, independent of any network state.
            Debugger.SetValue("FPS", Debugger.GetFPS());

            DebugUpdater.Update(gameTime);

            // Client and server messages are pumped in the same block, at the same interval as the
            // entity updates.
            Timer.Run("Update.Network", gameTime, 16.6f, () => {
                UpdateNetwork();
            });

            base.Update(gameTime);
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.CornflowerBlue);


            //Draw here
            spriteBatch.Begin();

            // All distributed objects are drawn, both local and received, but only those that
            // implement IRenderable.
            foreach (var entity in DistributionSession.DistributableObjects.Values)
            {
                var renderable = entity as IRenderable;
                if (renderable != null)
                    renderable.Draw(spriteBatch);
            }

            spriteBatch.End();


            //Draw the debug window
            Debugger.Draw(spriteBatch);

            base.Draw(gameTime);
        }

        Storyboard storyboard = new Storyboard();

        private void CreateGameObjects()
        {
            // The timeout is in milliseconds. The message divides it by 1000 to show seconds, so
            // 1000 appears as 1.
            float timeout = 1000;

            ActionTimeline timeline = new ActionTimeline(timeout, ()=>
            {
                // If the client is still not connected when the timeline fires, an exception is
                // thrown and no ship is spawned.
                if (DistributionSession.Client.Status != NetConnectionStatus.Connected)
                    throw new InvalidOperationException("Could not connect to server. Connection timeout: " + timeout / 1000);
                // The seed comes from the current time's hash, so each run spawns at a different
                // spot.
                Random r = new Random(DateTime.Now.GetHashCode());
                //Spawn ship first
                localShip = new Ship();
                // X falls in 100..599 and Y is always 300.
                localShip.Position = new Vector2(r.Next(500) + 100, 300);
                // The ghost position starts equal to the real position.
                localShip.ghostPosition = localShip.Position;
                localShip.Direction = r.Next(200);
                // Livetime is set to Created only after the ship has been handed to the session.
                DistributionSession.DistributeObject(localShip);
                localShip.Livetime = ObjectLivetime.Created;
                DistributionSession.LatencyTester.RunTest();
            });

            storyboard.Add(timeline);
        }

        private void CreateServer()
        {
            if (DistributionSession.Server != null)
                return;

            // The application identifier is the class name, and the client uses the same one. Port
            // 666 must match the client's discovery call. Up to 4 connections are allowed.
            NetServer server = new NetServer(new NetConfiguration(GetType().Name) { Port = 666, MaxConnections = 4 });
            
            server.Start();

            Debugger.SetValue("Server", "started");

            // The Ship and Bullet types are passed here, and the client passes the same two types.
            DistributionSession.Initialize(server, typeof(Ship), typeof(Bullet));
        }
        private void CreateClient()
        {
            if (DistributionSession.Client != null)
                return;

            NetConfiguration config = new NetConfiguration(GetType().Name);

            NetClient client = new NetClient(config);
            client.Start();

            Debugger.SetValue("Client", "started");

            // Discovery targets localhost only, so the F2 client finds only a server on this
            // machine.
            client.DiscoverKnownServer("localhost", 666);

            DistributionSession.Initialize(client, typeof(Ship), typeof(Bullet));


            // This subscription happens only once, because CreateClient returns early when a
            // client already exists.
            DistributionSession.ClientDataRecieved += DistributionSession_ClientDataRecieved;

            // The spawn is queued on the storyboard and runs once the timeline's time has passed,
            // not immediately.
            CreateGameObjects();
        }

        private void DistributionSession_ClientDataRecieved(object sender, NetworkDataRecievedEventArgs e)
        {
            // When a server is discovered, the client connects to the endpoint read from the
            // message buffer.
            if (e.NetMessageType == NetMessageType.ServerDiscovered)
            {
                Debugger.SetValue("Client", "Connecting..");
                DistributionSession.Client.Connect(e.ReadBuffer.ReadIPEndPoint());
            }
            else if (e.NetMessageType == NetMessageType.ServerDiscovered)
                Debugger.SetValue("Client", "Server discovered..");
            else
                Debugger.SetValue("Client", "Status: " + DistributionSession.Client.Status);

        }

        /// <summary>
        /// Update network client and server
        /// </summary>
        void UpdateNetwork()
        {
            if (DistributionSession.Server != null)
                DistributionSession.ServerUpdate();
            if (DistributionSession.Client != null)
                DistributionSession.ClientUpdate();

        }



        /// <summary>
        /// Each side that was started is shut down with its own farewell message, and a side that
        /// was never created is skipped.
        /// </summary>
        protected override void UnloadContent()
        {
            if (DistributionSession.Server != null)
                DistributionSession.Server.Shutdown("Server disconnected");

            if (DistributionSession.Client != null)
                DistributionSession.Client.Shutdown("Client disconnected");
        }

    }
}

// Tests for the engine classes: stored floats, the worker thread, timers, oriented
// boxes, network events read back from a packet, splines saved and read back, a panel's derived
// position and a scene object updating its children.
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using Belvavio.Engine.Collision;
using Belvavio.Engine.Core;
using Belvavio.Engine.Graphics;
using Belvavio.Engine.Gui;
using Belvavio.Engine.Net;
using Belvavio.Engine.Util;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each test builds its engine objects directly, with no shared fixture. Step supplies the
    /// frame times that timed updates need, and ReaderOver supplies packets as if they had been
    /// received.
    /// </summary>
    public class EngineTests
    {
        [Fact]
        public void StoredFloatIsBigEndianIeeeAndReadsBack()
        {
            MemoryStream stream = new MemoryStream();
            FloatWriter.Write(new BinaryWriter(stream), -2.5f);

            // -2.5f is 0xC0200000 in IEEE single; the high byte comes first.
            Assert.Equal(new byte[] { 0xC0, 0x20, 0x00, 0x00 }, stream.ToArray());

            // Rewinds to the first written byte. Without this, the reader would start at the end
            // of the stream and find nothing to read.
            stream.Position = 0;
            Assert.Equal(-2.5f, FloatReader.Read(new BinaryReader(stream)));
        }

        [Fact]
        public void QueuedTasksRunInOrderAndReportFinished()
        {
            ManagedThread thread = new ManagedThread(3);
            string log = "";
            ManualResetEventSlim finished = new ManualResetEventSlim();

            // The expected log "a7b8" requires each task's second delegate to receive that task's
            // id (7, then 8) and to run after its own work and before the next task begins.
            thread.AddTask(new ThreadTask(delegate { log += "a"; }, delegate (int id) { log += id; }, 7));
            thread.AddTask(new ThreadTask(delegate { log += "b"; }, delegate (int id) { log += id; finished.Set(); }, 8));
            thread.Start();

            // Only the second task's callback sets the event, so the log is complete once it
            // fires. The five-second limit makes a stalled thread fail the test instead of hanging
            // it.
            Assert.True(finished.Wait(5000));
            thread.Kill();
            Assert.Equal("a7b8", log);
        }

        [Fact]
        public void TimerFiresOnceAfterItsDelay()
        {
            int calls = 0;
            TimerTask<EngineTests> timer = new TimerTask<EngineTests>(null, delegate { calls++; });
            timer.Delay = 0.5f;

            // 0.3 seconds is short of the 0.5 delay, so nothing fires yet.
            timer.Update(Step(0.3));
            Assert.Equal(0, calls);

            timer.Update(Step(0.3));
            // The total is now 0.6 after the second step, past the delay. The third step, at 0.9
            // in total, checks that a finished timer does not fire again.
            timer.Update(Step(0.3));
            Assert.Equal(1, calls);
            Assert.True(timer.Done);
        }

        [Fact]
        public void BoxesThatTouchIntersect()
        {
            OBB a = new OBB(Vector3.Zero, Vector3.One);
            // The centres are 2 apart on X, which equals the sum of two half-extents of 1. The
            // faces only meet, and meeting is expected to count as intersecting.
            OBB b = new OBB(new Vector3(2, 0, 0), Vector3.One);

            Assert.True(a.Intersects(b));
        }

        [Fact]
        public void RotatedBoxIsApartWhenOnlyItsOwnAxisSeparates()
        {
            // Turned 45 degrees about Z and moved along the diagonal: the first box's axes see an
            // overlap, only the turned box's diagonal axis separates them.
            OBB a = new OBB(Vector3.Zero, Vector3.One);
            // On the turned box's diagonal axis the centres are 1.8·√2 ≈ 2.55 apart. The reach
            // there is √2 ≈ 1.41 for the first box plus 1 for the turned one, 2.41 in all, so the
            // boxes are apart. On the first box's X axis the gap is only 1.8, under 1 + 1.41, so
            // that axis sees an overlap.
            OBB apart = new OBB(new Vector3(1.8f, 1.8f, 0), Vector3.One);
            apart.Rotation = Matrix.CreateRotationZ((float)Math.PI / 4);
            // At 1.6 the diagonal gap is ≈ 2.26, under 2.41, so no axis separates the boxes.
            OBB near = new OBB(new Vector3(1.6f, 1.6f, 0), Vector3.One);
            near.Rotation = Matrix.CreateRotationZ((float)Math.PI / 4);

            Assert.False(a.Intersects(apart));
            Assert.True(a.Intersects(near));
        }

        [Fact]
        public void PacketIsReadBackIntoItsEvent()
        {
            CreateEntityEvent sent = new CreateEntityEvent(3, "ball.bin", "Arena", "Ball1");
            PacketWriter writer = new PacketWriter();
            sent.Serialise(writer);

            // The factory chooses the event's type from the packet itself; the caller names no
            // type.
            Event received = EventFactory.Construct(ReaderOver(writer));

            CreateEntityEvent copy = Assert.IsType<CreateEntityEvent>(received);
            Assert.Equal(3, copy.Target);
            Assert.Equal("ball.bin", copy.ModelName);
            Assert.Equal("Arena", copy.ParentName);
            Assert.Equal("Ball1", copy.InstanceName);

            // A listener id past one byte arrives whole; the index event reads exactly what it wrote.
            writer = new PacketWriter();
            // 300 is above 255, so the target must be written in more than one byte to survive the
            // round trip. This constructor takes no parent name.
            new CreateEntityEvent(300, "ball.bin", "Ball1").Serialise(writer);
            Assert.Equal(300, EventFactory.Construct(ReaderOver(writer)).Target);

            writer = new PacketWriter();
            new AssignEntityIndexEvent(1, "Ball1", 7).Serialise(writer);
            PacketReader reader = ReaderOver(writer);
            Assert.IsType<AssignEntityIndexEvent>(EventFactory.Construct(reader));
            // A reader that ends exactly at its length shows the event read back every byte it
            // wrote, leaving nothing to corrupt a following event.
            Assert.Equal(reader.Length, reader.Position);
        }

        [Fact]
        public void AnEmitterOrControllerWithoutItsOptionalSplineIsSavedAndReadBack()
        {
            Assembly engine = typeof(ParticleEmitter).Assembly;
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            ((ParticleEmitter)Activator.CreateInstance(engine.GetType("Belvavio.Engine.Graphics.SplineEmitter"))).DoSerialise(writer);
            SplineController controller = (SplineController)Activator.CreateInstance(engine.GetType("Belvavio.Engine.Core.SplineVelocityController"));
            Spline path = new Spline();
            path.AddPoint(Vector3.Zero);
            path.AddPoint(Vector3.UnitX);
            path.BuildTangents();
            path.BuildArcLengthTable(10);
            controller.Path = path;
            controller.Serialise(writer);

            stream.Position = 0;
            BinaryReader reader = new BinaryReader(stream);
            // The two objects are read back in the order they were written. Each read returns an
            // object whose ToString gives its type name.
            Assert.Equal("SplineEmitter", ParticleEmitter.DoDeSerialise(reader).ToString());
            Assert.Equal("SplineVelocityController", SceneObjectController.DeSerialise(reader).ToString());
            // The stream is fully consumed, so each read took exactly the bytes its write
            // produced.
            Assert.Equal(stream.Length, stream.Position);
        }

        [Fact]
        public void AChildPanelsDerivedPositionAddsItsOwnToItsParents()
        {
            GuiPanel child = new GuiPanel("child", new GuiPanel("root"));
            child.Position = new Vector2(0.25f, 0.5f);
            // The root keeps its default position, which this assertion takes to be zero, so the
            // derived position equals the child's own.
            Assert.Equal(new Vector2(0.25f, 0.5f), child.DerivedPosition);
        }

        [Fact]
        public void APanelGivenAParentWithASameNamedChildJoinsRenamedBesideIt()
        {
            GuiPanel root = new GuiPanel("root");
            GuiPanel first = new GuiPanel("Button", root);
            GuiPanel second = new GuiPanel("Button");
            // Joining through the Parent setter, rather than the constructor, leaves the first
            // child's name unchanged and gives the newcomer "Button0".
            second.Parent = root;
            Assert.Same(first, root.GetChild("Button"));
            Assert.Same(second, root.GetChild("Button0"));
        }

        [Fact]
        public void AChildLeavingItsParentInItsUpdateDoesNotSkipTheNextChild()
        {
            Node root = new Node(null);
            // The initializer sets Leaves after the constructor has attached the node to root. The
            // node therefore detaches itself while root is walking its children.
            new Node(root) { Leaves = true };
            Node next = new Node(root);
            root.Update();
            Assert.Equal(1, next.Updates);
        }

        private class Node : SceneObject
        {
            public int Updates;
            public bool Leaves;

            public Node(SceneObject parent) : base(parent) { }

            public override void Update()
            {
                Updates++;
                if (Leaves) Detach();
                // The node is counted before detaching, and base.Update runs afterwards so that
                // its own children are still updated.
                base.Update();
            }
        }

        private static GameTime Step(double seconds)
        {
            TimeSpan step = TimeSpan.FromSeconds(seconds);
            // Both elapsed arguments are the step and both totals are zero, so the timer sees the
            // same step whichever clock it reads.
            return new GameTime(TimeSpan.Zero, step, TimeSpan.Zero, step);
        }

        /// <summary>
        /// A reader holding the writer's bytes, as if the packet had been received.
        /// </summary>
        private static PacketReader ReaderOver(PacketWriter writer)
        {
            // ToArray copies the whole stream whatever its current position, so every byte written
            // is captured.
            byte[] packet = ((MemoryStream)writer.BaseStream).ToArray();
            PacketReader reader = new PacketReader();
            reader.BaseStream.Write(packet, 0, packet.Length);
            // The copied bytes leave the position at the end; rewinding lets Construct read from
            // the first byte.
            reader.BaseStream.Position = 0;
            return reader;
        }
    }
}

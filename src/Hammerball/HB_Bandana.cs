// Team-coloured neck ribbon: a short chain of points hung from the bandana's node (the player's
// "neck" bone), blown by Wind and gravity, and drawn as a colour strip by the TrailRenderer.
using System.Collections.Generic;
using Belvavio.Engine.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Belvavio.Hammerball
{
    /// <summary>
    /// All live bandanas are kept in one registry; StartBandanas and StopBandanas switch the
    /// simulation of all of them, which is stopped while models are swapped or disposed.
    /// </summary>
    public class HB_Bandana : SceneObject, IRender
    {
        private static List<HB_Bandana> bandanas = new List<HB_Bandana>();
        private static bool running;

        const int POINTS = 6;
        const float SEGMENT_LENGTH = 0.12f;
        const float HALF_WIDTH = 0.05f;
        static readonly Vector3 Gravity = new Vector3(0, -9.8f, 0);

        private HB_Player owner;
        private Vector4 color;
        private Vector3[] points = new Vector3[POINTS];
        private Vector3[] oldPoints = new Vector3[POINTS];
        private TrailRenderer.VertexData[] vertices = new TrailRenderer.VertexData[POINTS * 2];
        private bool hanging;
        private bool shown;
        private bool disposed;

        /// <summary>
        /// World-space acceleration added to gravity, e.g. UnitX * 10 blows the ribbon out along X.
        /// </summary>
        public Vector3 Wind = Vector3.Zero;

        public bool Disposed { get { return disposed; } }

        public HB_Bandana(string name, HB_Player owner, Color color)
            : base(name)
        {
            this.owner = owner;
            this.color = color.ToVector4();
            Add(this);
        }

        public static void Add(HB_Bandana bandana)
        {
            lock (bandanas)
            {
                if (!bandanas.Contains(bandana))
                    bandanas.Add(bandana);
            }
            bandana.disposed = false;
            bandana.hanging = false;
        }

        /// <summary>
        /// Takes the bandana out of the registry and stops drawing it; Add brings it back.
        /// </summary>
        public static void Dispose(HB_Bandana bandana)
        {
            lock (bandanas) { bandanas.Remove(bandana); }
            bandana.Hide();
            bandana.disposed = true;
        }

        /// <summary>
        /// Every ribbon is hung afresh from its knot, since the players may have moved while the
        /// simulation was stopped.
        /// </summary>
        public static void StartBandanas()
        {
            lock (bandanas)
            {
                foreach (HB_Bandana bandana in bandanas)
                    bandana.hanging = false;
            }
            running = true;
        }

        public static void StopBandanas()
        {
            running = false;
        }

        public override void Update()
        {
            base.Update();
            if (running && !disposed)
                Simulate(DeltaTimeSeconds);
        }

        /// <summary>
        /// Verlet step: each point keeps 95% of its last move and gains gravity plus wind; then each
        /// segment is set back to its length, walking out from the knot at WorldPosition.
        /// </summary>
        private void Simulate(float dt)
        {
            if (!hanging)
            {
                for (int i = 0; i < POINTS; i++)
                    oldPoints[i] = points[i] = WorldPosition - Vector3.UnitY * (SEGMENT_LENGTH * i);
                hanging = true;
            }

            Vector3 pull = (Gravity + Wind) * (dt * dt);
            points[0] = oldPoints[0] = WorldPosition;
            for (int i = 1; i < POINTS; i++)
            {
                Vector3 last = points[i];
                points[i] += (points[i] - oldPoints[i]) * 0.95f + pull;
                oldPoints[i] = last;
            }
            for (int i = 1; i < POINTS; i++)
            {
                Vector3 segment = points[i] - points[i - 1];
                float length = segment.Length();
                if (length > 0)
                    points[i] = points[i - 1] + segment * (SEGMENT_LENGTH / length);
            }
        }

        public override void Show()
        {
            // Idle shows the bandana on every entry, so registering is guarded; the TrailRenderer
            // does not refuse duplicates.
            if (!shown && !disposed)
            {
                RendererManager.GetRenderer("TrailRenderer").Register(this);
                shown = true;
            }
        }

        public override void Hide()
        {
            if (shown)
            {
                RendererManager.GetRenderer("TrailRenderer").UnRegister(this);
                shown = false;
            }
        }

        /// <summary>
        /// The TrailRenderer sets no matrices, so the strip is handed over already projected:
        /// normalised device coordinates, two vertices per point across the player's right axis,
        /// the team colour fading out toward the tip.
        /// </summary>
        public void DoRender()
        {
            // A stopped ribbon is not drawn, as its player may have moved or changed model since.
            if (!running || !hanging || SceneManager.Instance.ActiveCamera == null)
                return;

            Matrix viewProjection = SceneManager.Instance.ActiveCamera.ViewProjection;
            Vector3 side = owner.WorldTransform.Right * HALF_WIDTH;
            for (int i = 0; i < POINTS; i++)
            {
                Vector4 c = color;
                c.W *= 1.0f - (float)i / POINTS;
                vertices[2 * i].Position = Project(points[i] - side, ref viewProjection);
                vertices[2 * i].Color = c;
                vertices[2 * i + 1].Position = Project(points[i] + side, ref viewProjection);
                vertices[2 * i + 1].Color = c;
            }
            RenderWindow.GraphicsDevice.DrawUserPrimitives<TrailRenderer.VertexData>(PrimitiveType.TriangleStrip, vertices, 0, POINTS * 2 - 2);
        }

        public void DoRender(string technique) { DoRender(); }
        public void DoRender(int technique) { DoRender(); }
        public bool CastShadow() { return false; }
        public bool Visible() { return shown; }

        private static Vector3 Project(Vector3 p, ref Matrix m)
        {
            float w = p.X * m.M14 + p.Y * m.M24 + p.Z * m.M34 + m.M44;
            return Vector3.Transform(p, m) / w;
        }
    }
}

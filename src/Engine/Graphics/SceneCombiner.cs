/*
 * Composes each frame from several named renderers. The scene is drawn into the deferred toon
 * renderer's targets, brightness glow and particle glow are added, and the lit result is copied to
 * the back buffer. Distortion particles, trails and the normal target are then drawn over it. The
 * constructor looks up the renderers and builds size-dependent resources; Reset rebuilds only the
 * size-dependent ones for a new device. Three static flags, shared by all instances, switch the
 * passes.
 */
#region Using Statements

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Belvavio.Engine.Core;

#endregion

namespace Belvavio.Engine.Graphics
{
    public class SceneCombiner
    {
        private GlowEffect          glowEffect;
        private DeferredToonRenderer deferredToonRenderer;
        private HorizonRenderer      horizonRenderer;
        private Renderer             defaultRenderer;
        private GlowRenderer         glowRenderer;
        private TrailRenderer        trailRenderer;
        private SpriteBatch          spriteBatch;

        private int     width;
        private int     height;

        private Rectangle screenRect;
        private Rectangle rectTopLeft, rectTopRight, rectBottomLeft, rectBottomRight;

        private float sceneGlow = .4f;
        /// <summary>
        /// Glow strength passed to ApplyGlowMap for the particle glow pass.
        /// </summary>
        private float particleGlow = 4f;

        public float SceneGlow { get { return sceneGlow; } set { sceneGlow = value; } }

        /// <summary>
        /// When true the scene goes straight to the back buffer and all post passes are skipped.
        /// </summary>
        public static bool simpleDTR       = false;
        public static bool glowPass        = true;
        public static bool distortPass     = true;

        /// <summary>
        /// Renderers fetched in the constructor are kept; only the SpriteBatch, GlowEffect and
        /// rectangles follow the new back buffer size.
        /// </summary>
        public void Reset(GraphicsDevice device)
        {
            RenderWindow.GraphicsDevice = device;
            PresentationParameters pp = RenderWindow.GraphicsDevice.PresentationParameters;
            width  = pp.BackBufferWidth;
            height = pp.BackBufferHeight;
            spriteBatch = new SpriteBatch(RenderWindow.GraphicsDevice);
            glowEffect = new GlowEffect(width, height);

            screenRect = new Rectangle(0, 0, width, height);
            // Integer division rounds down, so a 1280×720 buffer gives four 640×360 quadrants.
            rectBottomLeft = new Rectangle(0, height / 2, width / 2, height / 2);
            rectBottomRight = new Rectangle(width / 2, height / 2, width / 2, height / 2);
            rectTopLeft = new Rectangle(0, 0, width / 2, height / 2);
            rectTopRight = new Rectangle(width / 2, 0, width / 2, height / 2);
        }

        public SceneCombiner()
        {
            PresentationParameters pp = RenderWindow.GraphicsDevice.PresentationParameters;
            width  = pp.BackBufferWidth;
            height = pp.BackBufferHeight;
            // The as casts give null if a renderer under that name is missing or of another type.
            deferredToonRenderer = (RendererManager.GetRenderer("DeferredToonRenderer") as DeferredToonRenderer);
            horizonRenderer = (RendererManager.GetRenderer("HorizonRenderer") as HorizonRenderer);
            defaultRenderer = RendererManager.GetRenderer("DefaultRenderer");
            glowRenderer = (RendererManager.GetRenderer("GlowRenderer") as GlowRenderer);
            trailRenderer = (RendererManager.GetRenderer("TrailRenderer") as TrailRenderer);

            spriteBatch = new SpriteBatch(RenderWindow.GraphicsDevice);
            glowEffect = new GlowEffect(width, height);

            screenRect = new Rectangle(0, 0, width, height);
            rectBottomLeft  = new Rectangle(0, height / 2, width / 2, height / 2);
            rectBottomRight = new Rectangle(width / 2, height / 2, width / 2, height / 2);
            rectTopLeft     = new Rectangle(0, 0, width / 2, height / 2);
            rectTopRight    = new Rectangle(width / 2, 0, width / 2, height / 2);
        }

        public void RenderScene()
        {
            // Without an active camera nothing is drawn this frame.
            if (SceneManager.Instance.ActiveCamera == null) return;
            
            // BEGIN SCENE
            if (simpleDTR) deferredToonRenderer.SetRenderTarget(null);
            else deferredToonRenderer.SetRenderTarget(deferredToonRenderer.TextureRT);

            // The trail renderer is begun here but not ended until the distort pass, after it has
            // been given the scene texture.
            trailRenderer.Begin();
            horizonRenderer.Begin();
            defaultRenderer.Begin();
            deferredToonRenderer.Begin();

            // Rendering the scene graph inside the Begin/End pairs lets each node submit to the
            // renderers that are open.
            SceneManager.Instance.Root.Render();

            deferredToonRenderer.End();
            defaultRenderer.End();
            horizonRenderer.End();
            RenderWindow.GraphicsDevice.RenderState.SeparateAlphaBlendEnabled = false;
            ParticleManager.Render(ParticleRenderFlag.NORMAL, 0, null);

            // In simple mode rendering stops after the normal particles.
            if (simpleDTR) return;

            glowEffect.ApplyGlow(deferredToonRenderer.TextureRT, deferredToonRenderer.LightRT, sceneGlow, GlowEffect.GlowTechnique.BRIGHTNESS);

            // Binding two targets lets the glow pass write colour to TextureRT and glow data to
            // NormalRT together.
            RenderWindow.GraphicsDevice.SetRenderTarget(0, deferredToonRenderer.TextureRT);
            RenderWindow.GraphicsDevice.SetRenderTarget(1, deferredToonRenderer.NormalRT);

            if (glowPass)
            {
                deferredToonRenderer.RestoreDepth(Vector4.Zero);

                glowRenderer.SetTechnique(1);
                glowRenderer.Begin();
                glowRenderer.End();

                ParticleManager.Render(ParticleRenderFlag.GLOW, 1, null);

                // END 2RT SECTION
                RenderWindow.GraphicsDevice.SetRenderTarget(1, (RenderTarget2D)null);

                glowEffect.ApplyGlowMap(deferredToonRenderer.TextureRT, deferredToonRenderer.NormalRT, deferredToonRenderer.NormalRT.GetTexture(), particleGlow);
            }

            RenderWindow.GraphicsDevice.SetRenderTarget(1, (RenderTarget2D)null);
            // Both slots are released before reading the lit texture from LightRT.
            RenderWindow.GraphicsDevice.SetRenderTarget(0, (RenderTarget2D)null);

            RenderWindow.GraphicsDevice.RenderState.AlphaBlendEnable = true;
            RenderWindow.GraphicsDevice.RenderState.DepthBufferEnable = false;
            RenderWindow.GraphicsDevice.RenderState.DepthBufferWriteEnable = false;

            Texture2D texture = deferredToonRenderer.LightRT.GetTexture();
            deferredToonRenderer.RestoreDepth(Vector4.Zero);

            // SpriteBlendMode.None copies the lit scene opaquely over the whole screen.
            spriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Deferred, SaveStateMode.None);
            spriteBatch.Draw(texture, screenRect, Color.White);
            spriteBatch.End();

            if (distortPass)
            {
                // Distortion particles and trails sample the lit scene texture.
                ParticleManager.Render(ParticleRenderFlag.DISTORT, 2, texture);

                trailRenderer.SetSceneTexture(texture);
                trailRenderer.End();


                spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);
                // The normal target is alpha-blended on top of the distorted scene.
                spriteBatch.Draw(deferredToonRenderer.NormalRT.GetTexture(), screenRect, Color.White);
                spriteBatch.End();
            }
        }
    }
}

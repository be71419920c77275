/*
 * Adds a blurred glow to a full-size image. The image is shrunk into a quarter-size render target,
 * blurred horizontally into a second target, then blurred vertically back into the first. The
 * blurred result is bound to the effect as GlowMap, and a combine pass draws the original plus
 * glow into the caller's target. Every pass goes through RenderStep, which picks a shader
 * technique, sets the texel size and draws a full-rectangle sprite. ApplyGlowMap runs the same
 * chain with glow-mapping techniques and an extra mask texture set first.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Belvavio.Engine.Graphics
{
    public class GlowEffect
    {
        /// <summary>
        /// Selects which combine technique ApplyGlow uses for the final pass.
        /// </summary>
        public enum GlowTechnique
        {
            UNIFORM, BRIGHTNESS
        }

        /// <summary>
        /// Each value maps to one named technique in RenderStep's switch.
        /// </summary>
        private enum TechniqueType
        {
            COPY, BLUR_VERTICAL, BLUR_HORIZONTAL, BLUR_VERTICAL_GLOW_MAPPING,
            BLUR_HORIZONTAL_GLOW_MAPPING, COMBINE_UNIFORM, COMBINE_BRIGHTNESS,
            COMBINE_GLOW_MAPPING
        }

        private Effect glowEffect;
        /// <summary>
        /// rtDownsample and rtTemp are used back and forth: each blur reads one and writes the
        /// other, so the final blurred image always ends up in rtDownsample.
        /// </summary>
        private RenderTarget2D rtDownsample;
        private RenderTarget2D rtTemp;
        private SpriteBatch spriteBatch;

        /// <summary>
        /// Integer division truncates. For example, 1280×720 gives 320×180, and a width of 1002
        /// gives 250.
        /// </summary>
        private int quarterWidth;
        private int quarterHeight;
        private int width;
        private int height;

        public GlowEffect(int width, int height)
        {
            this.width = width;
            this.height = height;
            this.quarterWidth = width / 4;
            this.quarterHeight = height / 4;

            // RenderWindow.GraphicsDevice must already exist before a GlowEffect is constructed.
            spriteBatch = new SpriteBatch(RenderWindow.GraphicsDevice);

            PresentationParameters pp = RenderWindow.GraphicsDevice.PresentationParameters;

            // Both work targets use the back buffer's multisample settings and DiscardContents,
            // because each pass fully redraws them.
            rtDownsample = new RenderTarget2D(RenderWindow.GraphicsDevice,
                quarterWidth, quarterHeight, 1, SurfaceFormat.Color, pp.MultiSampleType, pp.MultiSampleQuality,
                RenderTargetUsage.DiscardContents);

            rtTemp = new RenderTarget2D(RenderWindow.GraphicsDevice,
                quarterWidth, quarterHeight, 1, SurfaceFormat.Color, pp.MultiSampleType, pp.MultiSampleQuality,
                 RenderTargetUsage.DiscardContents);
            // The effect loaded here must supply the technique and parameter names used below.
            glowEffect = ContentLoader.Instance.LoadEffect("Glow.fx", "Persistent");
        }

        /// <summary>
        /// Releases both work targets, the sprite batch and the effect, and clears the fields
        /// afterwards.
        /// </summary>
        public void Dispose()
        {
            if (null != rtDownsample)
            {
                rtDownsample.Dispose();
            }

            if (null != rtTemp)
            {
                rtTemp.Dispose();
            }

            rtDownsample = rtTemp = null;

            spriteBatch.Dispose();
            spriteBatch = null;

            glowEffect.Dispose();
            glowEffect = null;
        }

        private void RenderStep(RenderTarget2D source, RenderTarget2D target,
            TechniqueType technique, int w, int h)
        {
            // Every pass is redirected to the given target. The last line of this method switches
            // back to the back buffer.
            RenderWindow.GraphicsDevice.SetRenderTarget(0, target);

            switch (technique)
            {
                case TechniqueType.COPY:
                    glowEffect.CurrentTechnique = glowEffect.Techniques["Copy"];
                    break;
                case TechniqueType.BLUR_VERTICAL:
                    glowEffect.CurrentTechnique = glowEffect.Techniques["BlurVertical"];
                    break;
                case TechniqueType.BLUR_HORIZONTAL:
                    glowEffect.CurrentTechnique = glowEffect.Techniques["BlurHorizontal"];
                    break;
                case TechniqueType.BLUR_VERTICAL_GLOW_MAPPING:
                    glowEffect.CurrentTechnique = glowEffect.Techniques["BlurVerticalGlowMapping"];
                    break;
                case TechniqueType.BLUR_HORIZONTAL_GLOW_MAPPING:
                    glowEffect.CurrentTechnique = glowEffect.Techniques["BlurHorizontalGlowMapping"];
                    break;
                case TechniqueType.COMBINE_UNIFORM:
                    glowEffect.CurrentTechnique = glowEffect.Techniques["Combine"];
                    break;
                case TechniqueType.COMBINE_BRIGHTNESS:
                    glowEffect.CurrentTechnique = glowEffect.Techniques["CombineBrightness"];
                    break;
                case TechniqueType.COMBINE_GLOW_MAPPING:
                    glowEffect.CurrentTechnique = glowEffect.Techniques["CombineGlowMapping"];
                    break;
            }

            // TexelSize is one pixel in texture coordinates for the pass's size. For example,
            // 320×180 gives (0.003125, ~0.00556).
            glowEffect.Parameters["TexelSize"].SetValue(new Vector2(1f / w, 1f / h));

            // Blending is off, so each pass overwrites the target instead of mixing with it.
            spriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Deferred, SaveStateMode.None);
            glowEffect.Begin();
            glowEffect.CurrentTechnique.Passes[0].Begin();
            // The source is stretched into a w×h rectangle. That is how the COPY pass shrinks a
            // full-size image to quarter size.
            spriteBatch.Draw(source.GetTexture(), new Rectangle(0, 0, w, h), Color.White);
            glowEffect.CurrentTechnique.Passes[0].End();
            glowEffect.End();
            spriteBatch.End();

            // Resetting the target here lets the next step read this target's contents through
            // GetTexture.
            RenderWindow.GraphicsDevice.SetRenderTarget(0, null);
        }

        public void ApplyGlow(RenderTarget2D source, RenderTarget2D target, float glow, GlowTechnique glowTechnique)
        {
            // Shrink, then blur horizontally, then vertically. The order leaves the fully blurred
            // image in rtDownsample.
            RenderStep(source, rtDownsample, TechniqueType.COPY, quarterWidth, quarterHeight);
            RenderStep(rtDownsample, rtTemp, TechniqueType.BLUR_HORIZONTAL, quarterWidth, quarterHeight);
            RenderStep(rtTemp, rtDownsample, TechniqueType.BLUR_VERTICAL, quarterWidth, quarterHeight);

            // GlowMap and GlowFactor are set after the blur passes and before the combine pass
            // reads them.
            glowEffect.Parameters["GlowMap"].SetValue(rtDownsample.GetTexture());
            glowEffect.Parameters["GlowFactor"].SetValue(glow);

            // Only the two named techniques draw anything. Any other value leaves the target
            // untouched.
            switch (glowTechnique)
            {
                case GlowTechnique.BRIGHTNESS:
                    RenderStep(source, target, TechniqueType.COMBINE_BRIGHTNESS, width, height);
                    break;
                case GlowTechnique.UNIFORM:
                    RenderStep(source, target, TechniqueType.COMBINE_UNIFORM, width, height);
                    break;
            }
        }

        public void ApplyGlowMap(RenderTarget2D source, RenderTarget2D target, Texture2D glowMap, float glow)
        {
            // The mask is bound before the glow-mapping blur passes run, so it is in place for all
            // three steps that follow.
            glowEffect.Parameters["GlowMappingTexture"].SetValue(glowMap);

            RenderStep(source, rtDownsample, TechniqueType.COPY, quarterWidth, quarterHeight);
            RenderStep(rtDownsample, rtTemp, TechniqueType.BLUR_HORIZONTAL_GLOW_MAPPING, quarterWidth, quarterHeight);
            RenderStep(rtTemp, rtDownsample, TechniqueType.BLUR_VERTICAL_GLOW_MAPPING, quarterWidth, quarterHeight);

            glowEffect.Parameters["GlowMap"].SetValue(rtDownsample.GetTexture());
            glowEffect.Parameters["GlowFactor"].SetValue(glow);

            // The final pass draws at full width and height into the caller's target.
            RenderStep(source, target, TechniqueType.COMBINE_GLOW_MAPPING, width, height);
        }
    }
}

/*
 * Draws each frame in deferred passes. If a directional light exists, registered shadow casters
 * are drawn into a shadow target. Visible queue items then write colour, normal and depth into
 * three targets at once, lights are summed into a light target, an edge pass writes the lit image
 * to the output target, and the depth texture is copied back into the depth buffer. Begin picks
 * the shadow light and pushes its matrices to caster shaders; End runs the passes in that order,
 * each reading textures written by the one before. Register and UnRegister keep the render queue
 * and shadow-caster list under locks, while PrepareResolution and OnDeviceReset rebuild the
 * targets that every pass shares. The nested settings classes hold edge and image values that the
 * property setters copy into the edge shader and that serialise in a fixed binary order.
 */
#region Using Statements

using System;
using System.Collections.Generic;
using System.Threading;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

#endregion Using Statements

namespace Belvavio.Engine.Graphics
{
    /// <summary>
    /// Deffered renderer based off of XNA Toon
    /// </summary>
    public class DeferredToonRenderer : Renderer
    {
        #region Private Enums

        /// <summary>
        /// Handles different parameters for each type of rendering (Point/Normal/Directional)
        /// </summary>
        private enum EffectParameterName
        {
            /// <summary>
            /// Each value is an index into effectParameters. This group maps to parameters of
            /// directionalLightEffect and is filled in InitializeEffectParameters.
            /// </summary>
            DIRECTIONAL_COLOR,
            DIRECTIONAL_NORMAL,
            DIRECTIONAL_SETTINGS,
            DIRECTIONAL_DEPTH,
            DIRECTIONAL_CAM_POS,
            DIRECTIONAL_INV_VIEWPROJ,
            DIRECTIONAL_AMBIENT,
            DIRECTIONAL_DIFFUSE,
            DIRECTIONAL_SPECULAR,
            DIRECTIONAL_LIGHT_DIR,
            DIRECTIONAL_SHADOW,
            DIRECTIONAL_FUDGE_FACTOR,
            DIRECTIONAL_SHADOW_BRIGHTNESS,
            DIRECTIONAL_LIGHT_VIEW_PROJ,
            DIRECTIONAL_BACKLIGHT_COLOR,
            DIRECTIONAL_BACKLIGHT_SPEC,

            /// <summary>
            /// This group indexes parameters of pointLightEffect, which is also the shader attached
            /// to sphereModel. Values set here reach the sphere draw in DrawLight(PointLight).
            /// </summary>
            POINT_COLOR,
            POINT_NORMAL,
            POINT_SETTINGS,
            POINT_DEPTH,
            POINT_CAM_POS,
            POINT_INV_VIEWPROJ,
            POINT_VIEWPROJ,
            POINT_AMBIENT,
            POINT_DIFFUSE,
            POINT_SPECULAR,
            POINT_WORLD,
            POINT_POS,
            POINT_RADIUS,
            POINT_INTENSITY,

            /// <summary>
            /// This group indexes the three input textures of edgeEffect, assigned each frame in
            /// DrawEdges.
            /// </summary>
            EDGE_SCENE,
            EDGE_NORMAL,
            EDGE_DEPTH,

            /// <summary>
            /// COUNT must stay last because it sizes the effectParameters array. With 16
            /// directional, 14 point and 3 edge entries it equals 33, so adding a name before it
            /// grows the array automatically.
            /// </summary>
            COUNT
        }
        #endregion

        #region The Various RenderTargets for the G-Buffer

        /// <summary>
        /// G-buffer slot 0, the colour target bound by SetGBuffer. The light effects sample it as
        /// ColorMap.
        /// </summary>
        private RenderTarget2D texture;
        public RenderTarget2D TextureRT { get { return texture;} }
        /// <summary>
        /// G-buffer slot 1, holding normals. The light effects read it as NormalMap and the edge
        /// pass reads it as NormalMap.
        /// </summary>
        private RenderTarget2D normal;
        public RenderTarget2D NormalRT { get { return normal; } }
        private RenderTarget2D depth;
        /// <summary>
        /// Accumulates the summed light of every light source in DrawLights. The edge pass then
        /// reads it as SceneTexture.
        /// </summary>
        public RenderTarget2D LightRT { get { return lightRT; } }
        private RenderTarget2D lightRT;  
        
        /// <summary>
        /// The depth target (slot 2) uses SurfaceFormat.Single, so it stores one float per pixel.
        /// RestoreDepth reads it to rebuild the hardware depth buffer.
        /// </summary>
        public RenderTarget2D DepthRT { get { return depth; } }
        public RenderTarget2D ShadowRT { get { return shadow; } }

        /// <summary>
        /// Vector2-format target that shadow casters draw into with their "ShadowMap" technique.
        /// Its resolved texture is kept in shadowMap for the shadowed directional technique.
        /// </summary>
        private RenderTarget2D shadow;
        /// <summary>
        /// InitializeBuffers sets this to the device's own depth buffer. PrepareResolution replaces
        /// it with one sized to the shadow target, and SetRealDepthBuffer installs whichever is
        /// current on the device.
        /// </summary>
        private DepthStencilBuffer originalDepthBuffer;

        #endregion

        #region Class Variables

        //Shadow info
        private Texture2D shadowMap;
        /// <summary>
        /// Filled by Register when CastShadow() is true. End draws every entry in the shadow pass,
        /// and SetShadowMapParameters updates the shaders of entries that are Entity instances.
        /// </summary>
        public List<IRender> shadowCasters = new List<IRender>(); //Anything that casts a shadow, NOT renderQueue

        /// <summary>
        /// These hold the last far plane and view-projection pushed to caster shaders.
        /// FindCurrentShadowLight compares against them, so the shader update runs only when the
        /// light changes.
        /// </summary>
        private float lightFarPlane = 100f;
        private Matrix lightViewProj = Matrix.Identity;

        private QuadRenderComponent quadRenderer;
        private SpriteBatch spriteBatch;

        /// <summary>
        /// Half a texel in texture coordinates, pushed to the light, combine and edge effects.
        /// PrepareResolution and InitializeBuffers recompute it.
        /// </summary>
        private Vector2 halfPixel;
        /// <summary>
        /// Holds the parameter handles looked up once by name. Per-frame code can then set values
        /// by array index instead of looking up the parameter by string.
        /// </summary>
        private EffectParameter[] effectParameters;

        private Effect clearBufferEffect;
        private Effect finalCombineEffect;
        private Effect pointLightEffect;
        private Effect directionalLightEffect;
        private Effect edgeEffect;
        private Effect restoreDepth;

        /// <summary>
        /// Holds the first directional light found by Begin. Its presence enables the shadow pass
        /// in End and the shadowed technique in DrawLight.
        /// </summary>
        private DirectionalLight currentShadowLight;

        /// <summary>
        /// Sphere drawn once per point light, scaled by the light radius and moved to the light
        /// position. Only pixels it covers run the point light shader.
        /// </summary>
        private ModelInstance sphereModel;

        #endregion

        #region Public Properties (Render Setting Settings)

        private EdgeSettings edgeSettings = new EdgeSettings();
        /// <summary>
        /// Only assigning this property pushes the six edge values into edgeEffect. Changing fields
        /// on the returned object has no effect on the shader until the object is assigned again.
        /// </summary>
        public EdgeSettings EdgeShaderSettings
        {
            get { return edgeSettings; }
            set
            {
                edgeSettings = value;
                EffectParameterCollection epc = edgeEffect.Parameters;
                epc["EdgeWidth"].SetValue(edgeSettings.EdgeWidth);
                epc["EdgeIntensity"].SetValue(edgeSettings.EdgeIntensity);
                epc["NormalSensitivity"].SetValue(edgeSettings.NormalSensitivity);
                epc["DepthSensitivity"].SetValue(edgeSettings.DepthSensitivity);
                epc["NormalThreshold"].SetValue(edgeSettings.NormalThreshold);
                epc["DepthThreshold"].SetValue(edgeSettings.DepthThreshold);
            }
        }

        private ImageCorrectionSettings imageSettings = new ImageCorrectionSettings();
        /// <summary>
        /// Lightness and Contrast are written to edgeEffect, not to finalCombineEffect. They also
        /// reach the shader only when this property is assigned.
        /// </summary>
        public ImageCorrectionSettings ImageSettings
        {
            get { return imageSettings; }
            set
            {
                imageSettings = value;
                EffectParameterCollection epc = edgeEffect.Parameters;
                epc["LightnessAdjust"].SetValue(imageSettings.Lightness);
                epc["ContrastFactor"].SetValue(imageSettings.Contrast);
            }
        }
        #endregion

        #region Rectangle -> Fullscreen code
        /// <summary>
        /// PrepareResolution sets these four screen quadrants. At 1280x720 each one is 640x360,
        /// with top-right at (640,0) and bottom-left at (0,360).
        /// </summary>
        private Rectangle rectTopLeft;
        private Rectangle rectTopRight;
        private Rectangle rectBottomLeft;
        private Rectangle rectBottomRight;

        /// <summary>
        /// One texel as a fraction of the screen. For example, 1/1280 by 1/720.
        /// </summary>
        private Vector2 texelSize;

        /// <summary>
        /// Output of the edge pass. While it is null, SetRenderTarget(0, null) in DrawEdges binds
        /// the back buffer, so the final image goes to the screen.
        /// </summary>
        private RenderTarget2D finalOut;
        #endregion

        #region Constructors

        /// <summary>
        /// The effects must load before InitializeBuffers and InitializeEffectParameters, since
        /// both read parameters from them.
        /// </summary>
        public DeferredToonRenderer(GraphicsDevice device, ContentLoader content) : base(device, content)
        {
            sortOrder = 11; //Always render after models in queue order
            restoreDepth = content.LoadEffect("RestoreDepth.fx", "Persistent");
            clearBufferEffect = content.LoadEffect("ClearGBuffer.fx", "Persistent");
            finalCombineEffect = content.LoadEffect("CombineFinal.fx", "Persistent");
            pointLightEffect = content.LoadEffect("PointLight.fx", "Persistent");
            directionalLightEffect = content.LoadEffect("DirectionalLight.fx", "Persistent");
            edgeEffect = content.LoadEffect("DeferredEdgeEffect.fx", "Persistent");

            // The edge pass draws with Techniques[0], and the "EdgeDetect" technique is also set
            // as current here.
            edgeEffect.CurrentTechnique = edgeEffect.Techniques["EdgeDetect"];

            // Builds the G-buffer, light and shadow targets at back-buffer size, captures the
            // device depth buffer, and creates the full-screen quad renderer.
            InitializeBuffers();

            // The sphere's first shader slot is replaced with pointLightEffect and a new Material,
            // so drawing it runs the point light shader.
            Model sphere = Model.DeSerialise("Content/Models/sphere.bin", ContentLoader.Instance, RenderWindow.GraphicsDevice, BufferUsage.None, "Tool");
            sphereModel = sphere.CreateInstance(ContentLoader.Instance, RenderWindow.GraphicsDevice);
            sphereModel.ShaderInstances[0] = new Shader(pointLightEffect, new Material());

            spriteBatch = new SpriteBatch(renderDevice);

            //Set shader settings so they are somewhat reasonable at start
            EdgeShaderSettings = edgeSettings;
            ImageSettings = imageSettings;

            InitializeEffectParameters();

            // Sized from the device's depth buffer until PrepareResolution overrides it with the
            // explicit width and height.
            texelSize = new Vector2(1.0f / renderDevice.DepthStencilBuffer.Width, 1.0f / renderDevice.DepthStencilBuffer.Height);
        }
        #endregion

        /// <summary>
        /// Sets the target DrawEdges writes the final image to. Passing null sends it to the back
        /// buffer.
        /// </summary>
        public void SetRenderTarget(RenderTarget2D rt)
        {
            finalOut = rt;
        }
        /// <summary>
        /// Cache of the last size given to PrepareResolution. Both start at 0, so the first call
        /// with a real size always rebuilds.
        /// </summary>
        int w = 0;
        int h = 0;
        //Sets aspect ratio dependant information. Call this after a window resize etc.
        public void PrepareResolution(int width, int height)
        {
            // A repeated call with the same size, such as 1280x720 twice, returns before disposing
            // anything.
            if (w == width && h == height)
                return; //Resolution is unchanged
            w = width;
            h = height;
            texelSize = new Vector2(1.0f / width, 1.0f / height);
            // Integer division halves the size. At 1281x721 each quadrant is 640x360 and starts at
            // 640 or 360, leaving the last row and column outside all four.
            rectBottomLeft = new Rectangle(0, height / 2, width / 2, height / 2);
            rectBottomRight = new Rectangle(width / 2, height / 2, width / 2, height / 2);
            rectTopLeft = new Rectangle(0, 0, width / 2, height / 2);
            rectTopRight = new Rectangle(width / 2, 0, width / 2, height / 2);

            // The old surfaces are released before new ones of the requested size are created.
            // Every target is rebuilt at width by height instead of at back-buffer size.
            texture.Dispose();
            normal.Dispose();
            depth.Dispose();
            lightRT.Dispose();
            shadow.Dispose();
            // The buffer captured from the device in InitializeBuffers is still the device's own,
            // so it is disposed only when it is a separate buffer created by an earlier call.
            if (originalDepthBuffer != renderDevice.DepthStencilBuffer)
                originalDepthBuffer.Dispose();
            texture = null;
            normal = null;
            depth = null;
            lightRT = null;
            shadow = null;
            originalDepthBuffer = null;
            System.GC.Collect();
            // Each target gets up to 10 creation attempts with a 1 ms pause after each exception.
            // A target that is still null afterwards raises NullReferenceException carrying the
            // target's name.
            int retry = 0;
            while (texture == null && retry < 10)
            {
                try
                {
                   texture = CreateRenderTarget(1, SurfaceFormat.Color, RenderTargetUsage.DiscardContents, width, height);
                }
                catch (Exception)
                {
                    retry++;
                    Thread.Sleep(1);
                }
            }
            if (texture == null)
            {
                throw new NullReferenceException("textureRT");
            }
            retry = 0;
            while (normal == null && retry < 10)
            {
                try
                {
                    normal = CreateRenderTarget(1, SurfaceFormat.Color, RenderTargetUsage.DiscardContents, width, height);
                }
                catch (Exception)
                {
                    retry++;
                    Thread.Sleep(1);
                }
            }
            if (normal == null)
            {
                throw new NullReferenceException("normalRT");
            }
            retry = 0;
            while (depth == null && retry < 10)
            {
                try
                {
                    // The depth target stays single-channel float at the new size, matching the
                    // format InitializeBuffers uses.
                    depth = CreateRenderTarget(1, SurfaceFormat.Single, RenderTargetUsage.DiscardContents, width, height);
                }
                catch (Exception)
                {
                    retry++;
                    Thread.Sleep(1);
                }

            }
            if (depth == null)
                throw new NullReferenceException("depthRT");
            retry = 0;
            while (lightRT == null && retry < 10)
            {
                try
                {
                    lightRT = CreateRenderTarget(1, SurfaceFormat.Color, RenderTargetUsage.DiscardContents, width, height);
                }
                catch (Exception)
                {
                    retry++;
                    Thread.Sleep(1);
                }
            }
            retry = 0;
            while (shadow == null && retry < 10)
            {
                try
                {
                    // The shadow target now matches the screen size. The depth buffer created
                    // below copies its size and multisampling from it.
                    shadow = CreateRenderTarget(1, SurfaceFormat.Vector2, RenderTargetUsage.DiscardContents, width, height);
                }
                catch (Exception)
                {
                    retry++;
                    Thread.Sleep(1);
                }

            }
            if (shadow == null)
            {
                throw new NullReferenceException("shadow");
            }

            retry = 0;

            while (originalDepthBuffer == null && retry < 10)
            {
                try
                {

                    // Creates a depth buffer of width by height in the device's current depth
                    // format. SetRealDepthBuffer can then install a depth buffer that matches the
                    // resized targets.
                    originalDepthBuffer = CreateDepthStencil(shadow);
                }
                catch (Exception)
                {
                    retry++;
                    Thread.Sleep(1);
                }


            }
            if (originalDepthBuffer == null)
            {
                throw new NullReferenceException("depthbuffer");
            }
            // Shader-side resolution values are recomputed from the new size, not from the back
            // buffer as in InitializeBuffers.
            edgeEffect.Parameters["ScreenResolution"].SetValue(new Vector2(1.0f / width, 1.0f / height));

            // For 1280x720 halfPixel is (0.000390625, about 0.000694). The same value goes to all
            // four effects that take HalfPixel.
            halfPixel.X = 0.5f / width;
            halfPixel.Y = 0.5f / height;
            directionalLightEffect.Parameters["HalfPixel"].SetValue(halfPixel);
            pointLightEffect.Parameters["HalfPixel"].SetValue(halfPixel);
            finalCombineEffect.Parameters["HalfPixel"].SetValue(halfPixel);

            directionalLightEffect.Parameters["DepthMapResolution"].SetValue(new Vector2(1.0f / width, 1.0f / height));
            edgeEffect.Parameters["HalfPixel"].SetValue(halfPixel);
        }

        private void InitializeEffectParameters()
        {
            // Looks up every name once and stores it at its enum index. An effect without the
            // named parameter leaves a null entry that only fails when set.
            effectParameters = new EffectParameter[(int)EffectParameterName.COUNT];
            effectParameters[(int)EffectParameterName.DIRECTIONAL_COLOR] = directionalLightEffect.Parameters["ColorMap"];
            effectParameters[(int)EffectParameterName.DIRECTIONAL_NORMAL] = directionalLightEffect.Parameters["NormalMap"];
            effectParameters[(int)EffectParameterName.DIRECTIONAL_SETTINGS] = directionalLightEffect.Parameters["SettingsMap"];
            effectParameters[(int)EffectParameterName.DIRECTIONAL_DEPTH] = directionalLightEffect.Parameters["DepthMap"];
            effectParameters[(int)EffectParameterName.DIRECTIONAL_INV_VIEWPROJ] = directionalLightEffect.Parameters["InvertViewProjection"];
            effectParameters[(int)EffectParameterName.DIRECTIONAL_CAM_POS] = directionalLightEffect.Parameters["CameraPosition"];
            effectParameters[(int)EffectParameterName.DIRECTIONAL_AMBIENT] = directionalLightEffect.Parameters["AmbientColor"];
            effectParameters[(int)EffectParameterName.DIRECTIONAL_DIFFUSE] = directionalLightEffect.Parameters["DiffuseColor"];
            effectParameters[(int)EffectParameterName.DIRECTIONAL_SPECULAR] = directionalLightEffect.Parameters["SpecularColor"];
            effectParameters[(int)EffectParameterName.DIRECTIONAL_LIGHT_DIR] = directionalLightEffect.Parameters["LightDirection"];
            effectParameters[(int)EffectParameterName.DIRECTIONAL_SHADOW] = directionalLightEffect.Parameters["ShadowMap"];
            effectParameters[(int)EffectParameterName.DIRECTIONAL_FUDGE_FACTOR] = directionalLightEffect.Parameters["FudgeFactor"];
            effectParameters[(int)EffectParameterName.DIRECTIONAL_SHADOW_BRIGHTNESS] = directionalLightEffect.Parameters["ShadowBrightness"];
            effectParameters[(int)EffectParameterName.DIRECTIONAL_LIGHT_VIEW_PROJ] = directionalLightEffect.Parameters["LightViewProj"];
            effectParameters[(int)EffectParameterName.DIRECTIONAL_BACKLIGHT_COLOR] = directionalLightEffect.Parameters["BackLightColor"];
            effectParameters[(int)EffectParameterName.DIRECTIONAL_BACKLIGHT_SPEC] = directionalLightEffect.Parameters["BackLightSpecular"];

            effectParameters[(int)EffectParameterName.POINT_COLOR] = pointLightEffect.Parameters["ColorMap"];
            effectParameters[(int)EffectParameterName.POINT_NORMAL] = pointLightEffect.Parameters["NormalMap"];
            effectParameters[(int)EffectParameterName.POINT_SETTINGS] = pointLightEffect.Parameters["SettingsMap"];
            effectParameters[(int)EffectParameterName.POINT_DEPTH] = pointLightEffect.Parameters["DepthMap"];
            effectParameters[(int)EffectParameterName.POINT_INV_VIEWPROJ] = pointLightEffect.Parameters["InvertViewProjection"];
            effectParameters[(int)EffectParameterName.POINT_CAM_POS] = pointLightEffect.Parameters["CameraPosition"];
            effectParameters[(int)EffectParameterName.POINT_VIEWPROJ] = pointLightEffect.Parameters["ViewProj"];
            effectParameters[(int)EffectParameterName.POINT_AMBIENT] = pointLightEffect.Parameters["AmbientColor"];
            effectParameters[(int)EffectParameterName.POINT_DIFFUSE] = pointLightEffect.Parameters["DiffuseColor"];
            effectParameters[(int)EffectParameterName.POINT_SPECULAR] = pointLightEffect.Parameters["SpecularColor"];
            effectParameters[(int)EffectParameterName.POINT_WORLD] = pointLightEffect.Parameters["World"];
            effectParameters[(int)EffectParameterName.POINT_POS] = pointLightEffect.Parameters["LightPosition"];
            effectParameters[(int)EffectParameterName.POINT_RADIUS] = pointLightEffect.Parameters["LightRadius"];
            effectParameters[(int)EffectParameterName.POINT_INTENSITY] = pointLightEffect.Parameters["LightIntensity"];

            effectParameters[(int)EffectParameterName.EDGE_SCENE] = edgeEffect.Parameters["SceneTexture"];
            effectParameters[(int)EffectParameterName.EDGE_NORMAL] = edgeEffect.Parameters["NormalMap"];
            effectParameters[(int)EffectParameterName.EDGE_DEPTH] = edgeEffect.Parameters["DepthMap"];
        }

        #region Static Properties (Cross renderer stuff)

        /// <summary>
        /// Stores the number of renderables updated this frame.
        /// To be used for the debug window.
        /// </summary>
        public static int renderables = 0;

        #endregion

        #region Initialization Code

        /// <summary>
        /// Prepares the various render target buffers.
        /// Ogres have layers, Deferred renderers have buffers. Yo.
        /// </summary>
        private void InitializeBuffers()
        {
            // On the first call all targets are null. On a device reset the old targets are
            // disposed before being recreated.
            if (texture != null)
                texture.Dispose();
            if (lightRT != null)
                lightRT.Dispose();
            if (normal != null)
                normal.Dispose();
            if (depth != null)
                depth.Dispose();

            // The back-buffer size from these parameters drives the target sizes, the half-pixel
            // offset and the edge resolution.
            PresentationParameters pp = renderDevice.PresentationParameters;
            //Get the texture of the next render target, stuff in a texture
            texture = CreateRenderTarget(1, SurfaceFormat.Color, RenderTargetUsage.DiscardContents);

            normal = CreateRenderTarget(1, SurfaceFormat.Color, RenderTargetUsage.DiscardContents);//Color
            depth = CreateRenderTarget(1, SurfaceFormat.Single, RenderTargetUsage.DiscardContents);//Single
            lightRT = CreateRenderTarget(1, SurfaceFormat.Color, RenderTargetUsage.DiscardContents);
            
            // The shadow target has the same size as the back buffer, so shadow-map texels line up
            // one-to-one with screen pixels.
            shadow = CreateRenderTarget(1, SurfaceFormat.Vector2, RenderTargetUsage.DiscardContents);

            // Keeps the device's current depth buffer so PrepareResolution can tell it apart from
            // buffers it creates itself.
            originalDepthBuffer = renderDevice.DepthStencilBuffer;
            
            edgeEffect.Parameters["ScreenResolution"].SetValue(new Vector2(1.0f / pp.BackBufferWidth, 1.0f / pp.BackBufferHeight));
            

            // The quad renderer is created once. Later device resets pass the new device to the
            // existing instance.
            if (quadRenderer == null)
                quadRenderer = new QuadRenderComponent(renderDevice);
            else
                quadRenderer.OnDeviceReset(renderDevice);

            // Example: with a 1024x768 back buffer halfPixel becomes (0.00048828125, 0.000651).
            halfPixel.X = 0.5f / pp.BackBufferWidth;
            halfPixel.Y = 0.5f / pp.BackBufferHeight;
            directionalLightEffect.Parameters["HalfPixel"].SetValue(halfPixel);
            pointLightEffect.Parameters["HalfPixel"].SetValue(halfPixel);
            finalCombineEffect.Parameters["HalfPixel"].SetValue(halfPixel);

            directionalLightEffect.Parameters["DepthMapResolution"].SetValue(new Vector2(1.0f / pp.BackBufferWidth, 1.0f / pp.BackBufferHeight));
            edgeEffect.Parameters["HalfPixel"].SetValue(halfPixel);
        }
        #endregion

        #region Public Methods: Renderer Asbtract class overrides (Begin, End)

        public override void Begin()
        {
            // Runs before the frame's passes so End knows whether to draw shadows and which light
            // gets the shadowed technique.
            FindCurrentShadowLight();
        }

        /// <summary>
        /// This is a fairly expensive operation because of all the work it has to do.
        /// </summary>
        private void FindCurrentShadowLight()
        {
            // Find the first directional light in the scene
            for (int i = 0; i < SceneManager.Instance.NumberOfLights; i++)
            {
                // The scene is scanned in index order and the first directional light wins. Later
                // directional lights are lit without shadows.
                if (SceneManager.Instance.GetLight(i) is DirectionalLight)
                {
                    currentShadowLight = (DirectionalLight)SceneManager.Instance.GetLight(i);
                    break;
                }
            }
            // With no stored shadow light there is nothing to push to caster shaders.
            if (currentShadowLight == null) //No directional light found, unset, continue
                return;
            // Exact comparison of far plane and matrix. Any change, however small, pushes the new
            // values to every Entity caster's shaders.
            if (currentShadowLight.FarPlane != lightFarPlane ||
                currentShadowLight.ViewProj != lightViewProj)
            {
                lightViewProj = currentShadowLight.ViewProj;
                lightFarPlane = currentShadowLight.FarPlane;
                SetShadowMapParameters();
            }
        }

        public override void End()
        {
            //Shadow Map stuff
            renderDevice.RenderState.AlphaTestEnable = false;
            // Depth testing and writing are on for the shadow pass, and blending is off so each
            // caster overwrites the shadow target.
            renderDevice.RenderState.DepthBufferEnable = true;
            renderDevice.RenderState.DepthBufferWriteEnable = true;
            renderDevice.RenderState.AlphaBlendEnable = false;

            // The shadow pass runs only when Begin found a directional light. Otherwise shadowMap
            // keeps its earlier value.
            if (currentShadowLight != null)
            {
                renderDevice.SetRenderTarget(0, shadow);
                renderDevice.Clear(ClearOptions.Target, Color.Black, 1.0f, 0);
                //Render shadow casting stuff
                renderDevice.RenderState.CullMode = CullMode.None;
                // Culling is disabled for this loop so casters are drawn with both windings, then
                // restored to counter-clockwise culling below.
                for (int i = 0; i < shadowCasters.Count; i++)
                    shadowCasters[i].DoRender("ShadowMap");

                //Reset
                renderDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
                // Clears the depth buffer the shadow pass wrote, so the G-buffer pass starts with
                // empty depth.
                renderDevice.Clear(ClearOptions.DepthBuffer, Color.White, 1.0f, 0);
                renderDevice.SetRenderTarget(0, null);

                // Unbinding the target above lets its contents be fetched as a texture. DrawLight
                // binds this texture for the shadowed directional light.
                shadowMap = shadow.GetTexture();
            }
            
            #region Final Pass

            // Depth is off while the clearing quad is drawn, so the quad leaves the depth buffer
            // untouched.
            renderDevice.RenderState.AlphaBlendEnable = false;
            renderDevice.RenderState.DepthBufferEnable = false;
            renderDevice.RenderState.DepthBufferWriteEnable = false;
            // The three G-buffer targets must be bound before clearing. The full-screen quad then
            // writes to all three at once through clearBufferEffect.
            SetGBuffer();
            ClearGBuffer();
            //Reset depth/alpha information
            renderDevice.RenderState.DepthBufferEnable = true;
            renderDevice.RenderState.DepthBufferWriteEnable = true;
            renderables = 0;
            // The queue is locked while iterating because Register and UnRegister lock the same
            // list to change it.
            lock (renderQueue)
            {
                foreach (IRender items in renderQueue)
                {
                    if (items.Visible())
                    {
                        // Counts only items whose Visible() returned true, and reports the total
                        // through the static field.
                        renderables++;
                        items.DoRender("DeferredAmbientShader");
                    }
                }
            }

            // The targets must be unbound before DrawLights and DrawEdges read them with
            // GetTexture.
            ResolveGBuffer();

            //Draw light regions to light RT
            DrawLights();

            //Draw final objects to final RT
            DrawEdges(finalOut);
            
            #endregion

            // End
            renderDevice.RenderState.ColorWriteChannels = ColorWriteChannels.None;
            // Colour writes are off, so this draw only writes depth. The Vector4.One clear colour
            // never reaches the image.
            RestoreDepth(Vector4.One);
            renderDevice.RenderState.ColorWriteChannels = ColorWriteChannels.All;
            // Turns off the separate alpha blending that DrawLights left on.
            RenderWindow.GraphicsDevice.RenderState.SeparateAlphaBlendEnabled = false;
        }


        /// <summary>
        /// Dumps the back buffer to the trace log as hex text. It writes a header with the size,
        /// lines of packed pixels, then an end marker.
        /// </summary>
        public void TakeScreenShot()
        {
            int width = renderDevice.PresentationParameters.BackBufferWidth;
            int height = renderDevice.PresentationParameters.BackBufferHeight;

            // ResolveBackBuffer copies the current back-buffer contents into this texture, which
            // is disposed when the block ends.
            using (ResolveTexture2D ss = new ResolveTexture2D(renderDevice, width, height, 1, SurfaceFormat.Color))
            {
                //Resolve the backbuffer
                renderDevice.ResolveBackBuffer(ss);

                //Get texture data
                Color[] pixels = new Color[width * height];
                ss.GetData<Color>(pixels);

                System.Diagnostics.Trace.WriteLine(String.Format("ss {0} {1}", width, height));

                //Write out texture data, bottom row first, to the logs

                System.Text.StringBuilder strB = new System.Text.StringBuilder("ss ");

                // Rows are read from the bottom up. With height 480 the first output row h=0 reads
                // source row 479 at index 479*width.
                for (int h = 0; h < height; h++)
                {
                    for (int w = 0; w < width; w++)
                    {
                        //Write each pixel
                        strB.AppendFormat("{0:X8}", pixels[(height - h - 1) * width + w].PackedValue);
                        // A line is flushed after every 64th pixel counted across the whole image.
                        // For example, flat indices 63, 127 and 191 each end a line, so 640x480
                        // gives 4800 lines.
                        if (((h * width + w) & 0x3f) == 0x3f)
                        {
                            System.Diagnostics.Trace.WriteLine(strB.ToString());
                            // Cutting the length to 3 keeps the "ss " prefix and drops the flushed
                            // pixel text.
                            strB.Length = 3;
                        }
                        else
                            strB.Append(' ');
                    }
                }
                // Writes the last line if the pixel count was not a multiple of 64 and pixels
                // remain after the prefix.
                if (strB.Length > 3)
                    System.Diagnostics.Trace.WriteLine(strB.ToString());

                //Done
                System.Diagnostics.Trace.WriteLine("ss end");
            }
        }

        /// <summary>
        /// Reads the lit image, depth and normals. It draws one full-screen quad with edgeEffect
        /// into rt, or into the back buffer when rt is null.
        /// </summary>
        private void DrawEdges(RenderTarget2D rt)
        {
            renderDevice.RenderState.DepthBufferEnable = false;
            renderDevice.RenderState.DepthBufferWriteEnable = false;
            renderDevice.RenderState.AlphaBlendEnable = false;

            renderDevice.SetRenderTarget(0, rt);
            // These three textures come from targets resolved earlier in End, so DrawLights must
            // run before this.
            effectParameters[(int)EffectParameterName.EDGE_SCENE].SetValue(lightRT.GetTexture());
            effectParameters[(int)EffectParameterName.EDGE_DEPTH].SetValue(depth.GetTexture());
            effectParameters[(int)EffectParameterName.EDGE_NORMAL].SetValue(normal.GetTexture());

            edgeEffect.Begin();
            edgeEffect.Techniques[0].Passes[0].Begin();

            // Corners (-1,-1) and (1,1) span the whole of clip space, so the quad covers every
            // pixel of the target.
            quadRenderer.Render(Vector2.One * -1, Vector2.One);
            
            edgeEffect.Techniques[0].Passes[0].End();
            edgeEffect.End();
        }

        #endregion

        #region Light Buffer Code

        private void DrawLights()
        {
            // Binds the light target and sets additive blending. Each light's output is then
            // summed rather than replacing the previous one.
            renderDevice.SetRenderTarget(0, lightRT);
            renderDevice.RenderState.AlphaBlendEnable = true;
            renderDevice.RenderState.AlphaBlendOperation = BlendFunction.Add;
            // With One/One blending, two lights adding 0.3 and 0.4 red to a pixel give 0.7.
            renderDevice.RenderState.SourceBlend = Blend.One;
            renderDevice.RenderState.DestinationBlend = Blend.One;
            renderDevice.RenderState.SeparateAlphaBlendEnabled = false;
            // Clearing to transparent black gives the sum a zero start each frame.
            renderDevice.Clear(ClearOptions.Target, Color.TransparentBlack, 1f, 0);
            renderDevice.RenderState.DepthBufferEnable = false;
            renderDevice.RenderState.DepthBufferWriteEnable = false;

            // The G-buffer textures and camera values are the same for every light, so they are
            // set once before the loop.
            SetLightEffectParameters();


            // Each light in the scene draws once. Types other than directional and point lights
            // are skipped.
            for (int i = 0; i < SceneManager.Instance.NumberOfLights; i++)
            {
                LightSource currentLight = SceneManager.Instance.GetLight(i);
                if (currentLight is DirectionalLight)
                {
                    DrawLight(currentLight as DirectionalLight);
                }
                else if (currentLight is PointLight)
                {
                    DrawLight(currentLight as PointLight);
                }
            }

            // Switches to standard source-alpha blending with separate alpha blending on, and
            // turns depth testing back on for later drawing.
            renderDevice.RenderState.AlphaBlendOperation = BlendFunction.Add;
            renderDevice.RenderState.SourceBlend = Blend.SourceAlpha;
            renderDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

            renderDevice.RenderState.SeparateAlphaBlendEnabled = true;
            renderDevice.RenderState.DepthBufferEnable = true;
            renderDevice.RenderState.DepthBufferWriteEnable = true;
        }

        /// <summary>
        /// A directional light lights every pixel, so it is drawn as a full-screen quad instead of
        /// a volume.
        /// </summary>
        private void DrawLight(DirectionalLight light)
        {
            //Push parameters into the shader.
            effectParameters[(int)EffectParameterName.DIRECTIONAL_LIGHT_DIR].SetValue(light.Direction);
            effectParameters[(int)EffectParameterName.DIRECTIONAL_AMBIENT].SetValue(light.AmbientColor.ToVector3());
            effectParameters[(int)EffectParameterName.DIRECTIONAL_DIFFUSE].SetValue(light.DiffuseColor.ToVector3());
            effectParameters[(int)EffectParameterName.DIRECTIONAL_SPECULAR].SetValue(light.SpecularColor.ToVector3());
            effectParameters[(int)EffectParameterName.DIRECTIONAL_BACKLIGHT_COLOR].SetValue(light.BackLightColor);
            effectParameters[(int)EffectParameterName.DIRECTIONAL_BACKLIGHT_SPEC].SetValue(light.BackLightSpecular);

            // Only the light chosen in Begin gets the shadow map, its matrix, brightness, fudge
            // factor and far clip, and is drawn with technique 0.
            if (currentShadowLight == light)
            {
                effectParameters[(int)EffectParameterName.DIRECTIONAL_SHADOW].SetValue(shadowMap);
                effectParameters[(int)EffectParameterName.DIRECTIONAL_LIGHT_VIEW_PROJ].SetValue(currentShadowLight.ViewProj);
                effectParameters[(int)EffectParameterName.DIRECTIONAL_SHADOW_BRIGHTNESS].SetValue(currentShadowLight.ShadowBrightness);
                effectParameters[(int)EffectParameterName.DIRECTIONAL_FUDGE_FACTOR].SetValue(currentShadowLight.FudgeFactor);
                // FarClip is looked up by name here because it has no entry in effectParameters.
                directionalLightEffect.Parameters["FarClip"].SetValue(currentShadowLight.FarPlane);
                
                directionalLightEffect.Begin();
                directionalLightEffect.Techniques[0].Passes[0].Begin();

                quadRenderer.Render(Vector2.One * -1, Vector2.One);

                directionalLightEffect.Techniques[0].Passes[0].End();
                directionalLightEffect.End();
                return;
            }

            // Other directional lights use technique 1 with the shared and colour parameters only.
            directionalLightEffect.Begin();
            directionalLightEffect.Techniques[1].Passes[0].Begin();

            quadRenderer.Render(Vector2.One * -1, Vector2.One);

            directionalLightEffect.Techniques[1].Passes[0].End();
            directionalLightEffect.End();
        }

        /// <summary>
        /// Point lights are drawn as a sphere volume. Only pixels the sphere covers run the light
        /// shader, and they add into the light target.
        /// </summary>
        private void DrawLight(PointLight light)
        {
            //Push parameters into the shader
            Matrix world = Matrix.CreateScale(light.Radius) * Matrix.CreateTranslation(light.WorldPosition);
            // Scale comes before translation. A light of radius 5 at (10,0,0) scales the sphere by
            // 5 and then centres it at (10,0,0).
            effectParameters[(int)EffectParameterName.POINT_WORLD].SetValue(world);
            effectParameters[(int)EffectParameterName.POINT_POS].SetValue(light.WorldPosition);
            effectParameters[(int)EffectParameterName.POINT_AMBIENT].SetValue(light.AmbientColor.ToVector3());
            effectParameters[(int)EffectParameterName.POINT_DIFFUSE].SetValue(light.DiffuseColor.ToVector3());
            effectParameters[(int)EffectParameterName.POINT_SPECULAR].SetValue(light.SpecularColor.ToVector3());
            effectParameters[(int)EffectParameterName.POINT_RADIUS].SetValue(light.Radius);
            effectParameters[(int)EffectParameterName.POINT_INTENSITY].SetValue(light.LightIntensity);
            Camera cam = SceneManager.Instance.ActiveCamera;
            float distToLight = Vector3.Distance(cam.Position,light.WorldPosition);
            // With the camera 3 units from a light of radius 5, the camera is inside the sphere.
            // The opposite winding is then culled, so faces seen from inside still cover the
            // screen.
            if (distToLight < light.Radius)
            {
                renderDevice.RenderState.CullMode = CullMode.CullClockwiseFace;
            }
            else
            {
                renderDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
            }
            sphereModel.Render(renderDevice);
            // Resets to the default culling so the next light and later drawing start from the
            // same state.
            renderDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
        }
        #endregion

        /// <summary>
        /// Binds the G-buffer textures and camera values to both light effects. It must run after
        /// ResolveGBuffer so the textures hold this frame's data.
        /// </summary>
        private void SetLightEffectParameters()
        {
            Camera currentCamera = SceneManager.Instance.ActiveCamera ;
            // Inverted once per frame and shared by both light effects.
            Matrix invertViewProjection = Matrix.Invert(currentCamera.ViewProjection);

            //Lighting buffer should already be set as the render target.
            effectParameters[(int)EffectParameterName.DIRECTIONAL_COLOR].SetValue(texture.GetTexture());
            effectParameters[(int)EffectParameterName.DIRECTIONAL_NORMAL].SetValue(normal.GetTexture());
            effectParameters[(int)EffectParameterName.DIRECTIONAL_DEPTH].SetValue(depth.GetTexture());

            effectParameters[(int)EffectParameterName.DIRECTIONAL_CAM_POS].SetValue(currentCamera.WorldPosition);
            effectParameters[(int)EffectParameterName.DIRECTIONAL_INV_VIEWPROJ].SetValue(invertViewProjection);

            effectParameters[(int)EffectParameterName.POINT_COLOR].SetValue(texture.GetTexture());
            effectParameters[(int)EffectParameterName.POINT_NORMAL].SetValue(normal.GetTexture());
            effectParameters[(int)EffectParameterName.POINT_DEPTH].SetValue(depth.GetTexture());
            effectParameters[(int)EffectParameterName.POINT_CAM_POS].SetValue(currentCamera.WorldPosition);
            effectParameters[(int)EffectParameterName.POINT_INV_VIEWPROJ].SetValue(invertViewProjection);
            // Only the point effect takes the forward view-projection, which positions the sphere
            // volume on screen.
            effectParameters[(int)EffectParameterName.POINT_VIEWPROJ].SetValue(currentCamera.ViewProjection);
        }

        #region Non-Public Methods: G-Buffer Code - XNA Toon (SET / CLEAR / RESOLVE)
        /// <summary>
        /// Draws to the multiple render targets for the g-buffer
        /// </summary>
        private void SetGBuffer()
        {
            // Slot order sets which shader output goes where: colour to 0, normal to 1 and depth
            // to 2.
            renderDevice.SetRenderTarget(0, texture);
            renderDevice.SetRenderTarget(1, normal);
            renderDevice.SetRenderTarget(2, depth);
        }


        /// <summary>
        /// Clears the render targets that make up the G-Buffer
        /// </summary>
        private void ClearGBuffer()
        {

            // Draws one full-screen quad into all bound targets with clearBufferEffect's first
            // pass.
            clearBufferEffect.Begin();
            clearBufferEffect.Techniques[0].Passes[0].Begin();

            quadRenderer.Render(Vector2.One * -1, Vector2.One);

            clearBufferEffect.Techniques[0].Passes[0].End();
            clearBufferEffect.End();
        }


        /// <summary>
        /// Resolves so that the combined g-buffer can be used.
        /// </summary>
        private void ResolveGBuffer()
        {
            // All three slots must be unbound before the targets can be sampled as textures by the
            // light and edge passes.
            renderDevice.SetRenderTarget(0, null);
            renderDevice.SetRenderTarget(1, null);
            renderDevice.SetRenderTarget(2, null);
        }
        #endregion

        #region Device Lost/Reset/Unreset Code - Unchanged
        /// <summary>
        /// Sets graphics device information - basically the event called when a device is recreated.
        /// </summary>
        public override void OnDeviceReset(GraphicsDevice device)
        {
            // Stores the new device first because InitializeBuffers creates every target on
            // renderDevice.
            renderDevice = device;
            InitializeBuffers();
        }
        #endregion

        #region Shaders / Shadows
        /// <summary>
        /// Sets shadow map information (drawn onto objects for shadows)
        /// Performance issue here, only called when a light is changed
        /// </summary>
        private void SetShadowMapParameters()
        {
            // Called only from FindCurrentShadowLight when the light's far plane or matrix
            // changed. It writes the new values into every shader of each Entity caster.
            foreach (IRender updateables in shadowCasters)
            {
                // Casters that are not Entity instances are skipped, since only Entity exposes the
                // model's shader list.
                Entity model = updateables as Entity;
                if (model != null)
                {
                    foreach (Shader effectInstance in model.Model.ShaderInstances)
                    {
                        effectInstance.Effect.Parameters["LightViewProj"].SetValue(currentShadowLight.ViewProj);
                        effectInstance.Effect.Parameters["FarClip"].SetValue(currentShadowLight.FarPlane);
                    }
                }
            }
        }
        #endregion

        #region Render Target Code (G-Buffer Related Stuff ahoy?!)
        /// <summary>
        /// Setup sample levels and surface format for the render target.
        /// </summary>
        private RenderTarget2D CreateRenderTarget(int numberLevels, SurfaceFormat surface, RenderTargetUsage usage)
        {
            // If the hardware cannot render to the requested format in the current display format,
            // the display mode's format is used instead.
            if (!GraphicsAdapter.DefaultAdapter.CheckDeviceFormat(
                DeviceType.Hardware,
                GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Format,
                TextureUsage.None,
                QueryUsages.None,
                ResourceType.RenderTarget,
                surface))
            {
                surface = renderDevice.DisplayMode.Format;
            }
            // The target is sized to the back buffer and copies its multisample type and quality,
            // so it can be used alongside the device depth buffer.
            return new RenderTarget2D(
                renderDevice,
                renderDevice.PresentationParameters.BackBufferWidth,
                renderDevice.PresentationParameters.BackBufferHeight,
                numberLevels,
                surface,
                renderDevice.PresentationParameters.MultiSampleType,
                renderDevice.PresentationParameters.MultiSampleQuality,
                usage);
        }

        /// <summary>
        /// Same format fallback as the overload above, but with an explicit size, as
        /// PrepareResolution needs.
        /// </summary>
        private RenderTarget2D CreateRenderTarget(int numberLevels, SurfaceFormat surface, RenderTargetUsage usage, int width, int height)
        {
            if (!GraphicsAdapter.DefaultAdapter.CheckDeviceFormat(
                DeviceType.Hardware,
                GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Format,
                TextureUsage.None,
                QueryUsages.None,
                ResourceType.RenderTarget,
                surface))
            {
                surface = renderDevice.DisplayMode.Format;
            }
            return new RenderTarget2D(
                renderDevice,
                width,
                height,
                numberLevels,
                surface,
                renderDevice.PresentationParameters.MultiSampleType,
                renderDevice.PresentationParameters.MultiSampleQuality,
                usage);
        }

        /// <summary>
        /// The depth buffer copies the target's size and multisampling and uses the device's
        /// current depth format.
        /// </summary>
        private DepthStencilBuffer CreateDepthStencil(RenderTarget2D target)
        {
            return new DepthStencilBuffer(target.GraphicsDevice, target.Width, target.Height,
                target.GraphicsDevice.DepthStencilBuffer.Format, target.MultiSampleType, target.MultiSampleQuality);
        }

        /// <summary>
        /// Uses the requested depth format only if the adapter reports it compatible with the
        /// target's format. Otherwise it falls back to the device's current depth format.
        /// </summary>
        private DepthStencilBuffer CreateDepthStencil(RenderTarget2D target, DepthFormat depth)
        {
            //We need to make sure that the backbuffer format and the depth format are compatible
            if (GraphicsAdapter.DefaultAdapter.CheckDepthStencilMatch(
            DeviceType.Hardware,
            GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Format,
            target.Format,
            depth))
            {
                return new DepthStencilBuffer(target.GraphicsDevice, target.Width, target.Height,
                   depth, target.MultiSampleType, target.MultiSampleQuality);
            }
            else
                return CreateDepthStencil(target);
        }
        #endregion

        #region Rendering Queue Code - Custom drawing-related functions go here (renderable / renderable list)

        /// <summary>
        /// Adds an object to the draw queue
        /// </summary>
        /// <param name="renderable">Object to draw</param>
        public override void Register(IRender renderable)
        {
            // A renderable already in the queue returns here without being added a second time to
            // either list.
            lock (renderQueue)
            {
                if (renderQueue.Contains(renderable))
                    return; //Dupe queue item, skip
            }
            // Shadow casters also go into shadowCasters so End draws them into the shadow target.
            if (renderable.CastShadow()) //Register it as a shadow caster so we get shadows
            {

                lock (shadowCasters)
                {
                    shadowCasters.Add(renderable);
                }
                // Once a shadow light exists, a new Entity caster gets its matrix and far clip
                // right away. Otherwise they arrive when FindCurrentShadowLight next detects a
                // change.
                if (currentShadowLight != null)//If light is null, set later.
                {
                    Entity model = renderable as Entity;

                    if (model != null)
                    {
                        foreach (Shader effectInstance in model.Model.ShaderInstances)
                        {
                            effectInstance.Effect.Parameters["LightViewProj"].SetValue(currentShadowLight.ViewProj);
                            effectInstance.Effect.Parameters["FarClip"].SetValue(currentShadowLight.FarPlane);
                        }
                    }
                }
            }

            // The check repeats under the lock. If another thread added the same item since the
            // first check, this throws instead of adding a duplicate.
            lock (renderQueue)
            {
                if (renderQueue.Contains(renderable))
                throw new Exception("renderer already contains this item");
                renderQueue.Add(renderable);
            }
        }

        /// <summary>
        /// Remove an object from the draw queue
        /// </summary>
        /// <param name="renderable">Object to remove</param>
        public override void UnRegister(IRender renderable)
        {
            // Removal from shadowCasters depends on what CastShadow() returns at this moment.
            if (renderable.CastShadow())
            {
                lock (shadowCasters)
                {
                    shadowCasters.Remove(renderable);
                }
            }
            // List.Remove on an item that is not present does nothing, so unregistering twice is
            // harmless here.
            lock (renderQueue)
            {
                renderQueue.Remove(renderable);
            }
        }

        #endregion

        /// <summary>
        /// Installs originalDepthBuffer on the device. That is either the device's own buffer or
        /// the one PrepareResolution sized to the targets.
        /// </summary>
        public void SetRealDepthBuffer()
        {
            RenderWindow.GraphicsDevice.DepthStencilBuffer = originalDepthBuffer;
        }

        #region Depth Buffer Restore
        /// <summary>
        /// Draws a full-screen quad with RestoreDepth technique 0. It writes the stored depth
        /// texture into the bound depth buffer, along with the given clear colour.
        /// </summary>
        public void RestoreDepth(Vector4 clearColor)
        {
            RenderWindow.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;
            RenderWindow.GraphicsDevice.RenderState.DepthBufferEnable = true;
            // Always passes every pixel, so every stored depth value is written whatever the
            // buffer held before.
            RenderWindow.GraphicsDevice.RenderState.DepthBufferFunction = CompareFunction.Always;
            RenderWindow.GraphicsDevice.RenderState.AlphaBlendEnable = false;

            restoreDepth.CurrentTechnique = restoreDepth.Techniques[0];

            restoreDepth.Parameters["ClearColor"].SetValue(clearColor);

            restoreDepth.Parameters["DepthTexture"].SetValue(depth.GetTexture());

            restoreDepth.Begin();
            restoreDepth.CurrentTechnique.Passes[0].Begin();
            
            quadRenderer.Render(Vector2.One * -1, Vector2.One);

            restoreDepth.CurrentTechnique.Passes[0].End();
            restoreDepth.End();
            // Returns to LessEqual so later geometry is depth-tested against the restored depth.
            RenderWindow.GraphicsDevice.RenderState.DepthBufferFunction = CompareFunction.LessEqual;
        }

        /// <summary>
        /// Technique 1 writes the given colour texture together with the stored depth. Blending is
        /// on only when enableAlphaBlending is true.
        /// </summary>
        public void RestoreDepth(Texture2D color, bool enableAlphaBlending)
        {
            RenderWindow.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;
            RenderWindow.GraphicsDevice.RenderState.DepthBufferEnable = true;
            RenderWindow.GraphicsDevice.RenderState.DepthBufferFunction = CompareFunction.Always;
            RenderWindow.GraphicsDevice.RenderState.AlphaBlendEnable = enableAlphaBlending;

            restoreDepth.CurrentTechnique = restoreDepth.Techniques[1];

            restoreDepth.Parameters["ColorTexture"].SetValue(color);
            restoreDepth.Parameters["DepthTexture"].SetValue(depth.GetTexture());

            restoreDepth.Begin();
            restoreDepth.CurrentTechnique.Passes[0].Begin();

            quadRenderer.Render(Vector2.One * -1, Vector2.One);
            restoreDepth.CurrentTechnique.Passes[0].End();
            restoreDepth.End();
            RenderWindow.GraphicsDevice.RenderState.DepthBufferFunction = CompareFunction.LessEqual;

        }
        #endregion

        /// <summary>
        /// Holds the six edge-detection values. The renderer's EdgeShaderSettings setter copies
        /// them into edgeEffect.
        /// </summary>
        public class EdgeSettings
        {
            public float DepthSensitivity
            {
                get { return depthSensitivity; }
                set { depthSensitivity = value; }
            }

            public float NormalSensitivity
            {
                get { return normalSensitivity; }
                set { normalSensitivity = value; }
            }

            public float DepthThreshold
            {
                get { return depthThreshold; }
                set { depthThreshold = value; }
            }

            public float NormalThreshold
            {
                get { return normalThreshold; }
                set { normalThreshold = value; }
            }

            public float EdgeWidth
            {
                get { return edgeWidth; }
                set { edgeWidth = value; }
            }

            public float EdgeIntensity
            {
                get { return edgeIntensity; }
                set { edgeIntensity = value; }
            }

            /// <summary>
            /// These defaults are what the constructor pushes to edgeEffect when no other settings
            /// are assigned.
            /// </summary>
            private float depthSensitivity = 11.534f;
            private float normalSensitivity = 1f;
            private float depthThreshold = 0.051f;
            private float normalThreshold = 0.38f;
            private float edgeWidth = 0.9f;
            private float edgeIntensity = 0.42f;

            public EdgeSettings()
            {

            }

            /// <summary>
            /// Converts the instance of EdgeSettings to a human-readable string.
            /// </summary>
            public override string ToString()
            {
                return "Edge Settings";
            }

            /// <summary>
            /// Reads six floats (24 bytes) in the order Serialise writes them. Both methods must
            /// change together or the values land in the wrong fields.
            /// </summary>
            internal static EdgeSettings DeSerialise(System.IO.BinaryReader reader)
            {
                EdgeSettings settings = new EdgeSettings();
                settings.depthSensitivity = reader.ReadSingle();
                settings.depthThreshold = reader.ReadSingle();
                settings.edgeIntensity = reader.ReadSingle();
                settings.edgeWidth = reader.ReadSingle();
                settings.normalSensitivity = reader.ReadSingle();
                settings.normalThreshold = reader.ReadSingle();
                return settings;
            }
            /// <summary>
            /// The write order is depth sensitivity, depth threshold, edge intensity, edge width,
            /// normal sensitivity, then normal threshold.
            /// </summary>
            internal void Serialise(System.IO.BinaryWriter writer)
            {
                writer.Write(depthSensitivity);
                writer.Write(depthThreshold);
                writer.Write(edgeIntensity);
                writer.Write(edgeWidth);
                writer.Write(normalSensitivity);
                writer.Write(normalThreshold);
            }
        }
        /// <summary>
        /// Holds the lightness and contrast values the renderer's ImageSettings setter sends to
        /// edgeEffect.
        /// </summary>
        public class ImageCorrectionSettings
        {
            private float lightness = 1f;

            public float Lightness
            {
                get { return lightness; }
                set { lightness = value; }
            }

            /// <summary>
            /// Contrast starts at 0 while lightness starts at 1.
            /// </summary>
            private float contrast;
            public float Contrast
            {
                get { return contrast; }
                set { contrast = value; }
            }

            /// <summary>
            /// Converts the instance of ImageCorrectionSettings to a human-readable string.
            /// </summary>
            public override string ToString()
            {
                return "Image Setting";
            }

            /// <summary>
            /// Reads two floats (8 bytes), contrast first and then lightness, matching Serialise.
            /// </summary>
            internal static ImageCorrectionSettings DeSerialise(System.IO.BinaryReader reader)
            {
                ImageCorrectionSettings settings = new ImageCorrectionSettings();
                settings.contrast = reader.ReadSingle();
                settings.lightness = reader.ReadSingle();
                return settings;
            }
            internal void Serialise(System.IO.BinaryWriter writer)
            {
                writer.Write(contrast);
                writer.Write(lightness);
            }
        }
    }
}

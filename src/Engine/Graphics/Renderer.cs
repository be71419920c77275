#region Using Directives
using System;
using System.Collections.Generic;
#endregion

namespace Belvavio.Engine.Graphics
{
    public class Renderer
    {
        #region Member Variables
        /// <summary>
        /// Sort key for this pass. The base renderer uses 100 and AlphaRenderer uses 200, so opaque
        /// drawing can be put before the transparent pass.
        /// </summary>
        protected int sortOrder;
        #endregion
        #region Property Accessors
        public int SortOrder
        {
            get { return this.sortOrder; }
        }
        #endregion
        #region Member Variables -- similar to init variables
        protected Microsoft.Xna.Framework.Graphics.GraphicsDevice renderDevice;
        #endregion
        #region Property Accessors -- these exist to get the private vars
        public Microsoft.Xna.Framework.Graphics.GraphicsDevice RenderDevice
        {
            get { return this.renderDevice; }
            set { this.renderDevice = value; }
        }
        #endregion
        #region member variables -- Content
        protected ContentLoader contentLoader;
        #endregion
        #region Property Accessors -- For the content
        public ContentLoader ContentLoader
        {
            get { return this.contentLoader; }
            set { this.contentLoader = value; }
        }

        #endregion
        #region additional member vars

        /// <summary>
        /// this is the list of things to draw
        /// also there's this lovely function called renderer.Register
        /// which lets us add to this list:
        /// </summary>
        public List<IRender> renderQueue = new List<IRender>();

        /// <summary>
        /// This list of things are objects who are visible and should be drawn.
        /// </summary>
        public List<IRender> visibleobjects = new List<IRender>();

        #endregion

        #region Constructor -- Main Constructor
        public Renderer(Microsoft.Xna.Framework.Graphics.GraphicsDevice device, ContentLoader content)
        {
            renderDevice = device;
            contentLoader = content;
            sortOrder = 100;
        }
        #endregion

        #region DoRender
        /// <summary>
        /// Called once per frame before the objects in renderQueue are rendered.
        /// </summary>
        /// <seealso cref="End"/>
        public virtual void Begin()
        {
        }

        public void ClearRenderQueue()
        {
            renderQueue.Clear();
        }

        /// <summary>
        /// Called once per frame
        /// we iterate through all object in renderQueue
        /// and call DoRender() on any item in the queue which returns true to Visible()
        /// i had to add the visibility thing because with renewable effect,
        /// you have to call DoRender multiple times for it to render, so 
        /// it would draw the same particle multiple times oops
        /// This must be called only once per frame.  Calling this more than
        /// once per frame can case the effects to appear to be "twitchy".
        /// </summary>
        public virtual void End()
        {
            // An empty queue returns before any render state is set, so the device keeps its
            // previous state.
            if (renderQueue.Count == 0) return; //oh my.
            // Set the default state
            this.renderDevice.RenderState.DepthBufferEnable = true;
            this.renderDevice.RenderState.DepthBufferWriteEnable = true;
            // Standard alpha blending: the result is src*a + dst*(1-a).
            this.renderDevice.RenderState.AlphaBlendEnable = true;
            this.renderDevice.RenderState.DestinationBlend = Microsoft.Xna.Framework.Graphics.Blend.InverseSourceAlpha;   //1 - a
            this.renderDevice.RenderState.SourceBlend = Microsoft.Xna.Framework.Graphics.Blend.SourceAlpha;                  // a

            // Render all objects in the queue
            lock (renderQueue)
            {
                foreach (IRender item in this.renderQueue)
                {
                    // Items that fail Visible are skipped but stay queued for the next frame.
                    if (item.Visible())
                        item.DoRender();
                }
            }
        }

        public virtual void OnDeviceReset(Microsoft.Xna.Framework.Graphics.GraphicsDevice device)
        {
            this.renderDevice = device;
        }

        #endregion
        #region Register / UnRegister - Used to add/remove from draw queue


        /// <summary>
        /// Adds an object to the list of items to be rendered this index.
        /// (also see Unregister below)
        /// </summary>
        /// <param name="renderable">item to be added</param>
        /// <exception cref="Exception">thrown when adding the same item twice... technical reasons.. no really.</exception>
        public virtual void Register(IRender renderable)
        {
            lock (renderQueue)
            {
                // Adding the same item twice would draw it twice in one frame; the Contains check
                // costs a linear scan.
                if (renderQueue.Contains(renderable)) throw new Exception("renderer already contains this item");
                renderQueue.Add(renderable);
            }
        }

        /// <summary>
        /// Removes an object from the list of items to be rendered during this index.
        /// (also see Register above.)
        /// </summary>
        /// <param name="renderable">Item to stop drawing</param>
        public virtual void UnRegister(IRender renderable)
        {
            lock (renderQueue) renderQueue.Remove(renderable);
        }
        #endregion

    }
}

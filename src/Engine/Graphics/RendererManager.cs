using System;
using System.Collections.Generic;

namespace Belvavio.Engine.Graphics
{
    public class RendererManager
    {
        private RendererManager() { }

        /// <summary>
        /// These two collections stay in step. The dictionary maps names, and the list orders
        /// renderers by ascending SortOrder for BeginAll, EndAll and OnDeviceReset.
        /// </summary>
        private static Dictionary<string,Renderer> renderers = new Dictionary<string,Renderer>();
        private static LinkedList<Renderer> sortedRenderers = new LinkedList<Renderer>();

        /// <summary>
        /// Retrieves a named renderer if exists
        /// </summary>
        /// <param name="name">The friendly name</param>
        /// <returns>The renderer by name, otherwise null</returns>
        public static Renderer GetRenderer(string name) {
            if (!renderers.ContainsKey(name))
                return null;
            else
                return renderers[name];
        }

        /// <summary>
        /// Retrieves the name of a renderer object
        /// </summary>
        /// <param name="renderer">The renderer to look up</param>
        /// <returns>Renderer name, otherwise null</returns>
        public static string GetRendererName(Renderer renderer) {
            foreach (System.Collections.Generic.KeyValuePair<string, Renderer> _renderer in renderers)
                if (_renderer.Value == renderer)
                    return _renderer.Key;
            return null;
        }

        /// <summary>
        /// Adds a new renderer and automatically resorts all renderers
        /// </summary>
        /// <param name="name">The friendly name</param>
        /// <param name="renderer">The rendering object</param>
        /// <returns>The renderer object if successfully added</returns>
        public static Renderer AddRenderer(string name, Renderer renderer){
            // A duplicate name returns null and changes nothing. The same object added under two
            // names is listed twice and runs twice per frame.
            if (renderers.ContainsKey(name))
                return null;
            renderers.Add(name,renderer);

            //Insert sorted by SortOrder
            LinkedListNode<Renderer> n = sortedRenderers.First;

            // Inserts before the first renderer with an equal or higher SortOrder, so adding 3 to
            // orders 1, 3, 5 puts it ahead of the existing 3. SortOrder is read only here, so
            // later changes do not re-sort the list.
            for (; n != null; n = n.Next)
                if (n.Value.SortOrder >= renderer.SortOrder)
                    break;
            if (n != null)
                sortedRenderers.AddBefore(n, renderer);
            else
                sortedRenderers.AddLast(renderer);

            return renderer;
        }
        /// <summary>
        /// Removes a renderer by name
        /// </summary>
        /// <param name="name">The friendly name</param>
        public static void RemoveRenderer(string name) {
            if (!renderers.ContainsKey(name))
                return;
            Renderer temprenderer = GetRenderer(name);
            // Removes the first occurrence of that object from the list.
            sortedRenderers.Remove(temprenderer);
            renderers.Remove(name);
        }
        /// <summary>
        /// Tells all rendereres to begin for all frame rendering
        /// </summary>
        public static void BeginAll()
        {
            foreach (Renderer renderer in sortedRenderers)
                renderer.Begin();
        }
        /// <summary>
        /// Tells all renderers to end rendering, and defers to all renderers
        /// </summary>
        public static void EndAll()
        {
			//Custom end for Vertex Buffer Clearing
            foreach (Renderer renderer in sortedRenderers)
                renderer.End();
			
			// Have to clear buffers to avoid errors
			RenderWindow.GraphicsDevice.Vertices[0].SetSource(null, 0, 0);
			// Cleared only after every renderer has ended.
			RenderWindow.GraphicsDevice.Indices = null;

        }

        public static void OnDeviceReset(Microsoft.Xna.Framework.Graphics.GraphicsDevice newDevice)
        {
            foreach (Renderer renderer in sortedRenderers)
                renderer.OnDeviceReset(newDevice);
            // Renderers are reset before the scene combiner.
            SceneManager.Instance.SceneCombiner.Reset(newDevice);
        }

    }
}

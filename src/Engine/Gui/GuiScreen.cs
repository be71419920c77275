/*
 * Runs one GUI screen: a panel tree under a root, the panel effects that animate it, GUI particle
 * systems, and a map from panels to input controllers. Each frame, Update applies every effect and
 * gathers gamepad input for four players. Unless an effect reports a full-panel effect, it offers
 * that input to the controller stack from the top until one handles it, then updates the panel
 * tree and the particle systems. Render draws the panels through a sprite batch, then the
 * particles. Focus events raised by panels reach HandlePanelEvent, which pushes the focused
 * panel's controller. Screens save as name, panel tree and effects, and load back with each
 * effect's panels resolved by child-name paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belvavio.Engine.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.IO;
using Belvavio.Engine.Resource;
using Microsoft.Xna.Framework.Input;

namespace Belvavio.Engine.Gui
{
    public class GuiScreen
    {
        private string name;
        private GuiPanel root;
        public static int ScaleWidth = 1024;
        public static int ScaleHeight = 768;
        private SpriteBatch spriteBatch = new SpriteBatch(RenderWindow.GraphicsDevice);
        /// <summary>
        /// Panel that last received a FOCUS event; both loaders and SetRoot reset it to the root.
        /// </summary>
        private GuiPanel focusedPanel = null;
        private List<GuiPanelEffect> panelEffects = new List<GuiPanelEffect>();
        private List<ParticleSystem> particleSystems = new List<ParticleSystem>();
        /// <summary>
        /// Holds at most one controller per panel, because AddController replaces any earlier entry
        /// for the same panel.
        /// </summary>
        private Dictionary<GuiPanel,GuiController> controllers = new Dictionary<GuiPanel,GuiController>();
        /// <summary>
        /// Controllers in focus order. Enumerating a Stack starts at the most recently pushed item,
        /// so the top controller gets input first.
        /// </summary>
        private Stack<GuiController> controllerStack = new Stack<GuiController>();
        private GuiInput input = new GuiInput();

        public List<GuiPanelEffect> PanelEffects
        {
            get { return panelEffects; }
        }

        /// <summary>
        /// Lets foreach over a screen visit its panel effects in insertion order.
        /// </summary>
        public IEnumerator<GuiPanelEffect> GetEnumerator()
        {
            return panelEffects.GetEnumerator();
        }

        public void AddController(GuiController controller)
        {
            // Dictionary.Add throws on a duplicate key, so any old entry is removed first.
            // Replacing the entry does not touch controllerStack, so an already pushed old
            // controller stays there.
            if (controllers.ContainsKey(controller.Panel))
            {
                controllers.Remove(controller.Panel);
            }
            controllers.Add(controller.Panel, controller);
        }

        /// <summary>
        /// This constructor leaves root null, so SetRoot or a loader must supply one before Update,
        /// Render or GetPanel run.
        /// </summary>
        public GuiScreen(string name)
        {
            this.name = name;
        }

        public GuiPanel Root
        {
            get { return root; }
        }

        public GuiScreen()
        {
            root = new GuiPanel("root");
            name = "Screen";
        }

        public void SetRoot(GuiPanel panel)
        {
            this.root = panel;
            // Focus starts at the new root, and the root's listener is hooked so its focus events
            // reach HandlePanelEvent.
            focusedPanel = root;

            root.AddListener(HandlePanelEvent);
        }

        /// <summary>
        /// Returns true when no effect is active. With includeLoopingEffects false, active LOOP and
        /// INVERT effects are ignored, so a screen running only a looping effect counts as done.
        /// Any other active effect returns false at once.
        /// </summary>
        public bool AllEffectsDone(bool includeLoopingEffects)
        {
            foreach (GuiPanelEffect effect in panelEffects)
            {
                if (effect.Active)
                {
                    if (effect.AnimationMode == GuiPanelEffect.Mode.LOOP || effect.AnimationMode == GuiPanelEffect.Mode.INVERT)
                    {
                        if (!includeLoopingEffects)
                        {
                            continue;
                        }
                        return false;
                    }
                    return false;
                }
            }
            return true;
        }

        public void Update(float dt)
        {
            // Every effect is applied each frame; the flag only records whether any of them
            // reported a full-panel effect. Apply is on the left of the ||, so it keeps running
            // even after the flag is set.
            bool hasFullPanelEffect = false;
            foreach (GuiPanelEffect panelEffect in panelEffects)
            {
                hasFullPanelEffect = panelEffect.Apply(dt) || hasFullPanelEffect;
            }

	        // gather XBox input
	        input.GatherXInput(PlayerIndex.One,dt);
	        input.GatherXInput(PlayerIndex.Two,dt);
	        input.GatherXInput(PlayerIndex.Three,dt);
	        input.GatherXInput(PlayerIndex.Four,dt);

            // While any effect reports a full-panel effect, no controller sees input that frame,
            // but panels and particle systems still update.
            if (!hasFullPanelEffect)
            {
                foreach (GuiController controller in controllerStack)
                {
                    // The first controller whose HandleInput returns true consumes the input, and
                    // controllers lower in the stack are skipped.
                    if (controller.HandleInput(input))
                    {
                        break;
                    }
                }
            }

            root.Update(dt);
            // The same lock guards AddParticleSystem and RemoveParticleSystem, so the list is not
            // changed by another thread while it is iterated here.
            lock (particleSystems)
            {
                foreach (ParticleSystem system in particleSystems)
                {
                    system.Update(dt);
                }
            }
        }

        public void Render(float dt)
        {
            RenderWindow.GraphicsDevice.RenderState.BlendFunction = BlendFunction.Add;
            // FrontToBack sorts sprites by layer depth, so the order in which root.Render submits
            // panels does not decide overlap.
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.FrontToBack, SaveStateMode.None);
            root.Render(spriteBatch);
            spriteBatch.End();

            // Panel outlines draw after the sprite batch ends, so they appear over the panel
            // sprites.
            if (GuiPanel.ShowPanels)
            {
                root.DrawPanels();
            }

            lock (particleSystems)
            {
                foreach (ParticleSystem system in particleSystems)
                {
                    // GUI particles use an identity view-projection, so no camera transform is
                    // applied to their positions.
                    system.ParticleShader.Effect.Parameters["ViewProj"].SetValue(Matrix.Identity);
                    system.Render(dt, 0);
                }
            }
        }

        /// <summary>
        /// Returns the root if its name matches. Otherwise it walks the tree depth-first, asking
        /// each panel for a direct child with that name. The first hit wins, so with duplicate
        /// names the traversal order decides the result; null comes back when nothing matches.
        /// </summary>
        public GuiPanel GetPanel(string name)
        {
            if (root.Name == name)
            {
                return root;
            }

            foreach (GuiPanel p in Root.DepthFirst)
            {
                GuiPanel child = p.GetChild(name);
                if (child != null)
                {
                    return child;
                }
            }

            return null;
        }

        public GuiPanel GetPanelByPath(String fullPath)
        {
            if (root.Name == fullPath)
            {
                return root;
            }

            // Segments are separated by backslashes, and segment 0 stands for the root, so it is
            // skipped without comparing names. For "root\menu\play", the loop calls
            // GetChild("menu") on the root and then GetChild("play") on that result.
            String[] splitName = fullPath.Split('\\');
            GuiPanel p = root;

            for (int a = 1; a < splitName.Length; a++)
            {
                p = p.GetChild(splitName[a]);
            }

            return p;
        }
        
        public void AddEffect(GuiPanelEffect panelEffect)
        {
            panelEffects.Add(panelEffect);
        }

        public void RemoveEffect(GuiPanelEffect panelEffect)
        {
            panelEffect.ActivatorPanel = null;
            panelEffects.Remove(panelEffect);
        }

        /// <summary>
        /// Writes the name string, the whole panel tree, an int effect count, and then each effect.
        /// Both loaders read back in this order.
        /// </summary>
        public void Serialise(string filename)
        {
            FileStream stream = new FileStream(filename, FileMode.Create);
            BinaryWriter bw = new BinaryWriter(stream);

            bw.Write(name);
            // serialise panels first
            root.SerialiseAll(bw);

            // and now effects
            bw.Write(panelEffects.Count);
            foreach (GuiPanelEffect effect in panelEffects)
            {
                effect.Serialise(bw);
            }

            stream.Close();
        }

        /// <summary>
        /// Reads the same layout as Serialise, but from a MasterModelFile resource rather than a
        /// file path. It installs the root through SetRoot, and the reader is disposed when loading
        /// ends.
        /// </summary>
        public static GuiScreen DeSerialise_NEW(String resource)
        {
            using (BinaryReader br = MasterModelFile.GetResource(resource))
            {

                String name = br.ReadString();
                // create the screen with this name
                GuiScreen screen = new GuiScreen(name);
                GuiPanel root = GuiPanel.DeSerialiseAll(br, screen);
                screen.SetRoot(root);

                // Set back to true after each effect, so a broken path drops only that one effect.
                bool validEffect = true;

                // effects
                int nEffect = br.ReadInt32();
                for (int a = 0; a < nEffect; a++)
                {
                    // Both walks start at the root, so a stored depth of 0 leaves the root as
                    // activator or target.
                    GuiPanel activator = root;
                    GuiPanel target = root;
                    // Activator and target are stored as child-name paths from the root. Every
                    // name is still read after a miss, to keep the stream aligned for the next
                    // effect.
                    int depthToActivator = br.ReadInt32();
                    for (int b = 0; b < depthToActivator; b++)
                    {
                        String panelName = br.ReadString();
                        if (activator.GetChild(panelName) == null)
                        {
                            validEffect = false;
                        }
                        if (validEffect)
                        {
                            activator = activator.GetChild(panelName);
                        }
                    }

                    int depthToTarget = br.ReadInt32();
                    // If the activator path has already missed, validEffect is still false here,
                    // so the target is not walked, but its names are still read from the stream.
                    for (int b = 0; b < depthToTarget; b++)
                    {
                        String panelName = br.ReadString();
                        if (target.GetChild(panelName) == null)
                        {
                            validEffect = false;
                        }
                        if (validEffect)
                        {
                            target = target.GetChild(panelName);
                        }
                    }


                    if (validEffect)
                    {
                        // The effect body follows both paths in the stream and is read here with
                        // the resolved panels.
                        screen.AddEffect(GuiPanelEffect.DeSerialise(br, activator, target));
                    }
                    else
                    {
                        // read the effect anyway, but don't add it to the list
                        GuiPanelEffect.DeSerialise(br, activator, target);
                    }

                    // Resetting here means a miss in one effect does not invalidate the effects
                    // that follow.
                    validEffect = true;
                }

                screen.focusedPanel = screen.root;

                // Hooks every loaded panel, so FOCUS and NEW_CHILD events from any of them reach
                // this screen; panels added later are hooked through NEW_CHILD.
                foreach (GuiPanel panel in screen.root.DepthFirst)
                {
                    panel.AddListener(screen.HandlePanelEvent);
                }
                return screen;
            }

            
        }

        /// <summary>
        /// Parses the same layout as DeSerialise_NEW after loading the whole file into a memory
        /// stream. It assigns the root field directly instead of calling SetRoot.
        /// </summary>
        public static GuiScreen DeSerialise(String filename)
        {
            FileStream fileStream = File.OpenRead(filename);
            // The array is sized from the file length, so the entire file is held in memory while
            // parsing.
            byte[] bytes = new byte[fileStream.Length];
            fileStream.Read(bytes, 0, bytes.Length);
            fileStream.Close();

            MemoryStream memStream = new MemoryStream(bytes, false);
            BinaryReader br = new BinaryReader(memStream);

            String name = br.ReadString();
            // create the screen with this name
            GuiScreen screen = new GuiScreen(name);
            GuiPanel root = GuiPanel.DeSerialiseAll(br, screen);
            screen.root = root;

            bool validEffect = true;

            // effects
            int nEffect = br.ReadInt32();
            for (int a = 0; a < nEffect; a ++)
            {
                GuiPanel activator = root;
                GuiPanel target = root;
                int depthToActivator = br.ReadInt32();
                for (int b = 0; b < depthToActivator; b ++)
                {
                    String panelName = br.ReadString();
                    if (activator.GetChild(panelName) == null)
                    {
                        validEffect = false;
                    }
                    if (validEffect)
                    {
                        activator = activator.GetChild(panelName);
                    }
                }

                int depthToTarget = br.ReadInt32();
                for (int b = 0; b < depthToTarget; b ++)
                {
                    String panelName = br.ReadString();
                    if (target.GetChild(panelName) == null)
                    {
                        validEffect = false;
                    }
                    if (validEffect)
                    {
                        target = target.GetChild(panelName);
                    }
                }


                if (validEffect)
                {
                    screen.AddEffect(GuiPanelEffect.DeSerialise(br, activator, target));
                }
                else
                {
                    // read the effect anyway, but don't add it to the list
                    GuiPanelEffect.DeSerialise(br, activator, target);
                }
                
                validEffect = true;
            }

            // Focus starts at the root once every effect is loaded.
            screen.focusedPanel = screen.root;

            foreach (GuiPanel panel in screen.root.DepthFirst)
            {
                panel.AddListener(screen.HandlePanelEvent);
            }
            return screen;
        }

        /// <summary>
        /// FOCUS moves focus and brings the panel's controller to the top of the stack.
        /// NEW_CHILD hooks panels added after loading.
        /// </summary>
        public void HandlePanelEvent(GuiPanel p, GuiPanel.EventType type)
        {
            if (type == GuiPanel.EventType.FOCUS)
            {
                // Focusing the focused panel again only puts back its controller, if that was
                // removed and added again meanwhile.
                if (focusedPanel == p && (!controllers.ContainsKey(p) || controllerStack.Contains(controllers[p])))
                {
                    return;
                }
                // The previous panel is told it lost focus only when focus really moves to another
                // panel.
                if (focusedPanel != null && focusedPanel != p)
                {
                    focusedPanel.OnLostFocus();
                }
                focusedPanel = p;
                if (controllers.ContainsKey(p))
                {
                    // Pushes only when the controller is not already on top, so it is never
                    // stacked twice in a row; Activate is called in both cases. For example, with
                    // stack [A], focusing B's panel gives [B, A], and focusing it again returns at
                    // the early check.
                    if (controllerStack.Count == 0 || controllerStack.Peek() != controllers[p])
                    {
                        controllerStack.Push(controllers[p]);
                        controllers[p].Activate();
                    }
                    else
                    {
                        controllers[p].Activate();
                    }
                }                
            }
            // Separate from the FOCUS branch; a panel added after loading gets this listener so
            // its own events reach the screen.
            if (type == GuiPanel.EventType.NEW_CHILD)
            {
                p.AddListener(HandlePanelEvent);
            }
        }

        /// <summary>
        /// Removes the panel's controller entry and pops the controller only if it is on top of the
        /// stack; returns true only when it popped. If the controller sits lower in the stack, the
        /// entry is removed, the stack is left as is, and false is returned.
        /// </summary>
        public bool RemoveController(GuiPanel panel)
        {
            GuiController controller = null;
            bool contains = controllers.TryGetValue(panel, out controller);
            if (contains)
            {
                controllers.Remove(panel);
                if (controllerStack.Contains(controller))
                {
                    if (controllerStack.Peek() == controller)
                    {
                        controllerStack.Pop();
                        return true;
                    }
                }
            }
            return false;
        }

        public GuiPanel FocusedPanel
        {
            get { return focusedPanel; }
        }

        /// <summary>
        /// Same lock as the iteration in Update and Render, so adding never overlaps a frame's walk
        /// of the list.
        /// </summary>
        public void AddParticleSystem(ParticleSystem particleSystem)
        {
            lock (particleSystems)
            {
                particleSystems.Add(particleSystem);
            }
        }

        public void RemoveParticleSystem(ParticleSystem particleSystem)
        {
            lock (particleSystems)
            {
                particleSystems.Remove(particleSystem);
            }
        }

        internal void StopAllEffects()
        {
            foreach (GuiPanelEffect effect in panelEffects)
            {
                effect.DeActivate();
            }
        }

        /// <summary>
        /// A null activationEvent matches any event; otherwise only effects with that activation
        /// event are returned.
        /// </summary>
        internal List<GuiPanelEffect> GetEffectsByTarget(GuiPanel target, GuiPanel.EventType? activationEvent)
        {
            List<GuiPanelEffect> effects = new List<GuiPanelEffect>();

            foreach (GuiPanelEffect effect in this.panelEffects)
            {
                if (effect.TargetPanel == target)
                {
                    if (activationEvent.HasValue && activationEvent != effect.ActivationEvent)
                    {
                        continue;
                    }
                    effects.Add(effect);
                }
            }

            return effects;
        }

        /// <summary>
        /// This overload applies no event filter, and also returns ParticleStateEffect instances
        /// whose activator, not target, is the panel.
        /// </summary>
        internal List<GuiPanelEffect> GetEffectsByTarget(GuiPanel target)
        {
            List<GuiPanelEffect> effects = new List<GuiPanelEffect>();

            foreach (GuiPanelEffect effect in this.panelEffects)
            {
                if (effect.TargetPanel == target || (effect.ActivatorPanel == target && effect is ParticleStateEffect))
                {
                    effects.Add(effect);
                }
            }

            return effects;
        }

        /// <summary>
        /// Appends to the caller's list without clearing it, so repeated calls accumulate matches
        /// and no new list is allocated.
        /// </summary>
        internal void GetEffectsByTarget(GuiPanel target, List<GuiPanelEffect> result, GuiPanel.EventType? activationEvent)
        {
            foreach (GuiPanelEffect effect in this.panelEffects)
            {
                if (effect.TargetPanel == target)
                {
                    if (activationEvent.HasValue && activationEvent != effect.ActivationEvent)
                    {
                        continue;
                    }
                    result.Add(effect);
                }
            }
        }

        /// <summary>
        /// Same filtering as the target variant, but matches effects by their activator panel.
        /// </summary>
        internal List<GuiPanelEffect> GetEffectsByActivator(GuiPanel activator, GuiPanel.EventType? activationEvent)
        {
            List<GuiPanelEffect> effects = new List<GuiPanelEffect>();

            foreach (GuiPanelEffect effect in this.panelEffects)
            {
                if (effect.ActivatorPanel == activator)
                {
                    if (activationEvent.HasValue && activationEvent != effect.ActivationEvent)
                    {
                        continue;
                    }
                    effects.Add(effect);
                }
            }

            return effects;
        }

        /// <summary>
        /// Appends to the caller's list without clearing it, using the same event filter.
        /// </summary>
        internal void GetEffectsByActivator(GuiPanel activator, List<GuiPanelEffect> result, GuiPanel.EventType? activationEvent)
        {
            foreach (GuiPanelEffect effect in this.panelEffects)
            {
                if (effect.ActivatorPanel == activator)
                {
                    if (activationEvent.HasValue && activationEvent != effect.ActivationEvent)
                    {
                        continue;
                    }
                    result.Add(effect);
                }
            }
        }

        /// <summary>
        /// Both panels must match the effect by reference, and the optional event filter then
        /// applies.
        /// </summary>
        internal List<GuiPanelEffect> GetEffectsByTargetAndActivator(GuiPanel target, GuiPanel activator, GuiPanel.EventType? activationEvent)
        {
            List<GuiPanelEffect> effects = new List<GuiPanelEffect>();

            foreach (GuiPanelEffect effect in this.panelEffects)
            {
                if (effect.ActivatorPanel == activator && effect.TargetPanel == target)
                {
                    if (activationEvent.HasValue && activationEvent != effect.ActivationEvent)
                    {
                        continue;
                    }
                    effects.Add(effect);
                }
            }

            return effects;
        }

        internal void GetEffectsByTargetAndActivator(GuiPanel target, GuiPanel activator, List<GuiPanelEffect> result, GuiPanel.EventType? activationEvent)
        {
            foreach (GuiPanelEffect effect in this.panelEffects)
            {
                if (effect.ActivatorPanel == activator && effect.TargetPanel == target)
                {
                    if (activationEvent.HasValue && activationEvent != effect.ActivationEvent)
                    {
                        continue;
                    }
                    result.Add(effect);
                }
            }
        }

        /// <summary>
        /// Every effect's target panel is disabled, whether or not the effect is active.
        /// </summary>
        internal void DisableAllEffectPanels()
        {
            foreach (GuiPanelEffect effect in panelEffects)
            {
                effect.TargetPanel.Enabled = false;
            }
        }

        /// <summary>
        /// Calls ApplyEffect with 0 on every effect, active or not.
        /// </summary>
        public void ResetEffects()
        {
            foreach (GuiPanelEffect effect in panelEffects)
            {
                effect.ApplyEffect(0);
            }
        }
    }
}

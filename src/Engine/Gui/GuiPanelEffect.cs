/*
 * Abstract base for animated GUI panel effects, where a subclass draws one frame through
 * ApplyEffect and this class decides when and with which t. Setting ActivatorPanel registers
 * HandleEvent on that panel, so a matching panel event calls Activate, which resets the clock and
 * enables the target panel. The owner then calls Apply(dt) every frame to advance the clock,
 * honour the delay, wrap or stop according to the mode, and pass t to ApplyEffect. Serialise and
 * DeSerialise are not symmetric: DeSerialise starts at the type name, so the two panel-name paths
 * written first must already be read and resolved to panels by the caller.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using System.IO;

namespace Belvavio.Engine.Gui
{
    public abstract class GuiPanelEffect
    {
        #region Enums
        /// <summary>
        /// Read by DeActivate: SET_START snaps the panel to t = 0 and SET_END to t = 1, while
        /// IGNORE and FINNISH leave the last drawn frame; FINNISH also keeps a LOST_FOCUS event
        /// from deactivating the effect in HandleEvent.
        /// </summary>
        public enum ExitMode
        {
            SET_START,
            SET_END,
            IGNORE,
            FINNISH
        }
        /// <summary>
        /// Read by Apply: ONCE and INIT stop at the end, LOOP and INVERT wrap the clock, and SWITCH
        /// applies t = 0 on the next Apply and stops; INIT also refuses every activation after the
        /// first.
        /// </summary>
        public enum Mode
        {
            ONCE,
            LOOP,
            INVERT,
            SWITCH,
            INIT
        }
        #endregion

        protected GuiPanelEffect()
        { }

        /// <summary>
        /// Copies configuration only; time, active, done and focusPanel keep their defaults, and
        /// activatorPanel is set through the field rather than the property, so the copy does not
        /// register HandleEvent with that panel.
        /// </summary>
        public GuiPanelEffect(GuiPanelEffect src)
        {
            activationEvent = src.activationEvent;
            activatorPanel = src.activatorPanel;
            animationTime = src.animationTime;
            delayTime = src.delayTime;
            invert = src.invert;
            exitMode = src.exitMode;
            mode = src.mode;
            suspendInput = src.suspendInput;
            targetPanel = src.targetPanel;
        }

        /// <summary>
        /// Assigns through the property setters so that HandleEvent gets registered as a listener
        /// on the activator panel.
        /// </summary>
        protected GuiPanelEffect(GuiPanel activatorPanel, GuiPanel targetPanel)
        {
            ActivatorPanel = activatorPanel;
            TargetPanel = targetPanel;
        }

        protected GuiPanelEffect(GuiPanel activatorPanel, GuiPanel targetPanel, Mode mode, float animationTime)
            : this(activatorPanel, targetPanel)
        {
            this.mode = mode;
            this.animationTime = animationTime;
        }

        #region Abstract 
        public abstract void ApplyEffect(float t); //T from 0.0 to 1.0
        #endregion

        #region Properties

        private Mode mode;
        private ExitMode exitMode;
        private bool active;
        private float time;
        private float animationTime;
        /// <summary>
        /// Set by the first Activate and never cleared in this class; it is what makes an INIT
        /// effect run only once.
        /// </summary>
        bool done;
        /// <summary>
        /// Flipped by Apply each time an INVERT effect wraps, so consecutive cycles run in opposite
        /// directions.
        /// </summary>
        protected bool invert;
        private GuiPanel.EventType activationEvent;
        protected GuiPanel activatorPanel, targetPanel;
        private float delayTime;
        private bool suspendInput;
        public bool Active
        {
            get { return active; }
            protected set { active = value; }
        }
        public GuiPanel.EventType ActivationEvent
        {
            get { return activationEvent; }
            set { activationEvent = value; }
        }
        public GuiPanel ActivatorPanel
        {
            get { return activatorPanel; }
            set
            {
                // Moves the HandleEvent listener from the previous panel to the new one, so an
                // effect listens to at most one activator; null detaches it.
                if (activatorPanel != null)
                {
                    activatorPanel.RemoveListener(HandleEvent);
                }
                activatorPanel = value;
                if (activatorPanel != null)
                {
                    activatorPanel.AddListener(HandleEvent);
                }
            }
        }
        public GuiPanel TargetPanel
        {
            get { return targetPanel; }
            set { targetPanel = value; }
        }
        public Mode AnimationMode
        {
            get { return mode; }
            set { mode = value; }
        }
        public ExitMode DeactivateFlag
        {
            get { return exitMode; }
            set { exitMode = value; }
        }

        public float AnimationTime
        {
            get { return animationTime; }
            set { animationTime = value; }
        }

        public float DelayTime
        {
            get { return delayTime; }
            set { delayTime = value; }
        }

        public bool SuspendInput
        {
            get { return suspendInput; }
            set { suspendInput = value; }
        }
        #endregion

        #region Public Methods
        public void Activate()
        {
            // An INIT effect that has already been activated once ignores later activations.
            if (done && AnimationMode == Mode.INIT) return;
            done = true;
            time = 0;
            active = true;
            // The target panel is only switched on here when its DisableEffects flag is false.
            if (!targetPanel.DisableEffects) { targetPanel.Enabled = true; }
        }
        public virtual void DeActivate()
        {
            active = false;
            // Sets active to false first, so even an immediate SET_START or SET_END frame is the
            // last one drawn until the next Activate.
            switch (exitMode)
            {
                case ExitMode.SET_START:
                    ApplyEffect(0);
                    break;
                case ExitMode.SET_END:
                    ApplyEffect(1);
                    break;
            }
        }

        public bool Apply(float dt)
        {
            if (active)
            {
                // SWITCH has no duration: the first Apply after activation draws t = 0 and ends
                // the effect.
                if (mode == Mode.SWITCH)
                {
                    active = false;
                    ApplyEffect(0);
                    return suspendInput;
                }
                time += dt;
                // Once the clock passes delay plus duration, the mode decides between stopping and
                // wrapping; ONCE and INIT clamp the clock, so this same call still draws t = 1
                // when not inverted.
                if (time > delayTime + animationTime)
                {
                    switch (mode)
                    {
                        case Mode.ONCE:
                        case Mode.INIT:
                            time = delayTime + animationTime;
                            active = false;
                            break;
                        case Mode.INVERT:
                            invert = !invert;
                            // Wraps over the whole delay-plus-duration span, so the delay repeats;
                            // with delay 0.5, duration 1 and time 1.6 the clock becomes 0.1 and
                            // nothing is drawn this frame.
                            time %= (delayTime + animationTime);
                            break;
                        case Mode.LOOP:
                            // Wraps by the duration alone; with delay 0.5, duration 1 and time 1.6
                            // the clock becomes 0.6, giving t = 0.1.
                            time %= animationTime;
                            break;
                    }
                }
                // When inverted, t runs from 1 downward once time has passed delayTime.
                if (invert)
                {
                    if (time > delayTime) ApplyEffect(1 - (time - delayTime) / animationTime);
                }
                else
                {
                    // Nothing is drawn during the delay; after it t = (time - delay) / duration,
                    // so delay 0.5, duration 2 and time 1.5 give t = 0.5.
                    if (time > delayTime) ApplyEffect((time - delayTime) / animationTime);
                }
                // Reports SuspendInput on every frame the effect was active on entry, including
                // the frame it finishes; inactive effects always report false.
                return suspendInput;
            }
            return false;
        }
        #endregion

        #region Private Methods
        void HandleEvent(GuiPanel panel, GuiPanel.EventType eventType)
        {
            if (eventType == activationEvent)
            {
                Activate();
            }
            // A lost-focus event deactivates the effect unless lost focus is itself the trigger or
            // the exit mode is FINNISH.
            if (activationEvent != GuiPanel.EventType.LOST_FOCUS &&
                exitMode != ExitMode.FINNISH &&
                eventType == GuiPanel.EventType.LOST_FOCUS)
            {
                DeActivate();
            }
        }
        #endregion

        #region Serialization
        public void Serialise(BinaryWriter bw)
        {
            // Pushes names from the panel up to, but not including, the root, then pops them so
            // they are written root-side first; a chain root > menu > button writes 2, "menu",
            // "button".
            Stack<string> hierarchy = new Stack<string>();
            GuiPanel p = activatorPanel;
            while (p.Parent != null)
            {
                hierarchy.Push(p.Name);
                p = p.Parent;
            }
            bw.Write(hierarchy.Count);
            while (hierarchy.Count > 0)
            {
                bw.Write(hierarchy.Pop());
            }

            // The stack is empty again after the pops above, so it can be reused for the target
            // panel path.
            p = targetPanel;
            while (p.Parent != null)
            {
                hierarchy.Push(p.Name);
                p = p.Parent;
            }
            bw.Write(hierarchy.Count);
            while (hierarchy.Count > 0)
            {
                bw.Write(hierarchy.Pop());
            }
            // Field order here must match the reads in DeSerialise exactly, with subclass data
            // last.
            bw.Write(this.GetType().FullName);
            bw.Write((int)activationEvent);
            bw.Write((int)mode);
            bw.Write((int)exitMode);
            bw.Write(animationTime);
            bw.Write(focusPanel);
            bw.Write(suspendInput);
            bw.Write(delayTime);
            SerialiseData(bw);
        }

        protected abstract void SerialiseData(BinaryWriter bw);

        public static GuiPanelEffect DeSerialise(BinaryReader br, GuiPanel activatorPanel, GuiPanel targetPanel)
        {
            string typeName = br.ReadString();
            Assembly assembly = Assembly.GetExecutingAssembly();
            Type type = assembly.GetType(typeName);
            // Activator.CreateInstance(Type) needs a public parameterless constructor on the
            // concrete subclass, and the type must be found in the executing assembly.
            GuiPanelEffect ret = (GuiPanelEffect)Activator.CreateInstance(type);
            // Uses the property so the new effect listens to the activator panel's events.
            ret.ActivatorPanel = activatorPanel;
            ret.TargetPanel = targetPanel;
            ret.activationEvent = (GuiPanel.EventType)br.ReadInt32();
            ret.mode = (Mode)br.ReadInt32();
            ret.exitMode = (ExitMode)br.ReadInt32();
            ret.animationTime = br.ReadSingle();
            ret.focusPanel = br.ReadString();
            ret.suspendInput = br.ReadBoolean();
            ret.delayTime = br.ReadSingle();
            ret.DeSerialise(br);
            return ret;
        }

        protected abstract void DeSerialise(BinaryReader br);
        #endregion

        private string focusPanel = String.Empty;

        public abstract GuiPanelEffect Clone();
    }


}

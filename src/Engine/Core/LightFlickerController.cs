/*
 * Drives a light's colours over time as a scene-object controller. Each Update casts the object to
 * a LightSource, advances a private timer and, in one of three modes (random flicker, smooth ramp,
 * or on/off flash), writes ambient and diffuse colours picked between a start and an end colour.
 * DoSerialise and DoDeSerialise store the timings, the four colours as RGB vectors and the two
 * mode flags, in the same order. The timer itself is not serialised and starts at zero.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Belvavio.Engine.Graphics;
using Belvavio.Engine.Util;

namespace Belvavio.Engine.Core
{
    public class LightFlickerController : SceneObjectController
    {
        public LightFlickerController() : base() { }

        /// <summary>
        /// Seconds the timer must exceed before a flash, ramp or random change happens.
        /// </summary>
        private float flashDelayTime;
        public float FlashDelayTime { get { return flashDelayTime; } set { flashDelayTime = value; } }

        /// <summary>
        /// Seconds the light stays at the end colours in flash mode, and the length of each half of
        /// the ramp in interpolate mode.
        /// </summary>
        private float lightTime;
        public float LightTime { get { return lightTime; } set { lightTime = value; } }

        private Color diffuseStartColor;
        public Color DiffuseStartColor { get { return diffuseStartColor; } set { diffuseStartColor = value; } }

        private Color diffuseEndColor;
        public Color DiffuseEndColor { get { return diffuseEndColor; } set { diffuseEndColor = value; } }

        private Color ambientStartColor;
        public Color AmbientStartColor { get { return ambientStartColor; } set { ambientStartColor = value; } }

        private Color ambientEndColor;
        public Color AmbientEndColor { get { return ambientEndColor; } set { ambientEndColor = value; } }

        /// <summary>
        /// Takes precedence over interpolateLight: when set, interpolateLight is ignored.
        /// </summary>
        private bool randomFlicker;
        public bool RandomFlicker { get { return randomFlicker; } set { randomFlicker = value; } }

        private bool interpolateLight;
        public bool InterpolateLight { get { return interpolateLight; } set { interpolateLight = value; } }

        /// <summary>
        /// Seconds since the last cycle reset, shared by all three modes.
        /// </summary>
        float time;

        public override void Update(SceneObject sceneObject, float dt)
        {
            // The controller must be attached to a LightSource, or this cast throws.
            LightSource light = (LightSource)sceneObject;

            time += dt;
            if (randomFlicker)
            {
                if (time > flashDelayTime)
                {
                    // One value drives both lerps, so ambient and diffuse stay at the same point
                    // between their start and end colours; a new value is picked every
                    // flashDelayTime seconds.
                    float r = Rand.Unit();
                    light.AmbientColor = Color.Lerp(ambientStartColor, ambientEndColor, r);
                    light.DiffuseColor = Color.Lerp(diffuseStartColor, diffuseEndColor, r);
                    time = 0;
                }
            }
            else
            {
                if (interpolateLight)
                {
                    // Stays 0 (start colours) while waiting out the delay and on the frame the
                    // cycle resets.
                    float f = 0;
                    if (time > flashDelayTime)
                    {
                        float on = flashDelayTime + lightTime;          // End of light on time
                        // Ramp up over one lightTime, then down over a second. With delay 2 and
                        // lightTime 1, on is 3: time 2.5 gives f 0.5, time 3.25 gives 0.75, and
                        // time 4.1 resets the timer.
                        if (time < (on + lightTime))
                        {
                            if (time < on) f = (time - flashDelayTime) / lightTime;     // f = 0 - 1
                            else f = 1 - (time - on) / lightTime;                       
                        }
                        else
                        {
                            time = 0;
                        }
                    }
                    light.AmbientColor = Color.Lerp(ambientStartColor, ambientEndColor, f);
                    light.DiffuseColor = Color.Lerp(diffuseStartColor, diffuseEndColor, f);
                }
                else
                {
                    // Colours are only written once the delay has passed, so during the delay the
                    // light keeps whatever was last set, which after the first cycle is the start
                    // colours.
                    if (time > flashDelayTime)
                    {
                        light.AmbientColor = ambientEndColor;
                        light.DiffuseColor = diffuseEndColor;
                        // At the end of the lit period the start colours replace the end colours
                        // written just above, in the same frame.
                        if (time > flashDelayTime + lightTime)
                        {
                            time = 0;
                            light.AmbientColor = ambientStartColor;
                            light.DiffuseColor = diffuseStartColor;
                        }
                    }
                }
            }
        }

        public override string ToString()
        {
            return "LightFlickerController";
        }

        public override void DoSerialise(BinaryWriter bw)
        {
            // Channels are scaled from bytes to 0..1 and alpha is dropped, so only RGB survives a
            // save.
            Vector3 dstart = new Vector3(diffuseStartColor.R / 255f, diffuseStartColor.G / 255f, diffuseStartColor.B / 255f);
            Vector3 dend = new Vector3(diffuseEndColor.R / 255f, diffuseEndColor.G / 255f, diffuseEndColor.B / 255f);
            Vector3 astart = new Vector3(ambientStartColor.R / 255f, ambientStartColor.G / 255f, ambientStartColor.B / 255f);
            Vector3 aend = new Vector3(ambientEndColor.R / 255f, ambientEndColor.G / 255f, ambientEndColor.B / 255f);

            // Write order must match DoDeSerialise exactly.
            bw.Write(flashDelayTime);
            bw.Write(lightTime);
            VectorWriter.Write3(bw, ref dstart);
            VectorWriter.Write3(bw, ref dend);
            VectorWriter.Write3(bw, ref astart);
            VectorWriter.Write3(bw, ref aend);
            bw.Write(randomFlicker);
            bw.Write(interpolateLight);
        }

        protected override void DoDeSerialise(BinaryReader br)
        {
            Vector3 dStart = Vector3.Zero, dEnd = Vector3.Zero;
            Vector3 aStart = Vector3.Zero, aEnd = Vector3.Zero;

            flashDelayTime = br.ReadSingle();
            lightTime = br.ReadSingle();
            VectorReader.Read3(br, ref dStart);
            VectorReader.Read3(br, ref dEnd);
            VectorReader.Read3(br, ref aStart);
            VectorReader.Read3(br, ref aEnd);
            randomFlicker = br.ReadBoolean();
            interpolateLight = br.ReadBoolean();

            // The Vector3 Color constructor yields an opaque colour, so any alpha set before
            // saving comes back as fully opaque.
            diffuseStartColor = new Color(dStart);
            diffuseEndColor = new Color(dEnd);
            ambientStartColor = new Color(aStart);
            ambientEndColor = new Color(aEnd);

        }
    }
}

/*
 * Wraps a particle system in a GUI panel. Each update moves every emitter to the panel's position,
 * converted from window fractions to pixels, and each render draws the emitters after the panel
 * itself. All three construction paths (load by asset name, clone, deserialise) register the
 * system with the owning screen and set its shader's ViewProj to identity. Only the asset name is
 * serialised, so loading rebuilds the system from it.
 */
namespace Belvavio.Engine.Gui {
	using System.IO;

	using Belvavio.Engine;
	using Belvavio.Engine.Graphics;
	
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Graphics;

	public class GuiParticleSystem : GuiPanel {
		private ParticleSystem particleSystem;
		private string particleAsset;

		public ParticleSystem ParticleSystem {
			get {
				return particleSystem;
			}
		}

		public GuiParticleSystem()
		: base("GuiParticleSystem") { }

		public GuiParticleSystem(GuiParticleSystem src, bool cloneChildren)
		: base(src, cloneChildren) {
			// guiScreen has to be copied before the registration call below, which goes through
			// it.
			guiScreen = src.guiScreen;
			particleSystem = src.ParticleSystem.Clone();
			particleAsset = src.particleAsset;
			guiScreen.AddParticleSystem(particleSystem);
			particleSystem.ParticleShader.AutoParams.Clear();
			particleSystem.ParticleShader.Effect.Parameters["ViewProj"].SetValue(Matrix.Identity);
		}

		public GuiParticleSystem(string name, string particleAsset, GuiScreen screen)
		: base(name) {
			this.particleAsset = particleAsset;
			guiScreen = screen;
			particleSystem = ParticleManager.LoadSystem_NEW(particleAsset, "Gui");
			guiScreen.AddParticleSystem(particleSystem);
			particleSystem.ParticleShader.AutoParams.Clear();
			particleSystem.ParticleShader.Effect.Parameters["ViewProj"].SetValue(Matrix.Identity);
		}

		public override void Update(float dt) {
			base.Update(dt);
			foreach (ParticleEmitter e in particleSystem.Emitters) {
				// Translation is treated as a fraction of the window: 0.5 on a 1280-wide window
				// puts the emitter at x = 640.
				e.Position.X = transform.Translation.X * RenderWindow.Width;
				e.Position.Y = transform.Translation.Y * RenderWindow.Height;
				e.Position.Z = 0;
				e.Update();
				// Particle size follows the window height relative to GuiScreen.ScaleHeight, times
				// the panel's horizontal scale. A window exactly ScaleHeight tall with scale.X of
				// 1 gives 1.
				e.ParticleScale = RenderWindow.Height / (float)GuiScreen.ScaleHeight * scale.X;
			}
		}

		public override void Render(SpriteBatch sp) {
			base.Render(sp);
			foreach (ParticleEmitter e in particleSystem.Emitters) {
				e.Render();
			}
		}

		protected override void Serialise(BinaryWriter bw) {
			base.Serialise(bw);
			bw.Write(particleAsset);
		}

		protected override void DeSerialise(BinaryReader br) {
			base.DeSerialise(br);
			particleAsset = br.ReadString();
			// A name stored without the .ps extension gets it appended before the system is
			// loaded.
			if (!particleAsset.EndsWith(".ps")) {
				particleAsset += ".ps";
			}
			particleSystem = ParticleManager.LoadSystem_NEW(particleAsset, "Gui");
			// guiScreen must already be set when deserialising, because the loaded system is
			// registered with it here.
			guiScreen.AddParticleSystem(particleSystem);
			particleSystem.ParticleShader.AutoParams.Clear();
			particleSystem.ParticleShader.Effect.Parameters["ViewProj"].SetValue(Matrix.Identity);
		}

		public override string ToString() {
			return "GuiParticleSystem::" + name;
		}

		public override GuiPanel Clone(bool cloneChildren) {
			return new GuiParticleSystem(this, cloneChildren);
		}

		public void Dispose() {
			guiScreen.RemoveParticleSystem(particleSystem);
			particleSystem.Dispose();
		}
	}
}

/*
 * Abstract base for per-frame controllers that each drive one bone of one entity; subclasses
 * implement Update(dt) through the protected bone and entity references, and Active is a plain
 * stored flag.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Belvavio.Engine.Graphics
{
    public abstract class BoneController
    {
        private bool active;

        protected Bone slavedBone;
        protected Entity slavedObject;

        public bool Active
        {
            get { return this.active; }
            set { this.active = value; }
        }

        public abstract void Update(float dt);

        protected BoneController(Entity slavedObject, Bone slavedBone)
        {
            this.slavedBone = slavedBone;
            this.slavedObject = slavedObject;
        }
    }
}

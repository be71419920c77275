/*
 * A player state whose activate, deactivate and update hooks do nothing, shared through one lazily
 * created instance.
 */
namespace Belvavio.Hammerball {
    /// <summary>
    /// A dummy state that does nothing.
    /// </summary>
    public class HB_State_Blank : HB_State {
        /// <summary>
        /// Created on first access to Instance and reused afterwards.
        /// </summary>
        private static HB_State_Blank instance;
        public static HB_State_Blank Instance {
            get {
                if (instance != null) {
                    return instance;
                }
                return instance = new HB_State_Blank();
            }
        }

        public override void Activate(HB_Player player) {}

        public override void Deactivate(HB_Player player) {}

        public override void Update(float dt, HB_Player player) {}
    }
}

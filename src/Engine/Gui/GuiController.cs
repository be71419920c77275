using Microsoft.Xna.Framework;

namespace Belvavio.Engine.Gui {

    /// <summary>
    /// GUI input module.
    /// </summary>
    public abstract class GuiController {

        // Fields
        /// <summary>
        /// The root node for the controller.
        /// </summary>
        protected GuiPanel panel;

        /// <summary>
        /// The iterator to scroll through a PanelList.
        /// </summary>
        protected GuiPanel.CircularIterator indexer;

        #region Delegates
        /// <summary>
        /// Callback when an item is selected.
        /// </summary>
        public delegate void SelectItemDelegate(PlayerIndex index, GuiPanel panel);

        protected SelectItemDelegate onSelect;

        /// <summary>
        /// Callback when the back button is pressed.
        /// </summary>
        public delegate void BackDelegate(PlayerIndex index);

        protected BackDelegate onBack;

        /// <summary>
        /// Callback when the start button is pressed.
        /// </summary>
        public delegate void StartDelegate(PlayerIndex index);

        protected StartDelegate onStart;

        #endregion

        /// <summary>
        /// Handles the input for the controller.
        /// </summary>
        public abstract bool HandleInput(GuiInput input);

        // Properties
        /// <summary>
        /// Gets the assigned panel for the controller.
        /// </summary>
        public GuiPanel Panel {
            get {
                return panel;
            }
        }

        /// <summary>
        /// Gets the currently selected panel.
        /// </summary>
        public GuiPanel Current {
            get {
                return indexer.Current;
            }
        }

        #region Public Methods
        /// <summary>
        /// Registers a listener for the OnSelect callback.
        /// </summary>
        public void AddListener_OnSelect(SelectItemDelegate listener) {
            onSelect += listener;
        }

        /// <summary>
        /// Removes a listener for the OnSelect callback.
        /// </summary>
        public void RemoveListener_OnSelect(SelectItemDelegate listener) {
            onSelect -= listener;
        }

        /// <summary>
        /// Registers a listener for the OnBack callback.
        /// </summary>
        public void AddListener_OnBack(BackDelegate listener) {
            onBack += listener;
        }

        /// <summary>
        /// Removes a listener for the OnBack callback.
        /// </summary>
        public void RemoveListener_OnBack(BackDelegate listener) {
            onBack -= listener;
        }

        /// <summary>
        /// Registers a listener for the OnStart callback.
        /// </summary>
        public void AddListener_OnStart(StartDelegate listener) {
            onStart += listener;
        }

        /// <summary>
        /// Removes a listener for the OnStart callback.
        /// </summary>
        public void RemoveListener_OnStart(StartDelegate listener) {
            onStart -= listener;
        }
        #endregion

        #region Constructors
        protected GuiController(GuiPanel panel) {
            this.panel = panel;

            //Register Iterator
            indexer = panel.GetCircularIterator();
        }
        #endregion

        #region Core
        /// <summary>
        /// Activates the controller.
        /// </summary>
        public virtual void Activate() {
            // Gives focus to the initial item; an empty panel has no current item.
            if (indexer.Current != null) {
                indexer.Current.OnFocus();
            }
        }
        /// <summary>
        /// Call after the panel's children change, because the iterator was taken from the panel at
        /// construction.
        /// </summary>
        public void RebuildIndexer() {
            indexer = panel.GetCircularIterator();
        }
        #endregion
    }
}

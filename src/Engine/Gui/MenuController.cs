using System;

using Microsoft.Xna.Framework;

using Belvavio.Engine.Core;

namespace Belvavio.Engine.Gui {
    /// <summary>
    /// GUI input module for a vertical menu.
    /// </summary>
    public class MenuController : GuiController {
        // Fields
        /// <summary>
        /// The index of the controller.
        /// </summary>
        private PlayerIndex playerIndex;

        #region Delegates
        /// <summary>
        /// Callback when the X button is pressed.
        /// </summary>
        public delegate void ButtonXDelegate(PlayerIndex index);

        /// <summary>
        /// Callback when the Y button is pressed.
        /// </summary>
        public delegate void ButtonYDelegate(PlayerIndex index);

        /// <summary>
        /// Callback when the selection changed.
        /// </summary>
        public delegate void SelectionChanged(PlayerIndex index, GuiPanel panel);

        private SelectionChanged onSelectionChanged;
        protected ButtonXDelegate onXButton;
        protected ButtonYDelegate onYButton;
        #endregion

        // Properties
        /// <summary>
        /// Gets the player index.
        /// </summary>
        public PlayerIndex PlayerIndex {
            get {
                return playerIndex;
            }
            set {
                playerIndex = value;
            }
        }

        #region Public Methods
        /// <summary>
        /// Registers a listener for the OnXButton callback.
        /// </summary>
        public void AddListener_OnXButton(ButtonXDelegate listener) {
            onXButton += listener;
        }

        /// <summary>
        /// Registers a listener for the OnYButton callback.
        /// </summary>
        public void AddListener_OnYButton(ButtonYDelegate listener) {
            onYButton += listener;
        }

        /// <summary>
        /// Removes a listener for the OnXButton callback.
        /// </summary>
        public void RemoveListener_OnXButton(ButtonXDelegate listener) {
            onXButton -= listener;
        }

        /// <summary>
        /// Removes a listener for the OnYButton callback.
        /// </summary>
        public void RemoveListener_OnYButton(ButtonYDelegate listener) {
            onYButton -= listener;
        }
        #endregion

        #region Constructors
        public MenuController(GuiPanel panel, PlayerIndex playerIndex) : base(panel) {
            PlayerIndex = playerIndex;
        }
        #endregion

        #region Core
        /// <summary>
        /// Registers a listener for the OnSelectionChanged callback.
        /// </summary>
        /// <param name="onSelectionChanged">
        /// A <see cref="SelectionChanged"/>
        /// </param>
        public void AddListener_OnSelectionChanged(SelectionChanged onSelectionChanged) {
            this.onSelectionChanged += onSelectionChanged;
        }

        /// <summary>
        /// Removes a listener for the OnSelectionChanged callback.
        /// </summary>
        /// <param name="onSelectionChanged">
        /// A <see cref="SelectionChanged"/>
        /// </param>
        public void RemoveListener_OnSelectionChanged(SelectionChanged onSelectionChanged) {
            this.onSelectionChanged -= onSelectionChanged;
        }

        /// <summary>
        ///  Handles the input for the controller.
        /// </summary>
        public override bool HandleInput(GuiInput input) {
            // At most one action is handled per call, and it always reports the input as consumed.
            GuiInput.Action j = input.GetControllerAction(playerIndex);

            // Down moves forward and up moves back through a circular list, so either end wraps
            // round.
            if (j == GuiInput.Action.DOWN) {
                indexer.MoveNext();

                if (indexer.Current != null) {
                    indexer.Current.OnFocus();
                    if (onSelectionChanged != null) {
                        onSelectionChanged(playerIndex, indexer.Current);
                    }
                }
                return true;
            }

            if (j == GuiInput.Action.UP) {
                indexer.MovePrev();

                if (indexer.Current != null) {
                    indexer.Current.OnFocus();
                    if (onSelectionChanged != null) {
                        onSelectionChanged(playerIndex, indexer.Current);
                    }
                }
                return true;
            }

            if (j == GuiInput.Action.SELECT) {
                if (indexer.Current != null) {
                    indexer.Current.OnSelect();
                }

                // The select callback fires even with no current item, so listeners can receive a
                // null panel.
                if (onSelect != null) {
                    onSelect(playerIndex, indexer.Current);
                }
            }

            if (j == GuiInput.Action.BACK)
                if (onBack != null) {
                    onBack(playerIndex);
                }

            if (j == GuiInput.Action.START) {
                if (onStart != null) {
                    onStart(playerIndex);
                }
            }

            if (j == GuiInput.Action.X) {
                if (onXButton != null) {
                    onXButton(playerIndex);
                }
            }

            if (j == GuiInput.Action.Y) {
                if (onYButton != null) {
                    onYButton(playerIndex);
                }
            }
            return true;
        }

        /// <summary>
        /// Forces a selection onto the panel list
        /// </summary>
        public void Select(int index) {
            // Assumes the index names an existing item, because Current is used without a null
            // check.
            indexer.MoveTo(index);
            indexer.Current.OnFocus();
            if (onSelectionChanged != null) {
                onSelectionChanged(playerIndex, indexer.Current);
            }
        }
        #endregion
    }
}

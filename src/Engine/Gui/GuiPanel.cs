/*
 * Keeps a tree of GUI panels, where each panel stores its children in a dictionary keyed by child
 * name and holds a back-reference to its parent. AddChild, the Parent and Name setters and the
 * remove methods keep that back-reference and the dictionary keys in step with each panel's name.
 * Update runs top-down: each panel builds its transform from its own scale, rotation and
 * parent-relative position, multiplies in the parent's transform from the same pass, then updates
 * its enabled children. Render and DrawPanels use that transform afterwards. Serialisation writes
 * a panel, its subclass data and then its children recursively, and DeSerialiseAll reads them back
 * in the same order, creating each panel by reflection.
 */
namespace Belvavio.Engine.Gui {
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Belvavio.Engine.Graphics;
    using Belvavio.Engine.Util;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;

    public class GuiPanel {
        /// <summary>
        /// Handlers receive the panel the event concerns and the kind of event; all handlers are
        /// combined into one multicast delegate per panel.
        /// </summary>
        public delegate void EventListener(GuiPanel panel, EventType eventType);

        public enum Align { NONE = 0, DOWN_LEFT, DOWN_CENTER, DOWN_RIGHT, LEFT_CENTER, CENTER, RIGHT_CENTER, TOP_LEFT, TOP_CENTER, TOP_RIGHT }

        public enum EventType { FOCUS = 0, LOST_FOCUS, ACTIVATE, DEACTIVATE, NEW_CHILD, SELECT, PROGRESS_DONE, EFFECT }

        /// <summary>
        /// Takes a snapshot of one panel's direct children, sorted by SelectIndex, and cycles
        /// through it with wrap-around. Children with a negative SelectIndex are left out. Later
        /// changes to the children are not seen.
        /// </summary>
        public class CircularIterator {
            private SortedList<int, GuiPanel> collection;
            private int index;

            public CircularIterator(GuiPanel parent) {
                collection = new SortedList<int, GuiPanel>(parent.NumChildren);
                foreach (GuiPanel panel in parent) {
                    if (panel.selectIndex >= 0) {
                        // SortedList.Add throws ArgumentException when two siblings share the same
                        // non-negative SelectIndex.
                        collection.Add(panel.selectIndex, panel);
                    }
                }
            }

            public GuiPanel Current {
                get {
                    // The index starts at 0, so Current is the lowest SelectIndex at first; it is
                    // null only when the snapshot is empty.
                    if (index < 0 || index >= collection.Count) {
                        return null;
                    }
                    return collection.Values[index];
                }
            }

            public void MoveNext() {
                // With 3 entries, the index goes 2 to 3 and wraps to 0. On an empty snapshot the
                // index never wraps, and Current stays null.
                index++;
                if (index == collection.Count) {
                    index = 0;
                }
            }

            public void MovePrev() {
                // With 3 entries, the index goes 0 to -1 and wraps to 2. On an empty snapshot it
                // becomes -1, and Current returns null.
                index--;
                if (index < 0) {
                    index = collection.Count - 1;
                }
            }

            /// <summary>
            /// Wraps any index into range, for example with Count 3: -1 gives 3 + (-1 % 3) = 2; -3
            /// gives 3 + 0 = 3, which the second check turns into 0; and 7 gives 1. When the
            /// snapshot is empty, the modulo divides by zero and throws DivideByZeroException.
            /// </summary>
            public void MoveTo(int index) {
                if (index < 0) {
                    index = collection.Count + (index % collection.Count);
                }
                if (index >= collection.Count) {
                    index = index % collection.Count;
                }
                this.index = index;
            }
        }

        ///Static data

        ///Public Static data
        public static bool ShowPanels;


        /// Instance Variables
        protected GuiScreen guiScreen;
        private bool disableEffects = false;
        private bool enabled = true;
        /// <summary>
        /// Final transform for sprite batch, Read-Only
        /// </summary>
        protected Matrix transform;
        /// <summary>
        /// Parent of this GUIPanel
        /// </summary>
        protected GuiPanel parent;
        /// <summary>
        /// Name of this GUIPanel
        /// </summary>
        protected string name;
        /// <summary>
        /// Position relative to parents top left corner, or 
        /// screen if no parent is present.
        /// </summary>
        protected Vector2 position;
        /// <summary>
        /// Scale multiplies down the tree through DerivedScale and is built into the transform in
        /// Update. It is not part of DerivedWidth or DerivedHeight.
        /// </summary>
        protected Vector2 scale = Vector2.One;
        protected float rotation;
        protected Vector2 origin;
        /// <summary>
        /// Width and height are fractions of the parent's derived size, or of the window for a
        /// root, because DrawPanels multiplies by the window size. For example, a root of 0.5 with
        /// a child of 0.5 gives the child a DerivedWidth of 0.25.
        /// </summary>
        protected float width = 1.0f;
        protected float height = 1.0f;
        /// <summary>
        /// AddChild sets this to the parent's depth plus 0.01 when increaseDepth is true. Otherwise
        /// it is kept, and it is saved by SerialiseAll.
        /// </summary>
        protected float depth = 0;
        /// <summary>
        /// Used only by DrawPanels as the fill color of each panel's quad.
        /// </summary>
        private Color panelColor = new Color(255, 0, 0, 50);
        /// <summary>
        /// Sort key for CircularIterator; only values of 0 or more take part.
        /// </summary>
        protected int selectIndex = -1;
        private Align align = Align.NONE;
        /// <summary>
        /// Each key must equal the child's name field; AddChild and the Name setter keep them
        /// matched.
        /// </summary>
        protected Dictionary<string, GuiPanel> children;
        /// <summary>
        /// This is null when no listener is attached, which is why every raiser checks for null
        /// first.
        /// </summary>
        protected EventListener eventListeners;

        /// <summary>
        /// Gets or sets value whether to show or hide GuiPanel.
        /// </summary>
        public virtual bool Enabled {
            get {
                return enabled;
            }
            set {
                enabled = value;
            }
        }
        /// <summary>
        /// Gets or sets value whether to nullify panel effects
        /// like 3D translation and rotation
        /// </summary>
        public bool DisableEffects {
            get {
                return disableEffects;
            }
            set {
                disableEffects = value;
            }
        }
        /// <summary>
        /// Gets final transform
        /// </summary>
        public Matrix Transform {
            get {
                return transform;
            }
        }
        /// <summary>
        /// Gets final position of the the panel's center.
        /// </summary>
        public Vector2 DerivedCenterPosition {
            // Reads the translation of the transform from the last Update, so it is stale until
            // Update runs, and it ignores rotation. For example, translation (0.5, 0.5), origin
            // (0.5, 0.5), derived size 0.2 and scale 1 give 0.5 - 0.1 + 0.1 = 0.5 on each axis.
            get {
                Vector2 scale = DerivedScale;
                float scaledWidth = DerivedWidth * scale.X;
                float scaledHeight = DerivedHeight * scale.Y;
                return
                    new Vector2(transform.Translation.X - (origin.X * scaledWidth) + (scaledWidth * 0.5f),
                                 transform.Translation.Y - (origin.Y * scaledHeight) + (scaledHeight * 0.5f));
            }
        }
        /// <summary>
        /// Gets derived position
        /// </summary>
        public Vector2 DerivedPosition {
            get {
                // This is a plain sum of raw positions, not scaled by parent sizes. For example,
                // (0.1, 0) under a root at (0.5, 0) gives (0.6, 0).
                if (parent == null) {
                    return position;
                } else {
                    // Adds up the whole parent chain, as rotation and origin do, so the cost grows
                    // with depth on every call.
                    return position + parent.DerivedPosition;
                }
            }
        }
        /// <summary>
        /// Gets derived rotation
        /// </summary>
        public float DerivedRotation {
            get {
                if (parent == null) {
                    return rotation;
                } else {
                    // Rotations add up the chain; for example, 0.2 under a parent with 0.3 gives
                    // 0.5 radians.
                    return rotation + parent.DerivedRotation;
                }
            }
        }
        /// <summary>
        /// Gets derived origin
        /// </summary>
        public Vector2 DerivedOrigin {
            get {
                if (parent == null) {
                    return origin;
                } else {
                    return origin + parent.DerivedOrigin;
                }
            }
        }
        /// <summary>
        /// Gets derived scale
        /// </summary>
        public Vector2 DerivedScale {
            get {
                if (parent == null) {
                    return scale;
                } else {
                    // Multiplies each component up the chain; for example, (2, 1) under (0.5, 0.5)
                    // gives (1, 0.5).
                    return scale * parent.DerivedScale;
                }
            }
        }
        /// <summary>
        /// Gets derived width
        /// </summary>
        public float DerivedWidth {
            get {
                if (parent == null) {
                    return width;
                } else {
                    // A product of the fractions up the chain, so 0.5 under 0.5 under a root of 1
                    // gives 0.25.
                    return width * parent.DerivedWidth;
                }
            }
        }
        /// <summary>
        /// Gets derived height
        /// </summary>
        public float DerivedHeight {
            get {
                if (parent == null) {
                    return height;
                } else {
                    return height * parent.DerivedHeight;
                }
            }
        }
        /// <summary>
        /// Gets first level panel, that has no parent.
        /// </summary>
        /// <returns>Root-most panel</returns>
        public GuiPanel GetGrandRoot() {
            GuiPanel parent = this;
            // Follows parent links until it reaches a panel with no parent; the result is this
            // panel itself when it has no parent.
            while (parent.parent != null) {
                parent = parent.parent;
            }
            return parent;
        }

        /// <summary>
        /// Gets or sets GUIPanel parent.
        /// </summary>
        public GuiPanel Parent {
            get {
                return parent;
            }
            set {
                // AddChild sets parent and may rename this panel if a sibling already uses the
                // name.
                if (parent == null) {
                    if (value != null) {
                        value.AddChild(this, false);
                    }
                } else {
                    // First detaches from the old parent under that parent's lock, so the old
                    // dictionary no longer holds this name. Setting null stops here and raises no
                    // event.
                    lock (parent.children) {
                        parent.children.Remove(name);
                    }
                    parent = null;
                    if (value != null) {
                        value.AddChild(this, false);
                    }
                }
            }
        }

        /// <summary>
        /// Gets number of children.
        /// </summary>
        public int NumChildren {
            get {
                return children.Count;
            }
        }

        /// <summary>
        /// Gets or sets name.
        /// </summary>
        public string Name {
            get {
                return name;
            }
            set {
                // Re-keys the entry under the parent's lock so the dictionary key follows the new
                // name. Unlike AddChild, no numeric suffix is added, and Dictionary.Add throws
                // ArgumentException if a sibling already has the name.
                if (parent != null) {
                    lock (parent.children) {
                        parent.children.Remove(name);
                        name = value;
                        parent.children.Add(name, this);
                    }
                } else {
                    name = value;
                }
            }
        }
        /// <summary>
        /// Gets or sets position (X, Y).
        /// </summary>
        public Vector2 Position {
            get {
                return position;
            }
            set {
                position = value;
            }
        }
        /// <summary>
        /// Gets or sets scale (X, Y).
        /// </summary>
        public Vector2 Scale {
            get {
                return scale;
            }
            set {
                scale = value;
            }
        }
        /// <summary>
        /// Gets or sets rotation (X, Y).
        /// This is centered along the anchor.
        /// Align this object middle for proper results.
        /// </summary>
        public float Rotation {
            get {
                return rotation;
            }
            set {
                rotation = value;
            }
        }

        /// <summary>
        /// Gets or sets origin of panel.
        /// This is the anchor to preform transforms, and rotation.
        /// </summary>
        public Vector2 Origin {
            get {
                return origin;
            }
            set {
                origin = value;
            }
        }
        /// <summary>
        /// Gets or sets width of panel (0-1).
        /// Use this as an anchor system to place 
        /// other panels correctly when resizing window.
        /// </summary>
        public float Width {
            get {
                return width;
            }
            set {
                width = value;
            }
        }
        /// <summary>
        /// Gets or sets height of panel (0-1).
        /// Use this as an anchor system to place 
        /// other panels correctly when resizing window.
        /// </summary>
        public float Height {
            get {
                return height;
            }
            set {
                height = value;
            }
        }
        /// <summary>
        /// Stored and saved; AddChild can set it to 0.01 above the parent.
        /// </summary>
        public float Depth {
            get {
                return depth;
            }
            set {
                depth = value;
            }
        }
        /// <summary>
        /// Order key for CircularIterator. A negative value leaves the panel out, and two siblings
        /// with the same value make the iterator's constructor throw.
        /// </summary>
        public int SelectIndex {
            get {
                return selectIndex;
            }
            set {
                selectIndex = value;
            }
        }
        /// <summary>
        /// Write-only; DrawPanels reads it.
        /// </summary>
        public Color PanelColor {
            set {
                panelColor = value;
            }
        }
        /// <summary>
        /// Aligns panel to a corner of the sceen. All children
        /// auto-align as well.
        /// </summary>
        public Align AlignPanel {
            set {
                // Each case sets position and origin to the same fraction, so that point of the
                // panel lands on the matching point of the parent. For example, TOP_RIGHT (1, 0)
                // puts the panel's right edge on the parent's right edge. NONE matches no case and
                // leaves position and origin as they were.
                align = value;
                switch (align) {
                    case Align.CENTER: {
                            position = Vector2.One * 0.5f;
                            origin = Vector2.One * 0.5f;
                            break;
                        }
                    case Align.TOP_LEFT: {
                            position = Vector2.Zero;
                            origin = Vector2.Zero;
                            break;
                        }
                    case Align.TOP_RIGHT: {
                            position = new Vector2(1.0f, 0.0f);
                            origin = new Vector2(1.0f, 0.0f);
                            break;
                        }
                    case Align.TOP_CENTER: {
                            position = new Vector2(0.5f, 0.0f);
                            origin = new Vector2(0.5f, 0.0f);
                            break;
                        }
                    case Align.DOWN_RIGHT: {
                            position = new Vector2(1.0f, 1.0f);
                            origin = new Vector2(1.0f, 1.0f);
                            break;
                        }
                    case Align.DOWN_LEFT: {
                            position = new Vector2(0.0f, 1.0f);
                            origin = new Vector2(0.0f, 1.0f);
                            break;
                        }
                    case Align.DOWN_CENTER: {
                            position = new Vector2(0.5f, 1.0f);
                            origin = new Vector2(0.5f, 1.0f);
                            break;
                        }
                    case Align.LEFT_CENTER: {
                            position = new Vector2(0, 0.5f);
                            origin = new Vector2(0, 0.5f);
                            break;
                        }
                    case Align.RIGHT_CENTER: {
                            position = new Vector2(1, 0.5f);
                            origin = new Vector2(1, 0.5f);
                            break;
                        }
                }
            }
            get {
                return align;
            }
        }
        /// <summary>
        /// Gets a new circular iterator for this level only.
        /// </summary>
        /// <returns>CirculaIterator (Non-Recursive)</returns>
        public CircularIterator GetCircularIterator() {
            return new CircularIterator(this);
        }


        public IEnumerator<GuiPanel> GetEnumerator() {
            // Having a public GetEnumerator lets foreach run over a panel. The lock covers only
            // creating the enumerator, not the iteration. A Dictionary enumerator throws
            // InvalidOperationException if children change during the loop, and its order is not
            // specified.
            lock (children) {
                return children.Values.GetEnumerator();
            }
        }

        /// <summary>
        /// Gets new depth-first enumerable panel collection.
        /// </summary>
        public IEnumerable<GuiPanel> DepthFirst {
            get {
                // Yields in pre-order and lazily: this panel comes first, then each child's whole
                // subtree. Each item passes through one nested iterator per level, so deep trees
                // cost more per item.
                yield return this;
                foreach (GuiPanel panel in this) {
                    foreach (GuiPanel innerPanel in panel.DepthFirst) {
                        yield return innerPanel;
                    }
                }
            }
        }


        /// <summary>
        /// Indexer.
        /// </summary>
        /// <param name="key"></param>
        /// <returns>Child panel</returns>
        public GuiPanel this[string key] {
            get {
                // Throws KeyNotFoundException for a missing name; GetChild returns null instead.
                lock (children) {
                    return children[key];
                }
            }
        }
        /// <summary>
        /// Indexer.
        /// </summary>
        /// <param name="index"></param>
        /// <returns>Child panel</returns>
        public GuiPanel this[int index] {
            get {
                // A linear walk in dictionary enumeration order. A negative index or an index past
                // the end never reaches zero, so null is returned.
                foreach (GuiPanel panel in this) {
                    if (index-- == 0) {
                        return panel;
                    }
                }
                return null;
            }
        }
        /// <summary>
        /// Adds an event listener.
        /// </summary>
        /// <param name="listener">Listener</param>
        public void AddListener(EventListener listener) {
            // Combines into the multicast delegate. Adding the same handler twice makes it run
            // twice, and a removal takes away one occurrence.
            eventListeners += listener;
        }
        /// <summary>
        /// Removes an event listener.
        /// </summary>
        /// <param name="listener">Listener</param>
        public void RemoveListener(EventListener listener) {
            eventListeners -= listener;
        }
        public void OnFocus() {
            // Listeners run in order on the calling thread, and an exception in one stops the ones
            // after it. These raisers fire only when a caller invokes them.
            if (eventListeners != null) {
                eventListeners.Invoke(this, EventType.FOCUS);
            }
        }
        public void OnDeactivate() {
            if (eventListeners != null) {
                eventListeners.Invoke(this, EventType.DEACTIVATE);
            }
        }
        public void OnLostFocus() {
            if (eventListeners != null) {
                eventListeners.Invoke(this, EventType.LOST_FOCUS);
            }
        }
        public void OnSelect() {
            if (eventListeners != null) {
                eventListeners.Invoke(this, EventType.SELECT);
            }
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">Unique Name</param>
        /// <param name="parent">Parent</param>
        public GuiPanel(string name, GuiPanel parent) {
            // The name and the children dictionary are set before AddChild, because AddChild keys
            // the parent's dictionary by the name and may add a suffix to it. NEW_CHILD listeners
            // also receive this panel.
            this.name = name;
            position = Vector2.Zero;
            origin = Vector2.Zero;
            children = new Dictionary<string, GuiPanel>();
            if (parent != null) {
                parent.AddChild(this, false);
            }
        }
        /// <summary>
        /// Constructor
        /// </summary>
        public GuiPanel()
            : this("Panel") {
        }
        /// <summary>
        /// Constructor with name.
        /// </summary>
        /// <param name="name">Name</param>
        public GuiPanel(string name) {
            // This panel has no parent and no screen until it is added with AddChild.
            this.name = name;
            position = Vector2.Zero;
            origin = Vector2.Zero;
            children = new Dictionary<string, GuiPanel>();
        }
        protected GuiPanel(GuiPanel src, bool cloneChildren) {
            // Copies the shared fields; the transform is not copied and is recomputed by the next
            // Update.
            name = src.Name;
            enabled = src.enabled;
            position = src.position;
            origin = src.origin;
            scale = src.scale;
            Rotation = src.rotation;
            panelColor = src.panelColor;
            width = src.width;
            height = src.height;
            align = src.align;
            children = new Dictionary<string, GuiPanel>();
            selectIndex = src.selectIndex;
            // Set before the children are cloned, because AddChild copies this panel's screen onto
            // each child clone.
            guiScreen = src.guiScreen;
            // Delegate.Clone copies only the invocation list, so the clone calls the same handlers
            // on the same targets.
            eventListeners = src.eventListeners != null ? (EventListener)src.eventListeners.Clone() : null;
            foreach (GuiPanel innerPanel in src) {
                // Each child goes through its own virtual Clone so that subclass fields are copied
                // too. AddChild then makes this panel the clone's parent.
                AddChild(innerPanel.Clone(cloneChildren), false);
            }
            depth = src.depth;
        }
        /// <summary>
        /// Adds a child panel
        /// </summary>
        /// <param name="panel">Panel to add, with unique name</param>
        public void AddChild(GuiPanel panel, bool increaseDepth) {
            // Detaches the panel from any former parent first, so it is never held in two
            // dictionaries at once.
            if (panel.parent != null) { //Has parent
                lock (panel.parent.children) {
                    panel.parent.children.Remove(panel.name);
                }
            }
            panel.parent = this;
            if (increaseDepth) {
                panel.depth = depth + 0.01f;
            }

            // Makes the name unique among siblings by adding a counter to the original name. For
            // example, with "Button" and "Button0" already taken, the panel becomes "Button1".
            int count = 0;
            string name = panel.name;
            lock (children) {
                while (children.ContainsKey(name)) {
                    name = panel.name + count.ToString();
                    ++count;
                }
            }
            // The stored name must match the dictionary key, so the panel's name is rewritten
            // before the insert.
            panel.name = name;
            lock (children) {
                children.Add(panel.name, panel);
            }
            if (eventListeners != null) {
                // The new child, not this parent, is passed as the panel argument.
                eventListeners.Invoke(panel, EventType.NEW_CHILD);
            }
            // Only the added panel's own screen is set; its descendants keep the screen they
            // already had.
            panel.guiScreen = guiScreen;
        }
        /// <summary>
        /// Renders all panels.
        /// </summary>
        public void DrawPanels() {
            // The corners are built in local units with the origin fraction as the pivot, then put
            // through the transform from the last Update. They are scaled to pixels by the window
            // size. For example, a 1x1 root with origin 0 and an identity transform on an 800x600
            // window gives corners (0,0), (0,600), (800,0) and (800,600).
            float scaledOriginX = (origin.X * DerivedWidth);
            float scaledOriginY = (origin.Y * DerivedHeight);
            Vector3 topLeft = Vector3.Transform(new Vector3(-scaledOriginX, -scaledOriginY, 0), transform);
            Vector3 bottomLeft = Vector3.Transform(new Vector3(-scaledOriginX, DerivedHeight - (scaledOriginY), 0), transform);
            Vector3 topRight = Vector3.Transform(new Vector3(DerivedWidth - scaledOriginX, -scaledOriginY, 0), transform);
            Vector3 bottomRight = Vector3.Transform(new Vector3(DerivedWidth - scaledOriginX, DerivedHeight - (scaledOriginY), 0), transform);
            topLeft.X *= RenderWindow.Width;
            topLeft.Y *= RenderWindow.Height;
            bottomLeft.X *= RenderWindow.Width;
            bottomLeft.Y *= RenderWindow.Height;
            topRight.X *= RenderWindow.Width;
            topRight.Y *= RenderWindow.Height;
            bottomRight.X *= RenderWindow.Width;
            bottomRight.Y *= RenderWindow.Height;
            LineRenderer.Instance.DrawScreenQuad(topLeft, bottomLeft, topRight, bottomRight, panelColor);
            // Unlike Render and Update, this recurses into disabled children too.
            foreach (GuiPanel panel in this) {
                panel.DrawPanels();
            }
        }
        /// <summary>
        /// Removes a child panel
        /// </summary>
        /// <param name="panel">Panel</param>
        public void RemoveChild(GuiPanel panel) {
            // Removes the entry by name, then Parent = null runs the setter, which removes the
            // name again (doing nothing the second time) and clears the back-reference.
            lock (children) {
                if (children.ContainsKey(panel.Name)) {
                    children.Remove(panel.Name);
                }
            }
            panel.Parent = null;
        }
        /// <summary>
        /// Removes this panel.
        /// </summary>
        /// <param name="removeChildren">Whether to also remove children</param>
        public void Remove(bool removeChildren) {
            if (removeChildren) {
                // Clears only this panel's dictionary and each direct child's dictionary; levels
                // deeper than that are not touched.
                foreach (GuiPanel panel in this) {
                    lock (panel.children) {
                        panel.children.Clear();
                    }
                }
                lock (children) {
                    children.Clear();
                }
            }
            if (parent != null) { //Has parent
                lock (parent.children) {
                    // ContainsValue scans the parent's dictionary, so this panel is unhooked only
                    // when it is really listed there. The parent field is cleared only in that
                    // case.
                    if (parent.children.ContainsValue(this)) {
                        parent.children.Remove(name);
                        parent = null;
                    }
                }
            }
        }
        public GuiPanel GetChild(String name) {
            // Returns null for a missing name, where the string indexer would throw.
            lock (children) {
                return children.ContainsKey(name) ? children[name] : null;
            }
        }
        /// <summary>
        /// Converts this instance to a string.
        /// </summary>
        /// <returns>String</returns>
        public override string ToString() {
            return "Panel::" + name;
        }
        /// <summary>
        /// Renders all children and this panel.
        /// </summary>
        /// <param name="sp">XNA SpriteBatch</param>
        public virtual void Render(SpriteBatch sp) {
            // Draws nothing itself and only passes the call down, skipping disabled children
            // together with their whole subtrees. An override that draws must call the base method
            // to keep its children rendered.
            lock (children) {
                foreach (KeyValuePair<string, GuiPanel> keyPair in children) {
                    if (keyPair.Value.enabled) {
                        keyPair.Value.Render(sp);
                    }
                }
            }
        }
        /// <summary>
        /// Updates all children and this panel.
        /// </summary>
        /// <param name="dt">Time Interval</param>
        public virtual void Update(float dt) {
            // Builds scale times rotation, which has no translation. Writing M41 to M43 then gives
            // scale, rotation and translation in XNA's row-vector order.
            transform = Matrix.CreateScale(scale.X, scale.Y, 1);
            transform *= Matrix.CreateRotationZ(rotation);
            if (parent != null) {
                // For a child, the position is measured from the parent's top-left in parent-size
                // fractions. For example, with a parent DerivedWidth of 0.5 and an origin.X of
                // 0.5, a position.X of 1 gives 0.5 - 0.25 = 0.25, which is the parent's right
                // edge.
                transform.M41 = (position.X * parent.DerivedWidth) - (parent.origin.X * parent.DerivedWidth);
                transform.M42 = (position.Y * parent.DerivedHeight) - (parent.origin.Y * parent.DerivedHeight);
                transform.M43 = 0;
                // The parent's transform must already be current; it is, because a parent computes
                // its own transform before it updates its children.
                transform *= parent.transform;
            } else {
                // A root uses its position as it is, with no origin offset.
                transform.M41 = position.X;
                transform.M42 = position.Y;
                transform.M43 = 0;
            }

            lock (children) {
                foreach (KeyValuePair<string, GuiPanel> keyPair in children) {
                    // Disabled children and their subtrees keep their previous transforms.
                    if (keyPair.Value.enabled) {
                        keyPair.Value.Update(dt);
                    }
                }
            }
        }
        /// <summary>
        /// Serialises this panel, and all children with specified filename
        /// </summary>
        /// <param name="filename">Filename</param>
        public void Serialise(String filename) {
            // FileMode.Create overwrites any existing file. The leading name is a header that
            // DeSerialise(filename) reads and then discards.
            FileStream fs = new FileStream(filename, FileMode.Create);
            System.IO.BinaryWriter bw = new System.IO.BinaryWriter(fs);
            bw.Write(name);
            SerialiseAll(bw);
            fs.Close();
        }
        /// <summary>
        /// Internal Serialisation. Serializes all child classes with
        /// the same function.
        /// </summary>
        /// <param name="bw">BinaryWriter to stream to</param>
        public void SerialiseAll(BinaryWriter bw) {
            // The field order here must match DeSerialiseAll exactly. The type's full name comes
            // first so that the right class can be created when reading.
            bw.Write(GetType().FullName);
            bw.Write(name);
            bw.Write(enabled);
            VectorWriter.Write2(bw, ref position);
            VectorWriter.Write2(bw, ref scale);
            VectorWriter.Write2(bw, ref origin);
            bw.Write(rotation);
            bw.Write(width);
            bw.Write(height);
            bw.Write(depth);
            bw.Write(selectIndex);
            // Subclass data sits between the base fields and the child count, and DeSerialiseAll
            // calls the DeSerialise hook at the same point.
            Serialise(bw); //Specific serialistion to child panels
            // The count is written before the children are enumerated, so the number of records
            // that follow must equal it.
            bw.Write(children.Count);
            foreach (GuiPanel panel in this) {
                panel.SerialiseAll(bw);
            }
        }
        /// <summary>
        /// Serialise for child panels.
        /// </summary>
        /// <param name="bw"></param>
        protected virtual void Serialise(BinaryWriter bw) {
        }
        /// <summary>
        /// De-serialise for child panels.
        /// </summary>
        /// <param name="br"></param>
        protected virtual void DeSerialise(BinaryReader br) {
        }
        public static GuiPanel DeSerialise(String filename, GuiScreen screen) {
            // Reads the whole file into memory and parses it from a read-only MemoryStream.
            FileStream fs = File.OpenRead(filename);
            byte[] data = new byte[fs.Length];
            fs.Read(data, 0, data.Length);
            fs.Close();
            System.IO.MemoryStream ms = new System.IO.MemoryStream(data, false);
            System.IO.BinaryReader br = new System.IO.BinaryReader(ms);
            br.ReadString(); //Name of GUIScreen to load
            return DeSerialiseAll(br, screen);
        }

        public static GuiPanel DeSerialiseAll(BinaryReader br, GuiScreen screen) {
            String objType = br.ReadString();
            Assembly asm = Assembly.GetExecutingAssembly();
            // Looks the type up only in the assembly that holds GuiPanel. If it is not found,
            // GetType returns null and CreateInstance throws. The type needs a public
            // parameterless constructor, so an abstract type such as ColoredPanel cannot be
            // created directly.
            Type gType = asm.GetType(objType);
            GuiPanel panel = (GuiPanel)Activator.CreateInstance(gType);
            // Fields are assigned directly. Any clash between sibling names is resolved only
            // later, when AddChild adds a numeric suffix.
            panel.name = br.ReadString();
            panel.enabled = br.ReadBoolean();
            panel.position = VectorReader.Read2(br);
            panel.scale = VectorReader.Read2(br);
            panel.origin = VectorReader.Read2(br);
            panel.Rotation = br.ReadSingle();
            panel.width = br.ReadSingle();
            panel.height = br.ReadSingle();
            panel.depth = br.ReadSingle();
            panel.selectIndex = br.ReadInt32();
            panel.guiScreen = screen;
            // The subclass reads its own data here, mirroring the Serialise hook.
            panel.DeSerialise(br);
            int numKids = br.ReadInt32();
            for (int g = 0; g < numKids; ++g) {
                // Children are read recursively and added in file order, each inheriting this
                // screen from AddChild.
                panel.AddChild(DeSerialiseAll(br, screen), false);
            }
            return panel;
        }
        /// <summary>
        /// Subclasses override this to return their own type through their copy constructor;
        /// otherwise the clone is a plain GuiPanel.
        /// </summary>
        public virtual GuiPanel Clone(bool cloneChildren) {
            return new GuiPanel(this, cloneChildren);
        }

        internal void ClearAllChildren() {
            // Empties this panel's dictionary directly; the children's own parent fields are not
            // changed.
            children.Clear();
        }
    }
    /// <summary>
    /// Adds a tint color to a panel and stores it through the subclass serialisation hook.
    /// </summary>
    public abstract class ColoredPanel : GuiPanel {
        protected Color color = Color.White;
        public Vector4 ImageColor {
            get {
                // The color is stored as bytes, so values set through a Vector4 come back rounded
                // to steps of 1/255.
                return color.ToVector4();
            }
            set {
                color = new Color(value);
            }
        }
        /// <summary>
        /// The default name is "ColorPanel"; AddChild may still add a suffix to it.
        /// </summary>
        public ColoredPanel()
            : base("ColorPanel") {
        }
        public ColoredPanel(string name)
            : base(name) {
        }
        public ColoredPanel(string name, GuiPanel parent)
            : base(name, parent) {
        }
        public ColoredPanel(ColoredPanel src, bool cloneChildren)
            : base(src, cloneChildren) {
            // The base copies the shared fields and clones the children; only the color is left to
            // copy here.
            color = src.color;
        }

        /// <summary>
        /// Converts instance to string representation.
        /// </summary>
        /// <returns>String</returns>
        public override string ToString() {
            return "ColoredPanel::" + name;
        }

        protected override void Serialise(BinaryWriter bw) {
            // Writes the color as four floats. DeSerialise must read the same four floats in the
            // same place, and subclasses that extend these hooks have to call the base versions to
            // keep the color.
            Vector4 cV = color.ToVector4();
            VectorWriter.Write4(bw, ref cV);
        }
        protected override void DeSerialise(BinaryReader br) {
            // Reads back the four floats written by Serialise and converts them to a Color.
            color = new Color(VectorReader.Read4(br));
        }
    }
}

/*
 * Shows a tree of caller-supplied objects in a WinForms TreeView and keeps it in step with the
 * data through callbacks set by the nested Configurator. Each TreeNode carries a Node in its Tag
 * that holds its object and the Visible/Dependent wrappers that fill in text, images, check state,
 * font and children. Each new node starts with one placeholder child, so it can be expanded before
 * its subobjects are loaded; real children are filled in by Node.updateSubnodes. When
 * events_enabled is true, the user's selection, expansion and check clicks are cancelled or passed
 * to the data callbacks (Node.Expanded for expansion) instead of changing the tree directly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Dependency;
using DependencyCollections;
using FLib;
using NExtensions;
using TreeNode = System.Windows.Forms.TreeNode;

namespace CymeVia.WinForms
{
    public class AppTreeView : AppControl, IControl
    {
        #region External data

        /// <summary>
        /// Marker object for the placeholder child under each unloaded node; Node compares against
        /// it by reference and builds no wrappers for it.
        /// </summary>
        public object Expander = string.Empty;

        /// <summary>
        /// Per-object callbacks stored by the Configurator; each Node reads them when it is built,
        /// so they must be set before nodes are created.
        /// </summary>
        Func<object, IEnumerable<object>> mGetSubobjects;
        Func<object, string> mGetNodeText;
        Func<object, bool> mIsChecked;
        Func<object, Font, Font> mGetNodeFont;

        /// <summary>
        /// Wrappers around updateRootNodes, updateSelectedPath and the ImageList setter, built by
        /// the Configurator.
        /// </summary>
        Visible mRootObjects;
        Visible mPath;
        Visible mImageList;
        Action<IEnumerable<object>> mSetCurrentPath;
        Action<object, bool> mRequestCheckObject;
        Func<object, Either<string, int>> mGetObjectImageKey;

        IContainer components;
        /// <summary>
        /// The hosted tree view, created in InitializeComponent and filled to the control's size on
        /// Load.
        /// </summary>
        TreeView Core;

        [Browsable(true), EditorBrowsable(EditorBrowsableState.Always), DefaultValue(null)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public ImageList ImageList
        {
            get { return Core.ImageList; }
            set { Core.ImageList = value; }
        }

        [Browsable(true), EditorBrowsable(EditorBrowsableState.Always), DefaultValue(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool HideSelection
        {
            get { return Core.HideSelection; }
            set { Core.HideSelection = value; }
        }

        public override ControlConfigurator GetConfigurator()
        {
            return new Configurator { Control = this };
        }

        #endregion
        #region Events

        /// <summary>
        /// The native expand is cancelled; setting Expanded lets the node's mSubnodesV wrapper load
        /// the children and then call TreeNode.Expand itself.
        /// </summary>
        void beforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            if (events_enabled)
            {
                e.Cancel = true;
                update(() => ((Node)e.Node.Tag).Expanded = true);
            }
        }

        /// <summary>
        /// The native collapse is not cancelled; only the Expanded flag is cleared, so mSubnodesV
        /// stops loading that node's children.
        /// </summary>
        void beforeCollapse(object sender, TreeViewCancelEventArgs e)
        {
            if (events_enabled)
                update(() => ((Node)e.Node.Tag).Expanded = false);
        }

        /// <summary>
        /// The native selection is cancelled and the clicked node's object path from the root is
        /// handed to mSetCurrentPath, e.g. clicking child b under root a passes [a, b]; the
        /// highlight is then set by updateSelectedPath.
        /// </summary>
        void beforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            if (events_enabled)
            {
                e.Cancel = true;
                if (mSetCurrentPath != null)
                    mSetCurrentPath(((Node)e.Node.Tag).GetPathToNode(e.Node));
            }
        }

        /// <summary>
        /// The check change is cancelled and the data is asked to give the object the opposite of
        /// its current check state; mChecked then sets the box from mIsChecked.
        /// </summary>
        void beforeCheck(object sender, TreeViewCancelEventArgs e)
        {
            if (events_enabled)
            {
                e.Cancel = true;
                if (mRequestCheckObject != null)
                    mRequestCheckObject(((Node)e.Node.Tag).Object, !e.Node.Checked);
            }
        }

        #endregion
        #region Differential updaters

        protected override internal void suspendPaint()
        {
            Core.BeginUpdate();
        }

        protected override internal void resumePaint()
        {
            Core.EndUpdate();
        }

        /// <summary>
        /// Builds a TreeNode for obj with a single placeholder child tagged with Expander; the
        /// placeholder makes the tree draw an expand glyph before any subobjects are known.
        /// </summary>
        TreeNode createNode(object obj)
        {
            var dummy = new TreeNode();
            dummy.Tag = new Node(this, dummy, Expander);
            var tvNode = new TreeNode(string.Empty, new[] { dummy });
            tvNode.Tag = new Node(this, tvNode, obj);
            return tvNode;
        }

        /// <summary>
        /// Disposes the Node tags of a removed subtree depth-first, children before parent; nodes
        /// whose Tag is not a Node are skipped.
        /// </summary>
        static void disposeTree(TreeNode tvNode)
        {
            foreach (TreeNode child in tvNode.Nodes)
                disposeTree(child);
            if (tvNode.Tag is Node)
                ((Node)tvNode.Tag).Dispose();
        }

        /// <summary>
        /// Does nothing while the control is hidden. Root objects and existing nodes are keyed by
        /// the object itself, new objects get nodes from createNode, and removed nodes are taken
        /// out of Core.Nodes and their subtrees disposed.
        /// </summary>
        void updateRootNodes(Func<IEnumerable<object>> getRootObjects)
        {
            if (Visible)
                DependentList.StableUpdate<object, object, TreeNode>(
                        0,
                        srcCollection: getRootObjects(),
                        srcKeySelector: Func.Identity,
                        dstCollection: Core.Nodes.Cast<TreeNode>(),
                        dstKeySelector: n => ((Node)n.Tag).Object,
                        insertItem: createNode,
                        getItem: pos => Core.Nodes[pos],
                        insert: Core.Nodes.Insert,
                        deleteItems: nn => nn.Iter(n => { Core.Nodes.Remove(n); disposeTree(n); }),
                        updateItem: null);
        }

        void updateSelectedPath(Func<IEnumerable<object>> getPath)
        {
            update(() =>
            {
                // Root nodes are brought up to date first, because followPath searches Core.Nodes.
                mRootObjects.OnGet();
                var path = getPath();
                if (path.Any())
                {
                    // The matched chain is built before any subnodes are refreshed, so it only
                    // reaches as deep as children already loaded; e.g. path [a, b, c] with a and b
                    // present but c not yet loaded selects b.
                    var result = followPath(path, Core.Nodes).ToList();
                    result.Iter(n => n.UpdateSubnodes());

                    // If the first path object is not among the roots, nothing matches and the
                    // selection is cleared, as for an empty path.
                    if (result.Any())
                        Core.SelectedNode = result.Last().TreeNode;
                    else
                        Core.SelectedNode = null;
                }
                else
                    Core.SelectedNode = null;
            });
        }

        /// <summary>
        /// Lazily yields the Node matching each path element in turn, descending into that node's
        /// children; objects are compared with == on object, i.e. by reference, and the walk stops
        /// at the first element with no match.
        /// </summary>
        IEnumerable<Node> followPath(IEnumerable<object> path, TreeNodeCollection nodes)
        {
            var node = nodes
                .OfType<TreeNode>()
                .Select(tvNode => (Node)tvNode.Tag)
                .FirstOrDefault(n => n.Object == path.First());
            if (node != null)
            {
                yield return node;
                if (path.Skip(1).Any())
                    foreach (var nn in followPath(path.Skip(1), node.TreeNode.Nodes))
                        yield return nn;
            }
        }
        #endregion
        #region Configurator

        class Configurator : CommonConfigurator<AppTreeView>
        {
            /// <summary>
            /// List and Groups install the same root updater, and List and Group both set the
            /// subobject callback, so whichever is called last wins.
            /// </summary>
            public override void List(Func<IEnumerable<object>> getRootObjects)
            {
                Control.mRootObjects = new Visible(() => Control.updateRootNodes(getRootObjects), null);
            }

            public override void List(Func<object, IEnumerable<object>> getSubobjects)
            {
                Control.mGetSubobjects = getSubobjects;
            }

            public override void Groups(Func<IEnumerable<object>> getRootObjects)
            {
                Control.mRootObjects = new Visible(() => Control.updateRootNodes(getRootObjects), null);
            }

            public override void Group(Func<object, IEnumerable<object>> getSubobjects)
            {
                Control.mGetSubobjects = getSubobjects;
            }

            public override void text(Func<object, string> getNodeText)
            {
                Control.mGetNodeText = getNodeText;
            }

            public override void Path(Func<IEnumerable<object>> getPath)
            {
                Control.mPath = new Visible(() => Control.updateSelectedPath(getPath), null);
            }

            public override void SetPath(Action<IEnumerable<object>> setPath)
            {
                Control.mSetCurrentPath = setPath;
            }

            public override void ImageKey(Func<object, Either<string, int>> getImageKey)
            {
                Control.mGetObjectImageKey = getImageKey;
            }

            public override void ImageList(Func<object> getImageList)
            {
                Control.mImageList = new Visible(() => Control.ImageList = (ImageList)getImageList(), null);
            }

            public override void IsChecked(Func<object, bool> isChecked)
            {
                Control.mIsChecked = isChecked;
                // Configuring a check-state source is what turns on the tree view's check boxes.
                Control.Core.CheckBoxes = true;
            }

            public override void RequestCheckObject(Action<object, bool> requestCheckObject)
            {
                Control.mRequestCheckObject = requestCheckObject;
            }

            public override void Font(Func<object, Font, Font> getFont)
            {
                Control.mGetNodeFont = getFont;
            }
        }

        #endregion
        #region Constructor

        public AppTreeView()
        {
            InitializeComponent();
        }

        void load(object sender, EventArgs e)
        {
            Core.Dock = DockStyle.Fill;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        void InitializeComponent()
        {
            Core = new TreeView();
            SuspendLayout();
            Core.HideSelection = false;
            Core.Location = new Point(48, 65);
            Core.Name = "Core";
            Core.Size = new Size(191, 165);
            Core.TabIndex = 0;
            Core.BeforeCheck += beforeCheck;
            Core.BeforeCollapse += beforeCollapse;
            Core.BeforeExpand += beforeExpand;
            Core.BeforeSelect += beforeSelect;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(Core);
            Name = "AppTreeView";
            Size = new Size(320, 322);
            Load += load;
            ResumeLayout(false);
        }

        #endregion
        #region class Node

        /// <summary>
        /// Per-TreeNode state: the shown object, its expanded flag and the wrappers that push text,
        /// images, check state, font and children into the TreeNode.
        /// </summary>
        class Node : IDisposable
        {
            internal readonly object Object;
            internal readonly TreeNode TreeNode;
            /// <summary>
            /// Starts false, so a node's children are not loaded until it is first expanded.
            /// </summary>
            readonly Independent<bool> mExpanded = false.ToIndependent();

            readonly AppTreeView mOwner;
            readonly Visible mText;
            readonly Dependent mSubnodes;
            readonly Visible mImage;
            readonly Visible mSelectedImage;
            readonly Visible mChecked;
            readonly Visible mSubnodesV;
            readonly Visible mGetFont;

            internal Node(AppTreeView owner, TreeNode node, object obj)
            {
                Object = obj;
                mOwner = owner;
                TreeNode = node;

                // The placeholder node gets no wrappers, so all its wrapper fields stay null and
                // Dispose has nothing to release.
                if (Object != mOwner.Expander)
                {
                    mText = new Visible(updateText, null);
                    mSubnodes = new Dependent(updateSubnodes, null);

                    // Children are fetched through mSubnodes only while Expanded is true, and the
                    // node is expanded in code right after, because beforeExpand cancelled the
                    // native expand.
                    mSubnodesV = new Visible(() => mOwner.update(() => { if (Expanded) { mSubnodes.OnGet(); TreeNode.Expand(); } }));

                    // Image wrappers are built only if an image-key callback was set before this
                    // node was created; Either.Do chooses between setting a key and setting an
                    // index.
                    if (mOwner.mGetObjectImageKey != null)
                        mImage = new Visible(() => mOwner.mGetObjectImageKey(obj).
                                                  Do(imageKey => TreeNode.ImageKey = imageKey,
                                                     imageIndex => TreeNode.ImageIndex = imageIndex));

                    if (mOwner.mGetObjectImageKey != null)
                        mSelectedImage = new Visible(() => mOwner.mGetObjectImageKey(obj).
                                                          Do(imageKey => TreeNode.SelectedImageKey = imageKey,
                                                             imageIndex => TreeNode.SelectedImageIndex = imageIndex));

                    // Writing Checked raises BeforeCheck, so the write goes through the owner's
                    // update.
                    if (mOwner.mIsChecked != null)
                        mChecked = new Visible(() => mOwner.update(() => TreeNode.Checked = mOwner.mIsChecked(obj)));

                    if (mOwner.mGetNodeFont != null)
                        mGetFont = new Visible(() => TreeNode.NodeFont = mOwner.mGetNodeFont(Object, mOwner.Font));
                }
            }

            /// <summary>
            /// Releases each wrapper that was built; null fields belong to the placeholder or to
            /// callbacks that were not configured.
            /// </summary>
            public void Dispose()
            {
                if (mText != null) mText.Dispose();
                if (mChecked != null) mChecked.Dispose();
                if (mSubnodes != null) mSubnodes.Dispose();
                if (mSubnodesV != null) mSubnodesV.Dispose();
                if (mImage != null) mImage.Dispose();
                if (mSelectedImage != null) mSelectedImage.Dispose();
                if (mGetFont != null) mGetFont.Dispose();
            }

            /// <summary>
            /// Walks up through Parent and inserts at the front, so the result runs root first; the
            /// node argument is used, not this Node's own TreeNode.
            /// </summary>
            internal List<object> GetPathToNode(TreeNode node)
            {
                var result = new List<object>();
                do
                {
                    result.Insert(0, ((Node)node.Tag).Object);
                    node = node.Parent;
                }
                while (node != null);
                return result;
            }

            internal bool Expanded
            {
                get { return mExpanded; }
                set { mExpanded.Value = value; }
            }

            /// <summary>
            /// Returns this so calls can be chained.
            /// </summary>
            internal Node UpdateSubnodes()
            {
                mSubnodes.OnGet();
                return this;
            }

            void updateText()
            {
                if (mOwner.mGetNodeText != null)
                    TreeNode.Text = mOwner.mGetNodeText(Object);
            }

            /// <summary>
            /// Skipped while the owner is hidden or has no subobject callback.
            /// GetPathToNode(...).Last() is this node's own object. Children are keyed by object;
            /// the placeholder's key is Expander, and removed children are disposed with their
            /// subtrees.
            /// </summary>
            void updateSubnodes()
            {
                if (mOwner.Visible)
                    if (mOwner.mGetSubobjects != null)
                        DependentList.StableUpdate<object, object, TreeNode>(
                                0,
                                srcCollection: mOwner.mGetSubobjects(GetPathToNode(TreeNode).Last()),
                                srcKeySelector: Func.Identity,
                                dstCollection: TreeNode.Nodes.OfType<TreeNode>(),
                                dstKeySelector: n => ((Node)n.Tag).Object,
                                insertItem: mOwner.createNode,
                                getItem: pos => TreeNode.Nodes[pos],
                                insert: TreeNode.Nodes.Insert,
                                deleteItems: nn => nn.Iter(n => { TreeNode.Nodes.Remove(n); disposeTree(n); }),
                                updateItem: null);
            }
        }

        #endregion
    }
}

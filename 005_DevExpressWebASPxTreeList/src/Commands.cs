namespace DevExpress.Web.ASPxTreeList {
    using System;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.ComponentModel;
    using System.Drawing.Design;
    using DevExpress.Web.Internal;
    using DevExpress.Utils.Design;

    /// <summary>
    /// A column whose cells show command buttons rather than data. The built-in button objects are
    /// created once per column, and the collection holds the custom ones.
    /// </summary>
    public class TreeListCommandColumn : TreeListColumn {
        /// <summary>
        /// These fields are only assigned in the constructor and are exposed through read-only
        /// properties, so callers always configure these same instances.
        /// </summary>
        TreeListCommandColumnButton editButton, newButton, deleteButton, updateButton, cancelButton, applyFilterButton, clearFilterButton, recoverButton;
        TreeListCommandColumnCustomButtonCollection customButtons;

        /// <summary>
        /// Passes an empty caption, so GetCaption falls back to "#" until a caption is set.
        /// </summary>
        public TreeListCommandColumn() : this(string.Empty) { }
        /// <summary>
        /// Every button receives this column as its owner. Edit, New and Delete use the base button
        /// class, whose Visible defaults to false. Update, Cancel, ApplyFilter, ClearFilter and
        /// Recover use subclasses whose Visible defaults to true.
        /// </summary>
        public TreeListCommandColumn(string caption) {
            this.editButton = new TreeListCommandColumnButton(this, TreeListCommandColumnButtonType.Edit);
            this.newButton = new TreeListCommandColumnButton(this, TreeListCommandColumnButtonType.New);
            this.deleteButton = new TreeListCommandColumnButton(this, TreeListCommandColumnButtonType.Delete);
            // The field is typed as the base button, but the instance is the subclass, so its
            // overridden Visible with a true default is what callers see.
            this.updateButton = new TreeListCommandColumnUpdateButton(this);
            this.cancelButton = new TreeListCommandColumnCancelButton(this);
            this.applyFilterButton = new TreeListCommandColumnApplyFilterButton(this);
            this.clearFilterButton = new TreeListCommandColumnClearFilterButton(this);
            this.recoverButton = new TreeListCommandColumnRecoverButton(this);
            // An empty string here means GetCaption returns "#".
            this.Caption = caption;
            this.customButtons = new TreeListCommandColumnCustomButtonCollection(this);
        }

        [
        Description("Gets the Edit button's settings.")
        ]
        [Category("Buttons")]
        [NotifyParentProperty(true)]
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [AutoFormatDisable]
        public TreeListCommandColumnButton EditButton {
            // There is no setter, so the designer serializes this button's contents as an inner
            // property instead of replacing the object.
            get { return this.editButton; }
        }

        [
        Description("Gets the New button's settings.")
        ]
        [Category("Buttons")]
        [NotifyParentProperty(true)]
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [AutoFormatDisable]
        public TreeListCommandColumnButton NewButton {
            get { return this.newButton; }
        }

        [
        Description("Gets the Delete button's settings.")
        ]
        [Category("Buttons")]
        [NotifyParentProperty(true)]
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [AutoFormatDisable]
        public TreeListCommandColumnButton DeleteButton {
            get { return this.deleteButton; }
        }

        [
        Description("Gets the Update button's settings.")
        ]
        [Category("Buttons")]
        [NotifyParentProperty(true)]
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [AutoFormatDisable]
        public TreeListCommandColumnButton UpdateButton {
            get { return this.updateButton; }
        }

        [
        Description("Gets the Cancel button's settings.")
        ]
        [Category("Buttons")]
        [NotifyParentProperty(true)]
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [AutoFormatDisable]
        public TreeListCommandColumnButton CancelButton {
            get { return this.cancelButton; }
        }

        [
        Description("Gets the Applyl command button's settings.")
        ]
        [Category("Buttons")]
        [NotifyParentProperty(true)]
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [AutoFormatDisable]
        public TreeListCommandColumnButton ApplyFilterButton {
            get { return this.applyFilterButton; }
        }

        [
        Description("Gets the Clear button settings.")
        ]
        [Category("Buttons")]
        [NotifyParentProperty(true)]
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [AutoFormatDisable]
        public TreeListCommandColumnButton ClearFilterButton {
            get { return this.clearFilterButton; }
        }

        [
        Description("Gets the Recover button's settings.")
        ]
        [Category("Buttons")]
        [NotifyParentProperty(true)]
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [AutoFormatDisable]
        public TreeListCommandColumnButton RecoverButton {
            get { return this.recoverButton; }
        }

        [
        Description("Gets or sets the command button's type."),
        Category("Buttons"),
        NotifyParentProperty(true),
        DefaultValue(ButtonType.Link),
        AutoFormatDisable
        ]
        public ButtonType ButtonType {
            // Returns Link when no value has been stored.
            get { return this.GetEnumProperty("ButtonType", ButtonType.Link); }
            set {
                // Skipping equal values avoids a column change notification when nothing changes.
                // For example, setting Link on a new column does nothing.
                if(this.ButtonType == value) return;
                this.SetEnumProperty("ButtonType", ButtonType.Link, value);
                this.OnColumnChanged();
            }
        }

        [
        Description("Gets or sets whether the New button is displayed within the command column's header."),
        Category("Buttons"),
        NotifyParentProperty(true),
        DefaultValue(false),
        AutoFormatDisable
        ]
        public bool ShowNewButtonInHeader {
            get { return this.GetBoolProperty("ShowNewButtonInHeader", false); ; }
            set {
                if(this.ShowNewButtonInHeader == value) return;
                // The default passed here must match the getter's default and the DefaultValue
                // attribute, so that both read the same unset state.
                this.SetBoolProperty("ShowNewButtonInHeader", false, value);
                this.OnColumnChanged();
            }
        }
        [
        Description("Gets the collection of custom buttons."),
        Category("Buttons"),
        NotifyParentProperty(true),
        MergableProperty(false),
        PersistenceMode(PersistenceMode.InnerProperty),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
        AutoFormatDisable,
        TypeConverter(typeof(UniversalCollectionTypeConverter))
        ]
        public TreeListCommandColumnCustomButtonCollection CustomButtons {
            // The collection is created in the constructor and bound to this column, so edits to
            // it notify this column.
            get { return this.customButtons; }
        }

        /// <summary>
        /// Base settings are copied first. If the source is not a command column, only those base
        /// settings are copied. Button settings are copied into the existing button objects, so the
        /// fields keep pointing at buttons owned by this column.
        /// </summary>
        public override void Assign(CollectionItem source) {
            base.Assign(source);
            TreeListCommandColumn commandColumn = source as TreeListCommandColumn;
            if(commandColumn == null) return;
            this.EditButton.Assign(commandColumn.EditButton);
            this.NewButton.Assign(commandColumn.NewButton);
            this.DeleteButton.Assign(commandColumn.DeleteButton);
            this.UpdateButton.Assign(commandColumn.UpdateButton);
            this.CancelButton.Assign(commandColumn.CancelButton);
            this.ApplyFilterButton.Assign(commandColumn.ApplyFilterButton);
            this.ClearFilterButton.Assign(commandColumn.ClearFilterButton);
            this.RecoverButton.Assign(commandColumn.RecoverButton);
            // These go through the property setters, so a differing value raises OnColumnChanged,
            // while an equal one is skipped.
            this.ShowNewButtonInHeader = commandColumn.ShowNewButtonInHeader;
            this.ButtonType = commandColumn.ButtonType;
            // The custom buttons collection copies its contents from the source's collection
            // rather than sharing it.
            this.CustomButtons.Assign(commandColumn.CustomButtons);
        }
        /// <summary>
        /// Adds all eight built-in buttons and the custom button collection to the base list, so
        /// their nested settings take part in this column's view state.
        /// </summary>
        protected override IStateManager[] GetStateManagedObjects() {
            return ViewStateUtils.GetMergedStateManagedObjects(base.GetStateManagedObjects(), this.EditButton, this.NewButton,
               this.DeleteButton, this.UpdateButton, this.CancelButton, this.ApplyFilterButton, this.ClearFilterButton, this.CustomButtons, this.RecoverButton);
        }
        /// <summary>
        /// For example, a caption of "Actions" returns "Actions", while a null or empty caption
        /// returns "#".
        /// </summary>
        protected internal override string GetCaption() {
            if(!string.IsNullOrEmpty(base.Caption)) return base.Caption;
            return "#";         
        }
    }
    /// <summary>
    /// Holds the settings of one built-in command button: its image, styles, text and visibility.
    /// Its Type is fixed by the constructor.
    /// </summary>
    public class TreeListCommandColumnButton : PropertiesBase {
        TreeListCommandColumnButtonType type;
        ImageProperties image;
        ButtonControlStyles styles;

        /// <summary>
        /// The styles are created for the column's TreeList as it is at construction time.
        /// </summary>
        public TreeListCommandColumnButton(TreeListCommandColumn column, TreeListCommandColumnButtonType type)
            : base(column) {
            this.type = type;
            this.image = new ImageProperties();
            // Unlike the custom button, this passes the owning tree list into the styles.
            this.styles = new ButtonControlStyles(column.TreeList);
        }

        /// <summary>
        /// Hidden from the designer and not serialized, because the value comes only from the
        /// constructor and has no setter.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public TreeListCommandColumnButtonType Type {
            get { return this.type; }
        }
        [
        Description("Gets the settings of an image displayed within the button."),
        Category("Appearance"),
        NotifyParentProperty(true),
        PersistenceMode(PersistenceMode.InnerProperty),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content)
        ]
        public ImageProperties Image {
            get { return this.image; }
        }
        [
        Description("Provides access to the style settings that control the appearance of command buttons."),
        Category("Appearance"),
        NotifyParentProperty(true),
        PersistenceMode(PersistenceMode.InnerProperty),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content)
        ] 
        public ButtonControlStyles Styles {
            get { return this.styles; }
        }
        [
        Description("Gets or sets the button's text."),
        Category("Appearance"),
        NotifyParentProperty(true),
        DefaultValue(""),
        Localizable(true)
        ]
        public string Text {
            // Returns an empty string when no text has been stored.
            get { return this.GetStringProperty("Text", string.Empty); }
            set {
                if(this.Text == value) return;
                this.SetStringProperty("Text", string.Empty, value);
                this.Changed();
            }
        }

        /// <summary>
        /// Virtual so that subclasses can change only the default. Here the default is false, which
        /// is what the Edit, New and Delete buttons get.
        /// </summary>
        [
        Description("Gets or sets whether the button is displayed within command column cells."),
        Category("Appearance"),
        NotifyParentProperty(true),
        DefaultValue(false)
        ]
        public virtual bool Visible {
            get { return this.GetBoolProperty("Visible", false); }
            set {
                // An unchanged value returns early, so Changed is not raised.
                if(this.Visible == value) return;
                this.SetBoolProperty("Visible", false, value);
                this.Changed();
            }
        }
        /// <summary>
        /// Returns null if the owner is not a TreeListCommandColumn.
        /// </summary>
        protected TreeListCommandColumn Column {
            get { return this.Owner as TreeListCommandColumn; }
        }
        /// <summary>
        /// Type is not copied, so the target keeps the type it was built with. Visible is read and
        /// written through the virtual property, so each subclass applies its own default.
        /// </summary>
        public override void Assign(PropertiesBase source) {
            base.Assign(source);
            TreeListCommandColumnButton button = source as TreeListCommandColumnButton;
            if(button == null) return;
            this.Image.Assign(button.Image);
            // Styles are copied with CopyFrom into this button's existing styles object.
            this.Styles.CopyFrom(button.Styles);
            this.Visible = button.Visible;
            this.Text = button.Text;
        }
        /// <summary>
        /// Image and Styles are added so that their state is tracked along with this button.
        /// </summary>
        protected override IStateManager[] GetStateManagedObjects() {
            return ViewStateUtils.GetMergedStateManagedObjects(base.GetStateManagedObjects(),
                this.Image, this.Styles);
        }
        /// <summary>
        /// Returns an empty string no matter how the button is configured.
        /// </summary>
        public override string ToString() {
            return string.Empty;
        }
    }
    /// <summary>
    /// Differs from the base button only by its Update type and by Visible defaulting to true.
    /// </summary>
    public class TreeListCommandColumnUpdateButton : TreeListCommandColumnButton {
        public TreeListCommandColumnUpdateButton(TreeListCommandColumn column)
            : base(column, TreeListCommandColumnButtonType.Update) {
        }
        [
        Description("Gets or sets whether the update button is displayed within command column cells."),
        Category("Appearance"),
        NotifyParentProperty(true),
        DefaultValue(true)
        ]
        public override bool Visible {
            // The default true is used in both the getter and the setter, so an unset value reads
            // as visible.
            get { return this.GetBoolProperty("Visible", true); }
            set {
                if(this.Visible == value) return;
                this.SetBoolProperty("Visible", true, value);
                this.Changed();
            }
        }
    }
    /// <summary>
    /// Differs from the base button only by its Cancel type and by Visible defaulting to true.
    /// </summary>
    public class TreeListCommandColumnCancelButton : TreeListCommandColumnButton {
        public TreeListCommandColumnCancelButton(TreeListCommandColumn column)
            : base(column, TreeListCommandColumnButtonType.Cancel) {
        }
        [
        Description("Gets or sets whether the cancel button is displayed within command column cells."),
        Category("Appearance"),
        NotifyParentProperty(true),
        DefaultValue(true)
        ]
        public override bool Visible {
            // The default true is passed to both the getter and the setter so that both read the
            // same unset state.
            get { return this.GetBoolProperty("Visible", true); }
            set {
                if(this.Visible == value) return;
                this.SetBoolProperty("Visible", true, value);
                this.Changed();
            }
        }
    }

    /// <summary>
    /// Differs from the base button only by its Recover type and by Visible defaulting to true.
    /// </summary>
    public class TreeListCommandColumnRecoverButton : TreeListCommandColumnButton {
        public TreeListCommandColumnRecoverButton(TreeListCommandColumn column)
            : base(column, TreeListCommandColumnButtonType.Recover) {
        }
        [
        Description("Specifies the Recover command button's visibility state."),
        Category("Appearance"),
        NotifyParentProperty(true),
        DefaultValue(true)
        ]
        public override bool Visible {
            // An unset value reads as true, which matches the DefaultValue attribute.
            get { return this.GetBoolProperty("Visible", true); }
            set {
                if (this.Visible == value) return;
                this.SetBoolProperty("Visible", true, value);
                this.Changed();
            }
        }
    }
    
    /// <summary>
    /// Differs from the base button only by its ApplyFilter type and by Visible defaulting to true.
    /// </summary>
    public class TreeListCommandColumnApplyFilterButton : TreeListCommandColumnButton {
        public TreeListCommandColumnApplyFilterButton(TreeListCommandColumn column)
            : base(column, TreeListCommandColumnButtonType.ApplyFilter) {
        }
        [
        Description("Gets or sets whether the Apply button is displayed within command column cells."),
        Category("Appearance"),
        NotifyParentProperty(true),
        DefaultValue(true)
        ]
        public override bool Visible {
            // An unset value reads as true, which matches the DefaultValue attribute.
            get { return this.GetBoolProperty("Visible", true); }
            set {
                if(this.Visible == value) return;
                this.SetBoolProperty("Visible", true, value);
                this.Changed();
            }
        }
    }
    /// <summary>
    /// Differs from the base button only by its ClearFilter type and by Visible defaulting to true.
    /// </summary>
    public class TreeListCommandColumnClearFilterButton : TreeListCommandColumnButton {
        public TreeListCommandColumnClearFilterButton(TreeListCommandColumn column)
            : base(column, TreeListCommandColumnButtonType.ClearFilter) {
        }
        [
        Description("Gets or sets whether the Clear button is displayed within command column cells."),
        Category("Appearance"),
        NotifyParentProperty(true),
        DefaultValue(true)
        ]
        public override bool Visible {
            // An unset value reads as true, which matches the DefaultValue attribute.
            get { return this.GetBoolProperty("Visible", true); }
            set {
                if(this.Visible == value) return;
                this.SetBoolProperty("Visible", true, value);
                this.Changed();
            }
        }
    }
    
    /// <summary>
    /// A user-defined button stored as a collection item. It carries an ID, text, a visibility
    /// mode, an image and styles, and it reports changes through its collection's column.
    /// </summary>
    public class TreeListCommandColumnCustomButton : CollectionItem {
        ImageProperties image;
        ButtonControlStyles styles;
        public TreeListCommandColumnCustomButton() {
            // The image is given this button as its owner.
            this.image = new ImageProperties(this);
            // Styles are created with a null owner, unlike built-in buttons, which pass the
            // column's tree list.
            this.styles = new ButtonControlStyles(null);
        }

        [
        Description("Gets or sets a value that specifies in which nodes the custom button is displayed."),
        Category("Appearance"),
        NotifyParentProperty(true),
        DefaultValue(TreeListCustomButtonVisibility.BrowsableNode)
        ]
        public TreeListCustomButtonVisibility Visibility {
            // Returns BrowsableNode when no value has been stored.
            get { return this.GetEnumProperty("Visibility", TreeListCustomButtonVisibility.BrowsableNode); }
            set {
                if(this.Visibility == value) return;
                this.SetEnumProperty("Visibility", TreeListCustomButtonVisibility.BrowsableNode, value);
                // This calls the private Changed below, so the change reaches a column only
                // through an owning collection.
                this.Changed();
            }
        }

        [
        Description("Gets or sets the button's text."),
        Category("Appearance"),
        NotifyParentProperty(true),
        DefaultValue(""),
        Localizable(true)
        ]
        public string Text {
            // Returns an empty string when no text has been stored.
            get { return this.GetStringProperty("Text", string.Empty); }
            set {
                if(this.Text == value) return;
                this.SetStringProperty("Text", string.Empty, value);
                this.Changed();
            }
        }
        [
        Description("Gets the settings of an image displayed within the custom button."),
        Category("Appearance"),
        PersistenceMode(PersistenceMode.InnerProperty),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
        NotifyParentProperty(true)
        ]
        public ImageProperties Image {
            get { return this.image; }
        }
        [
        Description("Provides access to the style settings that control the appearance of custom command buttons."),
        Category("Appearance"),
        PersistenceMode(PersistenceMode.InnerProperty),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
        NotifyParentProperty(true)
        ] 
        public ButtonControlStyles Styles {
            get { return this.styles; }
        }
        /// <summary>
        /// Decides visibility for a row, given whether that row is being edited. For example, a
        /// BrowsableNode button is shown for isEditRow false and hidden for true, and an
        /// EditableNode button does the reverse.
        /// </summary>
        protected internal bool IsVisible(bool isEditRow) {
            switch(Visibility) {
                case TreeListCustomButtonVisibility.Hidden:
                    return false;
                case TreeListCustomButtonVisibility.EditableNode:
                    return isEditRow;
                case TreeListCustomButtonVisibility.BrowsableNode:
                    return !isEditRow;
            }
            // Any Visibility value not matched above shows the button in every row.
            return true;
        }        

        [
        Description("Gets or sets a value that identifies the custom button."),
        Category("Behavior"),
        DefaultValue(""),
        NotifyParentProperty(true),
        Localizable(false)
        ]
        public string ID {
            // Returns an empty string when no ID has been stored.
            get { return this.GetStringProperty("ID", string.Empty); }
            set {
                if(this.ID == value) return;
                this.SetStringProperty("ID", string.Empty, value);
                // An unchanged ID returns early above, so no change notification is raised.
                this.Changed();
            }
        }
        /// <summary>
        /// Image and Styles are added so their state is tracked along with this item.
        /// </summary>
        protected override IStateManager[] GetStateManagedObjects() {
            return ViewStateUtils.GetMergedStateManagedObjects(base.GetStateManagedObjects(),
                this.Image, this.Styles);
        }
        /// <summary>
        /// Copies Visibility, Text and ID through their setters, so each differing value raises a
        /// change. Image and Styles are copied into the existing objects.
        /// </summary>
        public override void Assign(CollectionItem source) {
            base.Assign(source);
            TreeListCommandColumnCustomButton button = source as TreeListCommandColumnCustomButton;
            if (button == null) return;
            this.Visibility = button.Visibility;
            this.Text = button.Text;
            this.ID = button.ID;
            this.Image.Assign(button.Image);
            this.Styles.CopyFrom(button.Styles);
        }
        /// <summary>
        /// Notifies only when this item sits in a custom button collection. An item not yet added
        /// to one raises nothing.
        /// </summary>
        void Changed() {
            TreeListCommandColumnCustomButtonCollection collection = Collection as TreeListCommandColumnCustomButtonCollection;
            if(collection != null) collection.Column.OnColumnChanged();
        }
        /// <summary>
        /// Uses Text as the identifier when ID is empty. For example, ID "" and Text "Copy" gives
        /// "Copy". If both are empty, the result is empty.
        /// </summary>
        protected internal string GetID() {
            if(!string.IsNullOrEmpty(ID)) return ID;
            return Text;
        }
        /// <summary>
        /// The reverse fallback of GetID: with Text "" and ID "copyBtn", the displayed text is
        /// "copyBtn".
        /// </summary>
        protected internal string GetText() {
            if(!string.IsNullOrEmpty(Text)) return Text;
            return ID;
        }
    }

    /// <summary>
    /// A collection bound to one command column at construction, so any change to its contents
    /// notifies that column.
    /// </summary>
    public class TreeListCommandColumnCustomButtonCollection : Collection<TreeListCommandColumnCustomButton> {
        TreeListCommandColumn column;
        public TreeListCommandColumnCustomButtonCollection(TreeListCommandColumn column) {
            this.column = column;
        }
        [Description("Gets a command column that owns this collection.")]
        public TreeListCommandColumn Column { get { return column; } }
        /// <summary>
        /// Returns an empty string regardless of the contents.
        /// </summary>
        public override string ToString() {
            return string.Empty;
        }
        /// <summary>
        /// Runs the base handling first, then tells the owning column that its buttons changed.
        /// </summary>
        protected override void OnChanged() {
            base.OnChanged();
            Column.OnColumnChanged();
        }
    }
}    

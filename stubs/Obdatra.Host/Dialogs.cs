// Stand-in for Obdatra's pane dialogs: the base dialog, the row grid dialog and the name input dialog.
using System;
using System.Drawing;
using System.Windows.Forms;
using Torrimex.Obdatra.Common.Theme;

namespace Torrimex.Obdatra.Common.UI
{
    /// <summary>A dialog shown over a pane: title on top, menu on the right, content in _backPanel.</summary>
    public class NavDialog : Control
    {
        #region Fields

        /// <summary>Where the derived dialog puts its content.</summary>
        protected Panel _backPanel;
        /// <summary>The part of _backPanel left for content.</summary>
        protected Rectangle _availableRegion;
        /// <summary>The theme in use.</summary>
        protected NavTheme _currentTheme = new NavTheme();

        private readonly string _Key;
        private readonly Label _TitleLabel;
        private NavMenu _DialogMenu;

        #endregion

        /// <summary>Makes the dialog of that key.</summary>
        public NavDialog(string key)
        {
            _Key = key;
            _backPanel = new Panel();
            _backPanel.Dock = DockStyle.Fill;
            _TitleLabel = new Label();
            _TitleLabel.Dock = DockStyle.Top;
            _TitleLabel.Height = 30;
            _TitleLabel.TextAlign = ContentAlignment.MiddleLeft;
            Controls.Add(_backPanel);
            Controls.Add(_TitleLabel);
        }

        /// <summary>The dialog's key.</summary>
        public string Key
        {
            get { return _Key; }
        }

        /// <summary>The title shown on top.</summary>
        public string DialogTitle
        {
            get { return _TitleLabel.Text; }
            set { _TitleLabel.Text = value; }
        }

        /// <summary>The dialog's menu, shown on the right.</summary>
        public NavMenu DialogMenu
        {
            get { return _DialogMenu; }
            set
            {
                _DialogMenu = value;
                value.Dock = DockStyle.Right;
                value.Width = 140;
                Controls.Add(value);
            }
        }

        /// <summary>Applies _currentTheme; called once when the handle is made.</summary>
        protected virtual void RefreshTheme()
        {
        }

        /// <summary>Applies the theme.</summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            RefreshTheme();
        }

        /// <summary>Computes _availableRegion from the dialog's own size before layout.</summary>
        protected override void OnResize(EventArgs e)
        {
            int menuWidth = (_DialogMenu != null) ? _DialogMenu.Width : 0;
            _availableRegion = new Rectangle(0, 0, Width - menuWidth, Height - _TitleLabel.Height);
            base.OnResize(e);
        }
    }

    /// <summary>A dialog with a grid of rows, each kept with its code.</summary>
    public class NavScrollingGridDialog : NavDialog
    {
        private readonly ListView _Grid = new ListView();

        /// <summary>Makes the dialog and its grid.</summary>
        public NavScrollingGridDialog(string key)
            : base(key)
        {
            _Grid.View = View.Details;
            _Grid.FullRowSelect = true;
            _Grid.MultiSelect = false;
            _Grid.HideSelection = false;
            _Grid.HeaderStyle = ColumnHeaderStyle.None;
            _Grid.Dock = DockStyle.Fill;
            _backPanel.Controls.Add(_Grid);
        }

        /// <summary>Sets the columns and the row height.</summary>
        public void GridInitialise(int columns, int rowHeight)
        {
            _Grid.Columns.Clear();
            for (int i = 0; i < columns; i++)
            {
                _Grid.Columns.Add(string.Empty, 200);
            }
            ImageList rowSizer = new ImageList();
            rowSizer.ImageSize = new Size(1, rowHeight);
            _Grid.SmallImageList = rowSizer;
        }

        /// <summary>Adds a row holding a copy of the cells (every row is shown).</summary>
        public void GridAddRow(string code, string[] cells, bool visible)
        {
            ListViewItem row = new ListViewItem((string[])cells.Clone());
            row.Name = code;
            _Grid.Items.Add(row);
        }

        /// <summary>Removes every row.</summary>
        public void GridDeleteAllRows()
        {
            _Grid.Items.Clear();
        }

        /// <summary>The codes of the selected rows.</summary>
        public string[] GridSelectedRowCodes()
        {
            string[] codes = new string[_Grid.SelectedItems.Count];
            for (int i = 0; i < codes.Length; i++)
            {
                codes[i] = _Grid.SelectedItems[i].Name;
            }
            return codes;
        }

        /// <summary>Scrolls to the first row.</summary>
        public void GridScrollToTop()
        {
            if (_Grid.Items.Count > 0)
            {
                _Grid.EnsureVisible(0);
            }
        }

        /// <summary>Selects or unselects the row of that code.</summary>
        public void SetRowSelected(string code, bool selected, bool scrollTo)
        {
            ListViewItem row = _Grid.Items[code];
            if (row != null)
            {
                row.Selected = selected;
                if (scrollTo)
                {
                    row.EnsureVisible();
                }
            }
        }
    }

    /// <summary>The text box of a NavNameInputDialog changed.</summary>
    public delegate void NavTextboxContentChangedEventHandler(object sender, NavTextboxContentChangedArgs e);

    /// <summary>The text box's new content.</summary>
    public class NavTextboxContentChangedArgs : EventArgs
    {
        /// <summary>Makes the arguments.</summary>
        public NavTextboxContentChangedArgs(string newContent)
        {
            NewContent = newContent;
        }

        /// <summary>The new text.</summary>
        public string NewContent { get; private set; }
    }

    /// <summary>A dialog with a text box.</summary>
    public class NavNameInputDialog : NavDialog
    {
        private readonly TextBox _TextBox = new TextBox();

        /// <summary>The text box's text changed.</summary>
        public event NavTextboxContentChangedEventHandler TextBoxContentChanged;

        /// <summary>Makes the dialog and its text box.</summary>
        public NavNameInputDialog(string key)
            : base(key)
        {
            _TextBox.Dock = DockStyle.Top;
            _TextBox.TextChanged += new EventHandler(_TextBox_TextChanged);
            _backPanel.Controls.Add(_TextBox);
        }

        /// <summary>The text box's text.</summary>
        public string TextBoxValue
        {
            get { return _TextBox.Text; }
            set { _TextBox.Text = value; }
        }

        private void _TextBox_TextChanged(object sender, EventArgs e)
        {
            if (TextBoxContentChanged != null)
            {
                TextBoxContentChanged(this, new NavTextboxContentChangedArgs(_TextBox.Text));
            }
        }
    }
}

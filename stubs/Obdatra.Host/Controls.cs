// Stand-in for Obdatra's common controls: the menu and its buttons, the list and check boxes,
// the info status bar and the theme.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Torrimex.Obdatra.Common.Theme;

namespace Torrimex.Obdatra.Common.Theme
{
    /// <summary>A plain default theme.</summary>
    public class NavTheme
    {
        private readonly Dictionary<string, Color> _Colors = new Dictionary<string, Color>()
        {
            { "StatusBarForeColor", Color.White },
            { "StatusBarBackColor", Color.Black }
        };
        private readonly Dictionary<string, Font> _Fonts = new Dictionary<string, Font>()
        {
            { "StatusBarFont", new Font("Microsoft Sans Serif", 12F) }
        };

        /// <summary>The color of that name (black when the theme has none).</summary>
        public Color GetColor(string name)
        {
            Color color;
            return _Colors.TryGetValue(name, out color) ? color : Color.Black;
        }

        /// <summary>The font of that name (the default font when the theme has none).</summary>
        public Font GetFont(string name)
        {
            Font font;
            return _Fonts.TryGetValue(name, out font) ? font : Control.DefaultFont;
        }
    }
}

namespace Torrimex.Obdatra.Common.UI
{
    #region Menu

    /// <summary>A button's state.</summary>
    public enum ButtonState
    {
        Active,
        Inactive
    }

    /// <summary>A menu button was clicked.</summary>
    public delegate void MultiClickedEventHandler(object sender, EventArgs e);

    /// <summary>A menu button was changed.</summary>
    public delegate void MultiChangedEventHandler(object sender, MultiChangedEventArgs e);

    /// <summary>Arguments of MultiChangedEventHandler.</summary>
    public class MultiChangedEventArgs : EventArgs
    {
    }

    /// <summary>A menu button; a click calls its bound delegate.</summary>
    public class MultiButton : Button
    {
        private ButtonState _State = ButtonState.Active;

        internal Delegate Handler { get; set; }

        /// <summary>Active: enabled; Inactive: greyed, clicks do nothing.</summary>
        public ButtonState State
        {
            get { return _State; }
            set
            {
                _State = value;
                Enabled = (value == ButtonState.Active);
            }
        }

        /// <summary>Data of a child button.</summary>
        public string DomainData { get; set; }

        /// <summary>Index of the selected child.</summary>
        public int CurrentSelectedChildIndex { get; set; }

        /// <summary>Extra text shown with the button.</summary>
        public string AdditionalButtonText { get; set; }

        /// <summary>The child buttons: none here.</summary>
        public ArrayList GetChildren()
        {
            return null;
        }

        /// <summary>The child button at that index: none here.</summary>
        public MultiButton GetChildAtIndex(int i)
        {
            return null;
        }

        /// <summary>Calls the bound delegate with this button as sender.</summary>
        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            if (Handler is MultiClickedEventHandler)
            {
                ((MultiClickedEventHandler)Handler)(this, EventArgs.Empty);
            }
            else if (Handler is MultiChangedEventHandler)
            {
                ((MultiChangedEventHandler)Handler)(this, new MultiChangedEventArgs());
            }
        }
    }

    /// <summary>A menu: panels of buttons stacked top-down, one panel shown.</summary>
    public class NavMenu : Panel
    {
        private readonly Dictionary<string, Panel> _Panels = new Dictionary<string, Panel>();

        internal void AddButton(string panel, MultiButton button)
        {
            Panel holder;
            if (!_Panels.TryGetValue(panel, out holder))
            {
                holder = new Panel();
                holder.Dock = DockStyle.Fill;
                holder.Visible = (_Panels.Count == 0);
                _Panels.Add(panel, holder);
                Controls.Add(holder);
            }
            button.Dock = DockStyle.Top;
            button.Height = 60;
            holder.Controls.Add(button);
            button.BringToFront();
        }

        /// <summary>The button of that name in that panel, or null.</summary>
        public MultiButton GetButton(string panel, string name)
        {
            Panel holder;
            if (!_Panels.TryGetValue(panel, out holder))
            {
                return null;
            }
            return holder.Controls[name] as MultiButton;
        }

        /// <summary>Shows that panel only.</summary>
        public void SetCurrentPanel(string panel)
        {
            foreach (KeyValuePair<string, Panel> entry in _Panels)
            {
                entry.Value.Visible = (entry.Key == panel);
            }
        }
    }

    #endregion

    #region List box

    /// <summary>A row of a NavListBox was picked.</summary>
    public delegate void NavListboxItemSelectedEventHandler(object sender, NavListboxItemSelectedArgs e);

    /// <summary>The picked row: key and text.</summary>
    public class NavListboxItemSelectedArgs : EventArgs
    {
        /// <summary>Makes the arguments.</summary>
        public NavListboxItemSelectedArgs(string itemValue, string itemText)
        {
            ItemValue = itemValue;
            ItemText = itemText;
        }

        /// <summary>The row's key.</summary>
        public string ItemValue { get; private set; }

        /// <summary>The row's text.</summary>
        public string ItemText { get; private set; }
    }

    /// <summary>A titled choice among key/text rows.</summary>
    public class NavListBox : Control
    {
        private readonly Label _TitleLabel = new Label();
        private readonly Label _ContentLabel = new Label();
        private readonly ListBox _List = new ListBox();
        private string[,] _ListKeyValues;
        private bool _Filling;

        /// <summary>A row was picked.</summary>
        public event NavListboxItemSelectedEventHandler ItemSelected;

        /// <summary>Lays out title, choice and list.</summary>
        public NavListBox()
        {
            _TitleLabel.Dock = DockStyle.Left;
            _TitleLabel.Width = 150;
            _ContentLabel.Dock = DockStyle.Left;
            _ContentLabel.Width = 150;
            _List.Dock = DockStyle.Fill;
            _List.SelectedIndexChanged += new EventHandler(_List_SelectedIndexChanged);
            Controls.Add(_List);
            Controls.Add(_ContentLabel);
            Controls.Add(_TitleLabel);
        }

        /// <summary>The title.</summary>
        public string Title
        {
            get { return _TitleLabel.Text; }
            set { _TitleLabel.Text = value; }
        }

        /// <summary>The shown choice.</summary>
        public string Content
        {
            get { return _ContentLabel.Text; }
            set { _ContentLabel.Text = value; }
        }

        /// <summary>The rows: key, text.</summary>
        public string[,] ListKeyValues
        {
            get { return _ListKeyValues; }
            set
            {
                _Filling = true;
                _ListKeyValues = value;
                _List.Items.Clear();
                for (int i = 0; i < value.GetLength(0); i++)
                {
                    _List.Items.Add(value[i, 1]);
                }
                _Filling = false;
            }
        }

        /// <summary>The theme in use.</summary>
        public NavTheme CurrentTheme { get; set; }

        private void _List_SelectedIndexChanged(object sender, EventArgs e)
        {
            int index = _List.SelectedIndex;
            if (_Filling || index < 0)
            {
                return;
            }
            Content = _ListKeyValues[index, 1];
            if (ItemSelected != null)
            {
                ItemSelected(this, new NavListboxItemSelectedArgs(_ListKeyValues[index, 0], _ListKeyValues[index, 1]));
            }
        }
    }

    #endregion

    #region Check box

    /// <summary>A NavCheckBox changed state.</summary>
    public delegate void NavCheckBoxStateChangedEventHandler(object sender, NavCheckBoxStateChangedArgs e);

    /// <summary>The new state.</summary>
    public class NavCheckBoxStateChangedArgs : EventArgs
    {
        /// <summary>Makes the arguments.</summary>
        public NavCheckBoxStateChangedArgs(bool newState)
        {
            NewState = newState;
        }

        /// <summary>Checked or not.</summary>
        public bool NewState { get; private set; }
    }

    /// <summary>A titled check box.</summary>
    public class NavCheckBox : Control
    {
        private readonly CheckBox _CheckBox = new CheckBox();

        /// <summary>The check box changed state.</summary>
        public event NavCheckBoxStateChangedEventHandler StateChanged;

        /// <summary>Makes the inner check box.</summary>
        public NavCheckBox()
        {
            _CheckBox.Dock = DockStyle.Fill;
            _CheckBox.CheckedChanged += new EventHandler(_CheckBox_CheckedChanged);
            Controls.Add(_CheckBox);
        }

        /// <summary>The title.</summary>
        public string Title
        {
            get { return _CheckBox.Text; }
            set { _CheckBox.Text = value; }
        }

        /// <summary>Checked or not.</summary>
        public bool Checked
        {
            get { return _CheckBox.Checked; }
            set { _CheckBox.Checked = value; }
        }

        /// <summary>The theme in use.</summary>
        public NavTheme CurrentTheme { get; set; }

        private void _CheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (StateChanged != null)
            {
                StateChanged(this, new NavCheckBoxStateChangedArgs(_CheckBox.Checked));
            }
        }
    }

    #endregion
}

namespace Torrimex.Obdatra.Common.Communications
{
    /// <summary>A status bar that draws its panels' text itself.</summary>
    public class InfoStatusBar : StatusBar
    {
        /// <summary>Paints itself; a transparent BackColor is allowed.</summary>
        public InfoStatusBar()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.SupportsTransparentBackColor, true);
        }

        /// <summary>The border's color.</summary>
        public Color BorderColor { get; set; }

        /// <summary>Vertical alignment of the text.</summary>
        public StringAlignment LineAlignment { get; set; }

        /// <summary>Horizontal alignment of the text.</summary>
        public StringAlignment StringAlignment { get; set; }

        /// <summary>Format flags of the text.</summary>
        public StringFormatFlags StringFormatFlags { get; set; }

        /// <summary>Trimming of the text.</summary>
        public StringTrimming StringTrimming { get; set; }

        /// <summary>Draws the background, each panel's text and the border.</summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            // Mono draws its own panels before OnPaint: paint the background again over them.
            OnPaintBackground(e);
            using (SolidBrush back = new SolidBrush(BackColor))
            using (SolidBrush fore = new SolidBrush(ForeColor))
            using (Pen border = new Pen(BorderColor))
            using (StringFormat format = new StringFormat(StringFormatFlags))
            {
                format.Alignment = StringAlignment;
                format.LineAlignment = LineAlignment;
                format.Trimming = StringTrimming;
                e.Graphics.FillRectangle(back, ClientRectangle);
                int left = 0;
                foreach (StatusBarPanel panel in Panels)
                {
                    e.Graphics.DrawString(panel.Text, Font, fore, new Rectangle(left, 0, panel.Width, Height), format);
                    left += panel.Width;
                }
                e.Graphics.DrawRectangle(border, 0, 0, Width - 1, Height - 1);
            }
        }
    }
}

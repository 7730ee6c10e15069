/*
 * Lays toolbar buttons out in a grid of 28-pixel cells that fills the control, adding scroll
 * buttons when there are more items than cells. LayoutItems rebuilds the whole grid on each add,
 * resize and scroll click. It starts at _displayOffset in the item list and skips hidden items.
 * Once scrolled, the back button takes the first cell; the forward button takes the last. Each
 * scroll click moves the offset by one item and lays out again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Zalmelin.Security.CCVMS.UserInterface
{
    internal class VMSToolbarContainer : UserControl
    {
        private ImageButton _leftMoveButton;
        private readonly Size BUTTON_SIZE = new Size(28, 28);
        /// <summary>
        /// Holds every added item, visible or not, in order. Items are reused across layouts, while
        /// the scroll buttons are created again each time.
        /// </summary>
        private List<ImageButton> _toolbarItems = new List<ImageButton>();
        private ImageButton _rightMoveButton;
        /// <summary>
        /// Index in _toolbarItems of the first item to show; the scroll handlers keep it between 0
        /// and Count − 1.
        /// </summary>
        private int _displayOffset = 0;
        private IContainer components = null;

        public VMSToolbarContainer()
        {
            InitializeComponent();
        }

        #region Event Handlers
        /// <summary>
        /// VMSToolbarItem is stored in a list of ImageButton, so it derives from ImageButton. Each
        /// add redoes the layout.
        /// </summary>
        public void AddToolbarItem(VMSToolbarItem item)
        {
            _toolbarItems.Add(item);
            LayoutItems();
        }

        public void LayoutItems()
        {
            // Only whole cells count: the default 271 by 124 size gives 4 rows and 9 columns, or
            // 36 cells. A size under 28 pixels in either direction gives no cells, and nothing is
            // placed.
            int rows = Height / BUTTON_SIZE.Height;
            int cols = Width / BUTTON_SIZE.Width;
            int maxItems = rows * cols;

            // The comparison counts all items, hidden ones included.
            bool scrollButtonVisible = (_toolbarItems.Count > maxItems);
            // Once everything fits there is no back button, so the grid starts at the first item.
            if (!scrollButtonVisible) _displayOffset = 0;
            // Every call rebuilds the controls from scratch, on add, resize and scroll; the scroll
            // buttons and their images are made anew below, so the previous ones are released.
            Controls.Clear();
            if (_leftMoveButton != null) { _leftMoveButton.Image.Dispose(); _leftMoveButton.Dispose(); }
            if (_rightMoveButton != null) { _rightMoveButton.Image.Dispose(); _rightMoveButton.Dispose(); }

            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VMSToolbarContainer));
            // A single column lays out top to bottom, so the back button shows an up arrow. A
            // single row gives the forward button a right arrow; any other grid gives it a down
            // arrow.
            if (cols == 1)
            {
                _leftMoveButton = new ImageButton((System.Drawing.Image)(resources.GetObject("MoveToolbarUp")));
                _leftMoveButton.MouseClick += LeftMoveButton_MouseClick;
            }
            else
            {
                _leftMoveButton = new ImageButton((System.Drawing.Image)(resources.GetObject("MoveToolbarLeft")));
                _leftMoveButton.MouseClick += LeftMoveButton_MouseClick;
            }

            if (rows == 1)
            {
                _rightMoveButton = new ImageButton((System.Drawing.Image)(resources.GetObject("MoveToolbarRight")));
                _rightMoveButton.MouseClick += RightMoveButton_MouseClick;
            }
            else
            {
                _rightMoveButton = new ImageButton((System.Drawing.Image)(resources.GetObject("MoveToolbarDown")));
                _rightMoveButton.MouseClick += RightMoveButton_MouseClick;
            }

            int itemIdx = _displayOffset;
            for (int rowIdx = 0; rowIdx < rows; rowIdx++)
            {
                for (int colIdx = 0; colIdx < cols; colIdx++)
                {
                    // Layout stops when the items run out, so the forward button in the last cell
                    // is placed only while items remain beyond it.
                    if (itemIdx >= _toolbarItems.Count)
                    {
                        return;
                    }

                    // The first cell holds the back button only after scrolling forward; at offset
                    // 0 it holds an item.
                    if (colIdx == 0 && rowIdx == 0 && scrollButtonVisible && _displayOffset != 0)
                    {
                        AddAndPositionButton(colIdx, rowIdx, _leftMoveButton);
                        continue;
                    }

                    if (colIdx == cols - 1 && rowIdx == rows - 1 && scrollButtonVisible)
                    {
                        AddAndPositionButton(colIdx, rowIdx, _rightMoveButton);
                        continue;
                    }
                    
                    // Hidden items are skipped without using up a cell.
                    while (!_toolbarItems[itemIdx].Visible)
                    {
                        itemIdx++;
                        if (itemIdx >= _toolbarItems.Count)
                        {
                            return;
                        }
                    }
                    AddAndPositionButton(colIdx, rowIdx, _toolbarItems[itemIdx]);
                    itemIdx++;
                }
            }
        }

        private void LeftMoveButton_MouseClick(object sender, MouseEventArgs e)
        {
            _displayOffset--;
            if (_displayOffset < 0) _displayOffset = 0;
            LayoutItems();
        }

        private void RightMoveButton_MouseClick(object sender, MouseEventArgs e)
        {
            _displayOffset++;
            // The offset is capped at the last item index, so repeated forward clicks cannot run
            // past the list.
            if (_displayOffset > _toolbarItems.Count - 1) _displayOffset = _toolbarItems.Count - 1;
            LayoutItems();
        }

        private void AddAndPositionButton(int columnIdx, int rowIdx, Control button)
        {
            Controls.Add(button);
            button.Size = BUTTON_SIZE;
            button.Location = new Point(columnIdx * BUTTON_SIZE.Width, rowIdx * BUTTON_SIZE.Height);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            LayoutItems();
        }
        #endregion

        #region Boilerplate
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // VMSToolbarContainer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "VMSToolbarContainer";
            this.Size = new System.Drawing.Size(271, 124);
            this.ResumeLayout(false);
        }
        #endregion
    }
}

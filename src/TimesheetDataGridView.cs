using System;
using System.Drawing;
using System.Windows.Forms;
using System.Security.Permissions;
using System.Reflection;
using Leap.Timesheet.Common;

namespace Leap.Timesheet.Grid
{
    public class TimesheetDataGridView : DataGridView
    {
        public event EventHandler LastCellTabOff;
        /// <summary>
        /// Public field that any caller can replace or set to null.
        /// </summary>
        public DelTabAgain CheckTabAgain = null;
        public delegate bool DelTabAgain(int iCurrentColumnIndex);



        #region Private Variables
        private Color _activeHeaderColor = Color.NavajoWhite;
        /// <summary>
        /// Shared by every instance, and nothing in this class sets it. Whatever value is assigned
        /// stays until it is replaced.
        /// </summary>
        private static TimesheetDataGridView m_CurrentGridView = null;
        /// <summary>
        /// Whether the runtime's Control has the internal GetState that HasPaintingError reads; it
        /// has none under Mono. Looked up once rather than on every paint.
        /// </summary>
        private static readonly bool m_ControlHasGetState = typeof(Control).GetMethod("GetState", BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(int) }, null) != null;
        #endregion

        #region Properties
        public static TimesheetDataGridView CurrentGridView
        {
            get { return m_CurrentGridView; }
            set { m_CurrentGridView = value; }
        }

        public Color ActiveHeaderColor
        {
            get { return _activeHeaderColor; }
            set { _activeHeaderColor = value; }
        }
        #endregion

        #region Constructor
        public TimesheetDataGridView()
        {
            DoubleBuffered = true;
            Initialise();
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Initialises the dataGridView.
        /// </summary>
        private void Initialise()
        {
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            AutoGenerateColumns = false;
            AllowUserToAddRows = false;
            AllowUserToDeleteRows = false;
            AllowUserToResizeRows = false;
            BackgroundColor = Color.LightSteelBlue;
            ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
            BorderStyle = BorderStyle.None;
            DataGridViewCellStyle columnHeadersDefaultCellStyle = new DataGridViewCellStyle();
            columnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            columnHeadersDefaultCellStyle.BackColor = SystemColors.ControlLight;
            columnHeadersDefaultCellStyle.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            columnHeadersDefaultCellStyle.ForeColor = SystemColors.WindowText;
            columnHeadersDefaultCellStyle.SelectionBackColor = SystemColors.Highlight;
            columnHeadersDefaultCellStyle.SelectionForeColor = SystemColors.HighlightText;
            columnHeadersDefaultCellStyle.WrapMode = DataGridViewTriState.False;
            ColumnHeadersDefaultCellStyle = columnHeadersDefaultCellStyle;
            ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            Dock = DockStyle.Fill;
            // Cells start editing as soon as they get focus, so the Enter and Tab keys usually
            // reach ProcessDialogKey from inside the cell editor.
            EditMode = DataGridViewEditMode.EditOnEnter;
            // Needed so the header BackColor values set during painting are actually drawn. With
            // visual styles on, the system theme would override them.
            EnableHeadersVisualStyles = false;
            Location = new Point(0, 0);
            Margin = new Padding(5);
            RowHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
            RowHeadersWidth = 22;
            RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            ScrollBars = ScrollBars.Both;
            // Cell and row error icons are hidden. Together with the empty OnDataError, this means
            // data errors never show up in the grid.
            ShowCellErrors = false;
            ShowEditingIcon = false;
            ShowRowErrors = false;
            Size = new Size(304, 171);
        }

        /// <summary>
        /// Raises <see cref="E:LastCellTabOff"/> event.
        /// </summary>
        private void OnLastCellTabOff()
        {
            if (LastCellTabOff != null)
            {
                LastCellTabOff(this, new EventArgs());
            }
        }

        /// <summary>
        /// Ignores data errors so that no error dialog is shown.
        /// </summary>
        /// <param name="displayErrorDialogIfNoHandler">True to display an error dialog. False to ignore.</param>
        /// <param name="e"><see cref="DataGridViewDataErrorEventArgs"/> that contains the event data.</param>
        protected override void OnDataError(bool displayErrorDialogIfNoHandler, DataGridViewDataErrorEventArgs e)
        {
        }

        /// <summary>
        /// Processes a dialog key.
        /// </summary>
        /// <param name="keyData"><see cref="Keys"/> that represents the key that was pressed.</param>
        /// <returns>true if the key was processed by the control; otherwise, false.</returns>
        protected override bool ProcessDialogKey(Keys keyData)
        {
            // Removes the modifier bits so that Shift+Tab and Ctrl+Enter match the same cases as
            // plain Tab and Enter, save that Shift+Tab on the last cell moves back as usual. The
            // full keyData is still passed on to the base handlers.
            Keys key = (keyData & Keys.KeyCode);
            if (key == Keys.Enter)
            {
                // Enter moves right, like the Right arrow key, instead of moving down a row. Shift
                // and other modifiers are still passed in keyData.
                return ProcessRightKey(keyData);
            }
            if (key == Keys.Tab)
            {
                // When there is no current cell, CurrentCellAddress is (-1, -1). This test is then
                // false unless both ColumnCount and RowCount are zero.
                if ((keyData & Keys.Shift) == 0 && CurrentCellAddress.X == (ColumnCount - 1) && CurrentCellAddress.Y == (RowCount - 1))
                {
                    OnLastCellTabOff();
                    return true;
                }

                // With no rows there is no cell to tab to, so Tab always leaves the grid through
                // LastCellTabOff.
                if (Rows.Count == 0)
                {
                    OnLastCellTabOff();
                    return true;
                }
            }
            if (key == Keys.Insert)
            {
                // Raises CellLeave for the current cell before signalling. Handlers of CellLeave
                // then run before handlers of LastCellTabOff. Insert is always consumed, and the
                // base grid never sees it.
                OnCellLeave(new DataGridViewCellEventArgs(this.CurrentCellAddress.X, this.CurrentCellAddress.Y));
                OnLastCellTabOff();
                return true;
            }
            return base.ProcessDialogKey(keyData);
        }

        public void PerformOnCellLeave()
        {
            OnCellLeave(new DataGridViewCellEventArgs(this.CurrentCellAddress.X, this.CurrentCellAddress.Y));
        }

        /// <summary>
        /// Processes the keys for datagridview control.
        /// </summary>
        /// <param name="e"><see cref="KeyEventArgs"/> that contains the key data.</param>
        /// <returns>true if the key was processed; otherwise, false.</returns>
        protected override bool ProcessDataGridViewKey(KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Return:
                    // ProcessDataGridViewKey handles Return while the grid has focus and is not
                    // editing; ProcessDialogKey covers it while a cell editor is active. Both
                    // paths move right in the same way.
                    return ProcessRightKey(e.KeyData);
                default:
                    break;
            }
            return base.ProcessDataGridViewKey(e);
        }

        /// <summary>
        /// Raises <see cref="E:System.Windows.Forms.DataGridView.Paint"/> Event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.Windows.Forms.PaintEventArgs"/> that contains the event data.</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            try
            {
                base.OnPaint(e);
                // base.OnPaint can fail without throwing and only set the internal state flag. The
                // check turns that into an exception, so the failure reaches the catch block below
                // and gets logged, the same as a thrown failure.
                if (HasPaintingError(this))
                {
                    ResetExceptionState(this);
                    throw new Exception("Crashed");
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError("Error occured in TimesheetDataGridView.OnPaint()...", ex);
                // Queues another paint after the failure is logged, so the grid redraws instead of
                // staying blank. If painting keeps failing, every paint logs again and queues one
                // more.
                this.Invalidate();
            }
        }

        /// <summary>
        /// Resets the exception state.
        /// </summary>
        /// <param name="control">The <see cref="Control"/>.</param>
        [ReflectionPermission(SecurityAction.Demand, MemberAccess = true)]
        private void ResetExceptionState(Control control)
        {
            // Clears the same internal state flag that HasPaintingError reads. Without this, the
            // control keeps that state after a paint failure and is not painted normally again.
            typeof(Control).InvokeMember("SetState", BindingFlags.InvokeMethod | BindingFlags.NonPublic | BindingFlags.Instance, null, control, new object[] { 0x400000, false });
        }

        /// <summary>
        /// Determines whether [has painting error] [the specified control].
        /// </summary>
        /// <param name="control">The <see cref="Control"/>.</param>
        /// <returns>
        ///     <c>true</c> if [has painting error] [the specified control]; otherwise, <c>false</c>.
        /// </returns>
        [ReflectionPermission(SecurityAction.Demand, MemberAccess = true)]
        private bool HasPaintingError(Control control)
        {
            // Reads an internal Control state flag through reflection; the flag value is passed as
            // given. Where the runtime's Control has no internal GetState (as under Mono), there is
            // no such flag to read, so no painting error is reported. The ReflectionPermission
            // demand means a caller without member-access permission gets a security exception
            // here, before any state is read.
            if (!m_ControlHasGetState)
            {
                return false;
            }
            return (bool)typeof(Control).InvokeMember("GetState", BindingFlags.InvokeMethod | BindingFlags.NonPublic | BindingFlags.Instance, null, control, new object[] { 0x400000 });
        }

        /// <summary>
        /// Raises the <see cref="System.Windows.Forms.DataGridView.RowPrePaint"/> event.
        /// </summary>
        /// <param name="e">A <see cref="T:System.Windows.Forms.DataGridViewRowPrePaintEventArgs"/> that contains the event data.</param>
        protected override void OnRowPrePaint(DataGridViewRowPrePaintEventArgs e)
        {
            try
            {
                base.OnRowPrePaint(e);
                if (HasPaintingError(this))
                {
                    ResetExceptionState(this);
                    throw new Exception("Crashed");
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError("Error occured in TimesheetDataGridView.OnRowPrePaint()...", ex);
                this.Invalidate();
            }
            // This runs even when base.OnRowPrePaint failed, so header colours are still updated.
            // Only the header of the current row gets ActiveHeaderColor; every other row header
            // that is pre-painted is set back to the default colour.
            if (CurrentCellAddress.Y == e.RowIndex)
            {
                Rows[e.RowIndex].HeaderCell.Style.BackColor = ActiveHeaderColor;
            }
            else
            {
                Rows[e.RowIndex].HeaderCell.Style.BackColor = RowHeadersDefaultCellStyle.BackColor;
            }
            // Runs once for every row that is pre-painted and recolours all column headers each
            // time. With no current cell, X is -1, so every column header gets the default colour.
            SetActiveColumnColor(CurrentCellAddress.X);
        }

        /// <summary>
        /// Sets the color of the active column.
        /// </summary>
        /// <param name="ColumnIndex">The active Column Index.</param>
        private void SetActiveColumnColor(int ColumnIndex)
        {
            for (int i = 0; i < this.Columns.Count; i++)
            {
                if (i == ColumnIndex)
                {
                    Columns[i].HeaderCell.Style.BackColor = ActiveHeaderColor;
                }
                else
                {
                    Columns[i].HeaderCell.Style.BackColor = ColumnHeadersDefaultCellStyle.BackColor;
                }
            }
        }
        #endregion
    }
}

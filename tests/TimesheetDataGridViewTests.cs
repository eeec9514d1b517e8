/*
 * Tests the keyboard, leave, data-error and paint behaviour of TimesheetDataGridView on a grid
 * placed in a shown Form. ShowGrid builds the same three-column, two-row grid for each test. Press
 * calls the grid's non-public key handlers through reflection, so a key can be fed in without a
 * real keystroke and its bool result checked. Logged wraps ShowGrid and attaches a
 * TextWriterTraceListener for the length of the job, so the paint tests can check what was written
 * to Trace. Each test creates and disposes its own Form, so no grid state carries from one test to
 * the next.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Leap.Timesheet.Grid.Tests
{
    // One class, so that xunit runs these tests one after another: Windows Forms wants one thread.
    public class TimesheetDataGridViewTests
    {
        // A shown Form holding a grid with three columns, the last an int column, and two rows.
        private static TimesheetDataGridView ShowGrid(Form form)
        {
            TimesheetDataGridView grid = new TimesheetDataGridView();
            grid.Columns.Add("Date", "Date");
            grid.Columns.Add("Project", "Project");
            grid.Columns.Add("Hours", "Hours");
            // Making Hours an int column means letters typed into it fail conversion, which
            // LettersInAnIntColumnRaiseNoDataError relies on.
            grid.Columns[2].ValueType = typeof(int);
            grid.Rows.Add("2026-12-14", "Payroll", 6);
            grid.Rows.Add("2026-12-15", "Billing", 7);
            form.Controls.Add(grid);
            // Showing the form gives the grid a window handle, so it can take a current cell,
            // enter edit mode and paint.
            form.Show();
            return grid;
        }

        private static bool Press(TimesheetDataGridView grid, string handler, object key)
        {
            // Only non-public instance methods are searched. If no method has that name, method is
            // null and Invoke throws. The key is a Keys for ProcessDialogKey and a KeyEventArgs
            // for ProcessDataGridViewKey, matching each handler's parameter.
            MethodInfo method = typeof(TimesheetDataGridView).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance);
            // The returned bool is the handler's own result, true when it consumed the key.
            return (bool)method.Invoke(grid, new object[] { key });
        }

        [Fact]
        public void EnterMovesOneCellRightWhileEditingAndWhileNot()
        {
            using (Form form = new Form())
            {
                TimesheetDataGridView grid = ShowGrid(form);
                grid.CurrentCell = grid[0, 0];
                // BeginEdit(false) enters edit mode without selecting the cell text, so the first
                // Enter is tested while editing and moves (0,0) to (1,0).
                grid.BeginEdit(false);
                Assert.True(grid.IsCurrentCellInEditMode);
                Assert.True(Press(grid, "ProcessDialogKey", Keys.Enter));
                Assert.Equal(new Point(1, 0), grid.CurrentCellAddress);

                grid.EndEdit();
                Assert.False(grid.IsCurrentCellInEditMode);
                // The second Enter, pressed outside edit mode, goes through the other handler and
                // moves (1,0) to (2,0).
                Assert.True(Press(grid, "ProcessDataGridViewKey", new KeyEventArgs(Keys.Enter)));
                Assert.Equal(new Point(2, 0), grid.CurrentCellAddress);
            }
        }

        [Fact]
        public void TabLeavesThroughLastCellTabOffOnlyFromTheLastCellOrWithNoRows()
        {
            using (Form form = new Form())
            {
                TimesheetDataGridView grid = ShowGrid(form);
                int raised = 0;
                grid.LastCellTabOff += delegate { raised++; };
                // From (2,0), the last column of a row that is not the last row, Tab wraps to
                // (0,1) and raises nothing.
                grid.CurrentCell = grid[2, 0];
                Press(grid, "ProcessDialogKey", Keys.Tab);
                Assert.Equal(0, raised);
                Assert.Equal(new Point(0, 1), grid.CurrentCellAddress);

                grid.CurrentCell = grid[2, 1];
                // At (2,1), the last cell, Tab is consumed, raises the event once and leaves the
                // current cell where it is.
                Assert.True(Press(grid, "ProcessDialogKey", Keys.Tab));
                Assert.Equal(1, raised);
                Assert.Equal(new Point(2, 1), grid.CurrentCellAddress);
                // Shift+Tab from the last cell moves back to (1,1) without raising the event
                // again.
                Press(grid, "ProcessDialogKey", Keys.Shift | Keys.Tab);
                Assert.Equal(1, raised);
                Assert.Equal(new Point(1, 1), grid.CurrentCellAddress);

                // With no rows there is no current cell, yet Tab still raises the event, which
                // brings the count to 2.
                grid.Rows.Clear();
                Assert.True(Press(grid, "ProcessDialogKey", Keys.Tab));
                Assert.Equal(2, raised);
            }
        }

        [Fact]
        public void InsertRaisesCellLeaveThenLastCellTabOffAndIsConsumed()
        {
            using (Form form = new Form())
            {
                TimesheetDataGridView grid = ShowGrid(form);
                grid.CurrentCell = grid[1, 1];
                List<string> raised = new List<string>();
                grid.CellLeave += (sender, e) => raised.Add("CellLeave " + e.ColumnIndex + "," + e.RowIndex);
                grid.LastCellTabOff += delegate { raised.Add("LastCellTabOff"); };
                Assert.True(Press(grid, "ProcessDialogKey", Keys.Insert));
                // CellLeave for the current cell (1,1) must come before LastCellTabOff.
                Assert.Equal(new[] { "CellLeave 1,1", "LastCellTabOff" }, raised);
            }
        }

        [Fact]
        public void PerformOnCellLeaveRaisesCellLeaveForTheCurrentCell()
        {
            using (Form form = new Form())
            {
                TimesheetDataGridView grid = ShowGrid(form);
                grid.CurrentCell = grid[2, 1];
                Point left = Point.Empty;
                grid.CellLeave += (sender, e) => left = new Point(e.ColumnIndex, e.RowIndex);
                // The CellLeave that PerformOnCellLeave raises must name the current cell, (2,1).
                grid.PerformOnCellLeave();
                Assert.Equal(new Point(2, 1), left);
            }
        }

        [Fact]
        public void LettersInAnIntColumnRaiseNoDataError()
        {
            using (Form form = new Form())
            {
                TimesheetDataGridView grid = ShowGrid(form);
                int errors = 0;
                grid.DataError += delegate { errors++; };
                grid.CurrentCell = grid[2, 0];
                grid.BeginEdit(false);
                // "abc" cannot become an int. The test expects no DataError to reach handlers and
                // the cell to keep its old value 6.
                grid.EditingControl.Text = "abc";
                grid.EndEdit();
                Assert.Equal(0, errors);
                Assert.Equal(6, grid[2, 0].Value);
            }
        }

        [Fact]
        public void PaintingGivesTheCurrentRowAndColumnHeadersActiveHeaderColor()
        {
            string logged = Logged(grid =>
            {
                grid.CurrentCell = grid[1, 1];
                grid.Refresh();
                // Row 0 is not current and keeps the default header color, while row 1 gets
                // ActiveHeaderColor. Likewise columns 0 and 2 keep the default and column 1 is
                // highlighted.
                Assert.Equal(grid.RowHeadersDefaultCellStyle.BackColor, grid.Rows[0].HeaderCell.Style.BackColor);
                Assert.Equal(grid.ActiveHeaderColor, grid.Rows[1].HeaderCell.Style.BackColor);
                Assert.Equal(grid.ColumnHeadersDefaultCellStyle.BackColor, grid.Columns[0].HeaderCell.Style.BackColor);
                Assert.Equal(grid.ActiveHeaderColor, grid.Columns[1].HeaderCell.Style.BackColor);
                Assert.Equal(grid.ColumnHeadersDefaultCellStyle.BackColor, grid.Columns[2].HeaderCell.Style.BackColor);
            });
            // An empty log shows that painting threw nothing.
            Assert.Equal("", logged);
        }

        [Fact]
        public void AFailedPaintIsLoggedAndPaintedAgain()
        {
            int painted = 0;
            string logged = Logged(grid =>
            {
                // The flag makes the CellPainting handler throw on its first call only, so exactly
                // one paint fails.
                bool fail = true;
                grid.CellPainting += delegate
                {
                    if (fail)
                    {
                        fail = false;
                        throw new InvalidOperationException("cell paint failed");
                    }
                };
                grid.Refresh();
                // The Paint handler is attached after the failing Refresh, so painted counts only
                // paints that come after the failure.
                grid.Paint += delegate { painted++; };
                grid.Update();
            });
            Assert.Contains("Error occured in TimesheetDataGridView.OnPaint()... System.InvalidOperationException: cell paint failed", logged);
            Assert.NotEqual(0, painted);
        }

        // Runs the job on a shown grid and returns what was written to Trace meanwhile.
        private static string Logged(Action<TimesheetDataGridView> job)
        {
            StringWriter log = new StringWriter();
            TextWriterTraceListener listener = new TextWriterTraceListener(log);
            // Trace.Listeners is global, so the listener is removed in finally, even when an
            // assert in the job throws.
            Trace.Listeners.Add(listener);
            try
            {
                using (Form form = new Form())
                {
                    job(ShowGrid(form));
                }
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }
            // The log is read after the form is disposed, so anything logged during disposal is
            // included.
            return log.ToString();
        }
    }
}

using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Leap.Timesheet.Grid;

namespace Leap.Timesheet.Example
{
    /// <summary>
    /// A timesheet screen that hosts the grid the way a host program does.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            // What LogHelper logs is shown on the console.
            Trace.Listeners.Add(new ConsoleTraceListener());

            Form form = new Form();
            form.Text = "Timesheet";
            form.ClientSize = new Size(400, 200);
            Button saveButton = new Button();
            saveButton.Text = "Save";
            saveButton.Dock = DockStyle.Bottom;
            TimesheetDataGridView grid = new TimesheetDataGridView();
            grid.Columns.Add("Date", "Date");
            grid.Columns.Add("Project", "Project");
            grid.Columns.Add("Hours", "Hours");
            // Letters typed into Hours are a data error, which the grid swallows.
            grid.Columns["Hours"].ValueType = typeof(int);
            grid.Rows.Add("2026-12-14", "Payroll", 6);
            grid.Rows.Add("2026-12-15", "Billing", 7);
            grid.Rows.Add("2026-12-16", "Support", 8);
            // Tab on the last cell, and Insert, leave the grid for the Save button.
            grid.LastCellTabOff += delegate { saveButton.Focus(); };
            form.Controls.Add(grid);
            form.Controls.Add(saveButton);
            Application.Run(form);
        }
    }
}

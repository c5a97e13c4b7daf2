using System.Drawing;
using System.Windows.Forms;

namespace TELVOVIO.OpenCloudPrint.PrintClient
{
    /// <summary>
    /// The main window: the print-job list that PrintJobHandler fills, the status line that
    /// MessageNotificationHandler writes, and a menu that opens the program's windows.
    /// </summary>
    public class MainForm : Form
    {
        public DataGridView PrintJobGrid { get; }
        public Label StatusLabel { get; }
        public MenuStrip Menu { get; }

        public MainForm()
        {
            Text = "Print Client";
            ClientSize = new Size(900, 480);

            PrintJobGrid = new DataGridView
            {
                Dock = DockStyle.Fill,
                ReadOnly = true,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                RowHeadersVisible = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
            };
            // In the order PrintJobHandler inserts its row values.
            foreach (var name in new[] { "ID", "JobID", "Status", "PrintName", "Num", "Version", "Note", "CreateTime", "UpdateTime" })
            {
                PrintJobGrid.Columns.Add(name, name);
            }

            StatusLabel = new Label { Dock = DockStyle.Bottom, Height = 24, TextAlign = ContentAlignment.MiddleLeft };
            Menu = new MenuStrip { Dock = DockStyle.Top };

            Controls.Add(PrintJobGrid);
            Controls.Add(StatusLabel);
            Controls.Add(Menu);
            MainMenuStrip = Menu;
        }

        /// <summary>
        /// Adds a menu item that opens a window.
        /// </summary>
        public void AddWindow(string text, System.Func<Form> create)
        {
            Menu.Items.Add(new ToolStripMenuItem(text, null, (s, e) => create().Show(this)));
        }
    }
}

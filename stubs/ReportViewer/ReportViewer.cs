// Stand-in for Microsoft.Reporting.WinForms (the report viewer control), which is not served here and needs
// the report layouts (.rdlc) that are missing. It holds only the members dalnera's form designers use. It
// draws no layout: RefreshReport shows the embedded report's name, then each data source it was given, in
// the order given, as a titled grid of its rows. No printing, no export.
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.Reporting.WinForms
{
    /// <summary>A named set of rows that a report shows (a DataTable, BindingSource or any list).</summary>
    public class ReportDataSource
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }

    public class LocalReport
    {
        private readonly Collection<ReportDataSource> dataSources = new Collection<ReportDataSource>();

        public Collection<ReportDataSource> DataSources { get { return dataSources; } }
        public string ReportEmbeddedResource { get; set; }
    }

    public class ServerReport
    {
        public string BearerToken { get; set; }
    }

    public class ReportViewer : UserControl
    {
        private const int MaxGridHeight = 300;

        private readonly LocalReport localReport = new LocalReport();
        private readonly ServerReport serverReport = new ServerReport();
        private readonly FlowLayoutPanel page = new FlowLayoutPanel();

        public ReportViewer()
        {
            page.Dock = DockStyle.Fill;
            page.FlowDirection = FlowDirection.TopDown;
            page.WrapContents = false;
            page.AutoScroll = true;
            page.SizeChanged += delegate { FitGridWidths(); };
            Controls.Add(page);
        }

        public LocalReport LocalReport { get { return localReport; } }
        public ServerReport ServerReport { get { return serverReport; } }

        /// <summary>Lays the page out again from the current data sources.</summary>
        public void RefreshReport()
        {
            page.SuspendLayout();
            page.Controls.Clear();
            page.Controls.Add(NewTitle(localReport.ReportEmbeddedResource, 12f));
            foreach (ReportDataSource source in localReport.DataSources)
            {
                page.Controls.Add(NewTitle(source.Name, 10f));
                page.Controls.Add(NewGrid(source));
            }
            FitGridWidths();
            page.ResumeLayout();
        }

        private void FitGridWidths()
        {
            foreach (Control control in page.Controls)
            {
                if (control is DataGridView)
                    control.Width = System.Math.Max(100, page.ClientSize.Width - 30);
            }
        }

        private static Label NewTitle(string text, float size)
        {
            return new Label { Text = text, AutoSize = true, Font = new Font(FontFamily.GenericSansSerif, size, FontStyle.Bold) };
        }

        private DataGridView NewGrid(ReportDataSource source)
        {
            DataGridView grid = new DataGridView
            {
                Name = source.Name,
                ReadOnly = true,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                RowHeadersVisible = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells,
                BackgroundColor = SystemColors.Window,
                DataSource = source.Value
            };
            // Tall enough for every row up to a limit; longer tables (the incident timeline) scroll.
            int rows = source.Value is IListSource listSource ? listSource.GetList().Count : source.Value is ICollection list ? list.Count : 0;
            grid.Height = System.Math.Min(MaxGridHeight, grid.ColumnHeadersHeight + rows * grid.RowTemplate.Height + 3);
            return grid;
        }
    }
}

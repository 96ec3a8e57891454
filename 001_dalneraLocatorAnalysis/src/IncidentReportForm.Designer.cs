namespace dalnera.IncidentReport
{
    partial class IncidentReportForm
    {
        private System.ComponentModel.IContainer components = null;
        private Microsoft.Reporting.WinForms.ReportViewer reportViewer1;
        private System.Windows.Forms.BindingSource tableDocumentInfoBindingSource;
        private dalnera.IncidentReport.IncidentReportDataSet IncidentReportDataSet;
        private System.Windows.Forms.BindingSource tableLocatorInfoBindingSource;
        private System.Windows.Forms.BindingSource tablePie01BindingSource;
        private System.Windows.Forms.BindingSource tableCriteriaBindingSource;
        private System.Windows.Forms.BindingSource tableStringListBindingSource;
        private System.Windows.Forms.BindingSource tablePie02BindingSource;
        private System.Windows.Forms.BindingSource tableModeStatisticsBindingSource;
        private System.Windows.Forms.BindingSource tableTimelineBindingSource;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            Microsoft.Reporting.WinForms.ReportDataSource reportDataSource1 = new Microsoft.Reporting.WinForms.ReportDataSource();
            Microsoft.Reporting.WinForms.ReportDataSource reportDataSource2 = new Microsoft.Reporting.WinForms.ReportDataSource();
            Microsoft.Reporting.WinForms.ReportDataSource reportDataSource3 = new Microsoft.Reporting.WinForms.ReportDataSource();
            Microsoft.Reporting.WinForms.ReportDataSource reportDataSource4 = new Microsoft.Reporting.WinForms.ReportDataSource();
            Microsoft.Reporting.WinForms.ReportDataSource reportDataSource5 = new Microsoft.Reporting.WinForms.ReportDataSource();
            Microsoft.Reporting.WinForms.ReportDataSource reportDataSource6 = new Microsoft.Reporting.WinForms.ReportDataSource();
            Microsoft.Reporting.WinForms.ReportDataSource reportDataSource7 = new Microsoft.Reporting.WinForms.ReportDataSource();
            this.tableLocatorInfoBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.IncidentReportDataSet = new dalnera.IncidentReport.IncidentReportDataSet();
            this.tablePie01BindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.tableCriteriaBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.tableStringListBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.tablePie02BindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.tableModeStatisticsBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.tableTimelineBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.reportViewer1 = new Microsoft.Reporting.WinForms.ReportViewer();
            this.tableDocumentInfoBindingSource = new System.Windows.Forms.BindingSource(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.tableLocatorInfoBindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.IncidentReportDataSet)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.tablePie01BindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.tableCriteriaBindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.tableStringListBindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.tablePie02BindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.tableModeStatisticsBindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.tableTimelineBindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.tableDocumentInfoBindingSource)).BeginInit();
            this.SuspendLayout();
            // 
            // tableLocatorInfoBindingSource
            // 
            this.tableLocatorInfoBindingSource.DataMember = "tableLocatorInfo";
            this.tableLocatorInfoBindingSource.DataSource = this.IncidentReportDataSet;
            // 
            // IncidentReportDataSet
            // 
            this.IncidentReportDataSet.DataSetName = "IncidentReportDataSet";
            this.IncidentReportDataSet.SchemaSerializationMode = System.Data.SchemaSerializationMode.IncludeSchema;
            // 
            // tablePie01BindingSource
            // 
            this.tablePie01BindingSource.DataMember = "tablePie01";
            this.tablePie01BindingSource.DataSource = this.IncidentReportDataSet;
            // 
            // tableCriteriaBindingSource
            // 
            this.tableCriteriaBindingSource.DataMember = "tableCriteria";
            this.tableCriteriaBindingSource.DataSource = this.IncidentReportDataSet;
            // 
            // tableStringListBindingSource
            // 
            this.tableStringListBindingSource.DataMember = "tableStringList";
            this.tableStringListBindingSource.DataSource = this.IncidentReportDataSet;
            // 
            // tablePie02BindingSource
            // 
            this.tablePie02BindingSource.DataMember = "tablePie02";
            this.tablePie02BindingSource.DataSource = this.IncidentReportDataSet;
            // 
            // tableModeStatisticsBindingSource
            // 
            this.tableModeStatisticsBindingSource.DataMember = "tableModeStatistics";
            this.tableModeStatisticsBindingSource.DataSource = this.IncidentReportDataSet;
            // 
            // tableTimelineBindingSource
            // 
            this.tableTimelineBindingSource.DataMember = "tableTimeline";
            this.tableTimelineBindingSource.DataSource = this.IncidentReportDataSet;
            // 
            // reportViewer1
            // 
            this.reportViewer1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            reportDataSource1.Name = "LocatorInfo";
            reportDataSource1.Value = this.tableLocatorInfoBindingSource;
            reportDataSource2.Name = "Pie01";
            reportDataSource2.Value = this.tablePie01BindingSource;
            reportDataSource3.Name = "Criteria";
            reportDataSource3.Value = this.tableCriteriaBindingSource;
            reportDataSource4.Name = "StringList";
            reportDataSource4.Value = this.tableStringListBindingSource;
            reportDataSource5.Name = "ModeStatistics";
            reportDataSource5.Value = this.tableModeStatisticsBindingSource;
            reportDataSource6.Name = "Pie02";
            reportDataSource6.Value = this.tablePie02BindingSource;
            reportDataSource7.Name = "Timeline";
            reportDataSource7.Value = this.tableTimelineBindingSource;
            this.reportViewer1.LocalReport.DataSources.Add(reportDataSource1);
            this.reportViewer1.LocalReport.DataSources.Add(reportDataSource2);
            this.reportViewer1.LocalReport.DataSources.Add(reportDataSource3);
            this.reportViewer1.LocalReport.DataSources.Add(reportDataSource4);
            this.reportViewer1.LocalReport.DataSources.Add(reportDataSource5);
            this.reportViewer1.LocalReport.DataSources.Add(reportDataSource6);
            this.reportViewer1.LocalReport.DataSources.Add(reportDataSource7);
            this.reportViewer1.LocalReport.ReportEmbeddedResource = "dalnera.IncidentReport.IncidentReport.rdlc";
            this.reportViewer1.Location = new System.Drawing.Point(0, 0);
            this.reportViewer1.Margin = new System.Windows.Forms.Padding(2);
            this.reportViewer1.Name = "reportViewer1";
            this.reportViewer1.ServerReport.BearerToken = null;
            this.reportViewer1.Size = new System.Drawing.Size(535, 386);
            this.reportViewer1.TabIndex = 0;
            // 
            // tableDocumentInfoBindingSource
            // 
            this.tableDocumentInfoBindingSource.DataMember = "tableDocumentInfo";
            this.tableDocumentInfoBindingSource.DataSource = this.IncidentReportDataSet;
            // 
            // IncidentReportForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(535, 384);
            this.Controls.Add(this.reportViewer1);
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = "IncidentReportForm";
            this.Text = "Incident Report";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.IncidentReportForm_FormClosing);
            this.Load += new System.EventHandler(this.IncidentReportForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.tableLocatorInfoBindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.IncidentReportDataSet)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.tablePie01BindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.tableCriteriaBindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.tableStringListBindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.tablePie02BindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.tableModeStatisticsBindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.tableTimelineBindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.tableDocumentInfoBindingSource)).EndInit();
            this.ResumeLayout(false);
        }
    }
}

/*
 * Runs one window in two modes. SetDialogDisplayType lists the plug-in versions that fit a
 * scanner, and on OK the chosen version is wrapped in a FirmwareUpdateItem and left in
 * ReturnDataObject. SetReportDialogDisplayType stores a report type and its data in two fields,
 * and BuildReport turns them into a FlowDocument for the viewer. Printing rebuilds the document
 * from the same two fields, so they must be set before the print button is used. Each mode makes
 * its own panel visible when it is called.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using NGScannerCommunication;
using NGSolutionGlobals;

namespace NGDialogs
{
    /// <summary>
    /// Firmware choice (SetDialogDisplayType) or a printable report (SetReportDialogDisplayType).
    /// The firmware choice is left in ReturnDataObject as a FirmwareUpdateItem, or null when
    /// cancelled.
    /// </summary>
    public partial class ConfigPopupDialog : Window
    {
        /// <summary>
        /// Used for both session dates in the activity summary. MMM gives the current culture's
        /// abbreviated month name, and HH a 24-hour clock.
        /// </summary>
        private const string DateFormat = "dd/MMM/yyyy HH:mm";

        /// <summary>
        /// Set by SetReportDialogDisplayType. ReportTitle and BuildReport read it again on every
        /// call, including when printing.
        /// </summary>
        private GlobalEnumerations.LoadDialogType _ReportType;
        /// <summary>
        /// Holds the report figures and scanner list. It is null for the USB OPOS barcode, where
        /// BuildReport returns before reading it.
        /// </summary>
        private ReportConfigData _ReportData;

        public ConfigPopupDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Stays null unless OK is clicked in firmware mode, so a dialog that is cancelled or
        /// closed hands the caller null.
        /// </summary>
        public object ReturnDataObject { get; set; }

        /// <summary>
        /// Lists the plug-in's versions for the scanner (FIRMWARE_SELECT) or for the selected
        /// scanners it stands for (FIRMWARE_SELECT_MULTIPLE: only versions that can be loaded into
        /// several scanners).
        /// </summary>
        public void SetDialogDisplayType(GlobalEnumerations.LoadDialogType type, RSMScanner scanner, ScannerPlugIn plugin)
        {
            // Both firmware modes come through here, and any type other than
            // FIRMWARE_SELECT_MULTIPLE is handled as a single selection.
            bool multiple = type == GlobalEnumerations.LoadDialogType.FIRMWARE_SELECT_MULTIPLE;
            // Cleared first, so a choice from an earlier use of the same window is not returned
            // after a cancel.
            ReturnDataObject = null;
            dpFirmware.Visibility = Visibility.Visible;
            Title = multiple ? "Select firmware for the selected scanners" : "Select firmware";
            // In multiple mode the header gives only the model, since several scanners are meant;
            // single mode adds the serial number.
            tbFirmwareHeader.Text = (multiple ? "Selected scanners of model " + scanner.Model : "Scanner " + scanner.Model + " (serial " + scanner.SerialNumber + ")")
                + ", firmware " + scanner.Firmware + ". Plug-in: " + plugin.Name + ".\nChoose the firmware to load:";

            List<ScannerPlugInVersion> versions = new List<ScannerPlugInVersion>();
            // Versions are visited in the order of the dictionary's Values, and the first one kept
            // becomes the default selection below.
            foreach (ScannerPlugInVersion version in plugin.ScannerPlugInVersionList.Values)
            {
                // Only versions for the scanner's model are offered; the tab skips the others.
                bool fits = version.SupportedModels.Exists(m => string.Equals(m, scanner.Model, System.StringComparison.OrdinalIgnoreCase));
                // A version must match the model in both modes. In multiple mode it must also have
                // one of the two Multiple download capabilities. For example, a matching version
                // with any other capability appears in single mode but is dropped in multiple
                // mode.
                if (fits && (!multiple
                    || version.FirmwareDownloadCapability == GlobalEnumerations.FirmwareDownloadCapabilities.FirmwareDownloadOnlyMultiple
                    || version.FirmwareDownloadCapability == GlobalEnumerations.FirmwareDownloadCapabilities.FirmwareDownloadAndConfigurationMultiple))
                {
                    versions.Add(version);
                }
            }
            // With no version kept the list is empty, no selection is made, and SelectionChanged
            // is not raised from here.
            lvVersions.ItemsSource = versions;
            if (versions.Count > 0)
            {
                // Selecting the first entry raises SelectionChanged, which enables OK.
                lvVersions.SelectedIndex = 0;
            }
        }

        private void lvVersions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ScannerPlugInVersion version = lvVersions.SelectedItem as ScannerPlugInVersion;
            // OK is enabled only while a version is selected, which keeps btnOK_Click from reading
            // a null version.
            btnOK.IsEnabled = version != null;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            ScannerPlugInVersion version = lvVersions.SelectedItem as ScannerPlugInVersion;
            // Copies the file URIs and configuration type out of the version, and also keeps the
            // version itself for the caller.
            FirmwareUpdateItem item = new FirmwareUpdateItem();
            item.FirmwareFileUri = version.FirmwareFile;
            item.ConfigurationFileUri = version.ConfigurationFile;
            item.PlugInVersionObject = version;
            item.ConfigurationType = version.ConfigurationType;
            ReturnDataObject = item;
            // Setting DialogResult closes the modal window and makes ShowDialog return true.
            DialogResult = true;
        }

        /// <summary>
        /// Shows a report (activity, inventory online / offline / all) or the USB OPOS barcode
        /// (data is null) ready to print.
        /// </summary>
        public void SetReportDialogDisplayType(GlobalEnumerations.LoadDialogType type, ReportConfigData data)
        {
            _ReportType = type;
            _ReportData = data;
            dpReport.Visibility = Visibility.Visible;
            // Title is set here because btnPrint_Click later uses it as the name of the print job.
            Title = ReportTitle();
            fdvReport.Document = BuildReport();
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            PrintDialog printDialog = new PrintDialog();
            // ShowDialog returns a nullable bool. Only true prints; false or null does nothing.
            if (printDialog.ShowDialog() == true)
            {
                // A fresh document is paginated for the printer, so the one on screen keeps its
                // layout.
                FlowDocument document = BuildReport();
                document.PageWidth = printDialog.PrintableAreaWidth;
                document.PageHeight = printDialog.PrintableAreaHeight;
                // Setting ColumnWidth to the page width keeps each page to a single column,
                // instead of FlowDocument's default flow into several columns.
                document.ColumnWidth = printDialog.PrintableAreaWidth;
                // 48 device-independent units is half an inch at 96 units per inch, applied on
                // every side.
                document.PagePadding = new Thickness(48);
                printDialog.PrintDocument(((IDocumentPaginatorSource)document).DocumentPaginator, Title);
            }
        }

        private string ReportTitle()
        {
            // Maps each report type to its heading. Any other type, such as a firmware type, falls
            // back to Report.
            switch (_ReportType)
            {
                case GlobalEnumerations.LoadDialogType.REPORT_PRINT_ACTIVITY:
                    return "Activity report";
                case GlobalEnumerations.LoadDialogType.REPORT_PRINT_INVENTORY_ONLINE:
                    return "Inventory report: online scanners";
                case GlobalEnumerations.LoadDialogType.REPORT_PRINT_INVENTORY_OFFLINE:
                    return "Inventory report: offline scanners";
                case GlobalEnumerations.LoadDialogType.PrintInventoryCustomReport:
                    return "Inventory report: all scanners";
                case GlobalEnumerations.LoadDialogType.PrintUSBOPOSBarcode:
                    return "USB OPOS barcode";
                default:
                    return "Report";
            }
        }

        /// <summary>
        /// Builds a new document on every call, reading only the two fields, so the result always
        /// follows the last SetReportDialogDisplayType call.
        /// </summary>
        private FlowDocument BuildReport()
        {
            FlowDocument document = new FlowDocument();
            document.FontFamily = new FontFamily("Segoe UI");
            document.FontSize = 12;
            Paragraph title = new Paragraph(new Bold(new Run(ReportTitle())));
            title.FontSize = 18;
            document.Blocks.Add(title);

            // The barcode report carries no data, so it returns here before _ReportData is read.
            if (_ReportType == GlobalEnumerations.LoadDialogType.PrintUSBOPOSBarcode)
            {
                // The barcode art is not part of this project: a blank placeholder of barcode size
                // stands in for it.
                Border placeholder = new Border();
                placeholder.Width = 320;
                placeholder.Height = 100;
                placeholder.HorizontalAlignment = HorizontalAlignment.Left;
                placeholder.Background = Brushes.White;
                placeholder.BorderBrush = Brushes.Gray;
                placeholder.BorderThickness = new Thickness(1);
                // BlockUIContainer is the way to place a UI element among a FlowDocument's blocks.
                document.Blocks.Add(new BlockUIContainer(placeholder));
                document.Blocks.Add(new Paragraph(new Run("USB OPOS: scan this barcode to set the scanner to USB OPOS mode, then refresh the scanner list.")));
                return document;
            }

            ReportConfigData data = _ReportData;
            // Every type other than activity, including the default, gets the inventory layout.
            bool activity = _ReportType == GlobalEnumerations.LoadDialogType.REPORT_PRINT_ACTIVITY;
            Paragraph summary = new Paragraph();
            // Only the figures the tab fills for the report: the session, the updates succeeded and
            // the error count for the activity report; the number of scanners for an inventory.
            if (activity)
            {
                summary.Inlines.Add(new Run("Session: " + data.SessionStartDate.ToString(DateFormat) + " to " + data.SessionEndDate.ToString(DateFormat)));
                summary.Inlines.Add(new LineBreak());
                summary.Inlines.Add(new Run("Updates succeeded: " + data.UpdateSuccessTotal + "    Errors: " + data.Errors));
            }
            else
            {
                summary.Inlines.Add(new Run("Scanners: " + data.ScannerTotal));
            }
            summary.Inlines.Add(new LineBreak());
            // A null or empty filter is printed as none.
            summary.Inlines.Add(new Run("Filter: " + (string.IsNullOrEmpty(data.Filter) ? "none" : data.Filter)));
            document.Blocks.Add(summary);

            Table table = new Table();
            table.CellSpacing = 0;
            // Five columns, matching the five cells that each ReportRow call below adds.
            for (int i = 0; i < 5; i++)
            {
                table.Columns.Add(new TableColumn());
            }
            TableRowGroup rows = new TableRowGroup();
            table.RowGroups.Add(rows);
            // The last column is headed Activity for the activity report and Status for the
            // inventory reports, and the rows below fill it the same way.
            rows.Rows.Add(ReportRow(true, "Time", "Model", "Serial number", "Firmware", activity ? "Activity" : "Status"));
            // A copy of the list, since scanners found meanwhile add to the activity report.
            foreach (object entry in data.ReportScanItem.ToArray())
            {
                // Entries that are not RSMScanner objects are skipped, so the table can have fewer
                // rows than the list has entries.
                RSMScanner scanner = entry as RSMScanner;
                if (scanner != null)
                {
                    rows.Rows.Add(ReportRow(false, scanner.TimeStamp, scanner.Model, scanner.SerialNumber, scanner.Firmware,
                        activity ? scanner.Activity : scanner.Status));
                }
            }
            document.Blocks.Add(table);
            return document;
        }

        /// <summary>
        /// Makes one row with one paragraph per string, in the order given. A null string gives an
        /// empty cell, and a header row is bold.
        /// </summary>
        private static TableRow ReportRow(bool header, params string[] cells)
        {
            TableRow row = new TableRow();
            foreach (string cell in cells)
            {
                Paragraph paragraph = new Paragraph(new Run(cell ?? ""));
                // The 8-unit right margin is the only gap between columns, because CellSpacing is
                // 0.
                paragraph.Margin = new Thickness(0, 2, 8, 2);
                if (header)
                {
                    paragraph.FontWeight = FontWeights.Bold;
                }
                row.Cells.Add(new TableCell(paragraph));
            }
            return row;
        }
    }
}

/*
 * Shows one modal message whose title, text and buttons are rebuilt each time SetMessageDialogType
 * runs. That method clears the button panel, resets ActionType to CANCEL, and then picks a case by
 * message type. ScannerName and FirmwareComparison turn the loosely typed data argument into text.
 * Every button comes from AddButton, whose click handler stores the button's action in ActionType
 * and closes the window, so the caller reads the answer once ShowDialog returns.
 * SetMessageDialogType must be called before ShowDialog for the text and buttons to be set.
 */
using System.Windows;
using System.Windows.Controls;
using NGScannerCommunication;
using NGSolutionGlobals;

namespace NGDialogs
{
    /// <summary>
    /// Modal message window. SetMessageDialogType picks the text and the buttons; after ShowDialog
    /// the caller reads the button that was clicked from ActionType.
    /// </summary>
    public partial class MessageDialog : Window
    {
        public MessageDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The button the user clicked. Closing the window without a button leaves the cancel-like
        /// value of the message (No for a yes/no question, CANCEL otherwise).
        /// </summary>
        public GlobalEnumerations.MessageActionType ActionType { get; set; }

        /// <summary>
        /// Sets the message and buttons for one message type. data is what the caller has at hand:
        /// a ScannerEx row or an RSMScanner (named in the text), a file name or an error text, or
        /// the CompareFirmware result.
        /// </summary>
        public void SetMessageDialogType(GlobalEnumerations.MessageDialogType type, object data = null)
        {
            // Both values are worked out for every type, and each case uses the one that fits its
            // data. For example, a file-name string gives a scanner of (unknown), which those
            // cases never show.
            string scanner = ScannerName(data);
            // Null when data is not a string. The file-name cases then show empty quotes, and
            // ScannerStatus shows an empty message.
            string text = data as string;
            // Cleared so that calling this again on the same window replaces the buttons instead
            // of adding to them.
            spButtons.Children.Clear();
            // This is the answer when the window is closed without a button. Only the yes/no case
            // below changes it.
            ActionType = GlobalEnumerations.MessageActionType.CANCEL;

            // A type with no case leaves the title and text as they were, adds no buttons, and
            // keeps ActionType at CANCEL.
            switch (type)
            {
                // The four in-use cases differ only in what the message says was not done, and
                // each has the single OK button.
                case GlobalEnumerations.MessageDialogType.HOST_DETACHED_TERMINAL:
                    SetText("Scanner in use", "Scanner " + scanner + ", or the scanner it is attached to, is open in the data view or the statistics view. "
                        + "Close it there, then try again.");
                    AddOK();
                    break;
                case GlobalEnumerations.MessageDialogType.DATAUPLOAD:
                    SetText("Scanner in use", "The configuration cannot be loaded: scanner " + scanner + ", or the scanner it is attached to, is open in the data view or the statistics view. "
                        + "Close it there, then load the configuration again.");
                    AddOK();
                    break;
                case GlobalEnumerations.MessageDialogType.EditingConfigurationLoadInvalid:
                    SetText("Scanner in use", "No configuration was loaded: scanner " + scanner + ", or the scanner it is attached to, is open in the data view or the statistics view. "
                        + "Close it there, then try again.");
                    AddOK();
                    break;
                case GlobalEnumerations.MessageDialogType.ConfigurationDialogOpen:
                    SetText("Scanner in use", "No firmware was updated: scanner " + scanner + ", or the scanner it is attached to, is open in the data view or the statistics view. "
                        + "Close it there, then update the firmware again.");
                    AddOK();
                    break;
                case GlobalEnumerations.MessageDialogType.DOWNLOADMODEWARNING:
                    SetText("Data download mode is on", "Scanner " + scanner + " has data download mode turned on. "
                        + "Turn it off in the configuration and load it, load the configuration as it is, or cancel to leave this scanner unchanged.");
                    // Three answers: NOCHONLY to turn the mode off and load, Yes to load
                    // unchanged, and CANCEL to leave the scanner alone. Enter picks the first and
                    // Escape the last.
                    AddButton("Turn off and load", GlobalEnumerations.MessageActionType.NOCHONLY, true, false);
                    AddButton("Load as it is", GlobalEnumerations.MessageActionType.Yes, false, false);
                    AddButton("Cancel", GlobalEnumerations.MessageActionType.CANCEL, false, true);
                    break;
                case GlobalEnumerations.MessageDialogType.FIRMWARE_DOWNLOAD_BLUETOOTH_NOT_READY_ERROR:
                    SetText("Bluetooth scanner not ready", "At least one of the selected Bluetooth scanners is not ready for a firmware update. "
                        + "Make sure each scanner is paired with its cradle and within range, then try again.");
                    AddOK();
                    break;
                case GlobalEnumerations.MessageDialogType.FIRMWARE_DOWNLOAD_SCANNERS_ATTACHED_WARNING:
                    SetText("Firmware update not possible", "The firmware of a Bluetooth scanner or cradle cannot be updated from this list while scanners are attached to it over Bluetooth. "
                        + "Disconnect the attached scanners, or connect the scanner by cable, then try again.");
                    AddOK();
                    break;
                case GlobalEnumerations.MessageDialogType.FIRMWARE_DOWNLOAD_NOT_SUPPORTED_ERROR:
                    SetText("Firmware update not supported", "No plug-in version offers a firmware update for the selected scanner model.");
                    AddOK();
                    break;
                case GlobalEnumerations.MessageDialogType.FIRMWARE_DOWNLOAD_NO_PAIRED_SCANNER_ERROR:
                    SetText("No paired scanner", "The firmware cannot be updated: no paired scanner was found for the selection. "
                        + "Pair the scanner with its cradle, then try again.");
                    AddOK();
                    break;
                case GlobalEnumerations.MessageDialogType.FIRMWARE_SINGLE_SELECT_MULTIPLE_ERROR:
                    SetText("Selection changed", "The scanner selection changed while the firmware was being chosen. "
                        + "Only the scanners that are still selected are updated; with none selected, nothing is updated.");
                    AddOK();
                    break;
                case GlobalEnumerations.MessageDialogType.MIXED_TYPE_ERROR:
                    SetText("Scanners cannot be updated together", "The selected scanners need different firmware and cannot be updated together. "
                        + "Select scanners of one model, then try again.");
                    AddOK();
                    break;
                case GlobalEnumerations.MessageDialogType.NO_PLUGINS:
                    // NoPluginAvailable is the same value.
                    SetText("No plug-in", "No plug-in is available for scanner " + scanner + ".");
                    AddOK();
                    break;
                // Here data is expected to be the int result of CompareFirmware. Any other data
                // adds no comparison sentence.
                case GlobalEnumerations.MessageDialogType.CompatiblePluginAvailable:
                    SetText("Compatible plug-in available", "The plug-in installed for this scanner cannot be used, but a compatible plug-in is available. "
                        + FirmwareComparison(data) + " Open the scanner with the compatible plug-in?");
                    AddButton("Yes", GlobalEnumerations.MessageActionType.Yes, true, false);
                    AddButton("No", GlobalEnumerations.MessageActionType.No, false, true);
                    // Set after the buttons are added, replacing the CANCEL set at the top.
                    ActionType = GlobalEnumerations.MessageActionType.No;
                    break;
                case GlobalEnumerations.MessageDialogType.ConfigurationFileInvalid:
                    SetText("Invalid configuration", "The configuration file \"" + text + "\" is not a valid configuration or could not be read.");
                    AddOK();
                    break;
                case GlobalEnumerations.MessageDialogType.ProgramCardPluginNotFound:
                    SetText("No plug-in", "No plug-in supports the configuration file \"" + text + "\".");
                    AddOK();
                    break;
                case GlobalEnumerations.MessageDialogType.ScannerStatus:
                    // The caller's status text is shown unchanged, and a null text leaves the
                    // message empty.
                    SetText("Scanner status", text);
                    AddOK();
                    break;
                case GlobalEnumerations.MessageDialogType.WhatIsThisDialog:
                    SetText("What is this?", "This tab lists the scanners attached to this computer. The upper list shows the scanners that are online, "
                        + "with the scanners and scales attached to a host or cradle shown under it; the offline list shows the scanners that were disconnected.\n\n"
                        + "Select one or more scanners to load a configuration into them or to update their firmware; the status column shows the progress and the result. "
                        + "Use the filters to narrow the lists, print the activity and inventory reports, and tick hot-swap mode to give each newly connected scanner "
                        + "the last firmware or configuration. Double-click a scanner to open it with its plug-in.");
                    AddOK();
                    break;
                case GlobalEnumerations.MessageDialogType.TroubleShootingTipsDialog:
                    SetText("Troubleshooting tips", "If a scanner does not appear in the list:\n"
                        + "- Check that its cable is plugged in firmly, or that a Bluetooth scanner is paired with its cradle.\n"
                        + "- A USB scanner is found only in USB OPOS mode: print the USB OPOS barcode and scan it.\n"
                        + "- Refresh the list after reconnecting the scanner.\n"
                        + "If the problem remains, contact your support representative.");
                    // None of these buttons acts on its own. Each only records its value and
                    // closes, and any further step is left to whoever reads ActionType.
                    AddButton("Print USB OPOS barcode", GlobalEnumerations.MessageActionType.PrintInventoryReport, false, false);
                    AddButton("Contact support", GlobalEnumerations.MessageActionType.ShowContactSupportDialog, false, false);
                    AddButton("Refresh", GlobalEnumerations.MessageActionType.Refresh, false, false);
                    // Close is both default and cancel, so Enter and Escape both give CANCEL, the
                    // same as closing the window.
                    AddButton("Close", GlobalEnumerations.MessageActionType.CANCEL, true, true);
                    break;
            }
        }

        /// <summary>
        /// Each call replaces both texts, so a second SetMessageDialogType call leaves nothing of
        /// the first.
        /// </summary>
        private void SetText(string title, string message)
        {
            Title = title;
            tbMessage.Text = message;
        }

        /// <summary>
        /// The single OK button: clicking it answers Yes, closing the window CANCEL.
        /// </summary>
        private void AddOK()
        {
            AddButton("OK", GlobalEnumerations.MessageActionType.Yes, true, true);
        }

        /// <summary>
        /// Buttons are added left to right in call order. isDefault lets Enter click the button,
        /// and isCancel lets Escape click it.
        /// </summary>
        private void AddButton(string caption, GlobalEnumerations.MessageActionType action, bool isDefault, bool isCancel)
        {
            Button button = new Button();
            button.Content = caption;
            button.MinWidth = 80;
            button.Padding = new Thickness(8, 2, 8, 2);
            button.Margin = new Thickness(8, 0, 0, 0);
            button.IsDefault = isDefault;
            button.IsCancel = isCancel;
            // The anonymous handler captures action, so each button keeps its own value. Close
            // sets no DialogResult, so ShowDialog returns false whichever button is clicked, which
            // is why the answer is read from ActionType.
            button.Click += delegate
            {
                ActionType = action;
                Close();
            };
            spButtons.Children.Add(button);
        }

        /// <summary>
        /// "model (serial ...)" of the scanner in data (an RSMScanner or a ScannerEx row).
        /// </summary>
        private static string ScannerName(object data)
        {
            // At most one cast succeeds, and for a row the scanner it holds is used. Any other
            // data, or a row with no scanner, gives (unknown).
            RSMScanner scanner = data as RSMScanner;
            ScannerEx row = data as ScannerEx;
            if (row != null)
            {
                scanner = row.Scanner;
            }
            if (scanner == null)
            {
                return "(unknown)";
            }
            // A scanner of model M with serial S gives "M (serial S)".
            return scanner.Model + " (serial " + scanner.SerialNumber + ")";
        }

        /// <summary>
        /// The CompareFirmware(scanner firmware, plug-in firmware) result: below zero means the
        /// plug-in's firmware is newer than the scanner's.
        /// </summary>
        private static string FirmwareComparison(object data)
        {
            // Needs a boxed int. Null or any other type gives an empty sentence, leaving only the
            // text around it.
            if (!(data is int))
            {
                return "";
            }
            int result = (int)data;
            // Only the sign matters: -3 and -1 both give the newer-firmware sentence, 0 the
            // up-to-date one, and 2 the last one.
            if (result < 0)
            {
                return "A newer firmware than the scanner's is available with it.";
            }
            if (result == 0)
            {
                return "The scanner already has its latest firmware.";
            }
            return "The scanner's firmware is newer than the one it offers.";
        }
    }
}

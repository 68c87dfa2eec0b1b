/*
 * Applies a scanner's activity change from CurrentActivity to NewActivity and spreads its side
 * effects across the other entries in FindScannerDataBINDER.OnlineScannerList. An entry counts as
 * the same family when GetRootScanner returns, for both it and the changed scanner, roots with
 * equal Model and SerialNumber. Each handled transition either marks the family "Temporarily
 * Unavailable", resets it to "Available", or marks children "Disconnected", by writing
 * ActionMessage, IsTemporarilyUnavailable, the Show* visibilities and CurrentActivity on the list
 * entries. After the switch the UI filters are re-applied on the dispatcher, and a flag tells the
 * caller whether a further refresh is needed.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace NGDiscoveredScannerListContent
{
    /// <summary>
    /// Interaction logic for DiscoveredScannerList.xaml
    /// </summary>
    public partial class DiscoveredScannerList : UserControl
    {
        /// <summary>
        /// Returns true only on the branches that set RefreshRequired: Busy→Available,
        /// Busy→Error/Disconnected, default→Error, and the Disconnected cascades that change a
        /// child. Every other transition, and any pair of activities not listed in the switch,
        /// returns false. The bound list entries are edited in place, so the visible rows change
        /// without any other call. ucFilter_ApplyFilter then runs on the dispatcher before the
        /// method returns.
        /// </summary>
        private bool UpdateCascadedScannerStatuses(NGSolutionGlobals.ScannerEx ScannerWithActivity, string CurrentActivity, string NewActivity)
        {
            // Any exception thrown inside the switch or by the dispatcher call is caught below and
            // turned into a false result. In that case the filter re-application is skipped, and
            // any list entries already changed keep their new values.
            try
            {
                // Starts false, so a transition that is not handled, or that changes nothing
                // needing a refresh, returns false. Some branches set it back to false after
                // setting it true.
                bool RefreshRequired = false;

                // Matching is on exact, case-sensitive strings. A CurrentActivity with no case
                // here, including null, falls to the default section, which then switches on
                // NewActivity alone.
                switch (CurrentActivity)
                {
                    // From "Available" only Busy, Unavailable and Disconnected are handled. Any
                    // other NewActivity leaves every scanner unchanged, and CurrentActivity is not
                    // updated either.
                    case "Available":
                        switch (NewActivity)
                        {
                            // Unlike the Unavailable case below, this writes NewActivity onto the
                            // changed scanner as-is. The family members are then pushed to
                            // "Unavailable".
                            case "Busy":
                                //cascaded downwards
                                ScannerWithActivity.CurrentActivity = NewActivity;
                                if (ScannerWithActivity != null)
                                {
                                    //update child scanners lower in the tree, don't overwrite the parent that was explicitly updated below
                                    NGSolutionGlobals.ScannerEx RootScannerWithActivity = GetRootScanner(ScannerWithActivity);

                                    // Walks the whole online list and recomputes each entry's root
                                    // on every pass, so the cost grows with list length times the
                                    // cost of GetRootScanner.
                                    for (int i = 0; i < FindScannerDataBINDER.OnlineScannerList.Count; i++)
                                    {
                                        // The changed scanner itself also has a matching root,
                                        // which is why the serial-number test further down is
                                        // needed to leave it out.
                                        NGSolutionGlobals.ScannerEx RootScanner = GetRootScanner(FindScannerDataBINDER.OnlineScannerList[i]);
                                        if (RootScanner != null && RootScannerWithActivity != null)
                                        {
                                            // Family membership is decided on Model plus
                                            // SerialNumber of the two roots, not on object
                                            // identity. Two different root objects with the same
                                            // pair therefore group their children together.
                                            if (RootScanner.Model == RootScannerWithActivity.Model && RootScanner.SerialNumber == RootScannerWithActivity.SerialNumber)
                                            {
                                                // Skips the changed scanner by serial number, and
                                                // skips any entry whose trimmed message is exactly
                                                // "Uploading config:", so an upload in progress
                                                // keeps its text. Example: with family entries A
                                                // (changed, serial 101), B (serial 102, "Uploading
                                                // config:") and C (serial 103, "Available"), only C
                                                // is rewritten.
                                                if (FindScannerDataBINDER.OnlineScannerList[i].SerialNumber != ScannerWithActivity.SerialNumber
                                                    && FindScannerDataBINDER.OnlineScannerList[i].ActionMessage.Trim() != "Uploading config:")
                                                {
                                                    // The flag and the message are set together so both
                                                    // stay in step for every entry this branch touches.
                                                    FindScannerDataBINDER.OnlineScannerList[i].IsTemporarilyUnavailable = true;
                                                    FindScannerDataBINDER.OnlineScannerList[i].ActionMessage = "Temporarily Unavailable";

                                                    FindScannerDataBINDER.OnlineScannerList[i].ShowActionError = Visibility.Hidden;
                                                    FindScannerDataBINDER.OnlineScannerList[i].ShowActionCancel = Visibility.Hidden;
                                                    FindScannerDataBINDER.OnlineScannerList[i].ShowActionProgress = Visibility.Hidden;

                                                    // CurrentActivity is written last, after the message
                                                    // and visibilities, so any handler bound to it sees
                                                    // the other fields already updated.
                                                    FindScannerDataBINDER.OnlineScannerList[i].CurrentActivity = "Unavailable";
                                                }
                                            }
                                        }
                                        RootScanner = null;
                                    }
                                }
                                break;

                            // Only the changed scanner is touched here and no family loop runs.
                            // CurrentActivity is set to the literal "Unavailable" rather than
                            // NewActivity, and IsTemporarilyUnavailable is not set.
                            case "Unavailable":
                                //the action state of the parent gets updated in the onautorefresh, but not the childen, hence cascade it down

                                ScannerWithActivity.ActionMessage = "Temporarily Unavailable";


                                ScannerWithActivity.ShowActionError = Visibility.Hidden;
                                ScannerWithActivity.ShowActionCancel = Visibility.Hidden;
                                ScannerWithActivity.ShowActionProgress = Visibility.Hidden;

                                ScannerWithActivity.CurrentActivity = "Unavailable";
                                break;

                            // There are two cascades below. The first uses the scanner's direct
                            // children (matched by ParentScannerID) and needs Bluetooth enabled.
                            // The second covers the whole root family, and only when the changed
                            // scanner is itself top-level.
                            case "Disconnected":
                                ScannerWithActivity.CurrentActivity = NewActivity;

                                //sub scanners can't change their state before the parent, however the parent's state is often updated to offline before the child's state
                                //eg. launches a session which updated state to busy twice before setting to available will cause the sub scanners to never get their status set to disconnected since its parents were not available, hence the status of sub scanners would stuck as available
                                if (ScannerWithActivity != null && ScannerWithActivity.Scanner.BluetoothState == NGScannerCommunication.eBluetoothState.Enabled)
                                {
                                    // "COMPLETE" is tested on the upper-cased message, so any
                                    // casing of "complete" qualifies. "Available" must match
                                    // exactly after trimming.
                                    if (ScannerWithActivity.ActionMessage.Trim() == "Available" || ScannerWithActivity.ActionMessage.ToUpper().Contains("COMPLETE"))
                                    {
                                        for (int i = 0; i < FindScannerDataBINDER.OnlineScannerList.Count; i++)
                                        {
                                            // Only direct children are matched: entries whose
                                            // ParentScannerID equals this scanner's Scanner.Id. A
                                            // child is released only when it is still "Temporarily
                                            // Unavailable" and was put there by a
                                            // reset-to-defaults (IsChildSettoDefault).
                                            if (FindScannerDataBINDER.OnlineScannerList[i].ParentScannerID == ScannerWithActivity.Scanner.Id
                                                && FindScannerDataBINDER.OnlineScannerList[i].ActionMessage.Contains("Temporarily Unavailable") && FindScannerDataBINDER.OnlineScannerList[i].IsChildSettoDefault)
                                            {
                                                FindScannerDataBINDER.OnlineScannerList[i].ActionMessage = "Disconnected";
                                                FindScannerDataBINDER.OnlineScannerList[i].IsTemporarilyUnavailable = false;
                                                FindScannerDataBINDER.OnlineScannerList[i].IsChildSettoDefault = false;
                                                RefreshRequired = true;
                                            }
                                        }
                                        // Leaves the NewActivity switch as soon as the Bluetooth
                                        // path ran, even when no child matched, so the root-family
                                        // cascade below does not also run.
                                        break; //return fine
                                    }
                                }

                                //cascade downwards to the children when a parent is disconnected

                                //otherwise (parent case (no buds), chidren case(buds),
                                //need + accessories (if they don't say any of these things then dont set to available)
                                if (ScannerWithActivity != null && ScannerWithActivity.ParentScannerID <= 0 && (ScannerWithActivity.ActionMessage.Trim() == "Available" || ScannerWithActivity.ActionMessage.ToUpper().Contains("COMPLETE")))
                                {
                                    // Reached when Bluetooth is not enabled or the message test
                                    // above failed, and only for a top-level scanner
                                    // (ParentScannerID of zero or less). Its whole family is
                                    // searched, not just direct children.
                                    NGSolutionGlobals.ScannerEx RootScannerWithActivity = GetRootScanner(ScannerWithActivity);

                                    for (int i = 0; i < FindScannerDataBINDER.OnlineScannerList.Count; i++)
                                    {
                                        NGSolutionGlobals.ScannerEx RootScanner = GetRootScanner(FindScannerDataBINDER.OnlineScannerList[i]);
                                        if (RootScanner != null && RootScannerWithActivity != null)
                                        {
                                            if (RootScanner.Model == RootScannerWithActivity.Model && RootScanner.SerialNumber == RootScannerWithActivity.SerialNumber)
                                            {
                                                // Uses the same release test as the Bluetooth path,
                                                // and also excludes the scanner itself by serial
                                                // number, since a root-wide search would otherwise
                                                // include it.
                                                if (FindScannerDataBINDER.OnlineScannerList[i].SerialNumber != ScannerWithActivity.SerialNumber && FindScannerDataBINDER.OnlineScannerList[i].ActionMessage.Contains("Temporarily Unavailable") && FindScannerDataBINDER.OnlineScannerList[i].IsChildSettoDefault)
                                                {
                                                    // Only the message and the two flags change. The
                                                    // child's CurrentActivity and Show* visibilities are
                                                    // left as they were.
                                                    FindScannerDataBINDER.OnlineScannerList[i].ActionMessage = "Disconnected";
                                                    FindScannerDataBINDER.OnlineScannerList[i].IsTemporarilyUnavailable = false;
                                                    FindScannerDataBINDER.OnlineScannerList[i].IsChildSettoDefault = false;
                                                    RefreshRequired = true;
                                                }
                                            }
                                        }
                                        RootScanner = null;
                                    }
                                }

                                break;
                        }
                        break;

                    // From "Busy" only Available, Error, Disconnected and Rebooting are handled.
                    case "Busy":
                        switch (NewActivity)
                        {
                            // Marks the end of the busy period and resets the other family members
                            // to "Available". A member that is still in a reset-to-defaults or
                            // still uploading is left alone.
                            case "Available":
                                ScannerWithActivity.CurrentActivity = NewActivity;
                                if (ScannerWithActivity != null)
                                {
                                    // Set before the loop, but the else branch below can clear it.
                                    // Any one family member that is skipped makes the whole call
                                    // return false.
                                    RefreshRequired = true;

                                    //bottom up (erroring case, also special case when all child scanners are all available but parent remains busy)
                                    NGSolutionGlobals.ScannerEx RootScannerWithActivity = GetRootScanner(ScannerWithActivity);
                                    for (int i = 0; i < FindScannerDataBINDER.OnlineScannerList.Count; i++)
                                    {
                                        NGSolutionGlobals.ScannerEx RootScanner = GetRootScanner(FindScannerDataBINDER.OnlineScannerList[i]);
                                        if (RootScanner != null && RootScannerWithActivity != null)
                                        {
                                            if (RootScanner.Model == RootScannerWithActivity.Model && RootScanner.SerialNumber == RootScannerWithActivity.SerialNumber && FindScannerDataBINDER.OnlineScannerList[i].SerialNumber != ScannerWithActivity.SerialNumber)
                                            {
                                                // Unlike the other reset cascades, children flagged
                                                // IsChildSettoDefault are excluded here. This keeps
                                                // them waiting for their own release through
                                                // ChildRebootedAfterDefaults or the Disconnected
                                                // paths.
                                                if (!FindScannerDataBINDER.OnlineScannerList[i].IsChildSettoDefault && FindScannerDataBINDER.OnlineScannerList[i].ActionMessage.Trim() != "Uploading config:")
                                                {
                                                    FindScannerDataBINDER.OnlineScannerList[i].IsTemporarilyUnavailable = false;

                                                    // An entry already showing "Upload complete" keeps
                                                    // that message, while its flags, visibilities and
                                                    // CurrentActivity still become available.
                                                    if (FindScannerDataBINDER.OnlineScannerList[i].ActionMessage.Trim() != "Upload complete")
                                                    {
                                                        FindScannerDataBINDER.OnlineScannerList[i].ActionMessage = "Available";
                                                    }

                                                    FindScannerDataBINDER.OnlineScannerList[i].ShowActionError = Visibility.Hidden;
                                                    FindScannerDataBINDER.OnlineScannerList[i].ShowActionProgress = Visibility.Hidden;

                                                    FindScannerDataBINDER.OnlineScannerList[i].CurrentActivity = "Available";
                                                }
                                                else
                                                {
                                                    // Nothing sets the flag back to true later in the
                                                    // loop, so the order of the list does not matter.
                                                    // Example: siblings X (normal) and Y
                                                    // (IsChildSettoDefault); X is reset, Y hits this
                                                    // branch, and the call returns false.
                                                    RefreshRequired = false;
                                                }
                                            }
                                        }
                                        RootScanner = null;
                                    }
                                }
                                break;

                            // Error and Disconnected share one body. The other family members are
                            // reset to "Available" regardless of IsChildSettoDefault, and
                            // ShowActionCancel is left unchanged.
                            case "Error":
                            case "Disconnected":
                                ScannerWithActivity.CurrentActivity = NewActivity;
                                if (ScannerWithActivity != null)
                                {

                                    //bottom up (chains effect immediate parent only (one level change) and no further)
                                    NGSolutionGlobals.ScannerEx RootScannerWithActivity = GetRootScanner(ScannerWithActivity);
                                    for (int i = 0; i < FindScannerDataBINDER.OnlineScannerList.Count; i++)
                                    {
                                        NGSolutionGlobals.ScannerEx RootScanner = GetRootScanner(FindScannerDataBINDER.OnlineScannerList[i]);
                                        if (RootScanner != null && RootScannerWithActivity != null)
                                        {
                                            if (RootScanner.Model == RootScannerWithActivity.Model && RootScanner.SerialNumber == RootScannerWithActivity.SerialNumber)
                                            {
                                                // Uses the same exclusions as the other cascades:
                                                // the changed scanner by serial, and any entry whose
                                                // trimmed message is exactly "Uploading config:".
                                                if (FindScannerDataBINDER.OnlineScannerList[i].SerialNumber != ScannerWithActivity.SerialNumber && FindScannerDataBINDER.OnlineScannerList[i].ActionMessage.Trim() != "Uploading config:")
                                                {
                                                    FindScannerDataBINDER.OnlineScannerList[i].IsTemporarilyUnavailable = false;

                                                    if (FindScannerDataBINDER.OnlineScannerList[i].ActionMessage.Trim() != "Upload complete")
                                                    {
                                                        FindScannerDataBINDER.OnlineScannerList[i].ActionMessage = "Available";
                                                    }

                                                    FindScannerDataBINDER.OnlineScannerList[i].ShowActionError = Visibility.Hidden;
                                                    FindScannerDataBINDER.OnlineScannerList[i].ShowActionProgress = Visibility.Hidden;

                                                    FindScannerDataBINDER.OnlineScannerList[i].CurrentActivity = "Available";
                                                }
                                            }
                                        }
                                        RootScanner = null;
                                    }
                                }
                                // Set after the null check, so every Error or Disconnected
                                // transition from Busy returns true, whether or not any family
                                // member was changed.
                                RefreshRequired = true;
                                break;

                            // A reboot makes the rest of the family unreachable, so every other
                            // member except an uploading one is marked "Temporarily Unavailable"
                            // with all three action visibilities hidden.
                            case "Rebooting":
                                ScannerWithActivity.CurrentActivity = NewActivity;
                                if (ScannerWithActivity != null)
                                {
                                    //top down
                                    NGSolutionGlobals.ScannerEx RootScannerWithActivity = GetRootScanner(ScannerWithActivity);
                                    for (int i = 0; i < FindScannerDataBINDER.OnlineScannerList.Count; i++)
                                    {
                                        NGSolutionGlobals.ScannerEx RootScanner = GetRootScanner(FindScannerDataBINDER.OnlineScannerList[i]);
                                        if (RootScanner != null && RootScannerWithActivity != null)
                                        {
                                            if (RootScanner.Model == RootScannerWithActivity.Model && RootScanner.SerialNumber == RootScannerWithActivity.SerialNumber)
                                            {
                                                if (FindScannerDataBINDER.OnlineScannerList[i].SerialNumber != ScannerWithActivity.SerialNumber && FindScannerDataBINDER.OnlineScannerList[i].ActionMessage.Trim() != "Uploading config:")
                                                {
                                                    FindScannerDataBINDER.OnlineScannerList[i].IsTemporarilyUnavailable = true;


                                                    FindScannerDataBINDER.OnlineScannerList[i].ActionMessage = "Temporarily Unavailable";

                                                    FindScannerDataBINDER.OnlineScannerList[i].ShowActionError = Visibility.Hidden;
                                                    FindScannerDataBINDER.OnlineScannerList[i].ShowActionCancel = Visibility.Hidden;
                                                    FindScannerDataBINDER.OnlineScannerList[i].ShowActionProgress = Visibility.Hidden;

                                                    FindScannerDataBINDER.OnlineScannerList[i].CurrentActivity = "Unavailable";
                                                }
                                            }
                                        }
                                        RootScanner = null;
                                    }
                                }
                                break;
                        }
                        break;

                    // From "Rebooting" only Busy, Discovered and Error are handled. None of them
                    // set RefreshRequired.
                    case "Rebooting":
                        switch (NewActivity)
                        {
                            // The family stays unavailable after the reboot when the scanner goes
                            // straight into a busy state.
                            case "Busy":
                                ScannerWithActivity.CurrentActivity = NewActivity;
                                if (ScannerWithActivity != null)
                                {
                                    //top down
                                    NGSolutionGlobals.ScannerEx RootScannerWithActivity = GetRootScanner(ScannerWithActivity);
                                    for (int i = 0; i < FindScannerDataBINDER.OnlineScannerList.Count; i++)
                                    {
                                        NGSolutionGlobals.ScannerEx RootScanner = GetRootScanner(FindScannerDataBINDER.OnlineScannerList[i]);
                                        if (RootScanner != null && RootScannerWithActivity != null)
                                        {
                                            if (RootScanner.Model == RootScannerWithActivity.Model && RootScanner.SerialNumber == RootScannerWithActivity.SerialNumber)
                                            {
                                                if (FindScannerDataBINDER.OnlineScannerList[i].SerialNumber != ScannerWithActivity.SerialNumber && FindScannerDataBINDER.OnlineScannerList[i].ActionMessage.Trim() != "Uploading config:")
                                                {
                                                    FindScannerDataBINDER.OnlineScannerList[i].IsTemporarilyUnavailable = true;

                                                    FindScannerDataBINDER.OnlineScannerList[i].ActionMessage = "Temporarily Unavailable";

                                                    FindScannerDataBINDER.OnlineScannerList[i].ShowActionCancel = Visibility.Hidden;
                                                    FindScannerDataBINDER.OnlineScannerList[i].ShowActionError = Visibility.Hidden;
                                                    FindScannerDataBINDER.OnlineScannerList[i].ShowActionProgress = Visibility.Hidden;

                                                    FindScannerDataBINDER.OnlineScannerList[i].CurrentActivity = "Unavailable";
                                                }
                                            }
                                        }
                                        RootScanner = null;
                                    }

                                }
                                break;

                            // When a rebooted scanner is discovered again, the rest of the family
                            // is reset to "Available", with "Upload complete" messages kept.
                            case "Discovered":
                                ScannerWithActivity.CurrentActivity = NewActivity;
                                if (ScannerWithActivity != null)
                                {
                                    //bottom up (chains effect immediate parent only (one level change) and no further)
                                    NGSolutionGlobals.ScannerEx RootScannerWithActivity = GetRootScanner(ScannerWithActivity);
                                    for (int i = 0; i < FindScannerDataBINDER.OnlineScannerList.Count; i++)
                                    {
                                        NGSolutionGlobals.ScannerEx RootScanner = GetRootScanner(FindScannerDataBINDER.OnlineScannerList[i]);
                                        if (RootScanner != null && RootScannerWithActivity != null)
                                        {
                                            if (RootScanner.Model == RootScannerWithActivity.Model && RootScanner.SerialNumber == RootScannerWithActivity.SerialNumber)
                                            {
                                                if (FindScannerDataBINDER.OnlineScannerList[i].SerialNumber != ScannerWithActivity.SerialNumber && FindScannerDataBINDER.OnlineScannerList[i].ActionMessage.Trim() != "Uploading config:")
                                                {
                                                    // IsChildSettoDefault is not checked or cleared
                                                    // here, so a child in a reset-to-defaults is also
                                                    // made available by this path.
                                                    FindScannerDataBINDER.OnlineScannerList[i].IsTemporarilyUnavailable = false;
                                                    if (FindScannerDataBINDER.OnlineScannerList[i].ActionMessage.Trim() != "Upload complete")
                                                    {
                                                        FindScannerDataBINDER.OnlineScannerList[i].ActionMessage = "Available";
                                                    }

                                                    FindScannerDataBINDER.OnlineScannerList[i].ShowActionError = Visibility.Hidden;
                                                    FindScannerDataBINDER.OnlineScannerList[i].ShowActionProgress = Visibility.Hidden;

                                                    FindScannerDataBINDER.OnlineScannerList[i].CurrentActivity = "Available";
                                                }
                                            }
                                        }
                                        RootScanner = null;
                                    }
                                }
                                break;

                            // Handled the same way as Discovered: an error after a reboot resets
                            // the family to "Available" instead of leaving it unavailable.
                            case "Error":
                                ScannerWithActivity.CurrentActivity = NewActivity;
                                //cascade updates to children
                                if (ScannerWithActivity != null)
                                {
                                    NGSolutionGlobals.ScannerEx RootScannerWithActivity = GetRootScanner(ScannerWithActivity);
                                    for (int i = 0; i < FindScannerDataBINDER.OnlineScannerList.Count; i++)
                                    {
                                        NGSolutionGlobals.ScannerEx RootScanner = GetRootScanner(FindScannerDataBINDER.OnlineScannerList[i]);
                                        if (RootScanner != null && RootScannerWithActivity != null)
                                        {
                                            if (RootScanner.Model == RootScannerWithActivity.Model && RootScanner.SerialNumber == RootScannerWithActivity.SerialNumber)
                                            {
                                                if (FindScannerDataBINDER.OnlineScannerList[i].SerialNumber != ScannerWithActivity.SerialNumber && FindScannerDataBINDER.OnlineScannerList[i].ActionMessage.Trim() != "Uploading config:")
                                                {
                                                    FindScannerDataBINDER.OnlineScannerList[i].IsTemporarilyUnavailable = false;
                                                    if (FindScannerDataBINDER.OnlineScannerList[i].ActionMessage.Trim() != "Upload complete")
                                                    {
                                                        FindScannerDataBINDER.OnlineScannerList[i].ActionMessage = "Available";
                                                    }

                                                    FindScannerDataBINDER.OnlineScannerList[i].ShowActionError = Visibility.Hidden;
                                                    FindScannerDataBINDER.OnlineScannerList[i].ShowActionProgress = Visibility.Hidden;

                                                    FindScannerDataBINDER.OnlineScannerList[i].CurrentActivity = "Available";
                                                }
                                            }
                                        }
                                        RootScanner = null;
                                    }
                                }
                                break;
                        }
                        break;

                    // From "Unavailable" only Busy, Disconnected, Discovered and Available are
                    // handled.
                    case "Unavailable":
                        switch (NewActivity)
                        {
                            //a scanner will always be unavailable for a fixed period of time - causing all other scanners with the same model number to be temporarily unavailable
                            //this can be remedied by manually having to go back and searching for a new scanner (fully refreshing)
                            //this way the UI will be up to date

                            //effects: no longer seeing right items aka stale UI - might be okay - but a list of off tasks e.g general comunication failure would be helpful diagnostic 

                            //solution - cascade updates from the bottom up upto last select parent
                            //solution - cascade updates to children of root scanner if no longer available
                            case "Busy":
                                // Same downward cascade as Available→Busy. The family's other
                                // members, except those uploading, become "Temporarily
                                // Unavailable".
                                ScannerWithActivity.CurrentActivity = NewActivity;
                                //cascaded downwards
                                if (ScannerWithActivity != null)
                                {
                                    //update child scanners lower in the tree, don't overwrite the parent that was explicitly updated below
                                    NGSolutionGlobals.ScannerEx RootScannerWithActivity = GetRootScanner(ScannerWithActivity);

                                    for (int i = 0; i < FindScannerDataBINDER.OnlineScannerList.Count; i++)
                                    {
                                        NGSolutionGlobals.ScannerEx RootScanner = GetRootScanner(FindScannerDataBINDER.OnlineScannerList[i]);
                                        if (RootScanner != null && RootScannerWithActivity != null)
                                        {
                                            if (RootScanner.Model == RootScannerWithActivity.Model && RootScanner.SerialNumber == RootScannerWithActivity.SerialNumber)
                                            {
                                                if (FindScannerDataBINDER.OnlineScannerList[i].SerialNumber != ScannerWithActivity.SerialNumber && FindScannerDataBINDER.OnlineScannerList[i].ActionMessage.Trim() != "Uploading config:")
                                                {
                                                    FindScannerDataBINDER.OnlineScannerList[i].IsTemporarilyUnavailable = true;
                                                    FindScannerDataBINDER.OnlineScannerList[i].ActionMessage = "Temporarily Unavailable";

                                                    FindScannerDataBINDER.OnlineScannerList[i].ShowActionCancel = Visibility.Hidden;
                                                    FindScannerDataBINDER.OnlineScannerList[i].ShowActionError = Visibility.Hidden;
                                                    FindScannerDataBINDER.OnlineScannerList[i].ShowActionProgress = Visibility.Hidden;

                                                    FindScannerDataBINDER.OnlineScannerList[i].CurrentActivity = "Unavailable";
                                                }
                                            }
                                        }
                                        RootScanner = null;
                                    }
                                }
                                break;

                            // Before anything is written, the whole family is checked to see
                            // whether any member is still rebooting or finishing a
                            // reset-to-defaults.
                            case "Disconnected":
                                // Declared inside the case section. It is set only by the loop
                                // below and read once after it.
                                bool IsFamilyRebooting = false;
                                ScannerWithActivity.CurrentActivity = NewActivity;

                                //cascade Disconnected from parent to children

                                //disconnect overwrites temporarily available, but if the scanner is rebooting or completing a reset to defaults it will stay temporarily unavailable

                                if (ScannerWithActivity != null)
                                {
                                    //update child scanners lower in the tree, don't overwrite the parent that was explicitly updated below
                                    NGSolutionGlobals.ScannerEx RootScannerWithActivity = GetRootScanner(ScannerWithActivity);
                                    // Unlike the other loops, this one has no serial-number
                                    // exclusion. The changed scanner's own IsRebooting or
                                    // SetToDefaultCompletionDelay also counts.
                                    for (int i = 0; i < FindScannerDataBINDER.OnlineScannerList.Count; i++)
                                    {
                                        NGSolutionGlobals.ScannerEx RootScanner = GetRootScanner(FindScannerDataBINDER.OnlineScannerList[i]);
                                        if (RootScanner != null && RootScannerWithActivity != null)
                                        {
                                            if (RootScanner.Model == RootScannerWithActivity.Model && RootScanner.SerialNumber == RootScannerWithActivity.SerialNumber)
                                            {
                                                // One matching member is enough. Example: root
                                                // rebooting, two children idle → IsFamilyRebooting
                                                // is true and the scanner stays "Temporarily
                                                // Unavailable".
                                                if (FindScannerDataBINDER.OnlineScannerList[i].IsRebooting || FindScannerDataBINDER.OnlineScannerList[i].SetToDefaultCompletionDelay)
                                                {
                                                    IsFamilyRebooting = true;
                                                }
                                            }
                                        }
                                        RootScanner = null;
                                    }

                                    //downwards only check
                                    //disconnect only set to disconnected if nobody is rebooting or completing a reset to defaults, revert to temporarily unavailable otherwise
                                    if (IsFamilyRebooting == false)
                                    {
                                        // Only the changed scanner is written. Despite the comment
                                        // above, no other family member is changed in this case.
                                        ScannerWithActivity.IsTemporarilyUnavailable = false;
                                        ScannerWithActivity.ActionMessage = "Disconnected";

                                        ScannerWithActivity.ShowActionCancel = Visibility.Hidden;
                                        ScannerWithActivity.ShowActionError = Visibility.Hidden;
                                        ScannerWithActivity.ShowActionProgress = Visibility.Hidden;

                                        ScannerWithActivity.CurrentActivity = "Disconnected";
                                    }
                                    else
                                    {
                                        // CurrentActivity was already set to "Disconnected" at the
                                        // start of this case and is not reset here. The scanner
                                        // therefore shows "Temporarily Unavailable" while its
                                        // CurrentActivity reads "Disconnected".
                                        ScannerWithActivity.IsTemporarilyUnavailable = true;
                                        ScannerWithActivity.ActionMessage = "Temporarily Unavailable";
                                        ScannerWithActivity.ShowActionError = Visibility.Hidden;
                                        ScannerWithActivity.ShowActionCancel = Visibility.Hidden;
                                        ScannerWithActivity.ShowActionProgress = Visibility.Hidden;
                                    }
                                }

                                break;

                            // Records the new activity only. Message, flags and visibilities stay
                            // as they were, and no cascade runs.
                            case "Discovered":
                                ScannerWithActivity.CurrentActivity = NewActivity;
                                break;

                            // Sets the message and CurrentActivity only. IsTemporarilyUnavailable
                            // and the Show* visibilities are not changed by this branch.
                            case "Available":
                                ScannerWithActivity.ActionMessage = "Available";
                                ScannerWithActivity.CurrentActivity = "Available";
                                break;
                        }
                        break;

                    // From "Disconnected" only Busy and Discovered are handled.
                    case "Disconnected":
                        switch (NewActivity)
                        {
                            // Records the new activity on the scanner alone, with no cascade.
                            case "Busy":
                                ScannerWithActivity.CurrentActivity = NewActivity;
                                break;
                            // A rediscovered scanner checks its family upward: it is held
                            // unavailable while any member of its family is busy or rebooting.
                            case "Discovered":
                                ScannerWithActivity.CurrentActivity = NewActivity;


                                //cascade up bottom to top
                                if (ScannerWithActivity != null)
                                {
                                    NGSolutionGlobals.ScannerEx RootScannerWithActivity = GetRootScanner(ScannerWithActivity);
                                    for (int i = 0; i < FindScannerDataBINDER.OnlineScannerList.Count; i++)
                                    {
                                        NGSolutionGlobals.ScannerEx RootScanner = GetRootScanner(FindScannerDataBINDER.OnlineScannerList[i]);
                                        if (RootScanner != null && RootScannerWithActivity != null)
                                        {
                                            if (RootScanner.Model == RootScannerWithActivity.Model && RootScanner.SerialNumber == RootScannerWithActivity.SerialNumber)
                                            {
                                                // The check covers every family entry, the scanner
                                                // itself included. If more than one matches, the
                                                // same values are written again, so the result is
                                                // the same as with one.
                                                if (FindScannerDataBINDER.OnlineScannerList[i].IsBusy || FindScannerDataBINDER.OnlineScannerList[i].IsRebooting)
                                                {
                                                    // Only the rediscovered scanner is changed, never
                                                    // the busy or rebooting member that caused the
                                                    // match.
                                                    ScannerWithActivity.IsTemporarilyUnavailable = true;
                                                    ScannerWithActivity.ActionMessage = "Temporarily Unavailable";
                                                    ScannerWithActivity.ShowActionCancel = Visibility.Hidden;
                                                    ScannerWithActivity.ShowActionError = Visibility.Hidden;
                                                    ScannerWithActivity.ShowActionProgress = Visibility.Hidden;

                                                    ScannerWithActivity.CurrentActivity = "Unavailable";
                                                }
                                            }
                                        }
                                        RootScanner = null;
                                    }
                                }
                                break;


                        }
                        break;

                    // From "Discovered" only Busy is handled. Other new activities leave
                    // everything, including CurrentActivity, unchanged.
                    case "Discovered":
                        switch (NewActivity)
                        {
                            // Same downward cascade as the other →Busy transitions: the rest of
                            // the family, except uploading members, becomes "Temporarily
                            // Unavailable".
                            case "Busy":
                                ScannerWithActivity.CurrentActivity = NewActivity;

                                //cascade down
                                if (ScannerWithActivity != null)
                                {
                                    NGSolutionGlobals.ScannerEx RootScannerWithActivity = GetRootScanner(ScannerWithActivity);
                                    for (int i = 0; i < FindScannerDataBINDER.OnlineScannerList.Count; i++)
                                    {
                                        NGSolutionGlobals.ScannerEx RootScanner = GetRootScanner(FindScannerDataBINDER.OnlineScannerList[i]);
                                        if (RootScanner != null && RootScannerWithActivity != null)
                                        {
                                            if (RootScanner.Model == RootScannerWithActivity.Model && RootScanner.SerialNumber == RootScannerWithActivity.SerialNumber)
                                            {
                                                if (FindScannerDataBINDER.OnlineScannerList[i].SerialNumber != ScannerWithActivity.SerialNumber && FindScannerDataBINDER.OnlineScannerList[i].ActionMessage.Trim() != "Uploading config:")
                                                {
                                                    FindScannerDataBINDER.OnlineScannerList[i].IsTemporarilyUnavailable = true;
                                                    FindScannerDataBINDER.OnlineScannerList[i].ActionMessage = "Temporarily Unavailable";
                                                    FindScannerDataBINDER.OnlineScannerList[i].ShowActionCancel = Visibility.Hidden;
                                                    FindScannerDataBINDER.OnlineScannerList[i].ShowActionError = Visibility.Hidden;
                                                    FindScannerDataBINDER.OnlineScannerList[i].ShowActionProgress = Visibility.Hidden;

                                                    FindScannerDataBINDER.OnlineScannerList[i].CurrentActivity = "Unavailable";
                                                }
                                            }
                                        }
                                        RootScanner = null;
                                    }

                                }
                                break;
                        }

                        break;

                    // From "Error" only Busy, Unavailable and Disconnected are handled.
                    case "Error":
                        switch (NewActivity)
                        {
                            // Leaving the error state by going busy makes the rest of the family
                            // unavailable again.
                            case "Busy":
                                ScannerWithActivity.CurrentActivity = NewActivity;
                                if (ScannerWithActivity != null)
                                {
                                    //top down
                                    NGSolutionGlobals.ScannerEx RootScannerWithActivity = GetRootScanner(ScannerWithActivity);
                                    for (int i = 0; i < FindScannerDataBINDER.OnlineScannerList.Count; i++)
                                    {
                                        NGSolutionGlobals.ScannerEx RootScanner = GetRootScanner(FindScannerDataBINDER.OnlineScannerList[i]);
                                        if (RootScanner != null && RootScannerWithActivity != null)
                                        {
                                            if (RootScanner.Model == RootScannerWithActivity.Model && RootScanner.SerialNumber == RootScannerWithActivity.SerialNumber)
                                            {
                                                if (FindScannerDataBINDER.OnlineScannerList[i].SerialNumber != ScannerWithActivity.SerialNumber && FindScannerDataBINDER.OnlineScannerList[i].ActionMessage.Trim() != "Uploading config:")
                                                {
                                                    FindScannerDataBINDER.OnlineScannerList[i].IsTemporarilyUnavailable = true;
                                                    FindScannerDataBINDER.OnlineScannerList[i].ActionMessage = "Temporarily Unavailable";

                                                    FindScannerDataBINDER.OnlineScannerList[i].ShowActionCancel = Visibility.Hidden;
                                                    FindScannerDataBINDER.OnlineScannerList[i].ShowActionError = Visibility.Hidden;
                                                    FindScannerDataBINDER.OnlineScannerList[i].ShowActionProgress = Visibility.Hidden;

                                                    FindScannerDataBINDER.OnlineScannerList[i].CurrentActivity = "Unavailable";
                                                }
                                            }
                                        }
                                        RootScanner = null;
                                    }
                                }
                                break;

                            // Only the scanner itself is marked. The Show* visibilities are not
                            // hidden here, unlike the Available→Unavailable case.
                            case "Unavailable":
                                ScannerWithActivity.CurrentActivity = NewActivity;
                                ScannerWithActivity.ActionMessage = "Temporarily Unavailable";
                                ScannerWithActivity.IsTemporarilyUnavailable = true;
                                break;

                            // Records the new activity only, with no message change and no
                            // cascade.
                            case "Disconnected":
                                ScannerWithActivity.CurrentActivity = NewActivity;
                                break;
                        }
                        break;

                    // This case and ChildRebootedAfterDefaults are selected by CurrentActivity
                    // alone and ignore NewActivity. The changed scanner's own fields, including
                    // CurrentActivity, are not written here.
                    case "RebootingToDefaults":
                        if (ScannerWithActivity != null)
                        {
                            // Every other family member, except uploading ones, is made
                            // "Temporarily Unavailable", whether the resetting scanner is a root
                            // or a child.
                            NGSolutionGlobals.ScannerEx RootScannerWithActivity = GetRootScanner(ScannerWithActivity);

                            //set all child scanners to unavailable
                            for (int i = 0; i < FindScannerDataBINDER.OnlineScannerList.Count; i++)
                            {
                                NGSolutionGlobals.ScannerEx RootScanner = GetRootScanner(FindScannerDataBINDER.OnlineScannerList[i]);
                                if (RootScanner != null && RootScannerWithActivity != null)
                                {
                                    if (RootScanner.Model == RootScannerWithActivity.Model && RootScanner.SerialNumber == RootScannerWithActivity.SerialNumber)
                                    {
                                        // An entry mid-upload is skipped entirely, so it is not
                                        // marked as a reset-to-defaults child either.
                                        if (FindScannerDataBINDER.OnlineScannerList[i].SerialNumber != ScannerWithActivity.SerialNumber && FindScannerDataBINDER.OnlineScannerList[i].ActionMessage.Trim() != "Uploading config:")
                                        {
                                            FindScannerDataBINDER.OnlineScannerList[i].IsTemporarilyUnavailable = true;
                                            FindScannerDataBINDER.OnlineScannerList[i].ActionMessage = "Temporarily Unavailable";

                                            FindScannerDataBINDER.OnlineScannerList[i].ShowActionError = Visibility.Hidden;
                                            FindScannerDataBINDER.OnlineScannerList[i].ShowActionCancel = Visibility.Hidden;
                                            FindScannerDataBINDER.OnlineScannerList[i].ShowActionProgress = Visibility.Hidden;

                                            FindScannerDataBINDER.OnlineScannerList[i].CurrentActivity = "Unavailable";

                                            //only mark child scanners to become avaialble of this scanner is not a child and thus has no children of its own
                                            //eg. its a parent
                                            //also pass in the reboot to defaults delay
                                            if (ScannerWithActivity.ParentScannerID <= 0)
                                            {
                                                // Marking IsChildSettoDefault is what the
                                                // Disconnected, UpdateChildAfterTimeout and
                                                // ChildRebootedAfterDefaults paths later test for.
                                                // Copying DelayTimerHashCode ties each child to the
                                                // resetting root's delay value. Neither happens when
                                                // the resetting scanner has a parent.
                                                FindScannerDataBINDER.OnlineScannerList[i].IsChildSettoDefault = true;
                                                //keep quiet for a while
                                                FindScannerDataBINDER.OnlineScannerList[i].DelayTimerHashCode = ScannerWithActivity.DelayTimerHashCode;
                                            }
                                        }
                                    }
                                }
                                RootScanner = null;
                            }
                        }
                        break;

                    // The release depends on the parent being in the online list. If no entry's
                    // Scanner.Id equals ParentScannerID, the child stays as it is.
                    case "ChildRebootedAfterDefaults":
                        //the child becomes available again once its parent is no longer resetting
                        if (ScannerWithActivity != null)
                        {
                            for (int i = 0; i < FindScannerDataBINDER.OnlineScannerList.Count; i++)
                            {
                                // "Resetting" is matched with case-sensitive Contains on the
                                // parent's message. Any parent text containing it keeps the child
                                // unavailable.
                                if (FindScannerDataBINDER.OnlineScannerList[i].Scanner.Id == ScannerWithActivity.ParentScannerID && !FindScannerDataBINDER.OnlineScannerList[i].ActionMessage.Contains("Resetting"))
                                {
                                    // Clearing IsChildSettoDefault here means later Disconnected
                                    // or timeout cascades no longer treat this child as waiting on
                                    // a reset. ShowActionCancel is not touched.
                                    ScannerWithActivity.IsChildSettoDefault = false;
                                    ScannerWithActivity.IsTemporarilyUnavailable = false;
                                    ScannerWithActivity.ActionMessage = "Available";
                                    ScannerWithActivity.ShowActionError = Visibility.Hidden;
                                    ScannerWithActivity.ShowActionProgress = Visibility.Hidden;
                                    ScannerWithActivity.CurrentActivity = "Available";
                                }
                            }
                        }
                        break;

                    // Handles any CurrentActivity not listed above, including null and activities
                    // such as "Discovered" paired with a NewActivity it lacks. Only Discovered,
                    // Busy, Error and UpdateChildAfterTimeout are acted on.
                    default:
                        switch (NewActivity)
                        {
                            // Differs from Disconnected→Discovered: here the test reads the root's
                            // IsBusy and IsRebooting, not each member's. Any family entry
                            // therefore triggers it only when the shared root is busy or
                            // rebooting.
                            case "Discovered":
                                ScannerWithActivity.CurrentActivity = NewActivity;
                                //cascade up bottom to top
                                if (ScannerWithActivity != null)
                                {
                                    NGSolutionGlobals.ScannerEx RootScannerWithActivity = GetRootScanner(ScannerWithActivity);
                                    for (int i = 0; i < FindScannerDataBINDER.OnlineScannerList.Count; i++)
                                    {
                                        NGSolutionGlobals.ScannerEx RootScanner = GetRootScanner(FindScannerDataBINDER.OnlineScannerList[i]);
                                        if (RootScanner != null && RootScannerWithActivity != null)
                                        {
                                            if (RootScanner.Model == RootScannerWithActivity.Model && RootScanner.SerialNumber == RootScannerWithActivity.SerialNumber)
                                            {
                                                // RootScanner is the object returned by
                                                // GetRootScanner for the entry. If entries return
                                                // different root objects with the same Model and
                                                // SerialNumber, each one's own flags are tested.
                                                if (RootScanner.IsBusy || RootScanner.IsRebooting)
                                                {
                                                    ScannerWithActivity.IsTemporarilyUnavailable = true;
                                                    ScannerWithActivity.ActionMessage = "Temporarily Unavailable";
                                                    ScannerWithActivity.ShowActionCancel = Visibility.Hidden;
                                                    ScannerWithActivity.ShowActionError = Visibility.Hidden;
                                                    ScannerWithActivity.ShowActionProgress = Visibility.Hidden;
                                                    ScannerWithActivity.CurrentActivity = "Unavailable";
                                                }
                                            }
                                        }
                                        RootScanner = null;
                                    }
                                }
                                break;

                            // Same downward cascade as the other →Busy transitions. It does not
                            // set RefreshRequired.
                            case "Busy":
                                ScannerWithActivity.CurrentActivity = NewActivity;
                                if (ScannerWithActivity != null)
                                {
                                    //bottom up
                                    NGSolutionGlobals.ScannerEx RootScannerWithActivity = GetRootScanner(ScannerWithActivity);
                                    for (int i = 0; i < FindScannerDataBINDER.OnlineScannerList.Count; i++)
                                    {
                                        NGSolutionGlobals.ScannerEx RootScanner = GetRootScanner(FindScannerDataBINDER.OnlineScannerList[i]);
                                        if (RootScanner != null && RootScannerWithActivity != null)
                                        {
                                            if (RootScanner.Model == RootScannerWithActivity.Model && RootScanner.SerialNumber == RootScannerWithActivity.SerialNumber)
                                            {
                                                if (FindScannerDataBINDER.OnlineScannerList[i].SerialNumber != ScannerWithActivity.SerialNumber && FindScannerDataBINDER.OnlineScannerList[i].ActionMessage.Trim() != "Uploading config:")
                                                {
                                                    FindScannerDataBINDER.OnlineScannerList[i].IsTemporarilyUnavailable = true;
                                                    FindScannerDataBINDER.OnlineScannerList[i].ActionMessage = "Temporarily Unavailable";

                                                    FindScannerDataBINDER.OnlineScannerList[i].ShowActionCancel = Visibility.Hidden;
                                                    FindScannerDataBINDER.OnlineScannerList[i].ShowActionError = Visibility.Hidden;
                                                    FindScannerDataBINDER.OnlineScannerList[i].ShowActionProgress = Visibility.Hidden;

                                                    FindScannerDataBINDER.OnlineScannerList[i].CurrentActivity = "Unavailable";
                                                }
                                            }
                                        }
                                        RootScanner = null;
                                    }
                                }
                                break;

                            // Resets the family to "Available" like the other error cascades, and
                            // also releases any reset-to-defaults children.
                            case "Error":
                                ScannerWithActivity.CurrentActivity = NewActivity;
                                if (ScannerWithActivity != null)
                                {
                                    //bottom up
                                    NGSolutionGlobals.ScannerEx RootScannerWithActivity = GetRootScanner(ScannerWithActivity);
                                    for (int i = 0; i < FindScannerDataBINDER.OnlineScannerList.Count; i++)
                                    {
                                        NGSolutionGlobals.ScannerEx RootScanner = GetRootScanner(FindScannerDataBINDER.OnlineScannerList[i]);
                                        if (RootScanner != null && RootScannerWithActivity != null)
                                        {
                                            if (RootScanner.Model == RootScannerWithActivity.Model && RootScanner.SerialNumber == RootScannerWithActivity.SerialNumber)
                                            {
                                                if (FindScannerDataBINDER.OnlineScannerList[i].SerialNumber != ScannerWithActivity.SerialNumber && FindScannerDataBINDER.OnlineScannerList[i].ActionMessage.Trim() != "Uploading config:")
                                                {
                                                    FindScannerDataBINDER.OnlineScannerList[i].IsTemporarilyUnavailable = false;
                                                    if (FindScannerDataBINDER.OnlineScannerList[i].ActionMessage.Trim() != "Upload complete")
                                                    {
                                                        FindScannerDataBINDER.OnlineScannerList[i].ActionMessage = "Available";
                                                    }

                                                    FindScannerDataBINDER.OnlineScannerList[i].ShowActionError = Visibility.Hidden;
                                                    FindScannerDataBINDER.OnlineScannerList[i].ShowActionProgress = Visibility.Hidden;

                                                    FindScannerDataBINDER.OnlineScannerList[i].CurrentActivity = "Available";

                                                    // The reset-to-defaults marker is cleared only for
                                                    // entries actually reset here. Uploading entries and
                                                    // the scanner itself keep theirs.
                                                    if (FindScannerDataBINDER.OnlineScannerList[i].IsChildSettoDefault)
                                                    {
                                                        FindScannerDataBINDER.OnlineScannerList[i].IsChildSettoDefault = false;
                                                    }
                                                }
                                            }
                                        }
                                        RootScanner = null;
                                    }
                                }
                                // Set whether or not any member changed, so every
                                // unmatched-state→Error transition returns true.
                                RefreshRequired = true;
                                break;

                            // Family-wide counterpart of the Bluetooth child release: every family
                            // member other than the scanner that is still "Temporarily
                            // Unavailable" from a reset-to-defaults is marked "Disconnected".
                            // CurrentActivity of the scanner itself is not changed.
                            case "UpdateChildAfterTimeout":
                                //update child scanners if we can no longer communicate with parent
                                if (ScannerWithActivity != null)
                                {
                                    NGSolutionGlobals.ScannerEx RootScannerWithActivity = GetRootScanner(ScannerWithActivity);
                                    for (int i = 0; i < FindScannerDataBINDER.OnlineScannerList.Count; i++)
                                    {
                                        NGSolutionGlobals.ScannerEx RootScanner = GetRootScanner(FindScannerDataBINDER.OnlineScannerList[i]);
                                        if (RootScanner != null && RootScannerWithActivity != null)
                                        {
                                            // All four conditions sit in one test. A member that
                                            // is unavailable for some other reason, such as a
                                            // reboot cascade without IsChildSettoDefault, keeps
                                            // its state.
                                            if (RootScanner.Model == RootScannerWithActivity.Model && RootScanner.SerialNumber == RootScannerWithActivity.SerialNumber
                                                && FindScannerDataBINDER.OnlineScannerList[i].SerialNumber != ScannerWithActivity.SerialNumber && FindScannerDataBINDER.OnlineScannerList[i].ActionMessage.Contains("Temporarily Unavailable")
                                                && FindScannerDataBINDER.OnlineScannerList[i].IsChildSettoDefault)
                                            {
                                                // Only the message and two flags change. The
                                                // member's CurrentActivity and visibilities stay as
                                                // they were, matching the other Disconnected child
                                                // releases.
                                                FindScannerDataBINDER.OnlineScannerList[i].ActionMessage = "Disconnected";
                                                FindScannerDataBINDER.OnlineScannerList[i].IsTemporarilyUnavailable = false;
                                                FindScannerDataBINDER.OnlineScannerList[i].IsChildSettoDefault = false;
                                                RefreshRequired = true;
                                            }
                                        }
                                        RootScanner = null;
                                    }
                                }
                                break;
                        }
                        break;

                }

                //propogate the changes down to the children, cascade downwards - cascade "Temporarily unavailable" down
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new OnApplyfilters(ucFilter_ApplyFilter));
                // Reached on every non-throwing path, after ucFilter_ApplyFilter has run on the UI
                // thread. Dispatcher.Invoke is synchronous, and Send is the highest dispatcher
                // priority.
                return RefreshRequired;
            }
            catch (Exception)
            {
                // The exception is discarded, so the caller cannot tell a failure from a
                // transition that simply needs no refresh.
                return false;
            }
        }
    }
}

/*
 * Main loads a comma-separated history file into Reading objects, builds the main dialog around
 * them and shows it modally until the close question is answered 1. The readings, the device names
 * and a six-value limit array per device live in managed lists kept alive by GC handles whose ints
 * sit in the dialog block, and a device number indexes both the names and the limits lists. Each
 * CButtonEx click arrives as an action number in DlgMainOnButton, which builds the matching dialog
 * from Dialogs.cs, copies values in, runs it and copies results back only when DoModal returns 1.
 * DlgMainShowDevice redraws the list, the latest-reading edit and the status bar from these lists.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using ATL;
using ZedGraph;

/// <summary>
/// The main dialog: tree +188, list +304 (a CListCtrlEx), latest reading +444 (a CDoNotInputEdit),
/// status bar +560, the CButtonEx array +676, icon +696, current device +700, show mode +704 and its
/// date +708 (year, month, day, hour, minute as ushorts), picture path +720, JPG path +724, the open
/// CDlgShowSdz +728, net info +732, and gcroots of the readings +736, names +740 and limits +744.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 748)] internal struct CDlgMain { }

/// <summary>One line of the history file: device,yyyy-MM-dd HH:mm,H,T,P,power.</summary>
internal sealed class Reading {
    internal int Device, Power;
    internal DateTime Time;
    internal double H, T, P;
}

internal unsafe partial class Module1 {
    /// <summary>
    /// Set by AppInitInstance before DoModal and cleared after delete; FillDeviceCombo and
    /// SensorNameOnInitDialog reach the names and the current device through it, so they work only
    /// while the main dialog exists.
    /// </summary>
    internal static CDlgMain* g_pDlgMain;

    /// <summary>
    /// One button per action in DlgMainOnButton's switch (0 to 12), bound to control ids 1200 to
    /// 1212.
    /// </summary>
    const int ButtonCount = 13;

    /// <summary>
    /// The graph colour is chosen by Math.Max(device, 0) % 4, so device 5 uses entry 1 and device
    /// -1 uses entry 0.
    /// </summary>
    static readonly uint[] DeviceColors = { 0x0000FFu, 0xFF0000u, 0x008000u, 0x0080FFu };

    [STAThread]
    internal static int Main(string[] args) {
        CWinApp* app = WinAppConstruct((CWinApp*)@new(4u));

        // The first argument, if given, is the history file; otherwise history.csv beside the
        // program is used.
        return AppInitInstance(app, args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "history.csv"));
    }

    /// <summary>
    /// Construction loads the history, DoModal runs the dialog, and DlgMainDestroy releases the
    /// buttons, CStrings and handles before delete; the global is cleared last.
    /// </summary>
    internal static int AppInitInstance(CWinApp* a, string historyFile) {
        g_pDlgMain = DlgMainConstruct((CDlgMain*)@new(748u), null, historyFile);
        DoModal((CDialog*)g_pDlgMain);
        DlgMainDestroy(g_pDlgMain);
        delete(g_pDlgMain);
        g_pDlgMain = null;
        return 0;
    }

    static readonly int DlgMainVptr = Vptr(new VirtualTable {
        DoDataExchange = (p, dx) => DlgMainDoDataExchange((CDlgMain*)p, (CDataExchange*)dx),
        GetMessageMap = p => (int)DlgMainGetThisMessageMap(),
        OnInitDialog = p => DlgMainOnInitDialog((CDlgMain*)p),
        OnOK = p => DlgMainOnCancel((CDlgMain*)p),
        OnCancel = p => DlgMainOnCancel((CDlgMain*)p),
    });

    internal static CDlgMain* DlgMainConstruct(CDlgMain* a, CWnd* pParent, string historyFile) {
        List<Reading> readings = new List<Reading>();

        DialogConstruct(a, 102, pParent, DlgMainVptr);
        ListCtrlExConstruct((CListCtrlEx*)((nint)a + 304), 20);
        DoNotInputEditConstruct((CDoNotInputEdit*)((nint)a + 444));
        CButtonExArray* buttons = (CButtonExArray*)((nint)a + 676);
        ButtonExArraySetSize(buttons, ButtonCount, -1);
        // Each element holds a pointer to a heap CButtonEx whose action number is its index, so
        // button i reports action i.
        for (int i = 0; i < ButtonExArrayGetSize(buttons); i++) {
            *(int*)ButtonExArrayElementAt(buttons, i) = (int)ButtonExConstruct((CButtonEx*)@new(1924u), i);
        }
        *(int*)((nint)a + 696) = (int)AppLoadIcon(AfxGetApp(), 128u);
        // A missing file yields no readings, and only lines with exactly six comma-separated
        // fields are kept. A six-field line whose number or time field fails to parse throws out
        // of this constructor.
        foreach (string line in File.Exists(historyFile) ? File.ReadAllLines(historyFile) : new string[0]) {
            string[] f = line.Split(',');
            if (f.Length == 6) {
                readings.Add(new Reading {
                    Device = int.Parse(f[0]), Time = DateTime.ParseExact(f[1], "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture),
                    H = double.Parse(f[2], CultureInfo.InvariantCulture), T = double.Parse(f[3], CultureInfo.InvariantCulture),
                    P = double.Parse(f[4], CultureInfo.InvariantCulture), Power = int.Parse(f[5]),
                });
            }
        }
        // The device count is the highest device number plus one, so gaps still get slots:
        // readings for devices 0 and 3 give four names, Device 1 to Device 4, and four zeroed
        // limit arrays.
        int devices = readings.Count == 0 ? 0 : readings.Max(r => r.Device) + 1;
        DateTime from = readings.Count == 0 ? DateTime.Today : readings.Min(r => r.Time);
        *(int*)((nint)a + 700) = devices == 0 ? -1 : 0;
        DlgMainSetShowMode(a, 0, (ushort)from.Year, (ushort)from.Month, (ushort)from.Day, (ushort)from.Hour, (ushort)from.Minute);
        *(int*)((nint)a + 736) = (int)GCHandle.ToIntPtr(GCHandle.Alloc(readings));
        *(int*)((nint)a + 740) = (int)GCHandle.ToIntPtr(GCHandle.Alloc(Enumerable.Range(1, devices).Select(n => "Device " + n).ToList()));
        *(int*)((nint)a + 744) = (int)GCHandle.ToIntPtr(GCHandle.Alloc(Enumerable.Range(0, devices).Select(n => new double[6]).ToList()));
        return a;
    }

    /// <summary>
    /// Deletes each heap button before emptying the array, then destroys the two path CStrings and
    /// frees the handles at +736, +740 and +744.
    /// </summary>
    internal static void DlgMainDestroy(CDlgMain* a) {
        CButtonExArray* buttons = (CButtonExArray*)((nint)a + 676);

        for (int i = 0; i < ButtonExArrayGetSize(buttons); i++) {
            delete((void*)*(int*)ButtonExArrayElementAt(buttons, i));
        }
        ButtonExArrayRemoveAll(buttons);
        CStringDestroy((CString*)((nint)a + 720));
        CStringDestroy((CString*)((nint)a + 724));
        for (int i = 0; i < 3; i++) {
            GcrootFree(*(int*)((nint)a + 736 + i * 4));
        }
    }

    internal static List<Reading> DlgMainReadings(CDlgMain* a) => (List<Reading>)Target(*(int*)((nint)a + 736));

    static List<string> DeviceNames(CDlgMain* a) => (List<string>)Target(*(int*)((nint)a + 740));

    internal static int DlgMainCurrentDevice(CDlgMain* a) => *(int*)((nint)a + 700);

    /// <summary>
    /// Out-of-range numbers, including -1, and deleted devices, whose names are null, all give an
    /// empty string.
    /// </summary>
    internal static string DeviceName(CDlgMain* a, int device) => DeviceNames(a).ElementAtOrDefault(device) ?? "";

    /// <summary>
    /// Returns the stored array itself, so writes into it change the device's limits. For a
    /// negative device it returns a new zero array whose changes are lost, and a number past the
    /// end of the list throws.
    /// </summary>
    internal static double[] DeviceLimits(CDlgMain* a, int device) => device >= 0 ? ((List<double[]>)Target(*(int*)((nint)a + 744)))[device] : new double[6];

    /// <summary>
    /// The date is five ushorts from +708 (year, month, day, hour, minute); there is no seconds
    /// field, so seconds are dropped.
    /// </summary>
    static void DlgMainSetShowMode(CDlgMain* a, int mode, ushort year, ushort month, ushort day, ushort hour, ushort minute) {
        ushort* date = (ushort*)((nint)a + 708);

        *(int*)((nint)a + 704) = mode;
        date[0] = year;
        date[1] = month;
        date[2] = day;
        date[3] = hour;
        date[4] = minute;
    }

    /// <summary>
    /// The item data is the device number, and deleted devices (null names) are skipped, so
    /// positions and numbers can differ: with names A, null, C, C is item 1 with data 2. The
    /// current device's item is selected.
    /// </summary>
    internal static void FillDeviceCombo(CComboBox* combo) {
        List<string> names = DeviceNames(g_pDlgMain);

        for (int i = 0; i < names.Count; i++) {
            if (names[i] != null) {
                int index = ComboAddString(combo, names[i], i);
                if (i == DlgMainCurrentDevice(g_pDlgMain)) {
                    ComboSetCurSel(combo, index);
                }
            }
        }
    }

    /// <summary>
    /// Binds the tree, list, edit and status bar to ids 1001 to 1004 and button i to id 1200 + i;
    /// the array elements are pointers, so each one is dereferenced first.
    /// </summary>
    internal static void DlgMainDoDataExchange(CDlgMain* a, CDataExchange* pDX) {
        CButtonExArray* buttons = (CButtonExArray*)((nint)a + 676);

        DDX_Control(pDX, 1001, (CWnd*)((nint)a + 188));
        DDX_Control(pDX, 1002, (CWnd*)((nint)a + 304));
        DDX_Control(pDX, 1003, (CWnd*)((nint)a + 444));
        DDX_Control(pDX, 1004, (CWnd*)((nint)a + 560));
        for (int i = 0; i < ButtonExArrayGetSize(buttons); i++) {
            DDX_Control(pDX, 1200 + i, (CWnd*)*(int*)ButtonExArrayElementAt(buttons, i));
        }
    }

    static readonly string[] ListColumns = { "Time", "H (%)", "T (°C)", "P (hPa)" };

    internal static int DlgMainOnInitDialog(CDlgMain* a) {
        CTreeCtrl* tree = (CTreeCtrl*)((nint)a + 188);
        CListCtrl* list = (CListCtrl*)((nint)a + 304);
        CButtonExArray* buttons = (CButtonExArray*)((nint)a + 676);
        int* parts = (int*)@new(20u);

        DialogOnInitDialog((CDialog*)a);
        WndSetIcon((CWnd*)a, (HICON__*)*(int*)((nint)a + 696), 1);
        WndSetIcon((CWnd*)a, (HICON__*)*(int*)((nint)a + 696), 0);
        // Each button's target at +1920 becomes this dialog's window handle from +32, so its
        // clicks reach DlgMainOnButton through the 1124 map entry.
        for (int i = 0; i < ButtonExArrayGetSize(buttons); i++) {
            *(int*)(*(int*)ButtonExArrayElementAt(buttons, i) + 1920) = *(int*)((nint)a + 32);
        }
        ListSetExtendedStyle(list, ListGetExtendedStyle(list) | 33u);
        for (int i = 0; i < ListColumns.Length; i++) {
            ListInsertColumn(list, i, ListColumns[i], 0);
            // The time column is 160 wide and the three value columns are 90.
            ListSetColumnWidth(list, i, i == 0 ? 160 : 90);
        }
        List<string> names = DeviceNames(a);
        // One root item per name, with the device number as its item data; DeviceItem finds items
        // by that data, not by position.
        for (int i = 0; i < names.Count; i++) {
            fixed (char* name = names[i]) {
                _TREEITEM* item = TreeInsertItem(tree, name, null, (_TREEITEM*)0xFFFF0002);
                TreeSetItemData(tree, item, (uint)i);
                TreeExpand(tree, item, 2u);
            }
        }
        // Right edges of the five status parts; -1 makes the last part run to the window edge.
        // Part 0 shows the device, 1 the mode, 2 and 3 the paths, and 4 the net device.
        parts[0] = 140;
        parts[1] = 345;
        parts[2] = 485;
        parts[3] = 615;
        parts[4] = -1;
        StatusBarSetParts((CStatusBarCtrl*)((nint)a + 560), 5, parts);
        delete(parts);
        DlgMainShowDevice(a);
        return 1;
    }

    /// <summary>
    /// The text goes through a temporary CString, freed right after the call.
    /// </summary>
    static void SetStatus(CDlgMain* a, int part, string text) {
        CString* s = NewCString(text);

        StatusBarSetText((CStatusBarCtrl*)((nint)a + 560), CStringGetString((CSimpleString*)s), part, 0);
        FreeCString(s);
    }

    internal static void DlgMainShowStatus(CDlgMain* a) {
        ushort* date = (ushort*)((nint)a + 708);

        // Mode 0 shows Real time; any other mode shows the stored date zero-padded, so year 7 and
        // month 3 print as 0007-03.
        SetStatus(a, 1, *(int*)((nint)a + 704) == 0 ? "Real time" : string.Format("History from {0:0000}-{1:00}-{2:00} {3:00}:{4:00}", date[0], date[1], date[2], date[3], date[4]));
        SetStatus(a, 2, "Picture: " + new string(CStringGetString((CSimpleString*)((nint)a + 720))));
        SetStatus(a, 3, "JPG: " + new string(CStringGetString((CSimpleString*)((nint)a + 724))));
        // A net device number that has no name shows an empty name.
        SetStatus(a, 4, "Net: " + DeviceName(a, *(int*)((nint)a + 732)));
    }

    internal static void DlgMainShowDevice(CDlgMain* a) {
        CListCtrl* list = (CListCtrl*)((nint)a + 304);
        int device = DlgMainCurrentDevice(a);
        Reading last = null;

        // Rebuilds the list from the current device's readings in file order; the last match is
        // the one shown in the edit, which is left empty when there is none. With device -1
        // nothing matches, and part 0 reads ": 0 readings".
        ListDeleteAllItems(list);
        foreach (Reading r in DlgMainReadings(a).Where(r => r.Device == device)) {
            int row = ListInsertItem(list, ListGetItemCount(list), r.Time.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture));
            ListSetItemText(list, row, 1, r.H.ToString("0.0", CultureInfo.InvariantCulture));
            ListSetItemText(list, row, 2, r.T.ToString("0.0", CultureInfo.InvariantCulture));
            ListSetItemText(list, row, 3, r.P.ToString("0.0", CultureInfo.InvariantCulture));
            last = r;
        }
        string latest = last == null ? "" : string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm}  H {1:0.0} %  T {2:0.0} °C  P {3:0.0} hPa  power {4} %", last.Time, last.H, last.T, last.P, last.Power);
        fixed (char* text = latest) {
            WndSetWindowText((CWnd*)((nint)a + 444), text);
        }
        SetStatus(a, 0, DeviceName(a, device) + ": " + ListGetItemCount(list) + " readings");
        DlgMainShowStatus(a);
        // If a CDlgShowSdz is open, SendMessageW asks it synchronously to repaint, through its
        // window handle at +32.
        if (*(int*)((nint)a + 728) != 0) {
            SendMessageW(*(int*)(*(int*)((nint)a + 728) + 32), ShowSdzRepaintMessage, 1u, 0);
        }
    }

    static _TREEITEM* DeviceItem(CDlgMain* a, int device) {
        CTreeCtrl* tree = (CTreeCtrl*)((nint)a + 188);
        _TREEITEM* item = TreeGetRootItem(tree);

        // Walks the root items until one's data equals the device, and returns null when none
        // does.
        while (item != null && TreeGetItemData(tree, item) != device) {
            item = TreeGetNextSiblingItem(tree, item);
        }
        return item;
    }

    /// <summary>
    /// 1124 carries a button's action number in wParam; 1224 comes from CDlgShowSdz when it closes.
    /// </summary>
    internal static AFX_MSGMAP* DlgMainGetThisMessageMap() => MessageMap("CDlgMain", DialogMap(), On(1124u, 0u, 0u, (p, w, l) => DlgMainOnButton((CDlgMain*)p, (int)w)), On(1224u, 0u, 0u, (p, w, l) => DlgMainOnShowSdzClosed((CDlgMain*)p)));

    internal static void DlgMainOnShowSdzClosed(CDlgMain* a) {
        CWnd* sdz = (CWnd*)*(int*)((nint)a + 728);

        // Destroys and frees the modeless dialog and clears +728 so that action 11 can open a new
        // one; a second call finds 0 and does nothing.
        if (sdz != null) {
            WndDestroyWindow(sdz);
            delete(sdz);
            *(int*)((nint)a + 728) = 0;
        }
    }

    /// <summary>Closing asks CDlgUserCloseBackup first; the dialog ends only when it answers 1.</summary>
    internal static void DlgMainOnCancel(CDlgMain* a) {
        CDlgUserCloseBackup* ask = UserCloseBackupConstruct((CDlgUserCloseBackup*)@new(192u), (CWnd*)a);

        DoModal((CDialog*)ask);
        // Result 2 ends the main dialog's DoModal; any other answer leaves the dialog open, and
        // the question dialog is freed either way.
        if (UserCloseBackupGetAnswer(ask) == 1) {
            DialogEndDialog((CWnd*)a, 2);
        }
        delete(ask);
    }

    /// <summary>
    /// Pairs with FreeCString, which destroys the string and frees its 4-byte block.
    /// </summary>
    static CString* NewCString(string text) {
        CString* s = (CString*)@new(4u);

        CStringAssign(s, text);
        return s;
    }

    static void FreeCString(CString* s) {
        CStringDestroy(s);
        delete(s);
    }

    internal static void DlgMainOnButton(CDlgMain* a, int action) {
        CWnd* self = (CWnd*)a;
        // The device and date are read once here, before any dialog can change them.
        int device = DlgMainCurrentDevice(a);
        ushort* date = (ushort*)((nint)a + 708);

        switch (action) {
        case 0: {
            CDlgSelectDevice* dlg = SelectDeviceConstruct((CDlgSelectDevice*)@new(308u), self);
            // The current device is switched only on OK with a device number of at least 0, and
            // then the list is refreshed.
            if (DoModal((CDialog*)dlg) == 1 && SelectDeviceGetDevice(dlg) >= 0) {
                *(int*)((nint)a + 700) = SelectDeviceGetDevice(dlg);
                DlgMainShowDevice(a);
            }
            delete(dlg);
            break;
        }
        case 1: {
            CDlgShowMode* dlg = ShowModeConstruct((CDlgShowMode*)@new(556u), self);
            // Seeds the dialog with the stored mode and date, with seconds 0; on OK the new mode
            // and date replace them and only the status bar is refreshed.
            ShowModeSetMode(dlg, *(int*)((nint)a + 704), date[0], date[1], date[2], date[3], date[4], 0);
            if (DoModal((CDialog*)dlg) == 1) {
                DlgMainSetShowMode(a, ShowModeGetMode(dlg), ShowModeGetYear(dlg), ShowModeGetMonth(dlg), ShowModeGetDay(dlg), ShowModeGetHour(dlg), ShowModeGetMinute(dlg));
                DlgMainShowStatus(a);
            }
            delete(dlg);
            break;
        }
        case 2: {
            CDlgShowZedGraphForTable* dlg = ShowZedGraphConstruct((CDlgShowZedGraphForTable*)@new(596u), self);
            CString* name = NewCString(DeviceName(a, device));
            // Passes the current device, a temporary copy of its name, the picture path, its
            // colour and the stored date; ShowZedGraphDestroy then releases the dialog's gcroots,
            // controls and strings before delete.
            ShowZedGraphSetDevice(dlg, device, name, (CString*)((nint)a + 720), DeviceColors[Math.Max(device, 0) % DeviceColors.Length], date[0], date[1], date[2], date[3], date[4]);
            DoModal((CDialog*)dlg);
            ShowZedGraphDestroy(dlg);
            FreeCString(name);
            delete(dlg);
            break;
        }
        case 3: {
            CDlgSetSensorLimit* dlg = SetSensorLimitConstruct((CDlgSetSensorLimit*)@new(960u), self);
            double[] limits = DeviceLimits(a, device);
            // Each limit becomes a temporary CString; all six are freed after DoModal, whatever
            // the result.
            int[] texts = limits.Select(v => (int)NewCString(v.ToString(CultureInfo.InvariantCulture))).ToArray();
            SensorLimitSetLimits(dlg, (CString*)texts[0], (CString*)texts[1], (CString*)texts[2], (CString*)texts[3], (CString*)texts[4], (CString*)texts[5]);
            if (DoModal((CDialog*)dlg) == 1 && device >= 0) {
                // The stored array is pinned while SensorLimitGetLimits writes straight into it,
                // so no copy back is needed; with device -1 nothing is written.
                fixed (double* v = limits) {
                    SensorLimitGetLimits(dlg, v, v + 1, v + 2, v + 3, v + 4, v + 5);
                }
            }
            foreach (int text in texts) {
                FreeCString((CString*)text);
            }
            SetSensorLimitDestroy(dlg);
            delete(dlg);
            break;
        }
        case 4: {
            CDlgSetSensorName* dlg = SetSensorNameConstruct((CDlgSetSensorName*)@new(3536u), self);
            if (DoModal((CDialog*)dlg) == 1 && SensorNameGetDevice(dlg) >= 0) {
                // The name CString at +188 is stored in the chosen device's slot and shown on its
                // tree item, and the six limits overwrite that device's array in place.
                string name = new string(CStringGetString((CSimpleString*)((nint)dlg + 188)));
                DeviceNames(a)[SensorNameGetDevice(dlg)] = name;
                double[] limits = DeviceLimits(a, SensorNameGetDevice(dlg));
                limits[0] = SensorNameGetHMax(dlg);
                limits[1] = SensorNameGetHMin(dlg);
                limits[2] = SensorNameGetTMax(dlg);
                limits[3] = SensorNameGetTMin(dlg);
                limits[4] = SensorNameGetPMax(dlg);
                limits[5] = SensorNameGetPMin(dlg);
                fixed (char* text = name) {
                    TreeSetItemText((CTreeCtrl*)((nint)a + 188), DeviceItem(a, SensorNameGetDevice(dlg)), text);
                }
                DlgMainShowDevice(a);
            }
            // The name CString is destroyed whatever DoModal returned.
            CStringDestroy((CString*)((nint)dlg + 188));
            delete(dlg);
            break;
        }
        case 5: {
            CDlgSetNetInfo* dlg = SetNetInfoConstruct((CDlgSetNetInfo*)@new(308u), self);
            if (DoModal((CDialog*)dlg) == 1) {
                *(int*)((nint)a + 732) = SetNetInfoGetDevice(dlg);
                DlgMainShowStatus(a);
            }
            delete(dlg);
            break;
        }
        case 6:
        case 7: {
            // Action 6 edits the picture path at +720 with CDlgSetPicturePath, and action 7 edits
            // the JPG path at +724 with CDlgSaveJpgPath; both dialogs keep the text in their
            // CString at +188, which is copied in before DoModal and copied back only on result 1.
            CString* path = (CString*)((nint)a + (action == 6 ? 720 : 724));
            CDialog* dlg = action == 6 ? (CDialog*)SetPicturePathConstruct((CDlgSetPicturePath*)@new(308u), self) : (CDialog*)SaveJpgPathConstruct((CDlgSaveJpgPath*)@new(308u), self);
            CStringAssign((CString*)((nint)dlg + 188), path);
            if (DoModal(dlg) == 1) {
                CStringAssign(path, (CString*)((nint)dlg + 188));
                DlgMainShowStatus(a);
            }
            CStringDestroy((CString*)((nint)dlg + 188));
            delete(dlg);
            break;
        }
        case 8: {
            // The gauge shows the power of the device's last reading in file order, or 0 when the
            // device has none.
            Reading last = DlgMainReadings(a).LastOrDefault(r => r.Device == device);
            CDlgRemainPower* dlg = RemainPowerConstruct((CDlgRemainPower*)@new(192u), self, last == null ? 0 : last.Power);
            DoModal((CDialog*)dlg);
            delete(dlg);
            break;
        }
        case 9: {
            CDlgProgress* dlg = ProgressConstruct((CDlgProgress*)@new(304u), self);
            DoModal((CDialog*)dlg);
            delete(dlg);
            break;
        }
        case 10: {
            CDlgProgramSleep* dlg = ProgramSleepConstruct((CDlgProgramSleep*)@new(196u), self);
            DoModal((CDialog*)dlg);
            delete(dlg);
            break;
        }
        case 11:
            // Only one CDlgShowSdz exists at a time: its pointer is stored before the modeless
            // create, and DlgMainOnShowSdzClosed clears it.
            if (*(int*)((nint)a + 728) == 0) {
                CDlgShowSdz* dlg = ShowSdzConstruct((CDlgShowSdz*)@new(200u), self);
                *(int*)((nint)a + 728) = (int)dlg;
                DialogCreate((CDialog*)dlg, 140u, self);
            }
            break;
        case 12: {
            CDlgWarningDeleteDevice* dlg = WarningDeleteDeviceConstruct((CDlgWarningDeleteDevice*)@new(188u), self);
            if (DoModal((CDialog*)dlg) == 1 && device >= 0) {
                CTreeCtrl* tree = (CTreeCtrl*)((nint)a + 188);
                _TREEITEM* item = DeviceItem(a, device);
                // The next sibling is taken before the item is deleted. The device's readings are
                // removed and its name is set to null, but its slot and limits stay, so the other
                // devices keep their numbers.
                _TREEITEM* next = TreeGetNextSiblingItem(tree, item);
                DlgMainReadings(a).RemoveAll(r => r.Device == device);
                DeviceNames(a)[device] = null;
                TreeDeleteItem(tree, item);
                // With no next sibling the first root becomes current, or -1 when the tree is
                // empty; deleting device 2 of devices 0, 1 and 2 makes device 0 current.
                if (next == null) {
                    next = TreeGetRootItem(tree);
                }
                *(int*)((nint)a + 700) = next == null ? -1 : TreeGetItemData(tree, next);
                DlgMainShowDevice(a);
            }
            delete(dlg);
            break;
        }
        }
    }

    /// <summary>
    /// Adds to the H, T and P lists the device's readings at or after the date (mode 1, from the date
    /// on) or all of them (mode 0, real time): x the reading's time as an XDate, y the value.
    /// </summary>
    internal static void DlgMainFillPointLists(CDlgMain* a, int nDevice, PointPairList listH, PointPairList listT, PointPairList listP, ushort wYear, ushort wMonth, ushort wDay, ushort wHour, ushort wMinute, int nMode) {
        // The date is built even in mode 0, so an invalid stored date such as month 0 throws there
        // too; seconds are always 0.
        DateTime from = new DateTime(wYear, wMonth, wDay, wHour, wMinute, 0);

        foreach (Reading r in DlgMainReadings(a)) {
            // Any nonzero mode filters by date, and readings exactly at the date are kept.
            if (r.Device == nDevice && (nMode == 0 || r.Time >= from)) {
                // The XDate converts to a double for the point's x value.
                double x = new XDate(r.Time);
                listH.Add(x, r.H);
                listT.Add(x, r.T);
                listP.Add(x, r.P);
            }
        }
    }
}

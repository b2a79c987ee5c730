/*
 * Gives each dialog and control of the program a fixed-size native block and a virtual table, then
 * routes the framework's calls into static methods that read and write fields by byte offset.
 * Every dialog Construct method runs DialogConstruct, while the three control Construct methods
 * only store their table at offset 0. For most dialogs, DlgMainOnButton in DlgMain.cs fills fields
 * before DoModal and reads results back only when DoModal returns 1. OnOK handlers copy control
 * text or combo item data into the block before ending the dialog. The device combos and the
 * sensor name dialog read the main dialog's names, limits and current device through g_pDlgMain.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using ATL;
using ZedGraph;
using static System.Runtime.InteropServices.LayoutKind;

/// <summary>
/// The structs have no fields, so every member is reached by adding a byte offset to the pointer,
/// and each Size must reach past the largest offset used; for example, CDlgSetSensorLimit's sixth
/// edit starts at 844 and, being 116 bytes long, ends at 960.
/// </summary>
[StructLayout(Sequential, Size = 196)] internal struct CDlgProgramSleep { }
[StructLayout(Sequential, Size = 304)] internal struct CDlgProgress { }
[StructLayout(Sequential, Size = 192)] internal struct CDlgRemainPower { }
[StructLayout(Sequential, Size = 308)] internal struct CDlgSaveJpgPath { }
[StructLayout(Sequential, Size = 308)] internal struct CDlgSelectDevice { }
[StructLayout(Sequential, Size = 308)] internal struct CDlgSetNetInfo { }
[StructLayout(Sequential, Size = 308)] internal struct CDlgSetPicturePath { }
[StructLayout(Sequential, Size = 960)] internal struct CDlgSetSensorLimit { }
[StructLayout(Sequential, Size = 3536)] internal struct CDlgSetSensorName { }
[StructLayout(Sequential, Size = 556)] internal struct CDlgShowMode { }
[StructLayout(Sequential, Size = 200)] internal struct CDlgShowSdz { }
[StructLayout(Sequential, Size = 596)] internal struct CDlgShowZedGraphForTable { }
[StructLayout(Sequential, Size = 192)] internal struct CDlgUserCloseBackup { }
[StructLayout(Sequential, Size = 188)] internal struct CDlgWarningDeleteDevice { }
[StructLayout(Sequential, Size = 116)] internal struct CDoNotInputEdit { }
[StructLayout(Sequential, Size = 140)] internal struct CListCtrlEx { }
[StructLayout(Sequential, Size = 1924)] internal struct CButtonEx { }

internal unsafe partial class Module1 {
    /// <summary>
    /// The CDialog base is built first, and vptr is written to offset 0 afterwards, so the dialog's
    /// own table replaces whatever the base construction left there; the address comes back as an
    /// int for the typed Construct wrappers to cast back.
    /// </summary>
    static int DialogConstruct(void* a, int nIDTemplate, CWnd* pParentWnd, int vptr) {
        DialogConstruct((CDialog*)a, nIDTemplate, pParentWnd);
        *(int*)a = vptr;
        return (int)a;
    }

    /// <summary>
    /// Static readonly, so the table is built once and every instance stores the same int at offset
    /// 0.
    /// </summary>
    static readonly int ProgramSleepVptr = Vptr(new VirtualTable { PreTranslateMessage = (p, m) => ProgramSleepPreTranslateMessage((CDlgProgramSleep*)p, (tagMSG*)m) });

    internal static CDlgProgramSleep* ProgramSleepConstruct(CDlgProgramSleep* a, CWnd* pParent) => (CDlgProgramSleep*)DialogConstruct(a, 130, pParent, ProgramSleepVptr);

    static readonly int ProgressVptr = Vptr(new VirtualTable {
        DoDataExchange = (p, dx) => ProgressDoDataExchange((CDlgProgress*)p, (CDataExchange*)dx),
        GetMessageMap = p => (int)ProgressGetMessageMap((CDlgProgress*)p),
        OnInitDialog = p => ProgressOnInitDialog((CDlgProgress*)p),
    });

    internal static CDlgProgress* ProgressConstruct(CDlgProgress* a, CWnd* pParent) => (CDlgProgress*)DialogConstruct(a, 131, pParent, ProgressVptr);

    /// <summary>
    /// Besides the dialog defaults, the single entry hands wParam to ProgressOnTimer as nIDEvent;
    /// lParam is unused.
    /// </summary>
    internal static AFX_MSGMAP* ProgressGetThisMessageMap() => MessageMap("CDlgProgress", DialogMap(), On(275u, 0u, 0u, (p, w, l) => ProgressOnTimer((CDlgProgress*)p, w)));

    internal static void ProgressOnTimer(CDlgProgress* a, uint nIDEvent) {
        // The progress control sits at +188 inside the dialog block.
        CProgressCtrl* bar = (CProgressCtrl*)((nint)a + 188);

        // Only timer 201 advances the bar, by one step per tick, so a bar at 10 reads 11 after one
        // tick; any other id is ignored.
        if (nIDEvent == 201u) {
            ProgressCtrlSetPos(bar, ProgressCtrlGetPos(bar) + 1);
        }
    }

    static readonly int RemainPowerVptr = Vptr(new VirtualTable {
        DoDataExchange = (p, dx) => RemainPowerDoDataExchange((CDlgRemainPower*)p, (CDataExchange*)dx),
        GetMessageMap = p => (int)RemainPowerGetMessageMap((CDlgRemainPower*)p),
    });

    internal static CDlgRemainPower* RemainPowerConstruct(CDlgRemainPower* a, CWnd* pParent, int nPower) {
        // nPower is stored raw at +188; RemainPowerOnPaint clamps it to 0..100 only when drawing.
        DialogConstruct(a, 132, pParent, RemainPowerVptr);
        *(int*)((nint)a + 188) = nPower;
        return a;
    }

    internal static AFX_MSGMAP* RemainPowerGetThisMessageMap() => MessageMap("CDlgRemainPower", DialogMap(), On(15u, 0u, 0u, (p, w, l) => RemainPowerOnPaint((CDlgRemainPower*)p)));

    /// <summary>A battery 200 by 60 pixels: its outline, then the charged share of its width in green.</summary>
    internal static void RemainPowerOnPaint(CDlgRemainPower* a) {
        // The DC, brush and rectangle are heap blocks freed at the end; the rectangle is four
        // ints: left, top, right, bottom.
        CDC* dc = (CDC*)@new(12u);
        CBrush* brush = (CBrush*)@new(8u);
        int* rect = (int*)@new(16u);

        PaintDcConstruct(dc, (CWnd*)a);
        rect[0] = 25;
        rect[1] = 20;
        rect[2] = 225;
        rect[3] = 80;
        // The outline is drawn with the DC's current brush, before the green one is selected.
        DcRectangle(dc, (tagRECT*)rect);
        // Right edge of the charge: power clamped to 0..100, then 25 + 200 * power / 100 in
        // integer math. A power of 37 gives 25 + 7400 / 100 = 99, 150 clamps to 100 and fills to
        // 225, and any value at or below 0 gives right = 25, an empty bar.
        rect[2] = 25 + 200 * Math.Min(Math.Max(*(int*)((nint)a + 188), 0), 100) / 100;
        BrushCreateSolidBrush(brush, 0x00C000u);
        DcSelectObject(dc, (CGdiObject*)brush);
        DcRectangle(dc, (tagRECT*)rect);
        // The brush's GDI object is deleted before its wrapper block is freed.
        GdiDeleteObject((CGdiObject*)brush);
        delete(rect);
        delete(brush);
        delete(dc);
    }

    /// <summary>
    /// Uses the shared path handlers, so this dialog keeps its text in the CString at +188, like
    /// CDlgSetPicturePath.
    /// </summary>
    static readonly int SaveJpgPathVptr = Vptr(new VirtualTable {
        DoDataExchange = (p, dx) => SaveJpgPathDoDataExchange((CDlgSaveJpgPath*)p, (CDataExchange*)dx),
        GetMessageMap = p => (int)SaveJpgPathGetMessageMap((CDlgSaveJpgPath*)p),
        OnInitDialog = p => PathOnInitDialog(p),
        OnOK = p => PathOnOK(p),
    });

    internal static CDlgSaveJpgPath* SaveJpgPathConstruct(CDlgSaveJpgPath* a, CWnd* pParent) => (CDlgSaveJpgPath*)DialogConstruct(a, 133, pParent, SaveJpgPathVptr);

    internal static AFX_MSGMAP* SaveJpgPathGetThisMessageMap() => MessageMap("CDlgSaveJpgPath", DialogMap());

    /// <summary>
    /// Shared by CDlgSaveJpgPath and CDlgSetPicturePath: after the base init, the CString at +188,
    /// which the caller assigns before DoModal, becomes the text of the edit at +192.
    /// </summary>
    static int PathOnInitDialog(int a) {
        DialogOnInitDialog((CDialog*)a);
        WndSetWindowText((CWnd*)(a + 192), CStringGetString((CSimpleString*)(a + 188)));
        return 1;
    }

    /// <summary>
    /// The reverse of PathOnInitDialog: the edit's text overwrites the CString at +188 before the
    /// base OnOK ends the dialog, so a cancelled dialog leaves the caller's value as it was.
    /// </summary>
    static void PathOnOK(int a) {
        WndGetWindowText((CWnd*)(a + 192), (CString*)(a + 188));
        DialogOnOK((CDialog*)a);
    }

    static readonly int SelectDeviceVptr = Vptr(new VirtualTable {
        DoDataExchange = (p, dx) => SelectDeviceDoDataExchange((CDlgSelectDevice*)p, (CDataExchange*)dx),
        GetMessageMap = p => (int)SelectDeviceGetMessageMap((CDlgSelectDevice*)p),
        OnInitDialog = p => DeviceComboOnInitDialog(p),
        OnOK = p => SelectDeviceOnOK((CDlgSelectDevice*)p),
    });

    internal static CDlgSelectDevice* SelectDeviceConstruct(CDlgSelectDevice* a, CWnd* pParent) => (CDlgSelectDevice*)DialogConstruct(a, 134, pParent, SelectDeviceVptr);

    internal static AFX_MSGMAP* SelectDeviceGetThisMessageMap() => MessageMap("CDlgSelectDevice", DialogMap());

    /// <summary>The dialogs whose combo 1104 (at +192) lists the devices: item data the index, the current one selected.</summary>
    static int DeviceComboOnInitDialog(int a) {
        DialogOnInitDialog((CDialog*)a);
        // The combo is filled after the base init, which runs DoDataExchange for the dialog.
        FillDeviceCombo((CComboBox*)(a + 192));
        return 1;
    }

    /// <summary>
    /// The item data, not the position, is the device number FillDeviceCombo stored, so after a
    /// deletion position 1 can hold device 2. It lands at +188, and DlgMainOnButton acts on it only
    /// when it is at least 0.
    /// </summary>
    internal static void SelectDeviceOnOK(CDlgSelectDevice* a) {
        CComboBox* combo = (CComboBox*)((nint)a + 192);

        *(int*)((nint)a + 188) = (int)ComboGetItemData(combo, ComboGetCurSel(combo));
        DialogOnOK((CDialog*)a);
    }

    static readonly int SetNetInfoVptr = Vptr(new VirtualTable {
        DoDataExchange = (p, dx) => SetNetInfoDoDataExchange((CDlgSetNetInfo*)p, (CDataExchange*)dx),
        GetMessageMap = p => (int)SetNetInfoGetMessageMap((CDlgSetNetInfo*)p),
        OnInitDialog = p => DeviceComboOnInitDialog(p),
        PreTranslateMessage = (p, m) => SetNetInfoPreTranslateMessage((CDlgSetNetInfo*)p, (tagMSG*)m),
        OnOK = p => SetNetInfoOnOK((CDlgSetNetInfo*)p),
    });

    internal static CDlgSetNetInfo* SetNetInfoConstruct(CDlgSetNetInfo* a, CWnd* pParent) => (CDlgSetNetInfo*)DialogConstruct(a, 135, pParent, SetNetInfoVptr);

    internal static AFX_MSGMAP* SetNetInfoGetThisMessageMap() => MessageMap("CDlgSetNetInfo", DialogMap());

    /// <summary>
    /// Works like SelectDeviceOnOK, but the device number is stored as a single byte at +188.
    /// </summary>
    internal static void SetNetInfoOnOK(CDlgSetNetInfo* a) {
        CComboBox* combo = (CComboBox*)((nint)a + 192);

        *(byte*)((nint)a + 188) = (byte)ComboGetItemData(combo, ComboGetCurSel(combo));
        DialogOnOK((CDialog*)a);
    }

    /// <summary>
    /// There is no OnOK slot: the map entry below routes to SetPicturePathOnOK instead.
    /// </summary>
    static readonly int SetPicturePathVptr = Vptr(new VirtualTable {
        DoDataExchange = (p, dx) => SetPicturePathDoDataExchange((CDlgSetPicturePath*)p, (CDataExchange*)dx),
        GetMessageMap = p => (int)SetPicturePathGetMessageMap((CDlgSetPicturePath*)p),
        OnInitDialog = p => PathOnInitDialog(p),
        PreTranslateMessage = (p, m) => SetPicturePathPreTranslateMessage((CDlgSetPicturePath*)p, (tagMSG*)m),
    });

    internal static CDlgSetPicturePath* SetPicturePathConstruct(CDlgSetPicturePath* a, CWnd* pParent) => (CDlgSetPicturePath*)DialogConstruct(a, 136, pParent, SetPicturePathVptr);

    internal static AFX_MSGMAP* SetPicturePathGetThisMessageMap() => MessageMap("CDlgSetPicturePath", DialogMap(), On(273u, 0u, 1u, (p, w, l) => SetPicturePathOnOK((CDlgSetPicturePath*)p)));

    /// <summary>
    /// Copies the edit at +192 into the CString at +188, as PathOnOK does, but calls EndDialog(1)
    /// directly; 1 is the result DlgMainOnButton needs before it copies the path back.
    /// </summary>
    internal static void SetPicturePathOnOK(CDlgSetPicturePath* pThis) {
        WndGetWindowText((CWnd*)((nint)pThis + 192), (CString*)((nint)pThis + 188));
        DialogEndDialog((CWnd*)pThis, 1);
    }

    static readonly int SetSensorLimitVptr = Vptr(new VirtualTable {
        DoDataExchange = (p, dx) => SensorLimitDoDataExchange((CDlgSetSensorLimit*)p, (CDataExchange*)dx),
        GetMessageMap = p => (int)SensorLimitGetMessageMap((CDlgSetSensorLimit*)p),
        OnInitDialog = p => SensorLimitOnInitDialog((CDlgSetSensorLimit*)p),
        PreTranslateMessage = (p, m) => SensorLimitPreTranslateMessage((CDlgSetSensorLimit*)p, (tagMSG*)m),
        OnOK = p => SensorLimitOnOK((CDlgSetSensorLimit*)p),
    });

    internal static CDlgSetSensorLimit* SetSensorLimitConstruct(CDlgSetSensorLimit* a, CWnd* pParent) => (CDlgSetSensorLimit*)DialogConstruct(a, 137, pParent, SetSensorLimitVptr);

    /// <summary>
    /// Frees the six CStrings from +188 to +208, 4 bytes apart, that SensorLimitSetLimits fills;
    /// DlgMainOnButton calls this before delete.
    /// </summary>
    internal static void SetSensorLimitDestroy(CDlgSetSensorLimit* a) {
        for (int i = 0; i < 6; i++) {
            CStringDestroy((CString*)((nint)a + 188 + i * 4));
        }
    }

    internal static AFX_MSGMAP* SensorLimitGetThisMessageMap() => MessageMap("CDlgSetSensorLimit", DialogMap());

    /// <summary>
    /// Reads the window handle stored at +32 of the control block, the same field DlgMain passes to
    /// SendMessageW, and parses that window's text with the invariant culture. TryParse leaves 0 on
    /// failure, so an empty box or "1,5" gives 0.0, while "1.5" and "1e3" parse.
    /// </summary>
    static double EditValue(int edit) {
        double.TryParse(Window(*(int*)(edit + 32)).Text, NumberStyles.Float, CultureInfo.InvariantCulture, out double value);
        return value;
    }

    /// <summary>The six edits (264 up, 116 apart) into the doubles SensorLimitGetLimits reads (216 up, 8 apart).</summary>
    internal static void SensorLimitOnOK(CDlgSetSensorLimit* a) {
        for (int i = 0; i < 6; i++) {
            *(double*)((nint)a + 216 + i * 8) = EditValue((int)a + 264 + i * 116);
        }
        DialogOnOK((CDialog*)a);
    }

    static readonly int SetSensorNameVptr = Vptr(new VirtualTable {
        DoDataExchange = (p, dx) => SensorNameDoDataExchange((CDlgSetSensorName*)p, (CDataExchange*)dx),
        GetMessageMap = p => (int)SensorNameGetMessageMap((CDlgSetSensorName*)p),
        OnInitDialog = p => SensorNameOnInitDialog((CDlgSetSensorName*)p),
        PreTranslateMessage = (p, m) => SensorNamePreTranslateMessage((CDlgSetSensorName*)p, (tagMSG*)m),
        PreCreateWindow = (p, cs) => SensorNamePreCreateWindow((CDlgSetSensorName*)p, (tagCREATESTRUCTW*)cs),
        OnOK = p => SensorNameOnOK((CDlgSetSensorName*)p),
    });

    internal static CDlgSetSensorName* SetSensorNameConstruct(CDlgSetSensorName* a, CWnd* pParent) => (CDlgSetSensorName*)DialogConstruct(a, 138, pParent, SetSensorNameVptr);

    /// <summary>
    /// Window creation is routed to SensorNameOnCreate, with lParam as the create structure.
    /// </summary>
    internal static AFX_MSGMAP* SensorNameGetThisMessageMap() => MessageMap("CDlgSetSensorName", DialogMap(), On(1u, 0u, 0u, (p, w, l) => SensorNameOnCreate((CDlgSetSensorName*)p, (tagCREATESTRUCTW*)l)));

    /// <summary>The limit edits: H max, H min, T max, T min, P max, P min.</summary>
    static readonly int[] SensorNameLimitEdits = { 504, 620, 736, 852, 3304, 3420 };

    /// <summary>
    /// Reads the current device before the base init and uses it for the name and limit edits.
    /// </summary>
    internal static int SensorNameOnInitDialog(CDlgSetSensorName* a) {
        CComboBox* combo = (CComboBox*)((nint)a + 1200);
        int device = DlgMainCurrentDevice(g_pDlgMain);

        DialogOnInitDialog((CDialog*)a);
        FillDeviceCombo(combo);
        // The name edit at +272 and the six limit edits are filled only when FillDeviceCombo added
        // at least one name. With device -1, DeviceName gives "" and DeviceLimits gives a new
        // array of zeros.
        if (ComboGetCount(combo) > 0) {
            fixed (char* name = DeviceName(g_pDlgMain, device)) {
                WndSetWindowText((CWnd*)((nint)a + 272), name);
            }
            double[] limits = DeviceLimits(g_pDlgMain, device);
            for (int i = 0; i < 6; i++) {
                // Limits are written with the invariant culture, so the decimal point matches what
                // EditValue accepts.
                fixed (char* text = limits[i].ToString(CultureInfo.InvariantCulture)) {
                    WndSetWindowText((CWnd*)((nint)a + SensorNameLimitEdits[i]), text);
                }
            }
        }
        return 1;
    }

    /// <summary>The chosen device at +192, the name (a CString) at +188, the limits at +224 up.</summary>
    internal static void SensorNameOnOK(CDlgSetSensorName* a) {
        CComboBox* combo = (CComboBox*)((nint)a + 1200);

        *(int*)((nint)a + 192) = (int)ComboGetItemData(combo, ComboGetCurSel(combo));
        WndGetWindowText((CWnd*)((nint)a + 272), (CString*)((nint)a + 188));
        // Edit i feeds limit i, so the order of SensorNameLimitEdits decides which getter
        // DlgMainOnButton copies into which slot of the device's limits.
        for (int i = 0; i < 6; i++) {
            *(double*)((nint)a + 224 + i * 8) = EditValue((int)a + SensorNameLimitEdits[i]);
        }
        DialogOnOK((CDialog*)a);
    }

    static readonly int ShowModeVptr = Vptr(new VirtualTable {
        DoDataExchange = (p, dx) => ShowModeDoDataExchange((CDlgShowMode*)p, (CDataExchange*)dx),
        GetMessageMap = p => (int)ShowModeGetMessageMap((CDlgShowMode*)p),
        OnInitDialog = p => ShowModeOnInitDialog((CDlgShowMode*)p),
        PreTranslateMessage = (p, m) => ShowModePreTranslateMessage((CDlgShowMode*)p, (tagMSG*)m),
        OnOK = p => ShowModeOnOK((CDlgShowMode*)p),
    });

    internal static CDlgShowMode* ShowModeConstruct(CDlgShowMode* a, CWnd* pParent) => (CDlgShowMode*)DialogConstruct(a, 139, pParent, ShowModeVptr);

    /// <summary>
    /// Controls 1019 and 1020 are the two radios that ShowModeUpdateControls checks; they route to
    /// ShowModeOnRealTime and ShowModeOnHistory.
    /// </summary>
    internal static AFX_MSGMAP* ShowModeGetThisMessageMap() => MessageMap("CDlgShowMode", DialogMap(), On(273u, 0u, 1019u, (p, w, l) => ShowModeOnRealTime((CDlgShowMode*)p)), On(273u, 0u, 1020u, (p, w, l) => ShowModeOnHistory((CDlgShowMode*)p)));

    /// <summary>
    /// Puts the mode into the radios and the combo of history modes (mode = selection + 1), shows or
    /// hides them as ShowModeOnRealTime does, and sets both pickers to the stored date.
    /// </summary>
    internal static void ShowModeUpdateControls(CDlgShowMode* pThis) {
        CComboBox* combo = (CComboBox*)((nint)pThis + 208);
        int mode = ShowModeGetMode(pThis);
        _SYSTEMTIME time;
        COleDateTime date;

        // The single history entry is added only when the combo is empty, so calling this again
        // does not duplicate it.
        if (ComboGetCount(combo) == 0) {
            ComboAddString(combo, "From the date on", 1);
        }
        // Mode 1 selects item 0, and mode 0 also selects item 0, so the combo always has a
        // selection.
        ComboSetCurSel(combo, mode > 0 ? mode - 1 : 0);
        WndCheckDlgButton((CWnd*)pThis, mode == 0 ? 1019 : 1020, 1u);
        ShowModeOnRealTime(pThis);
        // Fields are filled by index in SYSTEMTIME order: 0 year, 1 month, 3 day, 4 hour, 5
        // minute, 6 second; index 2, the day of week, and index 7, the milliseconds, are not set.
        ushort* fields = (ushort*)&time;
        fields[0] = ShowModeGetYear(pThis);
        fields[1] = ShowModeGetMonth(pThis);
        fields[3] = ShowModeGetDay(pThis);
        fields[4] = ShowModeGetHour(pThis);
        fields[5] = ShowModeGetMinute(pThis);
        fields[6] = ShowModeGetSecond(pThis);
        OleDateTimeConstruct(&date);
        // The pickers are set only if the conversion succeeds; an invalid stored date, such as
        // month 0, leaves both showing their previous value.
        if (OleDateTimeSetSystemTime(&date, &time) != 0) {
            DateTimeSetTime((CWnd*)((nint)pThis + 324), &date);
            DateTimeSetTime((CWnd*)((nint)pThis + 440), &date);
        }
    }

    /// <summary>In history mode, the date picker's day and the time picker's time go into ShowModeSetMode's fields.</summary>
    internal static void ShowModeOnOK(CDlgShowMode* a) {
        _SYSTEMTIME day;
        _SYSTEMTIME time;
        COleDateTime date;

        ShowModeOnRealTime(a);
        // Year, month and day come from the date picker at +324, and hour, minute and second come
        // from the time picker at +440; mode 0 skips the pickers and keeps the stored date.
        if (ShowModeGetMode(a) != 0) {
            DateTimeGetTime((CWnd*)((nint)a + 324), &date);
            OleDateTimeGetAsSystemTime(&date, &day);
            DateTimeGetTime((CWnd*)((nint)a + 440), &date);
            OleDateTimeGetAsSystemTime(&date, &time);
            ushort* d = (ushort*)&day;
            ushort* t = (ushort*)&time;
            ShowModeSetMode(a, ShowModeGetMode(a), d[0], d[1], d[3], t[4], t[5], t[6]);
        }
        DialogOnOK((CDialog*)a);
    }

    static readonly int ShowSdzVptr = Vptr(new VirtualTable {
        DoDataExchange = (p, dx) => ShowSdzDoDataExchange((CDlgShowSdz*)p, (CDataExchange*)dx),
        GetMessageMap = p => (int)ShowSdzGetMessageMap((CDlgShowSdz*)p),
        OnInitDialog = p => ShowSdzOnInitDialog((CDlgShowSdz*)p),
        PreTranslateMessage = (p, m) => ShowSdzPreTranslateMessage((CDlgShowSdz*)p, (tagMSG*)m),
        OnOK = p => ShowSdzOnOK((CDlgShowSdz*)p),
        OnCancel = p => ShowSdzOnCancel((CDlgShowSdz*)p),
    });

    /// <summary>The owner window, which takes message 1224 when this modeless dialog closes, is at +196.</summary>
    internal static CDlgShowSdz* ShowSdzConstruct(CDlgShowSdz* a, CWnd* pOwner) {
        DialogConstruct(a, 140, pOwner, ShowSdzVptr);
        *(int*)((nint)a + 196) = (int)pOwner;
        return a;
    }

    /// <summary>
    /// Sent with wParam 1 by DlgMainShowDevice each time it refreshes while this dialog is open,
    /// and handled by ShowSdzOnRepaint.
    /// </summary>
    internal const uint ShowSdzRepaintMessage = 1225u;

    /// <summary>
    /// Mouse positions come from lParam: x is the low 16 bits as a short, and y is the int shifted
    /// right by 16, so both keep their sign; lParam 0xFFFF0005 gives x 5, y -1.
    /// </summary>
    internal static AFX_MSGMAP* ShowSdzGetThisMessageMap() => MessageMap("CDlgShowSdz", DialogMap(), On(16u, 0u, 0u, (p, w, l) => ShowSdzOnClose((CDlgShowSdz*)p)), On(513u, 0u, 0u, (p, w, l) => ShowSdzOnLButtonDown((CDlgShowSdz*)p, w, new CPoint { x = (short)l, y = l >> 16 })), On(512u, 0u, 0u, (p, w, l) => ShowSdzOnMouseMove((CDlgShowSdz*)p, w, new CPoint { x = (short)l, y = l >> 16 })), On(ShowSdzRepaintMessage, 0u, 0u, (p, w, l) => ShowSdzOnRepaint((CDlgShowSdz*)p, w, l)));

    static readonly int ShowZedGraphVptr = Vptr(new VirtualTable {
        DoDataExchange = (p, dx) => ShowZedGraphDoDataExchange((CDlgShowZedGraphForTable*)p, (CDataExchange*)dx),
        OnInitDialog = p => ShowZedGraphOnInitDialog((CDlgShowZedGraphForTable*)p),
        PreTranslateMessage = (p, m) => ShowZedGraphPreTranslateMessage((CDlgShowZedGraphForTable*)p, (tagMSG*)m),
    });

    internal static CDlgShowZedGraphForTable* ShowZedGraphConstruct(CDlgShowZedGraphForTable* a, CWnd* pParent) {
        DialogConstruct(a, 141, pParent, ShowZedGraphVptr);
        // Six gcroot slots from +224 to +244, 4 bytes apart, are allocated here;
        // ShowZedGraphDestroy releases them and must run before delete.
        for (int i = 0; i < 6; i++) {
            *(int*)((nint)a + 224 + i * 4) = GcrootAlloc();
        }
        return a;
    }

    /// <summary>
    /// Releases the six gcroots, then the three WinForms controls at +248, +364 and +480 (116 bytes
    /// apart), then the CStrings at +208 and +212.
    /// </summary>
    internal static void ShowZedGraphDestroy(CDlgShowZedGraphForTable* a) {
        for (int i = 0; i < 6; i++) {
            GcrootFree(*(int*)((nint)a + 224 + i * 4));
        }
        for (int i = 0; i < 3; i++) {
            WinFormsControlDestroy((CWinFormsControl*)((nint)a + 248 + i * 116));
        }
        CStringDestroy((CString*)((nint)a + 208));
        CStringDestroy((CString*)((nint)a + 212));
    }

    static readonly string[] GraphTitles = { "Humidity", "Temperature", "Pressure" };

    internal static int ShowZedGraphOnInitDialog(CDlgShowZedGraphForTable* a) {
        DialogOnInitDialog((CDialog*)a);
        // AxisChange computes the axis ranges from the curves the panes hold at that moment, so it
        // runs after ShowZedGraphCreateCurves.
        ShowZedGraphCreateCurves(a);
        for (int i = 0; i < 3; i++) {
            // Each control's site pointer sits 108 bytes into its 116-byte block (356 = 248 +
            // 108); the three charts take their titles in GraphTitles order.
            ZedGraphControl chart = (ZedGraphControl)ControlSiteGetControl((Microsoft.VisualC.MFC.CWinFormsControlSite*)*(int*)((nint)a + 356 + i * 116));
            chart.GraphPane.Title.Text = GraphTitles[i];
            chart.GraphPane.XAxis.Type = AxisType.Date;
            chart.AxisChange();
            chart.Invalidate();
        }
        // The window caption is the CString at +212.
        WndSetWindowText((CWnd*)a, CStringGetString((CSimpleString*)((nint)a + 212)));
        return 1;
    }

    static readonly int UserCloseBackupVptr = Vptr(new VirtualTable {
        DoDataExchange = (p, dx) => UserCloseBackupDoDataExchange((CDlgUserCloseBackup*)p, (CDataExchange*)dx),
        GetMessageMap = p => (int)UserCloseBackupGetMessageMap((CDlgUserCloseBackup*)p),
        PreTranslateMessage = (p, m) => UserCloseBackupPreTranslateMessage((CDlgUserCloseBackup*)p, (tagMSG*)m),
    });

    internal static CDlgUserCloseBackup* UserCloseBackupConstruct(CDlgUserCloseBackup* a, CWnd* pParent) => (CDlgUserCloseBackup*)DialogConstruct(a, 142, pParent, UserCloseBackupVptr);

    /// <summary>Each button puts its answer at +188 (1 for OK, 0 for Cancel) and ends the dialog.</summary>
    internal static AFX_MSGMAP* UserCloseBackupGetThisMessageMap() => MessageMap("CDlgUserCloseBackup", DialogMap(), On(273u, 0u, 1u, (p, w, l) => UserCloseBackupAnswer(p, 1)), On(273u, 0u, 2u, (p, w, l) => UserCloseBackupAnswer(p, 0)));

    static int UserCloseBackupAnswer(int a, int answer) {
        *(int*)(a + 188) = answer;
        // Answer 1 ends the dialog with result 1 and anything else with result 2; DlgMainOnCancel
        // closes the main dialog only when the stored answer is 1.
        DialogEndDialog((CWnd*)a, answer == 1 ? 1 : 2);
        return 0;
    }

    static readonly int WarningDeleteDeviceVptr = Vptr(new VirtualTable {
        DoDataExchange = (p, dx) => WarningDeleteDeviceDoDataExchange((CDlgWarningDeleteDevice*)p, (CDataExchange*)dx),
        GetMessageMap = p => (int)WarningDeleteDeviceGetMessageMap((CDlgWarningDeleteDevice*)p),
    });

    internal static CDlgWarningDeleteDevice* WarningDeleteDeviceConstruct(CDlgWarningDeleteDevice* a, CWnd* pParent) => (CDlgWarningDeleteDevice*)DialogConstruct(a, 143, pParent, WarningDeleteDeviceVptr);

    internal static AFX_MSGMAP* WarningDeleteDeviceGetThisMessageMap() => MessageMap("CDlgWarningDeleteDevice", DialogMap());

    static readonly int DoNotInputEditVptr = Vptr(new VirtualTable { GetMessageMap = p => (int)DoNotInputEditGetMessageMap((CDoNotInputEdit*)p) });

    /// <summary>
    /// Only the table pointer is written; no base constructor runs and no other field is set.
    /// </summary>
    internal static CDoNotInputEdit* DoNotInputEditConstruct(CDoNotInputEdit* a) {
        *(int*)a = DoNotInputEditVptr;
        return a;
    }

    /// <summary>
    /// This map has no base map. lParam is split into its low and high 16 bits, so 0x001E0001 gives
    /// 1 and 30.
    /// </summary>
    internal static AFX_MSGMAP* DoNotInputEditGetThisMessageMap() => MessageMap("CDoNotInputEdit", null, On(258u, 0u, 0u, (p, w, l) => DoNotInputEditOnChar((CDoNotInputEdit*)p, w, (uint)l & 65535u, (uint)l >> 16)));

    static readonly int ListCtrlExVptr = Vptr(new VirtualTable {
        GetMessageMap = p => (int)ListCtrlExGetMessageMap((CListCtrlEx*)p),
        PreTranslateMessage = (p, m) => ListCtrlExPreTranslateMessage((CListCtrlEx*)p, (tagMSG*)m),
    });

    /// <summary>
    /// The row height is stored at +136; the main dialog passes 20.
    /// </summary>
    internal static CListCtrlEx* ListCtrlExConstruct(CListCtrlEx* a, int nRowHeight) {
        *(int*)a = ListCtrlExVptr;
        *(int*)((nint)a + 136) = nRowHeight;
        return a;
    }

    /// <summary>
    /// Three entries: measure item, non-client size calculation and right button down; the last
    /// splits lParam with the same signed arithmetic as CDlgShowSdz.
    /// </summary>
    internal static AFX_MSGMAP* ListCtrlExGetThisMessageMap() => MessageMap("CListCtrlEx", null, On(8236u, 0u, 0u, (p, w, l) => ListCtrlExMeasureItem((CListCtrlEx*)p, (tagMEASUREITEMSTRUCT*)l)), On(131u, 0u, 0u, (p, w, l) => ListCtrlExOnNcCalcSize((CListCtrlEx*)p, (int)w, (tagNCCALCSIZE_PARAMS*)l)), On(516u, 0u, 0u, (p, w, l) => ListCtrlExOnRButtonDown((CListCtrlEx*)p, w, new CPoint { x = (short)l, y = l >> 16 })));

    static readonly int ButtonExVptr = Vptr(new VirtualTable { GetMessageMap = p => (int)ButtonExGetMessageMap((CButtonEx*)p) });

    /// <summary>A click sends 1124 with its action number (+1896) and lParam (+1900) to the window at +1920, which its owner sets.</summary>
    internal static CButtonEx* ButtonExConstruct(CButtonEx* a, int nAction) {
        *(int*)a = ButtonExVptr;
        *(int*)((nint)a + 1896) = nAction;
        return a;
    }

    /// <summary>
    /// The single entry calls ButtonExSendNotify, which sends the notification described at
    /// ButtonExConstruct.
    /// </summary>
    internal static AFX_MSGMAP* ButtonExGetThisMessageMap() => MessageMap("CButtonEx", null, On(8465u, 0u, 0u, (p, w, l) => ButtonExSendNotify((CButtonEx*)p)));
}

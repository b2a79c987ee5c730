/*
 * Implements members of several MFC dialogs and controls as static functions that take the object
 * pointer and reach its fields at fixed byte offsets, with each window handle read from +32 and
 * passed to SendMessageW or GDI calls. Several dialogs share one pattern: DoDataExchange binds
 * control ids to embedded control members, OnInitDialog runs the base initialisation before
 * touching those controls, and a PreTranslateMessage filter swallows Enter, Escape and Alt+F4
 * before deferring to the CDialogEx handler. Setters store caller values in the object before the
 * dialog runs, and getters or init code read them back, so their offsets must stay in step. The
 * chart dialog creates three hosted ZedGraph controls during data exchange, adds one curve per
 * pane and has the main dialog fill the point lists. Small helpers wrap COleDateTime, combo box,
 * progress bar and GDI calls, plus a bounds-checked array of CButtonEx pointers.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows.Forms;
using ATL;
using Microsoft.VisualC.MFC;
using ZedGraph;

internal partial class Module1
{
  /// <summary>
  /// Reads the MSG's message at +4 and wParam at +8. A WM_KEYDOWN (256) of Enter (13) or Escape
  /// (27), or a WM_SYSKEYDOWN (260) of F4 (115, that is Alt+F4), returns 1, so the message counts
  /// as handled and is not dispatched to the dialog's OK, Cancel or close handling. Every other
  /// message goes to DialogPreTranslateMessage.
  /// </summary>
  internal static unsafe int ProgramSleepPreTranslateMessage(CDlgProgramSleep* pThis, tagMSG* pMsg)
  {
    uint message = (uint) *(int*) ((IntPtr) (void*) pMsg + 4);
    if (message == 256U)
    {
      uint key = (uint) *(int*) ((IntPtr) (void*) pMsg + 8);
      if (key == 13U || key == 27U)
        return 1;
    }
    else if (message == 260U && *(int*) ((IntPtr) (void*) pMsg + 8) == 115)
      return 1;
    return Module1.DialogPreTranslateMessage((CDialogEx*) pThis, pMsg);
  }

  internal static unsafe int fpr(CDlgProgramSleep* pThis)
  {
    return *(int*) ((nint) pThis + 192);
  }

  internal static unsafe int fps(CDlgProgramSleep* pThis)
  {
    return *(int*) ((nint) pThis + 188);
  }

  /// <summary>
  /// Sends CB_GETCURSEL (327) to the combo's handle at +32. The result is the zero-based selected
  /// index, or -1 when nothing is selected.
  /// </summary>
  internal static unsafe int ComboGetCurSel(CComboBox* pThis)
  {
    return Module1.SendMessageW(*(int*) ((nint) pThis + 32), 327U, 0U, 0);
  }

  /// <summary>
  /// Returns the CDialogEx runtime class. The similar three-letter functions below do the same for
  /// each dialog, while fyp and fyy return the CEdit and CListCtrl runtime classes.
  /// </summary>
  internal static unsafe CRuntimeClass* fpu() => Module1.DialogExRuntimeClass();

  internal static unsafe void ProgressDoDataExchange(CDlgProgress* pThis, CDataExchange* pDX)
  {
    // Binds id 1109 to the progress control embedded at +188. Its window handle therefore sits at
    // +220, where ProgressOnInitDialog reads it.
    Module1.DDX_Control(pDX, 1109, (CWnd*) ((nint) pThis + 188));
  }

  internal static unsafe AFX_MSGMAP* ProgressGetMessageMap(CDlgProgress* pThis) => Module1.ProgressGetThisMessageMap();

  internal static unsafe int ProgressOnInitDialog(CDlgProgress* pThis)
  {
    Module1.DialogOnInitDialog((CDialog*) pThis);
    // Sends PBM_SETRANGE (1025) to the progress control's handle at +220. lParam 393216 is
    // 0x00060000, giving high word 6 and low word 0, so the range is 0 to 6. This is the same
    // packing ProgressCtrlSetRange produces for (0, 6).
    Module1.SendMessageW(*(int*) ((nint) pThis + 220), 1025U, 0U, 393216);
    // Starts timer 201 on the dialog's own window with a 1000 ms period. The null callback means
    // the ticks arrive as WM_TIMER messages to the dialog.
    Module1.SetTimer(*(int*) ((nint) pThis + 32), 201U, 1000U, 0);
    return 1;
  }

  internal static unsafe int ProgressCtrlSetPos(CProgressCtrl* pThis, int nPos)
  {
    // Sends PBM_SETPOS (1026). The return value is the previous position.
    return Module1.SendMessageW(*(int*) ((nint) pThis + 32), 1026U, (uint) nPos, 0);
  }

  internal static unsafe int ProgressCtrlGetPos(CProgressCtrl* pThis)
  {
    // Sends PBM_GETPOS (1032) and returns the current position.
    return Module1.SendMessageW(*(int*) ((nint) pThis + 32), 1032U, 0U, 0);
  }

  internal static unsafe void ProgressCtrlSetRange(CProgressCtrl* pThis, short nLower, short nUpper)
  {
    // Packs the bounds as upper in the high word and lower in the low word. Each bound is cast to
    // ushort first so a negative lower bound does not sign-extend into the high word: nLower -1
    // with nUpper 10 gives 0x000AFFFF.
    Module1.SendMessageW(*(int*) ((nint) pThis + 32), 1025U, 0U, (ushort) nUpper << 16 | (ushort) nLower);
  }

  internal static unsafe CRuntimeClass* fqk() => Module1.DialogExRuntimeClass();

  internal static unsafe void RemainPowerDoDataExchange(CDlgRemainPower* pThis, CDataExchange* pDX)
  {
  }

  internal static unsafe AFX_MSGMAP* RemainPowerGetMessageMap(CDlgRemainPower* pThis) => Module1.RemainPowerGetThisMessageMap();

  internal static unsafe int DcRectangle(CDC* pThis, tagRECT* lpRect)
  {
    // Draws with the device context handle at +4, passing the RECT's left, top, right and bottom
    // from offsets 0, 4, 8 and 12. The shape is outlined with the current pen and filled with the
    // current brush.
    return Module1.Rectangle(*(int*) ((nint) pThis + 4), *(int*) lpRect, *(int*) ((nint) lpRect + 4), *(int*) ((nint) lpRect + 8), *(int*) ((nint) lpRect + 12));
  }

  internal static unsafe int BrushCreateSolidBrush(CBrush* pThis, uint crColor)
  {
    // Creates a GDI solid brush from the COLORREF and attaches its handle to this CGdiObject. The
    // int returned is GdiAttach's result.
    return Module1.GdiAttach((CGdiObject*) pThis, (void*) Module1.CreateSolidBrush(crColor));
  }

  internal static unsafe CRuntimeClass* fqw() => Module1.DialogExRuntimeClass();

  internal static unsafe void SaveJpgPathDoDataExchange(CDlgSaveJpgPath* pThis, CDataExchange* pDX)
  {
    // Binds id 1006 to the control at +192. CDlgSetPicturePath binds the same id at the same
    // offset.
    Module1.DDX_Control(pDX, 1006, (CWnd*) ((nint) pThis + 192));
  }

  internal static unsafe AFX_MSGMAP* SaveJpgPathGetMessageMap(CDlgSaveJpgPath* pThis) => Module1.SaveJpgPathGetThisMessageMap();

  internal static unsafe CRuntimeClass* frh() => Module1.DialogExRuntimeClass();

  internal static unsafe void SelectDeviceDoDataExchange(CDlgSelectDevice* pThis, CDataExchange* pDX)
  {
    Module1.DDX_Control(pDX, 1104, (CWnd*) ((nint) pThis + 192));
  }

  internal static unsafe AFX_MSGMAP* SelectDeviceGetMessageMap(CDlgSelectDevice* pThis) => Module1.SelectDeviceGetThisMessageMap();

  internal static unsafe int SelectDeviceGetDevice(CDlgSelectDevice* pThis)
  {
    return *(int*) ((nint) pThis + 188);
  }

  internal static unsafe uint ComboGetItemData(CComboBox* pThis, int nIndex)
  {
    // Sends CB_GETITEMDATA (336) for nIndex and returns the 32-bit value stored with that item. An
    // invalid index yields CB_ERR, which reads as 0xFFFFFFFF after the cast.
    return (uint) Module1.SendMessageW(*(int*) ((nint) pThis + 32), 336U, (uint) nIndex, 0);
  }

  internal static unsafe CRuntimeClass* fru() => Module1.DialogExRuntimeClass();

  internal static unsafe void SetNetInfoDoDataExchange(CDlgSetNetInfo* pThis, CDataExchange* pDX)
  {
    // Uses the same id 1104 and offset +192 as the CDlgSelectDevice exchange.
    Module1.DDX_Control(pDX, 1104, (CWnd*) ((nint) pThis + 192));
  }

  internal static unsafe AFX_MSGMAP* SetNetInfoGetMessageMap(CDlgSetNetInfo* pThis) => Module1.SetNetInfoGetThisMessageMap();

  /// <summary>
  /// Applies the same key filter as ProgramSleepPreTranslateMessage: Enter, Escape and Alt+F4 are
  /// swallowed with 1, and all else goes to the CDialogEx handler.
  /// </summary>
  internal static unsafe int SetNetInfoPreTranslateMessage(CDlgSetNetInfo* pThis, tagMSG* pMsg)
  {
    uint message = (uint) *(int*) ((IntPtr) (void*) pMsg + 4);
    if (message == 256U)
    {
      uint key = (uint) *(int*) ((IntPtr) (void*) pMsg + 8);
      if (key == 13U || key == 27U)
        return 1;
    }
    else if (message == 260U && *(int*) ((IntPtr) (void*) pMsg + 8) == 115)
      return 1;
    return Module1.DialogPreTranslateMessage((CDialogEx*) pThis, pMsg);
  }

  internal static unsafe byte SetNetInfoGetDevice(CDlgSetNetInfo* pThis)
  {
    // Reads a single byte at +188, unlike SelectDeviceGetDevice, which reads a full int at the
    // same offset of its own class.
    return *(byte*) ((nint) pThis + 188);
  }

  internal static unsafe CRuntimeClass* fsh() => Module1.DialogExRuntimeClass();

  internal static unsafe void SetPicturePathDoDataExchange(CDlgSetPicturePath* pThis, CDataExchange* pDX)
  {
    Module1.DDX_Control(pDX, 1006, (CWnd*) ((nint) pThis + 192));
  }

  internal static unsafe AFX_MSGMAP* SetPicturePathGetMessageMap(CDlgSetPicturePath* pThis) => Module1.SetPicturePathGetThisMessageMap();

  /// <summary>
  /// Unlike the sibling filters, Enter here is not simply dropped. It runs SetPicturePathOnOK first and is then
  /// consumed, so the dialog still does not close on its own.
  /// </summary>
  internal static unsafe int SetPicturePathPreTranslateMessage(CDlgSetPicturePath* pThis, tagMSG* pMsg)
  {
    uint message = (uint) *(int*) ((IntPtr) (void*) pMsg + 4);
    if (message == 256U)
    {
      uint key = (uint) *(int*) ((IntPtr) (void*) pMsg + 8);
      switch (key)
      {
        case 13:
          Module1.SetPicturePathOnOK(pThis);
          return 1;
        case 27:
          return 1;
      }
    }
    else if (message == 260U && *(int*) ((IntPtr) (void*) pMsg + 8) == 115)
      return 1;
    return Module1.DialogPreTranslateMessage((CDialogEx*) pThis, pMsg);
  }

  internal static unsafe CRuntimeClass* fsu() => Module1.DialogExRuntimeClass();

  /// <summary>
  /// Each control id is bound to a member 116 bytes apart. The order of these calls must match the
  /// order of the stored limit strings used in SensorLimitOnInitDialog.
  /// </summary>
  internal static unsafe void SensorLimitDoDataExchange(CDlgSetSensorLimit* pThis, CDataExchange* pDX)
  {
    Module1.DDX_Control(pDX, 1051, (CWnd*) ((nint) pThis + 264));
    Module1.DDX_Control(pDX, 1052, (CWnd*) ((nint) pThis + 380));
    Module1.DDX_Control(pDX, 1045, (CWnd*) ((nint) pThis + 496));
    Module1.DDX_Control(pDX, 1046, (CWnd*) ((nint) pThis + 612));
    Module1.DDX_Control(pDX, 1047, (CWnd*) ((nint) pThis + 728));
    Module1.DDX_Control(pDX, 1048, (CWnd*) ((nint) pThis + 844));
  }

  internal static unsafe AFX_MSGMAP* SensorLimitGetMessageMap(CDlgSetSensorLimit* pThis) => Module1.SensorLimitGetThisMessageMap();

  /// <summary>
  /// The six strings are copied in the order H max, H min, T max, T min, P max, P min, into
  /// consecutive 4-byte slots from +188. SensorLimitOnInitDialog reads the slots back in the same order.
  /// </summary>
  internal static unsafe void SensorLimitSetLimits(
    CDlgSetSensorLimit* pThis,
    CString* strHMax,
    CString* strHMin,
    CString* strTMax,
    CString* strTMin,
    CString* strPMax,
    CString* strPMin)
  {
    Module1.CStringAssign((CString*) ((nint) pThis + 188), strHMax);
    Module1.CStringAssign((CString*) ((nint) pThis + 192), strHMin);
    Module1.CStringAssign((CString*) ((nint) pThis + 196), strTMax);
    Module1.CStringAssign((CString*) ((nint) pThis + 200), strTMin);
    Module1.CStringAssign((CString*) ((nint) pThis + 204), strPMax);
    Module1.CStringAssign((CString*) ((nint) pThis + 208), strPMin);
  }

  /// <summary>
  /// Copies six doubles from +216 to +256 in 8-byte steps, in the order H max, H min, T max, T min,
  /// P max, P min. Nothing in this method converts them from the strings stored at +188 to +208.
  /// </summary>
  internal static unsafe void SensorLimitGetLimits(
    CDlgSetSensorLimit* pThis,
    double* lfHMax,
    double* lfHMin,
    double* lfTMax,
    double* lfTMin,
    double* lfPMax,
    double* lfPMin)
  {
    *lfHMax = *(double*) ((nint) pThis + 216);
    *lfHMin = *(double*) ((nint) pThis + 224);
    *lfTMax = *(double*) ((nint) pThis + 232);
    *lfTMin = *(double*) ((nint) pThis + 240);
    *lfPMax = *(double*) ((nint) pThis + 248);
    *lfPMin = *(double*) ((nint) pThis + 256);
  }

  /// <summary>
  /// The base dialog has to initialise first so the controls bound in SensorLimitDoDataExchange exist before their text
  /// is set. Each edit box gets the string kept at the matching offset.
  /// </summary>
  internal static unsafe int SensorLimitOnInitDialog(CDlgSetSensorLimit* pThis)
  {
    Module1.DialogOnInitDialog((CDialog*) pThis);
    // The edit controls at +264 through +844 are those bound to ids 1051, 1052, 1045, 1046, 1047
    // and 1048 in that order. Id 1051 therefore shows the first stored string (+188), and id 1048
    // shows the last (+208).
    Module1.WndSetWindowText((CWnd*) ((nint) pThis + 264), Module1.CStringGetString((CSimpleString*) ((nint) pThis + 188)));
    Module1.WndSetWindowText((CWnd*) ((nint) pThis + 380), Module1.CStringGetString((CSimpleString*) ((nint) pThis + 192)));
    Module1.WndSetWindowText((CWnd*) ((nint) pThis + 496), Module1.CStringGetString((CSimpleString*) ((nint) pThis + 196)));
    Module1.WndSetWindowText((CWnd*) ((nint) pThis + 612), Module1.CStringGetString((CSimpleString*) ((nint) pThis + 200)));
    Module1.WndSetWindowText((CWnd*) ((nint) pThis + 728), Module1.CStringGetString((CSimpleString*) ((nint) pThis + 204)));
    Module1.WndSetWindowText((CWnd*) ((nint) pThis + 844), Module1.CStringGetString((CSimpleString*) ((nint) pThis + 208)));
    return 1;
  }

  /// <summary>
  /// This is the shared Enter, Escape and Alt+F4 filter. These keys return 1 before the base dialog
  /// can act on them.
  /// </summary>
  internal static unsafe int SensorLimitPreTranslateMessage(CDlgSetSensorLimit* pThis, tagMSG* pMsg)
  {
    uint message = (uint) *(int*) ((IntPtr) (void*) pMsg + 4);
    if (message == 256U)
    {
      uint key = (uint) *(int*) ((IntPtr) (void*) pMsg + 8);
      if (key == 13U || key == 27U)
        return 1;
    }
    else if (message == 260U && *(int*) ((IntPtr) (void*) pMsg + 8) == 115)
      return 1;
    return Module1.DialogPreTranslateMessage((CDialogEx*) pThis, pMsg);
  }

  internal static unsafe CRuntimeClass* ftj() => Module1.DialogExRuntimeClass();

  internal static unsafe void SensorNameDoDataExchange(CDlgSetSensorName* pThis, CDataExchange* pDX)
  {
    // The ids are bound to members whose offsets do not follow id order. For example, 1038 goes to
    // +968 while 1051 goes to +504, and 1047 and 1048 sit far out at +3304 and +3420. Any id and
    // offset pair must be changed together.
    Module1.DDX_Control(pDX, 1010, (CWnd*) ((nint) pThis + 272));
    Module1.DDX_Control(pDX, 1037, (CWnd*) ((nint) pThis + 388));
    Module1.DDX_Control(pDX, 1038, (CWnd*) ((nint) pThis + 968));
    Module1.DDX_Control(pDX, 1051, (CWnd*) ((nint) pThis + 504));
    Module1.DDX_Control(pDX, 1052, (CWnd*) ((nint) pThis + 620));
    Module1.DDX_Control(pDX, 1045, (CWnd*) ((nint) pThis + 736));
    Module1.DDX_Control(pDX, 1046, (CWnd*) ((nint) pThis + 852));
    Module1.DDX_Control(pDX, 1059, (CWnd*) ((nint) pThis + 1316));
    Module1.DDX_Control(pDX, 1104, (CWnd*) ((nint) pThis + 1200));
    Module1.DDX_Control(pDX, 1130, (CWnd*) ((nint) pThis + 1084));
    Module1.DDX_Control(pDX, 1047, (CWnd*) ((nint) pThis + 3304));
    Module1.DDX_Control(pDX, 1048, (CWnd*) ((nint) pThis + 3420));
  }

  internal static unsafe AFX_MSGMAP* SensorNameGetMessageMap(CDlgSetSensorName* pThis) => Module1.SensorNameGetThisMessageMap();

  /// <summary>
  /// This is the shared key filter; only keys other than Enter, Escape and Alt+F4 reach
  /// DialogPreTranslateMessage.
  /// </summary>
  internal static unsafe int SensorNamePreTranslateMessage(CDlgSetSensorName* pThis, tagMSG* pMsg)
  {
    uint message = (uint) *(int*) ((IntPtr) (void*) pMsg + 4);
    if (message == 256U)
    {
      uint key = (uint) *(int*) ((IntPtr) (void*) pMsg + 8);
      if (key == 13U || key == 27U)
        return 1;
    }
    else if (message == 260U && *(int*) ((IntPtr) (void*) pMsg + 8) == 115)
      return 1;
    return Module1.DialogPreTranslateMessage((CDialogEx*) pThis, pMsg);
  }

  /// <summary>
  /// The H and T getters read consecutive doubles from +224 to +248 in 8-byte steps.
  /// SensorNameGetPMax and SensorNameGetPMin continue the run at +256 and +264.
  /// </summary>
  internal static unsafe double SensorNameGetHMax(CDlgSetSensorName* pThis)
  {
    return *(double*) ((nint) pThis + 224);
  }

  internal static unsafe double SensorNameGetHMin(CDlgSetSensorName* pThis)
  {
    return *(double*) ((nint) pThis + 232);
  }

  internal static unsafe double SensorNameGetTMax(CDlgSetSensorName* pThis)
  {
    return *(double*) ((nint) pThis + 240);
  }

  internal static unsafe double SensorNameGetTMin(CDlgSetSensorName* pThis)
  {
    return *(double*) ((nint) pThis + 248);
  }

  internal static unsafe uint fug(CDlgSetSensorName* pThis)
  {
    return (uint) *(int*) ((nint) pThis + 204);
  }

  internal static unsafe int fuh(CDlgSetSensorName* pThis)
  {
    return *(int*) ((nint) pThis + 200);
  }

  internal static unsafe int SensorNamePreCreateWindow(CDlgSetSensorName* pThis, tagCREATESTRUCTW* cs)
  {
    return Module1.WndPreCreateWindow((CWnd*) pThis, cs);
  }

  /// <summary>
  /// WndDefault runs default WM_CREATE processing. A result of -1 (creation failed) is returned
  /// unchanged. Any other value turns result into ~(-1) = 0, the WM_CREATE success code.
  /// </summary>
  internal static unsafe int SensorNameOnCreate(CDlgSetSensorName* pThis, tagCREATESTRUCTW* lpCreateStruct)
  {
    int result = -1;
    if (Module1.WndDefault((CWnd*) pThis) != -1)
      result = ~result;
    return result;
  }

  internal static unsafe int ful(CDlgSetSensorName* pThis)
  {
    return *(int*) ((nint) pThis + 212);
  }

  internal static unsafe int SensorNameGetDevice(CDlgSetSensorName* pThis)
  {
    return *(int*) ((nint) pThis + 192);
  }

  internal static unsafe double SensorNameGetPMax(CDlgSetSensorName* pThis)
  {
    return *(double*) ((nint) pThis + 256);
  }

  internal static unsafe double SensorNameGetPMin(CDlgSetSensorName* pThis)
  {
    return *(double*) ((nint) pThis + 264);
  }

  /// <summary>
  /// Passes WndDefault's result straight through. Unlike SensorNameOnCreate, a non-failing value is
  /// not normalised to 0.
  /// </summary>
  internal static unsafe int WndOnCreate(CWnd* pThis, tagCREATESTRUCTW* lpCreateStruct)
  {
    return Module1.WndDefault(pThis);
  }

  internal static unsafe int ComboGetCount(CComboBox* pThis)
  {
    // Sends CB_GETCOUNT (326) and returns the number of items, or -1 on error.
    return Module1.SendMessageW(*(int*) ((nint) pThis + 32), 326U, 0U, 0);
  }

  internal static unsafe CRuntimeClass* fuu() => Module1.DialogExRuntimeClass();

  internal static unsafe void ShowModeDoDataExchange(CDlgShowMode* pThis, CDataExchange* pDX)
  {
    // Binds ids 1021, 1022 and 1023 to the controls at +208, +324 and +440. The first control's
    // window handle lands at +240, which the radio handlers query with CB_GETCURSEL.
    Module1.DDX_Control(pDX, 1021, (CWnd*) ((nint) pThis + 208));
    Module1.DDX_Control(pDX, 1022, (CWnd*) ((nint) pThis + 324));
    Module1.DDX_Control(pDX, 1023, (CWnd*) ((nint) pThis + 440));
  }

  internal static unsafe AFX_MSGMAP* ShowModeGetMessageMap(CDlgShowMode* pThis) => Module1.ShowModeGetThisMessageMap();

  internal static unsafe int ShowModeOnInitDialog(CDlgShowMode* pThis)
  {
    Module1.DialogOnInitDialog((CDialog*) pThis);
    // Called only after DialogOnInitDialog has run data exchange, so the controls bound in
    // ShowModeDoDataExchange already exist.
    Module1.ShowModeUpdateControls(pThis);
    return 1;
  }

  /// <summary>
  /// Stores the mode as an int at +192 and the date and time as six consecutive ushorts from +196
  /// to +206. The ShowModeGet accessors read these same offsets back.
  /// </summary>
  internal static unsafe void ShowModeSetMode(
    CDlgShowMode* pThis,
    int nMode,
    ushort wYear,
    ushort wMonth,
    ushort wDay,
    ushort wHour,
    ushort wMinute,
    ushort wSecond)
  {
    *(int*) ((nint) pThis + 192) = nMode;
    *(ushort*) ((nint) pThis + 196) = wYear;
    *(ushort*) ((nint) pThis + 198) = wMonth;
    *(ushort*) ((nint) pThis + 200) = wDay;
    *(ushort*) ((nint) pThis + 202) = wHour;
    *(ushort*) ((nint) pThis + 204) = wMinute;
    *(ushort*) ((nint) pThis + 206) = wSecond;
  }

  /// <summary>
  /// The mode at +192 is also overwritten by ShowModeOnRealTime and ShowModeOnHistory whenever one
  /// of their radios is checked, so this returns the latest of those writes.
  /// </summary>
  internal static unsafe int ShowModeGetMode(CDlgShowMode* pThis)
  {
    return *(int*) ((nint) pThis + 192);
  }

  internal static unsafe ushort ShowModeGetYear(CDlgShowMode* pThis)
  {
    return *(ushort*) ((nint) pThis + 196);
  }

  internal static unsafe ushort ShowModeGetMonth(CDlgShowMode* pThis)
  {
    return *(ushort*) ((nint) pThis + 198);
  }

  internal static unsafe ushort ShowModeGetDay(CDlgShowMode* pThis)
  {
    return *(ushort*) ((nint) pThis + 200);
  }

  internal static unsafe ushort ShowModeGetHour(CDlgShowMode* pThis)
  {
    return *(ushort*) ((nint) pThis + 202);
  }

  internal static unsafe ushort ShowModeGetMinute(CDlgShowMode* pThis)
  {
    return *(ushort*) ((nint) pThis + 204);
  }

  internal static unsafe ushort ShowModeGetSecond(CDlgShowMode* pThis)
  {
    return *(ushort*) ((nint) pThis + 206);
  }

  internal static unsafe void ShowModeOnRealTime(CDlgShowMode* pThis)
  {
    // Radio 1019 selects mode 0 and hides the three controls (SW_HIDE, 0). Radio 1020 shows them
    // (SW_SHOW, 5) and derives the mode from the combo selection. With neither radio checked, the
    // method returns and leaves the mode unchanged.
    if (1U == Module1.WndIsDlgButtonChecked((CWnd*) pThis, 1019))
    {
      Module1.WndShowWindow((CWnd*) ((nint) pThis + 208), 0);
      Module1.WndShowWindow((CWnd*) ((nint) pThis + 324), 0);
      Module1.WndShowWindow((CWnd*) ((nint) pThis + 440), 0);
      *(int*) ((nint) pThis + 192) = 0;
    }
    else
    {
      if (1U != Module1.WndIsDlgButtonChecked((CWnd*) pThis, 1020))
        return;
      Module1.WndShowWindow((CWnd*) ((nint) pThis + 208), 5);
      Module1.WndShowWindow((CWnd*) ((nint) pThis + 324), 5);
      Module1.WndShowWindow((CWnd*) ((nint) pThis + 440), 5);
      // Sends CB_GETCURSEL to the handle at +240, the control bound to id 1021, and adds one.
      // Selection 2 gives mode 3. With no selection, CB_ERR (-1) gives mode 0, the same value as
      // radio 1019.
      int mode = Module1.SendMessageW(*(int*) ((nint) pThis + 240), 327U, 0U, 0) + 1;
      *(int*) ((nint) pThis + 192) = mode;
    }
  }

  /// <summary>
  /// This has the same logic as ShowModeOnRealTime. Both handlers must keep the mode numbering identical.
  /// </summary>
  internal static unsafe void ShowModeOnHistory(CDlgShowMode* pThis)
  {
    if (1U == Module1.WndIsDlgButtonChecked((CWnd*) pThis, 1019))
    {
      Module1.WndShowWindow((CWnd*) ((nint) pThis + 208), 0);
      Module1.WndShowWindow((CWnd*) ((nint) pThis + 324), 0);
      Module1.WndShowWindow((CWnd*) ((nint) pThis + 440), 0);
      *(int*) ((nint) pThis + 192) = 0;
    }
    else
    {
      if (1U != Module1.WndIsDlgButtonChecked((CWnd*) pThis, 1020))
        return;
      Module1.WndShowWindow((CWnd*) ((nint) pThis + 208), 5);
      Module1.WndShowWindow((CWnd*) ((nint) pThis + 324), 5);
      Module1.WndShowWindow((CWnd*) ((nint) pThis + 440), 5);
      int mode = Module1.SendMessageW(*(int*) ((nint) pThis + 240), 327U, 0U, 0) + 1;
      *(int*) ((nint) pThis + 192) = mode;
    }
  }

  internal static unsafe void fvq(CDlgShowMode* pThis, int nValue)
  {
    *(int*) ((nint) pThis + 188) = nValue;
  }

  /// <summary>
  /// This is the shared key filter; returning 1 stops Enter or Escape from closing the dialog
  /// through its default handlers.
  /// </summary>
  internal static unsafe int ShowModePreTranslateMessage(CDlgShowMode* pThis, tagMSG* pMsg)
  {
    uint message = (uint) *(int*) ((IntPtr) (void*) pMsg + 4);
    if (message == 256U)
    {
      uint key = (uint) *(int*) ((IntPtr) (void*) pMsg + 8);
      if (key == 13U || key == 27U)
        return 1;
    }
    else if (message == 260U && *(int*) ((IntPtr) (void*) pMsg + 8) == 115)
      return 1;
    return Module1.DialogPreTranslateMessage((CDialogEx*) pThis, pMsg);
  }

  /// <summary>
  /// Converts a SYSTEMTIME into the date's double value in place. The int returned is SystemTimeToVariantTime's own
  /// result.
  /// </summary>
  internal static unsafe int OleDateTimeSetSystemTime(COleDateTime* pThis, _SYSTEMTIME* systimeSrc)
  {
    return Module1.SystemTimeToVariantTime(systimeSrc, (double*) pThis);
  }

  internal static unsafe COleDateTime.DateTimeStatus OleDateTimeGetStatus(COleDateTime* pThis)
  {
    // The status int sits at +8, right after the 8-byte double date value.
    return (COleDateTime.DateTimeStatus) (*(int*) ((nint) pThis + 8));
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool OleDateTimeGetAsSystemTime(COleDateTime* pThis, _SYSTEMTIME* sysTime)
  {
    // Returns false without converting when the status is not 0 (valid). VariantTimeToSystemTime
    // must return exactly 1 (TRUE) for the method to report success.
    return *(int*) ((nint) pThis + 8) == 0 && Module1.VariantTimeToSystemTime(*(double*) pThis, sysTime) == 1;
  }

  /// <summary>
  /// Sets the date to 0.0, the automation date origin, and the status to 0, so a freshly
  /// constructed value counts as valid.
  /// </summary>
  internal static unsafe COleDateTime* OleDateTimeConstruct(COleDateTime* pThis)
  {
    *(double*) pThis = 0.0;
    *(int*) ((nint) pThis + 8) = 0;
    return pThis;
  }

  internal static void AtlThrow(int hr)
  {
    // -2147024882 is E_OUTOFMEMORY (0x8007000E) and becomes a memory exception; any other HRESULT
    // becomes an OLE exception. Both Afx helpers throw, so the second call runs only for codes
    // other than E_OUTOFMEMORY.
    if (hr == -2147024882)
      Module1.AfxThrowMemoryException();
    Module1.AfxThrowOleException(hr);
  }

  internal static unsafe CRuntimeClass* fwj() => Module1.DialogExRuntimeClass();

  internal static unsafe void ShowSdzDoDataExchange(CDlgShowSdz* pThis, CDataExchange* pDX)
  {
  }

  internal static unsafe AFX_MSGMAP* ShowSdzGetMessageMap(CDlgShowSdz* pThis) => Module1.ShowSdzGetThisMessageMap();

  internal static unsafe int ShowSdzOnInitDialog(CDlgShowSdz* pThis)
  {
    Module1.DialogOnInitDialog((CDialog*) pThis);
    return 1;
  }

  internal static unsafe void ShowSdzOnClose(CDlgShowSdz* pThis)
  {
    // Reads a CWnd pointer kept at +196 and takes its handle from +32. When the pointer is null,
    // handle 0 is used instead of dereferencing it.
    CWnd* pWnd = (CWnd*) *(int*) ((nint) pThis + 196);
    int hWnd;
    if (pWnd == null)
      hWnd = 0;
    else
      hWnd = *(int*) ((nint) pWnd + 32);
    // Message 1224 is sent synchronously before EndDialog(0), so the target window handles it
    // while this dialog still exists.
    Module1.SendMessageW(hWnd, 1224U, 0U, 0);
    Module1.DialogEndDialog((CWnd*) pThis, 0);
  }

  internal static unsafe void ShowSdzOnOK(CDlgShowSdz* pThis)
  {
  }

  internal static unsafe void ShowSdzOnCancel(CDlgShowSdz* pThis)
  {
  }

  internal static unsafe void fww(CDlgShowSdz* pThis)
  {
  }

  internal static unsafe void ShowSdzOnLButtonDown(CDlgShowSdz* pThis, uint nFlags, CPoint point)
  {
    // Invalidates the whole client area with erase set. UpdateWindow then paints immediately
    // instead of waiting in the queue, and only after that does default button-down processing
    // run.
    Module1.InvalidateRect(*(int*) ((nint) pThis + 32), 0, 1);
    Module1.UpdateWindow(*(int*) ((nint) pThis + 32));
    Module1.WndDefault((CWnd*) pThis);
  }

  internal static unsafe void ShowSdzOnMouseMove(CDlgShowSdz* pThis, uint nFlags, CPoint point)
  {
    Module1.WndDefault((CWnd*) pThis);
  }

  internal static unsafe int ShowSdzOnRepaint(CDlgShowSdz* pThis, uint wParam, int lParam)
  {
    // Repaints only when wParam is 1 and ignores any other value. The handler returns 0 in both
    // cases.
    if (wParam == 1U)
    {
      Module1.InvalidateRect(*(int*) ((nint) pThis + 32), 0, 1);
      Module1.UpdateWindow(*(int*) ((nint) pThis + 32));
    }
    return 0;
  }

  /// <summary>
  /// This is the shared key filter; Enter, Escape and Alt+F4 are consumed here.
  /// </summary>
  internal static unsafe int ShowSdzPreTranslateMessage(CDlgShowSdz* pThis, tagMSG* pMsg)
  {
    uint message = (uint) *(int*) ((IntPtr) (void*) pMsg + 4);
    if (message == 256U)
    {
      uint key = (uint) *(int*) ((IntPtr) (void*) pMsg + 8);
      if (key == 13U || key == 27U)
        return 1;
    }
    else if (message == 260U && *(int*) ((IntPtr) (void*) pMsg + 8) == 115)
      return 1;
    return Module1.DialogPreTranslateMessage((CDialogEx*) pThis, pMsg);
  }

  internal static unsafe CRuntimeClass* fxe() => Module1.DialogExRuntimeClass();

  internal static unsafe void ShowZedGraphDoDataExchange(CDlgShowZedGraphForTable* pThis, CDataExchange* pDX)
  {
    // Each of the three hosted sites (+248, +364, +480, 116 bytes apart) is created only when it
    // has neither a window handle at +32 nor a control IUnknown, so repeated data exchange does
    // not recreate it. The parent is the window pointer at +4 of the CDataExchange, and the ids
    // are 1055, 1056 and 1057. A failed create throws a not-supported exception.
    CWinFormsControl* pSite1 = (CWinFormsControl*) ((nint) pThis + 248);
    if (*(int*) ((nint) pSite1 + 32) == 0 && Module1.WndGetControlUnknown((CWnd*) pSite1) == null && Module1.WinFormsControlCreate(pSite1, 0U, 1055, *(int*) ((nint) pDX + 4)) == 0)
      Module1.AfxThrowNotSupportedException();
    CWinFormsControl* pSite2 = (CWinFormsControl*) ((nint) pThis + 364);
    if (*(int*) ((nint) pSite2 + 32) == 0 && Module1.WndGetControlUnknown((CWnd*) pSite2) == null && Module1.WinFormsControlCreate(pSite2, 0U, 1056, *(int*) ((nint) pDX + 4)) == 0)
      Module1.AfxThrowNotSupportedException();
    CWinFormsControl* pSite3 = (CWinFormsControl*) ((nint) pThis + 480);
    if (*(int*) ((nint) pSite3 + 32) == 0 && Module1.WndGetControlUnknown((CWnd*) pSite3) == null && Module1.WinFormsControlCreate(pSite3, 0U, 1057, *(int*) ((nint) pDX + 4)) == 0)
      Module1.AfxThrowNotSupportedException();
  }

  /// <summary>
  /// The color is a COLORREF (0x00BBGGRR). The date parts are narrowed to ushort later in ShowZedGraphCreateCurves, so
  /// values above 65535 wrap there.
  /// </summary>
  internal static unsafe void ShowZedGraphSetDevice(
    CDlgShowZedGraphForTable* pThis,
    int nIndex,
    CString* strName,
    CString* strPath,
    uint dwColor,
    uint ulYear,
    uint ulMonth,
    uint ulDay,
    uint ulHour,
    uint ulMinute)
  {
    // The name goes to +212 and the path to +208. ShowZedGraphCreateCurves uses only the index at
    // +216, the date parts and the colour at +220.
    Module1.CStringAssign((CString*) ((nint) pThis + 212), strName);
    Module1.CStringAssign((CString*) ((nint) pThis + 208), strPath);
    *(int*) ((nint) pThis + 188) = (int) ulYear;
    *(int*) ((nint) pThis + 192) = (int) ulMonth;
    *(int*) ((nint) pThis + 196) = (int) ulDay;
    *(int*) ((nint) pThis + 200) = (int) ulHour;
    *(int*) ((nint) pThis + 204) = (int) ulMinute;
    *(int*) ((nint) pThis + 220) = (int) dwColor;
    *(int*) ((nint) pThis + 216) = nIndex;
  }

  internal static unsafe void ShowZedGraphCreateCurves(CDlgShowZedGraphForTable* pThis)
  {
    // The site pointers are read from +356, +472 and +588, which is +108 inside each control
    // created by ShowZedGraphDoDataExchange. That exchange must run first, because GraphPane is
    // read from each cast result without a null check.
    CWinFormsControlSite* pSite1 = (CWinFormsControlSite*) *(int*) ((nint) pThis + 356);
    Control control1 = null;
    if (pSite1 != null)
      control1 = Module1.ControlSiteGetControl(pSite1);
    GraphPane pane1 = ((ZedGraphControl) control1).GraphPane;
    CWinFormsControlSite* pSite2 = (CWinFormsControlSite*) *(int*) ((nint) pThis + 472);
    Control control2 = null;
    if (pSite2 != null)
      control2 = Module1.ControlSiteGetControl(pSite2);
    GraphPane pane2 = ((ZedGraphControl) control2).GraphPane;
    CWinFormsControlSite* pSite3 = (CWinFormsControlSite*) *(int*) ((nint) pThis + 588);
    Control control3 = null;
    if (pSite3 != null)
      control3 = Module1.ControlSiteGetControl(pSite3);
    GraphPane pane3 = ((ZedGraphControl) control3).GraphPane;
    // GcrootAssign retargets a GCHandle already held in each slot, so the slots must hold
    // allocated handles. Calling this method again replaces the previous lists with new empty
    // ones.
    Module1.GcrootAssign((GcrootPointPairList*) ((nint) pThis + 224), new PointPairList());
    Module1.GcrootAssign((GcrootPointPairList*) ((nint) pThis + 232), new PointPairList());
    Module1.GcrootAssign((GcrootPointPairList*) ((nint) pThis + 240), new PointPairList());
    string curveLabel = "123";
    uint num1 = (uint) *(int*) ((nint) pThis + 220);
    // Splits the COLORREF into red (low byte), green (second byte) and blue (byte at +222, the
    // third byte of the little-endian value). For 0x00336699 this gives red 0x99, green 0x66 and
    // blue 0x33. The same colour is rebuilt for each pane.
    Color color1 = Color.FromArgb((byte) num1, (byte) ((ushort) num1 >> 8), *(byte*) ((nint) pThis + 222));
    // Pane 1 plots the list at +232 and keeps its curve at +236. Pane 2 uses list +224 with curve
    // +228, and pane 3 uses list +240 with curve +244.
    Module1.GcrootAssign((GcrootLineItem*) ((nint) pThis + 236), pane1.AddCurve(curveLabel, Module1.GcrootTarget((GcrootPointPairList*) ((nint) pThis + 232)), color1, SymbolType.Diamond));
    uint num2 = (uint) *(int*) ((nint) pThis + 220);
    Color color2 = Color.FromArgb((byte) num2, (byte) ((ushort) num2 >> 8), *(byte*) ((nint) pThis + 222));
    Module1.GcrootAssign((GcrootLineItem*) ((nint) pThis + 228), pane2.AddCurve(curveLabel, Module1.GcrootTarget((GcrootPointPairList*) ((nint) pThis + 224)), color2, SymbolType.Diamond));
    uint num3 = (uint) *(int*) ((nint) pThis + 220);
    Color color3 = Color.FromArgb((byte) num3, (byte) ((ushort) num3 >> 8), *(byte*) ((nint) pThis + 222));
    Module1.GcrootAssign((GcrootLineItem*) ((nint) pThis + 244), pane3.AddCurve(curveLabel, Module1.GcrootTarget((GcrootPointPairList*) ((nint) pThis + 240)), color3, SymbolType.Diamond));
    // Passes the lists in pane order (+232, +224, +240), together with the index from +216 and the
    // year, month, day, hour and minute, each narrowed from int to ushort.
    Module1.DlgMainFillPointLists(Module1.g_pDlgMain, *(int*) ((nint) pThis + 216), Module1.GcrootTarget((GcrootPointPairList*) ((nint) pThis + 232)), Module1.GcrootTarget((GcrootPointPairList*) ((nint) pThis + 224)), Module1.GcrootTarget((GcrootPointPairList*) ((nint) pThis + 240)), (ushort) *(int*) ((nint) pThis + 188), (ushort) *(int*) ((nint) pThis + 192), (ushort) *(int*) ((nint) pThis + 196), (ushort) *(int*) ((nint) pThis + 200), (ushort) *(int*) ((nint) pThis + 204), 1);
  }

  /// <summary>
  /// This is the shared key filter; all messages other than Enter, Escape and Alt+F4 go to
  /// DialogPreTranslateMessage.
  /// </summary>
  internal static unsafe int ShowZedGraphPreTranslateMessage(CDlgShowZedGraphForTable* pThis, tagMSG* pMsg)
  {
    uint message = (uint) *(int*) ((IntPtr) (void*) pMsg + 4);
    if (message == 256U)
    {
      uint key = (uint) *(int*) ((IntPtr) (void*) pMsg + 8);
      if (key == 13U || key == 27U)
        return 1;
    }
    else if (message == 260U && *(int*) ((IntPtr) (void*) pMsg + 8) == 115)
      return 1;
    return Module1.DialogPreTranslateMessage((CDialogEx*) pThis, pMsg);
  }

  [SecurityCritical]
  [DebuggerStepThrough]
  internal static unsafe GcrootPointPairList* GcrootAssign(GcrootPointPairList* pThis, PointPairList t)
  {
    // The slot stores a GCHandle as a 32-bit int. Converting it back and setting Target changes
    // what the handle keeps alive without allocating a new handle. The slot pointer is returned
    // for chaining.
    GCHandle handle = (GCHandle) new IntPtr(*(int*) pThis);
    handle.Target = t;
    return pThis;
  }

  [DebuggerStepThrough]
  [SecurityCritical]
  internal static unsafe GcrootLineItem* GcrootAssign(GcrootLineItem* pThis, LineItem t)
  {
    GCHandle handle = (GCHandle) new IntPtr(*(int*) pThis);
    handle.Target = t;
    return pThis;
  }

  internal static unsafe CRuntimeClass* fxr() => Module1.DialogExRuntimeClass();

  internal static unsafe void UserCloseBackupDoDataExchange(CDlgUserCloseBackup* pThis, CDataExchange* pDX)
  {
  }

  internal static unsafe AFX_MSGMAP* UserCloseBackupGetMessageMap(CDlgUserCloseBackup* pThis) => Module1.UserCloseBackupGetThisMessageMap();

  /// <summary>
  /// This is the shared key filter, so this dialog cannot be dismissed with Enter, Escape or
  /// Alt+F4.
  /// </summary>
  internal static unsafe int UserCloseBackupPreTranslateMessage(CDlgUserCloseBackup* pThis, tagMSG* pMsg)
  {
    uint message = (uint) *(int*) ((IntPtr) (void*) pMsg + 4);
    if (message == 256U)
    {
      uint key = (uint) *(int*) ((IntPtr) (void*) pMsg + 8);
      if (key == 13U || key == 27U)
        return 1;
    }
    else if (message == 260U && *(int*) ((IntPtr) (void*) pMsg + 8) == 115)
      return 1;
    return Module1.DialogPreTranslateMessage((CDialogEx*) pThis, pMsg);
  }

  internal static unsafe int UserCloseBackupGetAnswer(CDlgUserCloseBackup* pThis)
  {
    return *(int*) ((nint) pThis + 188);
  }

  internal static unsafe CRuntimeClass* fye() => Module1.DialogExRuntimeClass();

  internal static unsafe void WarningDeleteDeviceDoDataExchange(CDlgWarningDeleteDevice* pThis, CDataExchange* pDX)
  {
  }

  internal static unsafe AFX_MSGMAP* WarningDeleteDeviceGetMessageMap(CDlgWarningDeleteDevice* pThis) => Module1.WarningDeleteDeviceGetThisMessageMap();

  internal static unsafe CRuntimeClass* fyp() => Module1.EditRuntimeClass();

  internal static unsafe AFX_MSGMAP* DoNotInputEditGetMessageMap(CDoNotInputEdit* pThis) => Module1.DoNotInputEditGetThisMessageMap();

  /// <summary>
  /// The body does not call WndDefault, so a WM_CHAR routed here gets no default edit processing
  /// and no character is inserted.
  /// </summary>
  internal static unsafe void DoNotInputEditOnChar(CDoNotInputEdit* pThis, uint nChar, uint nRepCnt, uint nFlags)
  {
  }

  internal static unsafe CRuntimeClass* fyy() => Module1.ListCtrlRuntimeClass();

  internal static unsafe AFX_MSGMAP* ListCtrlExGetMessageMap(CListCtrlEx* pThis) => Module1.ListCtrlExGetThisMessageMap();

  internal static unsafe void fzi(CListCtrlEx* pThis, int nItem)
  {
  }

  internal static unsafe void ListCtrlExOnRButtonDown(CListCtrlEx* pThis, uint nFlags, CPoint point)
  {
    Module1.WndDefault((CWnd*) pThis);
  }

  internal static unsafe void ListCtrlExMeasureItem(CListCtrlEx* pThis, tagMEASUREITEMSTRUCT* lpMeasureItemStruct)
  {
    // A stored height of 0 or less leaves itemHeight (offset 16 of MEASUREITEMSTRUCT) untouched,
    // so the default row height stays. A value of 24 at +136 sets the row height to 24.
    int rowHeight = *(int*) ((nint) pThis + 136);
    if (rowHeight <= 0)
      return;
    *(int*) ((nint) lpMeasureItemStruct + 16) = rowHeight;
  }

  internal static unsafe int ListCtrlExPreTranslateMessage(CListCtrlEx* pThis, tagMSG* pMsg) => Module1.WndPreTranslateMessage((CWnd*) pThis, pMsg);

  internal static unsafe void ListCtrlExOnNcCalcSize(
    CListCtrlEx* pThis,
    int bCalcValidRects,
    tagNCCALCSIZE_PARAMS* lpncsp)
  {
    // 3145728 is 0x300000, which is WS_VSCROLL | WS_HSCROLL. Both styles are removed before
    // default WM_NCCALCSIZE processing, so the non-client area is computed without scroll bars.
    Module1.WndModifyStyle((CWnd*) pThis, 3145728U, 0U, 0U);
    Module1.WndDefault((CWnd*) pThis);
  }

  internal static unsafe int ButtonExArrayGetSize(CButtonExArray* pThis)
  {
    return *(int*) ((nint) pThis + 8);
  }

  internal static unsafe void ButtonExArrayRemoveAll(CButtonExArray* pThis)
  {
    // SetSize(0, -1) empties the array; -1 leaves the grow-by setting unchanged.
    Module1.ButtonExArraySetSize(pThis, 0, -1);
  }

  internal static unsafe CButtonEx** ButtonExArrayElementAt(CButtonExArray* pThis, int nIndex)
  {
    // The data pointer is at +4 and the size at +8. Valid indices run from 0 to size-1, and each
    // element is a 4-byte pointer, so index 3 addresses data + 12. Any other index throws through
    // AfxThrowInvalidArgException, so the null return is not reached.
    if (nIndex >= 0 && nIndex < *(int*) ((nint) pThis + 8))
      return (CButtonEx**) (nIndex * 4 + *(int*) ((nint) pThis + 4));
    Module1.AfxThrowInvalidArgException();
    return (CButtonEx**) null;
  }
}

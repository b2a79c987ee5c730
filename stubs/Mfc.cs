// Stand-in for MFC, ATL's CString and COleDateTime, MFC's Windows Forms hosting (CWinFormsControl) and
// msclr's gcroot, over the Win32 stand-in. Objects are arena memory read at MFC's 32-bit offsets: the vptr
// at +0 is the GCHandle of a VirtualTable, a window's handle sits at +32, a dialog's template id at +64,
// its parent at +68, its result at +72 and its "ending" flag at +76. Dialogs come from src/Module1.rc.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ATL;
using Microsoft.VisualC.MFC;
using ZedGraph;
using static System.Runtime.InteropServices.LayoutKind;

/// <summary>
/// Builds dialogs as Windows Forms from the DIALOGEX blocks of Module1.rc and turns their events
/// into window messages. Hook sends mouse, key, paint, click and closing events to Dispatch, which
/// looks up the owning object in the owners table and walks its message maps up to the base map.
/// CreateDialogWindow sets up the handle, the owners entry and the hooks, then DoModal or
/// DialogCreate shows the form, and Destroy drops its handles and timers. The other functions carry
/// MFC and ATL members over to Forms controls and arena memory through the handle at +32.
/// </summary>
[StructLayout(Sequential, Size = 4)] internal struct CObject { }
[StructLayout(Sequential, Size = 116)] internal struct CWnd { }
[StructLayout(Sequential, Size = 188)] internal struct CDialog { }
[StructLayout(Sequential, Size = 188)] internal struct CDialogEx { }
[StructLayout(Sequential, Size = 116)] internal struct CComboBox { }
[StructLayout(Sequential, Size = 116)] internal struct CProgressCtrl { }
[StructLayout(Sequential, Size = 116)] internal struct CListCtrl { }
[StructLayout(Sequential, Size = 116)] internal struct CTreeCtrl { }
[StructLayout(Sequential, Size = 116)] internal struct CStatusBarCtrl { }
[StructLayout(Sequential, Size = 116)] internal struct CWinFormsControl { }
[StructLayout(Sequential, Size = 8)] internal struct CMenu { }
[StructLayout(Sequential, Size = 8)] internal struct CGdiObject { }
[StructLayout(Sequential, Size = 8)] internal struct CFont { }
[StructLayout(Sequential, Size = 8)] internal struct CBrush { }
[StructLayout(Sequential, Size = 8)] internal struct CRgn { }
[StructLayout(Sequential, Size = 12)] internal struct CDC { }
[StructLayout(Sequential, Size = 16)] internal struct CRect { }
internal struct CPoint { internal int x, y; }
[StructLayout(Sequential, Size = 8)] internal struct CDataExchange { }
[StructLayout(Sequential, Size = 24)] internal struct CRuntimeClass { }
[StructLayout(Sequential, Size = 8)] internal struct AFX_MSGMAP { }
[StructLayout(Sequential, Size = 4)] internal struct CWinApp { }
[StructLayout(Sequential, Size = 4)] internal struct GcrootPointPairList { }
[StructLayout(Sequential, Size = 4)] internal struct GcrootLineItem { }
[StructLayout(Sequential, Size = 20)] internal struct CButtonExArray { }

namespace ATL {
    [StructLayout(Sequential, Size = 16)]
    internal struct COleDateTime {
        internal enum DateTimeStatus { error = -1, valid = 0, invalid = 1, @null = 2 }
    }
    [StructLayout(Sequential, Size = 4)] internal struct CString { }
    [StructLayout(Sequential, Size = 4)] internal struct CSimpleString { }
}

namespace Microsoft.VisualC.MFC {
    [StructLayout(Sequential, Size = 4)] internal struct CWinFormsControlSite { }
}

internal sealed class VirtualTable {
    internal Action<int, int> DoDataExchange;
    internal Func<int, int> GetMessageMap, OnInitDialog;
    internal Func<int, int, int> PreTranslateMessage, PreCreateWindow;
    internal Action<int> OnOK, OnCancel;
}

/// <summary>A message map entry: message, notification code and control id (WM_COMMAND and its reflection only), handler.</summary>
internal sealed class MapEntry {
    internal uint Message, Code, Id;
    internal Func<int, uint, int, int> Handler;
}

internal unsafe partial class Module1 {
    static readonly Dictionary<int, int> owners = new Dictionary<int, int>();
    static readonly Dictionary<string, int> staticBlocks = new Dictionary<string, int>();
    static Dictionary<string, List<string[]>> resources;
    static uint currentMessage;
    static bool passedOn;
    static int paintDc;

    internal static int Vptr(VirtualTable table) => (int)GCHandle.ToIntPtr(GCHandle.Alloc(table));

    static VirtualTable Virtuals(int obj) => obj == 0 || *(int*)obj == 0 ? null : (VirtualTable)GCHandle.FromIntPtr((IntPtr)(*(int*)obj)).Target;

    static object Target(int gcHandle) => GCHandle.FromIntPtr((IntPtr)gcHandle).Target;

    static int StaticBlock(string name, uint size, Action<int> fill) {
        if (!staticBlocks.TryGetValue(name, out int block)) {
            staticBlocks[name] = block = (int)@new(size);
            fill(block);
        }
        return block;
    }

    internal static MapEntry On(uint message, uint code, uint id, Func<int, uint, int, int> handler) => new MapEntry { Message = message, Code = code, Id = id, Handler = handler };

    internal static MapEntry On(uint message, uint code, uint id, Action<int, uint, int> handler) => On(message, code, id, (p, w, l) => {
        handler(p, w, l);
        return 0;
    });

    /// <summary>A class's AFX_MSGMAP, built on first use: +0 the base class's map, +4 the entries.</summary>
    internal static AFX_MSGMAP* MessageMap(string name, AFX_MSGMAP* baseMap, params MapEntry[] entries) => (AFX_MSGMAP*)StaticBlock(name, 8u, map => {
        *(int*)map = (int)baseMap;
        *(int*)(map + 4) = (int)GCHandle.ToIntPtr(GCHandle.Alloc(entries));
    });

    /// <summary>CDialog's map: IDOK and IDCANCEL run the virtual OnOK and OnCancel.</summary>
    internal static AFX_MSGMAP* DialogMap() => MessageMap("CDialog", null,
        On(273u, 0u, 1u, (p, w, l) => (Virtuals(p)?.OnOK ?? (d => DialogOnOK((CDialog*)d)))(p)),
        On(273u, 0u, 2u, (p, w, l) => (Virtuals(p)?.OnCancel ?? (d => DialogEndDialog((CWnd*)d, 2)))(p)));

    internal static void DialogOnOK(CDialog* a) {
        DataExchange((int)a, 1);
        DialogEndDialog((CWnd*)a, 1);
    }

    /// <summary>
    /// Calls the handler the owner's message map names for the message, walking to the base maps; what
    /// no entry takes gets the default. passedOn tells the caller whether default processing should go on.
    /// </summary>
    internal static int Dispatch(int hWnd, uint message, uint wParam, int lParam) {
        int owner = owners.TryGetValue(hWnd, out int o) ? o : 0;
        VirtualTable table = Virtuals(owner);
        bool command = message == 273u || message == 8465u;

        for (int map = table?.GetMessageMap?.Invoke(owner) ?? (Window(hWnd) is Form ? (int)DialogMap() : 0); map != 0; map = *(int*)map) {
            foreach (MapEntry entry in (MapEntry[])Target(*(int*)(map + 4))) {
                if (entry.Message == message && (!command || entry.Code == wParam >> 16 && entry.Id == (wParam & 65535u))) {
                    uint outerMessage = currentMessage;
                    currentMessage = message;
                    passedOn = false;
                    int result = entry.Handler(owner, wParam, lParam);
                    currentMessage = outerMessage;
                    return result;
                }
            }
        }
        passedOn = true;
        return DefaultAction(hWnd, message);
    }

    /// <summary>A dialog takes WM_CLOSE as IDCANCEL; WM_CREATE goes on (0); nothing else needs more.</summary>
    static int DefaultAction(int hWnd, uint message) => message == 16u && Window(hWnd) is Form ? Dispatch(hWnd, 273u, 2u, 0) : 0;

    internal static int WndDefault(CWnd* a) {
        passedOn = true;
        return DefaultAction(*(int*)((nint)a + 32), currentMessage);
    }

    static int Point(int x, int y) => (y << 16) | (x & 65535);

    static void Hook(Control c) {
        int h = Handle(c);

        // Mouse messages carry a wParam of 0, with no MK_ key-state flags. Any button other than
        // the left one, the middle one included, arrives as WM_RBUTTONDOWN (516), where Windows
        // sends WM_MBUTTONDOWN for the middle button. KeyPress passes an lParam of 1, with no scan
        // code.
        c.MouseDown += (s, e) => Dispatch(h, e.Button == MouseButtons.Left ? 513u : 516u, 0u, Point(e.X, e.Y));
        c.MouseMove += (s, e) => Dispatch(h, 512u, 0u, Point(e.X, e.Y));
        c.KeyPress += (s, e) => {
            Dispatch(h, 258u, e.KeyChar, 1);
            e.Handled = !passedOn;
        };
        c.Paint += (s, e) => {
            paintDc = Handle(new DeviceContext { Graphics = e.Graphics });
            Dispatch(h, 15u, 0u, 0);
            Release(paintDc);
            paintDc = 0;
        };
        if (c is ButtonBase) {
            // A click is first reflected to the button's own map; only if it passes on does the dialog get WM_COMMAND.
            c.Click += (s, e) => {
                Dispatch(h, 8465u, 0u, h);
                if (passedOn && c.FindForm() is Form f) {
                    Dispatch(Handle(f), 273u, uint.Parse(c.Name) & 65535u, h);
                }
            };
        }
        if (c is Form form) {
            form.FormClosing += (s, e) => {
                if (owners.TryGetValue(h, out int dialog) && DialogEnding(dialog) == 0) {
                    Dispatch(h, 16u, 0u, 0);
                    e.Cancel = DialogEnding(dialog) == 0;
                }
            };
        }
    }

    static int DialogEnding(int dialog) => *(int*)(dialog + 76);

    static List<string[]> ResourceBlock(int id, string type) {
        if (resources == null) {
            resources = new Dictionary<string, List<string[]>>();
            List<string[]> block = null;
            int depth = 0;
            foreach (string line in File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Module1.rc"))) {
                Match header = Regex.Match(line, @"^\s*(\d+)\s+(DIALOGEX|MENU|ICON)\b\s*(.*)$");
                if (header.Success) {
                    resources[header.Groups[1].Value + " " + header.Groups[2].Value] = block = new List<string[]> { Words(header.Groups[2].Value + " " + header.Groups[3].Value) };
                    depth = 0;
                } else if (block != null && line.Trim().Length > 0) {
                    string[] words = Words(line);
                    block.Add(words);
                    depth += words[0] == "BEGIN" ? 1 : words[0] == "END" ? -1 : 0;
                    block = depth == 0 && words[0] == "END" ? null : block;
                }
            }
        }
        return resources.TryGetValue(id + " " + type, out List<string[]> found) ? found : null;
    }

    static string[] Words(string line) {
        line = line.Trim();
        int space = line.IndexOfAny(new[] { ' ', '\t' });
        List<string> words = new List<string> { space < 0 ? line : line.Substring(0, space) };

        if (space > 0) {
            foreach (Match m in Regex.Matches(line.Substring(space), "\"([^\"]*)\"|([^,\\s][^,]*)")) {
                words.Add(m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value.Trim());
            }
        }
        return words.ToArray();
    }

    /// <summary>Dialog units to pixels for the dialog font (4 by 8 units a character of 6 by 13 pixels).</summary>
    static System.Drawing.Rectangle Units(string[] w, int at) => new System.Drawing.Rectangle(int.Parse(w[at]) * 3 / 2, int.Parse(w[at + 1]) * 13 / 8, int.Parse(w[at + 2]) * 3 / 2, int.Parse(w[at + 3]) * 13 / 8);

    static Form DialogForm(int id) {
        List<string[]> block = ResourceBlock(id, "DIALOGEX");

        if (block == null) {
            return null;
        }
        Form form = new Form { FormBorderStyle = FormBorderStyle.FixedDialog, MaximizeBox = false, MinimizeBox = false, StartPosition = FormStartPosition.CenterScreen, ClientSize = Units(block[0], 1).Size };
        foreach (string[] statement in block) {
            string[] w = statement[0] == "EDITTEXT" || statement[0] == "COMBOBOX" ? Prepend(statement) : statement;
            if (w[0] == "CAPTION") {
                form.Text = w[1];
            }
            if (w[0] == "STYLE") {
                form.ControlBox = w[1].Contains("WS_SYSMENU");
            }
            if (w.Length < 7 || w[0] == "DIALOGEX") {
                continue;
            }
            bool custom = w[0] == "CONTROL";
            string kind = custom ? w[3] : w[0];
            Control c;
            switch (kind) {
            case "PUSHBUTTON": case "DEFPUSHBUTTON": c = new Button(); break;
            case "AUTORADIOBUTTON": c = new RadioButton(); break;
            case "EDITTEXT": c = new TextBox(); break;
            case "COMBOBOX": c = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList }; break;
            case "SysTreeView32": c = new TreeView { HideSelection = false }; break;
            case "SysListView32": c = new ListView { View = View.Details }; break;
            case "msctls_progress32": c = new ProgressBar(); break;
            case "msctls_statusbar32": c = new StatusBar(); break;
            case "SysDateTimePick32": c = w[4].Contains("DTS_TIMEFORMAT") ? new DateTimePicker { Format = DateTimePickerFormat.Time, ShowUpDown = true } : new DateTimePicker { Format = DateTimePickerFormat.Short }; break;
            default: c = new System.Windows.Forms.Label(); break;
            }
            c.Text = w[1];
            c.Name = w[2];
            c.Bounds = Units(w, custom ? 5 : 3);
            c.TabIndex = form.Controls.Count;
            form.Controls.Add(c);
        }
        return form;
    }

    static string[] Prepend(string[] w) {
        string[] withText = new string[w.Length + 1];
        withText[0] = w[0];
        withText[1] = "";
        Array.Copy(w, 1, withText, 2, w.Length - 1);
        return withText;
    }

    internal static CDialog* DialogConstruct(CDialog* a, int nIDTemplate, CWnd* pParentWnd) {
        *(int*)((nint)a + 64) = nIDTemplate;
        *(int*)((nint)a + 68) = (int)pParentWnd;
        return a;
    }

    static int ParentHandle(int dialog) {
        int parent = *(int*)(dialog + 68);

        return parent == 0 ? 0 : *(int*)(parent + 32);
    }

    /// <summary>
    /// Creates the dialog's window from its template: PreCreateWindow may refuse, WM_CREATE may fail
    /// (-1); OnInitDialog runs when the form loads, before it is first shown.
    /// </summary>
    static Form CreateDialogWindow(CDialog* a) {
        int dialog = (int)a;
        VirtualTable table = Virtuals(dialog);
        tagCREATESTRUCTW* cs = (tagCREATESTRUCTW*)@new(48u);
        Form form = null;

        if (messageFilter == null) {
            Application.AddMessageFilter(messageFilter = new KeyFilter());
        }
        if (table?.PreCreateWindow == null || table.PreCreateWindow(dialog, (int)cs) != 0) {
            form = DialogForm(*(int*)(dialog + 64));
        }
        if (form != null) {
            int h = Handle(form);
            owners[h] = dialog;
            *(int*)(dialog + 32) = h;
            *(int*)(dialog + 76) = 0;
            Hook(form);
            foreach (Control c in form.Controls) {
                Hook(c);
            }
            if (Dispatch(h, 1u, 0u, (int)cs) == -1) {
                Destroy(dialog);
                form = null;
            } else {
                form.Load += (s, e) => {
                    if (table?.OnInitDialog != null) {
                        table.OnInitDialog(dialog);
                    } else {
                        DialogOnInitDialog(a);
                    }
                };
            }
        }
        delete(cs);
        return form;
    }

    internal static int DoModal(CDialog* a) {
        Form form = CreateDialogWindow(a);

        if (form == null) {
            return -1;
        }
        Form owner = Window(ParentHandle((int)a)) as Form;
        Control focus = owner?.ActiveControl;

        form.ShowDialog(owner);
        Destroy((int)a);
        focus?.Focus();
        return *(int*)((nint)a + 72);
    }

    internal static int DialogCreate(CDialog* a, char* lpszTemplateName, CWnd* pParentWnd) {
        DialogConstruct(a, (int)lpszTemplateName, pParentWnd);
        Form form = CreateDialogWindow(a);

        if (form == null) {
            return 0;
        }
        form.Show(Window(ParentHandle((int)a)));
        return 1;
    }

    /// <summary>EndDialog: keeps the result; a modal dialog's loop ends, a modeless one is hidden.</summary>
    internal static void DialogEndDialog(CWnd* a, int nResult) {
        Form form = Window(*(int*)((nint)a + 32)) as Form;

        *(int*)((nint)a + 72) = nResult;
        if (form == null) {
            return;
        }
        if (form.Modal) {
            *(int*)((nint)a + 76) = 1;
            form.DialogResult = DialogResult.OK;
        } else {
            form.Hide();
        }
    }

    internal static void WndDestroyWindow(CWnd* a) => Destroy((int)a);

    /// <summary>Drops the window and its controls from the handle table, with their timers; the members bound to them are cleared.</summary>
    static void Destroy(int wnd) {
        Form form = Window(*(int*)(wnd + 32)) as Form;

        if (form == null) {
            return;
        }
        *(int*)(wnd + 76) = 1;
        List<Control> all = new List<Control> { form };
        for (int i = 0; i < all.Count; i++) {
            foreach (Control child in all[i].Controls) {
                all.Add(child);
            }
        }
        foreach (Control c in all) {
            int h = Handle(c);
            foreach (long key in new List<long>(timers.Keys)) {
                if (key >> 32 == h) {
                    KillTimer(h, (uint)key);
                }
            }
            Forget(c);
        }
        if (form.Visible) {
            // A modeless dialog is destroyed from its own events; it goes once they have returned.
            form.Hide();
            form.BeginInvoke(new Action(form.Dispose));
        } else {
            form.Dispose();
        }
    }

    static void Forget(Control c) {
        int h = Handle(c);

        if (owners.TryGetValue(h, out int owner) && owner != 0) {
            *(int*)(owner + 32) = 0;
        }
        owners.Remove(h);
        Release(h);
    }

    static KeyFilter messageFilter;

    /// <summary>
    /// Hands WM_KEYDOWN and WM_SYSKEYDOWN to PreTranslateMessage of the focus window and then its
    /// parents up to the dialog, as a tagMSG in arena memory; a nonzero answer swallows the key.
    /// </summary>
    sealed class KeyFilter : IMessageFilter {
        public bool PreFilterMessage(ref Message m) {
            if (m.Msg != 256 && m.Msg != 260) {
                return false;
            }
            Control focus = Control.FromHandle(m.HWnd);
            for (Control c = focus; c != null; c = c is Form ? null : c.Parent) {
                if (!owners.TryGetValue(Handle(c), out int owner) || owner == 0) {
                    continue;
                }
                Func<int, int, int> pre = Virtuals(owner)?.PreTranslateMessage;
                if (pre == null && c is Form) {
                    pre = (d, msg) => DialogPreTranslateMessage((CDialogEx*)d, (tagMSG*)msg);
                }
                if (pre == null) {
                    continue;
                }
                int* message = (int*)@new(28u);
                message[0] = Handle(focus);
                message[1] = m.Msg;
                message[2] = (int)m.WParam;
                message[3] = (int)m.LParam;
                int result = pre(owner, (int)message);
                delete(message);
                if (result != 0) {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// CDialog::PreTranslateMessage: Enter presses the focused push button (the default one while it has
    /// the focus), else sends IDOK; Esc sends IDCANCEL, Alt+F4 closes; each is then swallowed.
    /// </summary>
    internal static int DialogPreTranslateMessage(CDialogEx* a, tagMSG* pMsg) {
        int h = *(int*)((nint)a + 32);
        int message = *(int*)((nint)pMsg + 4);
        int key = *(int*)((nint)pMsg + 8);

        if (message == 256 && key == 13 && Window(*(int*)pMsg) is Button button) {
            button.PerformClick();
            return 1;
        }
        if (message == 256 && (key == 13 || key == 27)) {
            Dispatch(h, 273u, key == 13 ? 1u : 2u, 0);
            return 1;
        }
        if (message == 260 && key == 115) {
            Dispatch(h, 16u, 0u, 0);
            return 1;
        }
        return 0;
    }

    static void DataExchange(int dialog, int save) {
        int* dx = (int*)@new(8u);

        dx[0] = save;
        dx[1] = dialog;
        Virtuals(dialog)?.DoDataExchange?.Invoke(dialog, (int)dx);
        delete(dx);
    }

    internal static int DialogOnInitDialog(CDialog* a) {
        DataExchange((int)a, 0);
        return 1;
    }

    static Control DialogControl(int dialogHandle, int id) {
        Control[] found = Window(dialogHandle)?.Controls.Find(id.ToString(), true);

        return found == null || found.Length == 0 ? null : found[0];
    }

    /// <summary>
    /// Binds a member window to the dialog's control of that id, once. A list control then gets the
    /// reflected WM_MEASUREITEM (its row height) and WM_NCCALCSIZE.
    /// </summary>
    internal static void DDX_Control(CDataExchange* pDX, int nIDC, CWnd* rControl) {
        if (*(int*)((nint)rControl + 32) != 0) {
            return;
        }
        Control c = DialogControl(*(int*)(*(int*)((nint)pDX + 4) + 32), nIDC);
        if (c == null) {
            AfxThrowNotSupportedException();
        }
        int h = Handle(c);
        *(int*)((nint)rControl + 32) = h;
        owners[h] = (int)rControl;
        if (c is ListView list) {
            int* measure = (int*)@new(24u);
            measure[4] = list.Font.Height + 4;
            Dispatch(h, 8236u, 0u, (int)measure);
            list.SmallImageList = new ImageList { ImageSize = new Size(1, measure[4]) };
            delete(measure);
            Dispatch(h, 131u, 0u, 0);
        }
    }

    /// <summary>
    /// Only a RadioButton can read as checked: any other control gives 0 here, where MFC returns
    /// its BST_ state. The indeterminate state 2 is never returned.
    /// </summary>
    internal static int WndIsDlgButtonChecked(CWnd* a, int nIDButton) => DialogControl(*(int*)((nint)a + 32), nIDButton) is RadioButton r && r.Checked ? 1 : 0;

    /// <summary>
    /// Any nonzero nCmdShow just makes the control visible, so SW_MINIMIZE, SW_MAXIMIZE and the
    /// no-activate modes act the same. The return value, as with CWnd::ShowWindow, says whether the
    /// control was visible before.
    /// </summary>
    internal static int WndShowWindow(CWnd* a, int nCmdShow) {
        Control c = Window(*(int*)((nint)a + 32));
        int wasVisible = c.Visible ? 1 : 0;

        c.Visible = nCmdShow != 0;
        return wasVisible;
    }

    internal static void WndSetWindowText(CWnd* a, char* lpszString) => Window(*(int*)((nint)a + 32)).Text = new string(lpszString);

    internal static void WndGetWindowText(CWnd* a, CString* rString) => CStringAssign(rString, Window(*(int*)((nint)a + 32)).Text);

    /// <summary>ModifyStyle: no style bit is changed. A Forms list view can't scroll without its scroll bars, so it keeps WS_HSCROLL | WS_VSCROLL.</summary>
    internal static int WndModifyStyle(CWnd* a, uint dwRemove, uint dwAdd, uint nFlags) => 0;

    /// <summary>CWnd::PreCreateWindow: no window class needs registering here, so creation goes on.</summary>
    internal static int WndPreCreateWindow(CWnd* a, tagCREATESTRUCTW* cs) => 1;

    /// <summary>CWnd::PreTranslateMessage: there are no tooltips to relay, so the message goes on.</summary>
    internal static int WndPreTranslateMessage(CWnd* a, tagMSG* pMsg) => 0;

    /// <summary>
    /// Only the button bits (the low 4) and the icon bits (the next 4) of nType reach
    /// MessageBox.Show, so the default-button, modality and other MB_ flags are dropped. The
    /// DialogResult that comes back has the same numbers as Windows' IDOK to IDNO codes.
    /// </summary>
    internal static int WndShowMessageBox(CWnd* a, char* lpszText, char* lpszCaption, uint nType) =>
        (int)MessageBox.Show(Window(*(int*)((nint)a + 32)), new string(lpszText), lpszCaption == null ? "" : new string(lpszCaption), (MessageBoxButtons)(nType & 15u), (MessageBoxIcon)(nType & 240u));

    /// <summary>
    /// Takes the Graphics of the Paint event that Hook is dispatching and ignores pWnd. A CPaintDC
    /// built outside a paint holds 0, whereas MFC's CPaintDC calls BeginPaint on the window.
    /// </summary>
    internal static void PaintDcConstruct(CDC* a, CWnd* pWnd) => *(int*)((nint)a + 4) = paintDc;

    /// <summary>
    /// Only a Brush takes effect: selecting a pen, a font or any other object sets the brush to
    /// null. Unlike CDC::SelectObject, no previous object is returned.
    /// </summary>
    internal static void DcSelectObject(CDC* a, CGdiObject* pObject) => ((DeviceContext)HandleObject(*(int*)((nint)a + 4))).Brush = HandleObject(*(int*)((nint)pObject + 4)) as Brush;

    internal static void GdiDeleteObject(CGdiObject* a) {
        (HandleObject(*(int*)((nint)a + 4)) as IDisposable)?.Dispose();
        Release(*(int*)((nint)a + 4));
        *(int*)((nint)a + 4) = 0;
    }

    /// <summary>
    /// The cast throws InvalidCastException for a control that is not a RadioButton, and an id with
    /// no control throws NullReferenceException, where CWnd::CheckDlgButton sends BM_SETCHECK to
    /// any button. An nCheck of 2 simply checks it.
    /// </summary>
    internal static void WndCheckDlgButton(CWnd* a, int nIDButton, uint nCheck) => ((RadioButton)DialogControl(*(int*)((nint)a + 32), nIDButton)).Checked = nCheck != 0;

    internal static int GdiAttach(CGdiObject* a, void* hObject) {
        *(int*)((nint)a + 4) = (int)hObject;
        return hObject != null ? 1 : 0;
    }

    /// <summary>
    /// A block is made for each handle value on first use and kept for the life of the process,
    /// rather than a temporary object that MFC frees at idle time.
    /// </summary>
    internal static CGdiObject* GdiFromHandle(int h) => (CGdiObject*)StaticBlock("GDI " + h, 8u, o => *(int*)(o + 4) = h);

    internal static CGdiObject* GdiFromHandle(void* h) => GdiFromHandle((int)h);

    internal static int MenuAttach(CMenu* a, int hMenu) {
        *(int*)((nint)a + 4) = hMenu;
        return hMenu != 0 ? 1 : 0;
    }

    internal static CMenu* MenuFromHandle(int hMenu) => hMenu == 0 ? null : (CMenu*)StaticBlock("MENU " + hMenu, 8u, o => *(int*)(o + 4) = hMenu);

    /// <summary>Mask 1 sets the text, 4 the item data; the image and state arguments have no Forms counterpart.</summary>
    internal static int TreeSetItem(CTreeCtrl* a, _TREEITEM* hItem, uint nMask, char* lpszItem, int nImage, int nSelectedImage, uint nState, uint nStateMask, int lParam) {
        TreeNode node = (TreeNode)HandleObject((int)hItem);

        if ((nMask & 1u) != 0) {
            node.Text = new string(lpszItem);
        }
        if ((nMask & 4u) != 0) {
            node.Tag = lParam;
        }
        return 1;
    }

    internal static int TreeGetItemData(CTreeCtrl* a, _TREEITEM* hItem) => (int)((TreeNode)HandleObject((int)hItem)).Tag;

    /// <summary>Inserts under hParent (root when null) after hInsertAfter: TVI_FIRST (0xFFFF0001) first, any other special value last.</summary>
    internal static _TREEITEM* TreeInsertItem(CTreeCtrl* a, uint nMask, char* lpszItem, int nImage, int nSelectedImage, uint nState, uint nStateMask, int lParam, _TREEITEM* hParent, _TREEITEM* hInsertAfter) {
        TreeNodeCollection nodes = HandleObject((int)hParent) is TreeNode parent ? parent.Nodes : ((TreeView)Window(*(int*)((nint)a + 32))).Nodes;
        TreeNode after = HandleObject((int)hInsertAfter) as TreeNode;
        TreeNode node = new TreeNode((nMask & 1u) != 0 ? new string(lpszItem) : "") { Tag = (nMask & 4u) != 0 ? lParam : 0 };

        nodes.Insert(after != null ? after.Index + 1 : (uint)hInsertAfter == 0xFFFF0001u ? 0 : nodes.Count, node);
        return (_TREEITEM*)Handle(node);
    }

    internal static void ListInsertColumn(CListCtrl* a, int nCol, string lpszColumnHeading, int nWidth) => ((ListView)Window(*(int*)((nint)a + 32))).Columns.Insert(nCol, lpszColumnHeading, nWidth);

    internal static int ListInsertItem(CListCtrl* a, int nItem, string lpszItem) => ((ListView)Window(*(int*)((nint)a + 32))).Items.Insert(nItem, lpszItem).Index;

    internal static void ListSetItemText(CListCtrl* a, int nItem, int nSubItem, string lpszText) {
        ListViewItem item = ((ListView)Window(*(int*)((nint)a + 32))).Items[nItem];

        while (item.SubItems.Count <= nSubItem) {
            item.SubItems.Add("");
        }
        item.SubItems[nSubItem].Text = lpszText;
    }

    internal static void ListDeleteAllItems(CListCtrl* a) => ((ListView)Window(*(int*)((nint)a + 32))).Items.Clear();

    internal static int ComboAddString(CComboBox* a, string lpszString, int itemData) => ((ComboBox)Window(*(int*)((nint)a + 32))).Items.Add(new ComboItem { Text = lpszString, Data = itemData });

    internal static int ComboSetCurSel(CComboBox* a, int nSelect) => SendMessageW(*(int*)((nint)a + 32), 334u, (uint)nSelect, 0);

    internal static int DateTimeSetTime(CWnd* a, COleDateTime* pTime) {
        _SYSTEMTIME* time = (_SYSTEMTIME*)@new(16u);
        int result = OleDateTimeGetAsSystemTime(pTime, time) ? SendMessageW(*(int*)((nint)a + 32), 4098u, 0u, time) : 0;

        delete(time);
        return result;
    }

    internal static void DateTimeGetTime(CWnd* a, COleDateTime* pTime) {
        _SYSTEMTIME* time = (_SYSTEMTIME*)@new(16u);

        OleDateTimeConstruct(pTime);
        SendMessageW(*(int*)((nint)a + 32), 4097u, 0u, time);
        OleDateTimeSetSystemTime(pTime, time);
        delete(time);
    }

    internal static void* AfxGetModuleState() => (void*)StaticBlock("module state", 12u, state => *(int*)(state + 8) = Handle(AppDomain.CurrentDomain));

    /// <summary>
    /// Both arguments are ignored and the instance handle is returned, where MFC searches the
    /// module's resource chain for the named resource.
    /// </summary>
    internal static HINSTANCE__* AfxFindResourceHandle(int lpszName, int lpszType) => AfxGetInstanceHandle();

    internal static CWinApp* WinAppConstruct(CWinApp* a) {
        *(int*)((nint)AfxGetModuleState() + 4) = (int)a;
        return a;
    }

    /// <summary>
    /// These four throw .NET exceptions (ArgumentException, OutOfMemoryException,
    /// NotSupportedException, and COMException with sc as its HResult) instead of MFC's
    /// CException-derived objects, so handlers written for MFC exception classes do not catch them.
    /// </summary>
    internal static void AfxThrowInvalidArgException() => throw new ArgumentException();

    internal static void AfxThrowMemoryException() => throw new OutOfMemoryException();

    internal static void AfxThrowNotSupportedException() => throw new NotSupportedException();

    internal static void AfxThrowOleException(int sc) => throw new COMException(null, sc);

    /// <summary>A CRuntimeClass made once per class: +0 its name (ASCII), +4 the object size, unknown here (0).</summary>
    static CRuntimeClass* RuntimeClass(string name) => (CRuntimeClass*)StaticBlock("CLASS " + name, 24u, rc => {
        byte* text = (byte*)@new((uint)name.Length + 1u);
        for (int i = 0; i < name.Length; i++) {
            text[i] = (byte)name[i];
        }
        *(int*)rc = (int)text;
    });

    internal static CRuntimeClass* DialogExRuntimeClass() => RuntimeClass("CDialogEx");

    internal static CRuntimeClass* EditRuntimeClass() => RuntimeClass("CEdit");

    internal static CRuntimeClass* ListCtrlRuntimeClass() => RuntimeClass("CListCtrl");

    internal static CRuntimeClass* GetThisRuntimeClass() => RuntimeClass("CButton");

    static char* EmptyText => (char*)StaticBlock("empty text", 2u, t => { });

    /// <summary>CString's text: UTF-16, NUL-ended, in the arena; a CString that never held text reads as empty.</summary>
    internal static char* CStringGetString(CSimpleString* a) => *(int*)a == 0 ? EmptyText : (char*)*(int*)a;

    internal static void CStringAssign(CString* a, string text) {
        char* copy = (char*)@new((uint)text.Length * 2u + 2u);

        for (int i = 0; i < text.Length; i++) {
            copy[i] = text[i];
        }
        delete((void*)*(int*)a);
        *(int*)a = (int)copy;
    }

    internal static CString* CStringAssign(CString* a, CString* stringSrc) {
        if (a != stringSrc) {
            CStringAssign(a, new string(CStringGetString((CSimpleString*)stringSrc)));
        }
        return a;
    }

    internal static void CStringDestroy(CString* a) {
        delete((void*)*(int*)a);
        *(int*)a = 0;
    }

    /// <summary>CArray::SetSize: grows into a new block (new slots zeroed), keeps the block when shrinking, frees it at 0.</summary>
    internal static void ButtonExArraySetSize(CButtonExArray* a, int nNewSize, int nGrowBy) {
        int* fields = (int*)a;

        if (nGrowBy != -1) {
            fields[4] = nGrowBy;
        }
        if (nNewSize == 0) {
            delete((void*)fields[1]);
            fields[1] = fields[2] = fields[3] = 0;
            return;
        }
        if (nNewSize > fields[3]) {
            // The new block holds exactly nNewSize slots; the grow-by count kept in fields[4]
            // plays no part in its size, unlike CArray::SetSize, which reserves at least the old
            // capacity plus nGrowBy.
            int* data = (int*)@new((uint)nNewSize * 4u);
            for (int i = 0; i < fields[2]; i++) {
                data[i] = ((int*)fields[1])[i];
            }
            delete((void*)fields[1]);
            fields[1] = (int)data;
            fields[3] = nNewSize;
        }
        for (int i = fields[2]; i < nNewSize; i++) {
            ((int*)fields[1])[i] = 0;
        }
        fields[2] = nNewSize;
    }

    internal static int GcrootAlloc() => (int)GCHandle.ToIntPtr(GCHandle.Alloc(null));

    internal static void GcrootFree(int h) => GCHandle.FromIntPtr((IntPtr)h).Free();

    internal static PointPairList GcrootTarget(GcrootPointPairList* a) => (PointPairList)Target(*(int*)a);

    internal static void* WndGetControlUnknown(CWnd* a) => (void*)*(int*)((nint)a + 108);

    /// <summary>
    /// CWinFormsControl::CreateManagedControl: a ZedGraphControl takes the place and id of the
    /// parent's template control; the site (+108) holds a GCHandle of it.
    /// </summary>
    internal static int WinFormsControlCreate(CWinFormsControl* a, uint dwStyle, int nID, int pParentWnd) {
        Control placeholder = DialogControl(*(int*)(pParentWnd + 32), nID);

        if (placeholder == null) {
            return 0;
        }
        ZedGraphControl chart = new ZedGraphControl { Bounds = placeholder.Bounds, Name = placeholder.Name };
        placeholder.Parent.Controls.Add(chart);
        Forget(placeholder);
        placeholder.Dispose();
        int h = Handle(chart);
        owners[h] = (int)a;
        *(int*)((nint)a + 32) = h;
        int* site = (int*)@new(4u);
        *site = (int)GCHandle.ToIntPtr(GCHandle.Alloc(chart));
        *(int*)((nint)a + 108) = (int)site;
        return 1;
    }

    internal static void WinFormsControlDestroy(CWinFormsControl* a) {
        int* site = (int*)*(int*)((nint)a + 108);

        if (site != null) {
            GcrootFree(*site);
            delete(site);
            *(int*)((nint)a + 108) = 0;
        }
    }

    internal static Control ControlSiteGetControl(CWinFormsControlSite* a) => (Control)Target(*(int*)a);
}

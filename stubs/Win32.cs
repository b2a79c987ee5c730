// Stand-in for the Win32 API (user32, gdi32, oleaut32) over Windows Forms and System.Drawing. A window,
// tree item, menu, device context, brush, font or icon handle is a small int: the key of one table of
// managed objects. Messages a control understands act on it; any other goes to the window's message map.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using static System.Runtime.InteropServices.LayoutKind;

/// <summary>
/// Handle numbers index the handles list, and handleOf maps each object back to its number, so one
/// object always gets the same handle and a released or unknown number gives null.
/// </summary>
[StructLayout(Sequential, Size = 28)] internal struct tagMSG { }
[StructLayout(Sequential, Size = 16)] internal struct tagRECT { }
internal struct tagPOINT { internal int x, y; }
[StructLayout(Sequential, Size = 92)] internal struct tagLOGFONTW { }
[StructLayout(Sequential, Size = 48)] internal struct tagCREATESTRUCTW { }
[StructLayout(Sequential, Size = 24)] internal struct tagMEASUREITEMSTRUCT { }
[StructLayout(Sequential, Size = 52)] internal struct tagNCCALCSIZE_PARAMS { }
[StructLayout(Sequential, Size = 16)] internal struct _SYSTEMTIME { }
internal struct HWND__ { }
internal struct HINSTANCE__ { }
internal struct HICON__ { }
internal struct HFONT__ { }
internal struct HDC__ { }
internal struct HRGN__ { }
internal struct _TREEITEM { }

internal sealed class DeviceContext {
    internal Graphics Graphics;
    internal Brush Brush;
}

internal sealed class ComboItem {
    internal string Text;
    internal int Data;
    public override string ToString() => Text;
}

internal unsafe partial class Module1 {
    static readonly List<object> handles = new List<object> { null };
    static readonly Dictionary<object, int> handleOf = new Dictionary<object, int>();
    static readonly Dictionary<long, Timer> timers = new Dictionary<long, Timer>();

    internal static int Handle(object o) {
        if (o == null) {
            return 0;
        }
        if (!handleOf.TryGetValue(o, out int h)) {
            h = handles.Count;
            handles.Add(o);
            handleOf[o] = h;
        }
        return h;
    }

    internal static void Release(int h) {
        if (HandleObject(h) is object o) {
            handleOf.Remove(o);
            handles[h] = null;
        }
    }

    internal static object HandleObject(int h) => h > 0 && h < handles.Count ? handles[h] : null;

    internal static Control Window(int h) => HandleObject(h) as Control;

    static System.Drawing.Rectangle RectOf(tagRECT* r) => System.Drawing.Rectangle.FromLTRB(*(int*)r, ((int*)r)[1], ((int*)r)[2], ((int*)r)[3]);

    static void PutRect(tagRECT* r, System.Drawing.Rectangle b) {
        ((int*)r)[0] = b.Left;
        ((int*)r)[1] = b.Top;
        ((int*)r)[2] = b.Right;
        ((int*)r)[3] = b.Bottom;
    }

    internal static DateTime FromSystemTime(_SYSTEMTIME* s) {
        ushort* w = (ushort*)s;

        return new DateTime(w[0], w[1], w[3], w[4], w[5], w[6]);
    }

    internal static void ToSystemTime(DateTime d, _SYSTEMTIME* s) {
        ushort* w = (ushort*)s;

        w[0] = (ushort)d.Year;
        w[1] = (ushort)d.Month;
        w[2] = (ushort)d.DayOfWeek;
        w[3] = (ushort)d.Day;
        w[4] = (ushort)d.Hour;
        w[5] = (ushort)d.Minute;
        w[6] = (ushort)d.Second;
        w[7] = 0;
    }

    internal static int SendMessageW(void* hWnd, uint msg, uint wParam, int lParam) => SendMessageW((int)hWnd, msg, wParam, lParam);

    internal static int SendMessageW(int hWnd, uint msg, uint wParam, void* lParam) => SendMessageW(hWnd, msg, wParam, (int)lParam);

    internal static int SendMessageW(int hWnd, uint msg, uint wParam, int lParam) {
        Control control = Window(hWnd);
        int i = (int)wParam;

        switch (control) {
        case ComboBox c when msg == 326u:
            return c.Items.Count;
        case ComboBox c when msg == 327u:
            return c.SelectedIndex;
        case ComboBox c when msg == 334u:
            c.SelectedIndex = i < c.Items.Count ? i : -1;
            return c.SelectedIndex;
        case ComboBox c when msg == 336u:
            return i >= 0 && i < c.Items.Count ? ((ComboItem)c.Items[i]).Data : -1;
        case ProgressBar p when msg == 1025u:
            // PBM_SETRANGE returns 0 here, while Win32 returns the previous range packed into two
            // words.
            p.Minimum = (short)lParam;
            p.Maximum = lParam >> 16;
            return 0;
        case ProgressBar p when msg == 1026u:
            int old = p.Value;
            p.Value = Math.Min(Math.Max(i, p.Minimum), p.Maximum);
            return old;
        case ProgressBar p when msg == 1032u:
            return p.Value;
        case StatusBar s when msg == 1028u:
            s.Panels.Clear();
            s.ShowPanels = true;
            for (int part = 0, left = 0; part < i; left = ((int*)lParam)[part++]) {
                int right = ((int*)lParam)[part];
                s.Panels.Add(new StatusBarPanel { Width = right < 0 ? 100 : right - left, AutoSize = right < 0 ? StatusBarPanelAutoSize.Spring : StatusBarPanelAutoSize.None });
            }
            return 1;
        case StatusBar s when msg == 1035u:
            s.Panels[i & 255].Text = new string((char*)lParam);
            return 1;
        case StatusBar s when msg == 1039u:
            s.Panels[i].Icon = HandleObject(lParam) as Icon;
            return 1;
        case TreeView t when msg == 4353u:
            ((TreeNode)HandleObject(lParam)).Remove();
            return 1;
        case TreeView t when msg == 4354u:
            TreeNode node = (TreeNode)HandleObject(lParam);
            // TVE_COLLAPSE combined with TVE_COLLAPSERESET (0x8001) expands here, while Win32
            // collapses.
            if (i == 1 || i == 3 && node.IsExpanded) {
                node.Collapse();
            } else {
                node.Expand();
            }
            return 1;
        case TreeView t when msg == 4362u:
            TreeNode item = HandleObject(lParam) as TreeNode;
            // Only TVGN_ROOT, TVGN_NEXT and TVGN_CHILD are answered here, and any other flag, such
            // as TVGN_PARENT or TVGN_CARET, gives 0, while Win32 returns that item.
            return Handle(i == 0 ? (t.Nodes.Count > 0 ? t.Nodes[0] : null) : i == 1 ? item?.NextNode : i == 4 ? item?.FirstNode : null);
        case ListView l when msg == 4100u:
            return l.Items.Count;
        case ListView l when msg == 4126u:
            l.Columns[i].Width = (short)lParam;
            return 1;
        case ListView l when msg == 4150u || msg == 4151u:
            // Of the extended styles, grid lines (1) and full-row select (0x20) have a Forms counterpart.
            int style = (l.GridLines ? 1 : 0) | (l.FullRowSelect ? 32 : 0);
            // The mask in wParam is ignored and both styles are set from lParam, while Win32
            // changes only the masked bits when the mask is nonzero.
            if (msg == 4150u) {
                l.GridLines = (lParam & 1) != 0;
                l.FullRowSelect = (lParam & 32) != 0;
            }
            return style;
        case DateTimePicker d when msg == 4097u:
            ToSystemTime(d.Value, (_SYSTEMTIME*)lParam);
            return 0;
        case DateTimePicker d when msg == 4098u:
            d.Value = FromSystemTime((_SYSTEMTIME*)lParam);
            return 1;
        case Control c when msg == 49u:
            return Handle(c.Font);
        case Form f when msg == 128u:
            int previous = Handle(f.Icon);
            f.Icon = HandleObject(lParam) as Icon;
            return previous;
        }
        return Dispatch(hWnd, msg, wParam, lParam);
    }

    internal static int SetTimer(int hWnd, uint nIDEvent, uint uElapse, int lpTimerFunc) {
        KillTimer(hWnd, nIDEvent);
        Timer timer = new Timer { Interval = (int)uElapse };
        // lpTimerFunc is ignored here, so WM_TIMER always goes to the window, while Win32 calls a
        // given callback instead.
        timer.Tick += (s, e) => Dispatch(hWnd, 275u, nIDEvent, 0);
        timers[(long)hWnd << 32 | nIDEvent] = timer;
        timer.Start();
        return (int)nIDEvent;
    }

    internal static int KillTimer(int hWnd, uint nIDEvent) {
        long key = (long)hWnd << 32 | nIDEvent;

        if (!timers.TryGetValue(key, out Timer timer)) {
            return 0;
        }
        timer.Dispose();
        timers.Remove(key);
        return 1;
    }

    internal static int InvalidateRect(int hWnd, tagRECT* lpRect, int bErase) {
        if (lpRect == null) {
            Window(hWnd).Invalidate();
        } else {
            Window(hWnd).Invalidate(RectOf(lpRect));
        }
        return 1;
    }

    internal static int InvalidateRect(int hWnd, int lpRect, int bErase) => InvalidateRect(hWnd, (tagRECT*)lpRect, bErase);

    internal static int UpdateWindow(int hWnd) {
        Window(hWnd).Update();
        return 1;
    }

    /// <summary>
    /// Invalidates the region, else the rectangle, else the whole window; RDW_UPDATENOW (0x100) also
    /// paints at once.
    /// </summary>
    internal static int RedrawWindow(int hWnd, tagRECT* lprcUpdate, HRGN__* hrgnUpdate, uint flags) {
        Control c = Window(hWnd);

        // The update area is invalidated here whether or not RDW_INVALIDATE is set, while Win32
        // invalidates only with that flag.
        if (HandleObject((int)hrgnUpdate) is Region region) {
            c.Invalidate(region);
        } else {
            InvalidateRect(hWnd, lprcUpdate, 1);
        }
        if ((flags & 256u) != 0) {
            c.Update();
        }
        return 1;
    }

    internal static int GetClientRect(int hWnd, tagRECT* lpRect) {
        PutRect(lpRect, Window(hWnd).ClientRectangle);
        return 1;
    }

    internal static int GetWindowRect(int hWnd, tagRECT* lpRect) {
        Control c = Window(hWnd);

        PutRect(lpRect, c.Parent == null ? c.Bounds : c.Parent.RectangleToScreen(c.Bounds));
        return 1;
    }

    internal static int ScreenToClient(int hWnd, tagPOINT* lpPoint) {
        Point p = Window(hWnd).PointToClient(new Point(lpPoint->x, lpPoint->y));

        lpPoint->x = p.X;
        lpPoint->y = p.Y;
        return 1;
    }

    internal static int IsIconic(int hWnd) => Window(hWnd) is Form f && f.WindowState == FormWindowState.Minimized ? 1 : 0;

    internal static int EnableWindow(int hWnd, int bEnable) {
        Control c = Window(hWnd);
        int wasDisabled = c.Enabled ? 0 : 1;

        c.Enabled = bEnable != 0;
        return wasDisabled;
    }

    internal static int PtInRect(tagRECT* lprc, tagPOINT pt) => RectOf(lprc).Contains(pt.x, pt.y) ? 1 : 0;

    /// <summary>
    /// A window's system menu is the shortcut menu of its form (Tag: the window); a chosen item reaches
    /// the window as WM_SYSCOMMAND, an item of any other menu as WM_COMMAND.
    /// </summary>
    internal static int GetSystemMenu(int hWnd, int bRevert) {
        Control c = Window(hWnd);

        if (bRevert != 0 || c.ContextMenu == null) {
            // The new menu is empty here, unlike the Win32 system menu, which has Restore, Move,
            // Size, Minimize, Maximize and Close.
            c.ContextMenu = new ContextMenu { Tag = hWnd };
        }
        return bRevert != 0 ? 0 : Handle(c.ContextMenu);
    }

    internal static int AppendMenuW(int hMenu, uint uFlags, uint uIDNewItem, char* lpNewItem) {
        ContextMenu menu = (ContextMenu)HandleObject(hMenu);
        // MF_POPUP and MF_CHECKED are ignored here, so uIDNewItem is always taken as a command id.
        MenuItem item = new MenuItem((uFlags & 2048u) != 0 ? "-" : new string(lpNewItem)) { Tag = uIDNewItem, Enabled = (uFlags & 3u) == 0 };

        item.Click += (s, e) => Dispatch(menu.Tag is int hWnd ? hWnd : Handle(menu.SourceControl), menu.Tag is int ? 274u : 273u, uIDNewItem, 0);
        menu.MenuItems.Add(item);
        return 1;
    }

    static MenuItem FindMenuItem(int hMenu, uint uId, uint uFlags) => ((Menu)HandleObject(hMenu)).MenuItems.Cast<MenuItem>().Where((item, i) => (uFlags & 1024u) != 0 ? i == uId : item.Tag is uint id && id == uId).FirstOrDefault();

    internal static int EnableMenuItem(int hMenu, uint uIDEnableItem, uint uEnable) {
        MenuItem item = FindMenuItem(hMenu, uIDEnableItem, uEnable);

        if (item == null) {
            return -1;
        }
        int previous = item.Enabled ? 0 : 1;
        item.Enabled = (uEnable & 3u) == 0;
        return previous;
    }

    internal static int GetMenuItemCount(int hMenu) => HandleObject(hMenu) is Menu menu ? menu.MenuItems.Count : -1;

    internal static uint GetMenuItemID(int hMenu, int nPos) => FindMenuItem(hMenu, (uint)nPos, 1024u)?.Tag is uint id ? id : uint.MaxValue;

    internal static int GetSubMenu(int hMenu, int nPos) => FindMenuItem(hMenu, (uint)nPos, 1024u) is MenuItem item && item.IsParent ? Handle(item) : 0;

    /// <summary>The MENU resource of that id from the resource script, its MENUITEM lines; 0 when there is none.</summary>
    internal static int LoadMenuW(HINSTANCE__* hInstance, ushort id) {
        List<string[]> lines = ResourceBlock(id, "MENU");
        int menu = lines == null ? 0 : Handle(new ContextMenu());

        foreach (string[] words in lines?.Where(w => w[0] == "MENUITEM") ?? new string[0][]) {
            fixed (char* text = words[1]) {
                AppendMenuW(menu, words[1] == "SEPARATOR" ? 2048u : 0u, words.Length > 2 ? uint.Parse(words[2]) : 0u, text);
            }
        }
        return menu;
    }

    /// <summary>
    /// The program's icon art is missing, so an ICON the resource script names loads as a blank
    /// placeholder of 32 by 32 pixels.
    /// </summary>
    internal static HICON__* LoadIconW(HINSTANCE__* hInstance, ushort id) {
        string key = "ICON " + id;

        if (ResourceBlock(id, "ICON") == null) {
            return null;
        }
        if (!resourceObjects.TryGetValue(key, out object icon)) {
            resourceObjects[key] = icon = Icon.FromHandle(new Bitmap(32, 32).GetHicon());
        }
        return (HICON__*)Handle(icon);
    }

    static readonly Dictionary<string, object> resourceObjects = new Dictionary<string, object>();

    internal static int DrawIcon(int hDC, int x, int y, HICON__* hIcon) {
        ((DeviceContext)HandleObject(hDC)).Graphics.DrawIcon((Icon)HandleObject((int)hIcon), x, y);
        return 1;
    }

    internal static int CreateFontIndirectW(tagLOGFONTW* lplf) {
        int* words = (int*)lplf;
        byte* flags = (byte*)lplf;
        FontStyle style = (words[4] >= 700 ? FontStyle.Bold : 0) | (flags[20] != 0 ? FontStyle.Italic : 0) | (flags[21] != 0 ? FontStyle.Underline : 0);
        string face = new string((char*)((nint)lplf + 28));

        // An lfHeight of 0 gives a 1-pixel font here, while Win32 picks a default size, and a
        // positive height is taken here as the character height rather than the cell height.
        return Handle(new Font(face.Length == 0 ? Control.DefaultFont.FontFamily.Name : face, Math.Max(1, Math.Abs(words[0])), style, GraphicsUnit.Pixel));
    }

    /// <summary>
    /// Fills a LOGFONTW (92 bytes) for a font handle: height in pixels as a negative em height,
    /// weight, italic, underline and face name. Returns the bytes written, 0 for other handles.
    /// </summary>
    internal static int GetObjectW(int h, int c, void* pv) {
        // A null pv with c of 0 gives 0 here, while Win32 returns the size the buffer needs.
        if (!(HandleObject(h) is Font font) || c < 92) {
            return 0;
        }
        for (int i = 0; i < 23; i++) {
            ((int*)pv)[i] = 0;
        }
        ((int*)pv)[0] = -(int)Math.Round(font.SizeInPoints * 96f / 72f);
        ((int*)pv)[4] = font.Bold ? 700 : 400;
        ((byte*)pv)[20] = (byte)(font.Italic ? 1 : 0);
        ((byte*)pv)[21] = (byte)(font.Underline ? 1 : 0);
        string face = font.Name.Length > 31 ? font.Name.Substring(0, 31) : font.Name;
        for (int i = 0; i < face.Length; i++) {
            ((char*)((nint)pv + 28))[i] = face[i];
        }
        return 92;
    }

    internal static int GetObjectW(void* h, int c, void* pv) => GetObjectW((int)h, c, pv);

    internal static Color ColorOf(uint colorRef) => Color.FromArgb((int)(colorRef & 255u), (int)(colorRef >> 8 & 255u), (int)(colorRef >> 16 & 255u));

    internal static int CreateSolidBrush(uint color) => Handle(new SolidBrush(ColorOf(color)));

    internal static int Rectangle(int hdc, int left, int top, int right, int bottom) {
        DeviceContext dc = (DeviceContext)HandleObject(hdc);

        dc.Graphics.FillRectangle(dc.Brush ?? Brushes.White, left, top, right - left, bottom - top);
        // The outline is always black here, while Win32 draws it with the pen selected into the
        // DC.
        dc.Graphics.DrawRectangle(Pens.Black, left, top, right - left - 1, bottom - top - 1);
        return 1;
    }

    internal static int VariantTimeToSystemTime(double vtime, _SYSTEMTIME* lpSystemTime) {
        if (vtime < -657434.0 || vtime >= 2958466.0) {
            return 0;
        }
        ToSystemTime(DateTime.FromOADate(vtime), lpSystemTime);
        return 1;
    }

    /// <summary>SYSTEMTIME to a variant date; 0 and the date untouched when the fields are no date.</summary>
    internal static int SystemTimeToVariantTime(_SYSTEMTIME* systime, double* pDate) {
        try {
            *pDate = FromSystemTime(systime).ToOADate();
            return 1;
        } catch (ArgumentOutOfRangeException) {
            return 0;
        }
    }
}

/*
 * Thin wrappers that reach into native object layouts at fixed byte offsets and forward to Win32,
 * GDI, socket, OpenSSL and container routines. Window and control objects are used through the
 * handle stored at offset 32, and GDI, menu and device-context objects through the handle at
 * offset 4. The SMTP client object keeps its strings, recipient vectors, socket and SSL pointers
 * at fixed offsets, which its setters and cleanup methods write directly. The vector helpers read
 * a three-pointer layout (first, last, end of storage) and step through it with fixed element
 * strides: 48 bytes per recipient and 24 per string.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

internal partial class Module1 {
    internal static unsafe HINSTANCE__* AfxGetInstanceHandle() {
        // Reads the int at offset 8 of the module state and uses it as the instance handle;
        // AfxGetApp reads offset 4 of the same structure.
        return (HINSTANCE__*)*(int*)((nint)AfxGetModuleState() + 8);
    }

    /// <summary>
    /// Narrows the template ID to 16 bits and passes it as a pointer value, so the overload gets an
    /// integer resource identifier in place of a name string; an ID of 65537 becomes 1.
    /// </summary>
    internal static unsafe int DialogCreate(CDialog* a, uint nIDTemplate, CWnd* pParentWnd) => DialogCreate(a, (char*)(ushort)nIDTemplate, pParentWnd);
    /// <summary>
    /// Every control wrapper here that calls SendMessageW takes the window handle from offset 32 of
    /// the object. nPane and nType are combined with bitwise OR into wParam, so their bits must not
    /// overlap: pane 2 with type 0 gives wParam 2.
    /// </summary>
    internal static unsafe int StatusBarSetText(CStatusBarCtrl* a, char* lpszText, int nPane, int nType) => SendMessageW(*(int*)((nint)a + 32), 1035u, (uint)(nPane | nType), lpszText);

    /// <summary>
    /// pWidths must point to at least nParts ints, because nParts tells the receiver how many
    /// entries to read.
    /// </summary>
    internal static unsafe int StatusBarSetParts(CStatusBarCtrl* a, int nParts, int* pWidths) => SendMessageW(*(int*)((nint)a + 32), 1028u, (uint)nParts, pWidths);

    internal static unsafe int TreeDeleteItem(CTreeCtrl* a, _TREEITEM* hItem) => SendMessageW(*(int*)((nint)a + 32), 4353u, 0u, hItem);

    internal static unsafe int TreeExpand(CTreeCtrl* a, _TREEITEM* hItem, uint nCode) => SendMessageW(*(int*)((nint)a + 32), 4354u, nCode, hItem);

    /// <summary>
    /// Goes through TreeSetItem with 4 as the second argument and zeros elsewhere. TreeSetItemText
    /// passes 1 and fills only the text, so that argument matches whichever later field carries a
    /// value. dwData is cast to int, which keeps its bit pattern for values above int.MaxValue.
    /// </summary>
    internal static unsafe int TreeSetItemData(CTreeCtrl* a, _TREEITEM* hItem, uint dwData) => TreeSetItem(a, hItem, 4u, null, 0, 0, 0u, 0u, (int)dwData);

    /// <summary>
    /// Passes 1 with the text and zeros for the remaining item fields; the parent and insert-after
    /// items are forwarded unchanged.
    /// </summary>
    internal static unsafe _TREEITEM* TreeInsertItem(CTreeCtrl* a, char* lpszItem, _TREEITEM* hParent, _TREEITEM* hInsertAfter) => TreeInsertItem(a, 1u, lpszItem, 0, 0, 0u, 0u, 0, hParent, hInsertAfter);

    internal static int abs(int _X) => System.Math.Abs(_X);

    /// <summary>
    /// The int cast on dwNewStyle keeps every bit, and the reply is cast back to uint for the
    /// caller.
    /// </summary>
    internal static unsafe uint ListSetExtendedStyle(CListCtrl* a, uint dwNewStyle) => (uint)SendMessageW(*(int*)((nint)a + 32), 4150u, 0u, (int)dwNewStyle);

    internal static unsafe uint ListGetExtendedStyle(CListCtrl* a) => (uint)SendMessageW(*(int*)((nint)a + 32), 4151u, 0u, 0);
    internal static unsafe void WndUpdateWindow(CWnd* a) => UpdateWindow(*(int*)((nint)a + 32));
    internal static unsafe void WndInvalidate(CWnd* a, int bErase) => InvalidateRect(*(int*)((nint)a + 32), null, bErase);

    /// <summary>
    /// The three tree navigation wrappers send the same message and differ only in wParam: 1 here,
    /// 4 for the child and 0 for the root. The reply is reinterpreted as an item pointer.
    /// </summary>
    internal static unsafe _TREEITEM* TreeGetNextSiblingItem(CTreeCtrl* a, _TREEITEM* hItem) => (_TREEITEM*)SendMessageW(*(int*)((nint)a + 32), 4362u, 1u, hItem);

    internal static unsafe _TREEITEM* TreeGetChildItem(CTreeCtrl* a, _TREEITEM* hItem) => (_TREEITEM*)SendMessageW(*(int*)((nint)a + 32), 4362u, 4u, hItem);

    /// <summary>
    /// No starting item exists for the root query, so 0 is passed as lParam.
    /// </summary>
    internal static unsafe _TREEITEM* TreeGetRootItem(CTreeCtrl* a) => (_TREEITEM*)SendMessageW(*(int*)((nint)a + 32), 4362u, 0u, 0);

    /// <summary>
    /// The new font handle is attached to the wrapper object through GdiAttach, and GdiAttach's
    /// return value is the result.
    /// </summary>
    internal static unsafe int FontCreateIndirect(CFont* a, tagLOGFONTW* lpLogFont) => GdiAttach((CGdiObject*)a, (void*)CreateFontIndirectW(lpLogFont));

    internal static unsafe int GetObject(void* h, int c, void* pv) => GetObjectW(h,c,pv);

    /// <summary>
    /// Reads the font handle at offset 4 and asks for 92 bytes, so pLogFont must have room for at
    /// least that many.
    /// </summary>
    internal static unsafe int FontGetLogFont(CFont* a, tagLOGFONTW* pLogFont) => GetObjectW(*(int*)((nint)a + 4), 92, (void*)pLogFont);

    internal static unsafe CFont* FontFromHandle(HFONT__* hFont) => (CFont*)GdiFromHandle((void*)hFont);

    /// <summary>
    /// The font handle returned by the message goes straight to GdiFromHandle, including a zero
    /// reply.
    /// </summary>
    internal static unsafe CFont* WndGetFont(CWnd* a) => (CFont*)GdiFromHandle(SendMessageW(*(int*)((nint)a + 32), 49u, 0u, 0));

    internal static unsafe int RectPtInRect(CRect* a, tagPOINT point) => PtInRect((tagRECT*)a, point);

    internal static unsafe int ListGetItemCount(CListCtrl* a) => SendMessageW(*(int*)((nint)a + 32), 4100u, 0u, 0);
    internal static unsafe void WndScreenToClient(CWnd* a, tagPOINT* lpPoint) => ScreenToClient(*(int*)((nint)a + 32), lpPoint);

    /// <summary>
    /// Menu wrappers take the menu handle from offset 4, not offset 32 like the window wrappers.
    /// </summary>
    internal static unsafe uint MenuEnableMenuItem(CMenu* a, uint nIDEnableItem, uint nEnable) => (uint)EnableMenuItem(*(int*)((nint)a + 4), nIDEnableItem, nEnable);

    internal static unsafe uint MenuGetMenuItemID(CMenu* a, int nPos) => GetMenuItemID(*(int*)((nint)a + 4), nPos);

    internal static unsafe int MenuGetMenuItemCount(CMenu* a) => GetMenuItemCount(*(int*)((nint)a + 4));

    /// <summary>
    /// This and the other WndOn* handlers ignore every argument except the window object and defer
    /// to WndDefault. Their parameters only match the handler signatures.
    /// </summary>
    internal static unsafe int WndOnNcHitTest(CWnd* a, CPoint point) => WndDefault(a);

    internal static unsafe int TreeSetItemText(CTreeCtrl* a, _TREEITEM* hItem, char* lpszItem) => TreeSetItem(a, hItem, 1u, lpszItem, 0, 0, 0u, 0u, 0);

    internal static unsafe void WndOnTimer(CWnd* a, uint nIDEvent) => WndDefault(a);

    internal static unsafe int StatusBarSetIcon(CStatusBarCtrl* a, int iPart, HICON__* hIcon) => SendMessageW(*(int*)((nint)a + 32), 1039u, (uint)iPart, hIcon);

    internal static unsafe void WndOnSizing(CWnd* a, uint nSide, tagRECT* lpRect) => WndDefault(a);

    internal static unsafe void WndOnSize(CWnd* a, uint nType, int cx, int cy) => WndDefault(a);

    /// <summary>
    /// cx is truncated to 16 bits before it is sent, so -1 becomes 65535 and widths above 65535
    /// wrap.
    /// </summary>
    internal static unsafe int ListSetColumnWidth(CListCtrl* a, int nCol, int cx) => SendMessageW(*(int*)((nint)a + 32), 4126u, (uint)nCol, (ushort)cx);

    internal static unsafe void WndOnPaint(CWnd* a) => WndDefault(a);

    internal static unsafe void WndOnKillFocus(CWnd* a, CWnd* pNewWnd) => WndDefault(a);

    internal static unsafe int WndOnSetCursor(CWnd* a, CWnd* pWnd, uint nHitTest, uint message) => WndDefault(a);

    internal static unsafe void WndOnLButtonDown(CWnd* a, uint nFlags, CPoint point) => WndDefault(a);

    internal static unsafe void WndOnLButtonUp(CWnd* a, uint nFlags, CPoint point) => WndDefault(a);

    internal static unsafe int WndMessageBox(CWnd* a, char* lpszText, char* lpszCaption, uint nType) => WndShowMessageBox(a, lpszText, lpszCaption, nType);

    /// <summary>
    /// The raw submenu handle is mapped back to a wrapper object through MenuFromHandle.
    /// </summary>
    internal static unsafe CMenu* MenuGetSubMenu(CMenu* a, int nPos) => MenuFromHandle(GetSubMenu(*(int*)((nint)a + 4), nPos));

    internal static unsafe int MenuLoadMenu(CMenu* a, uint nIDResource) {
        // The same 16-bit ID is used both to find the module that holds resource type 4 and to
        // load the menu from it. The loaded handle is then attached to a.
        ushort resourceId = (ushort)nIDResource;

        return MenuAttach(a, LoadMenuW(AfxFindResourceHandle(resourceId, 4), resourceId));
    }

    /// <summary>
    /// Writes no fields and returns the pointer it was given.
    /// </summary>
    internal static unsafe CObject* ObjectConstruct(CObject* a) { return a; }

    /// <summary>
    /// Zeroes x at offset 0 and y at offset 4.
    /// </summary>
    internal static unsafe CPoint* PointConstruct(CPoint* a) {
        *(int*)a = 0;

        *(int*)((nint)a + 4) = 0;

        return a;
    }

    /// <summary>
    /// A null wrapper yields a null handle, so callers may pass an absent object; otherwise the
    /// handle at offset 4 is returned.
    /// </summary>
    internal static unsafe void* GdiGetSafeHandle(CGdiObject* a) {
        int hObject;

        if (a == null) {
            hObject = 0;
        } else {
            hObject = *(int*)((nint)a + 4);
        }

        return (void*)hObject;
    }

    /// <summary>
    /// Only the region may be null, in which case a null region handle is passed. The window object
    /// is always dereferenced at offset 32.
    /// </summary>
    internal static unsafe int WndRedrawWindow(CWnd* a, tagRECT* lpRectUpdate, CRgn* prgnUpdate, uint flags) {
        void* hRgn;

        if (prgnUpdate == null) {
            hRgn = null;
        } else {
            hRgn = (void*)*(int*)((nint)prgnUpdate + 4);
        }

        return RedrawWindow(*(int*)((nint)a + 32), lpRectUpdate, (HRGN__*)hRgn, flags);
    }

    internal static unsafe void WndOnMouseMove(CWnd* a, uint nFlags, CPoint point) => WndDefault(a);

    internal static unsafe void WndOnRButtonDown(CWnd* a, uint nFlags, CPoint point) => WndDefault(a);

    internal static unsafe void WndOnClose(CWnd* a) => WndDefault(a);

    internal static unsafe void WndGetWindowRect(CWnd* a, tagRECT* lpRect) => GetWindowRect(*(int*)((nint)a + 32), lpRect);

    internal static unsafe int WndKillTimer(CWnd* a, uint nIDEvent) => KillTimer(*(int*)((nint)a + 32), nIDEvent);

    internal static unsafe int DcDrawIcon(CDC* a, int x, int y, HICON__* hIcon) => DrawIcon(*(int*)((nint)a + 4), x, y, hIcon);

    /// <summary>
    /// Bottom (offset 12) minus top (offset 4). For top 20 and bottom 70 this gives 50, and an
    /// inverted rectangle gives a negative height.
    /// </summary>
    internal static unsafe int RectHeight(CRect* a) => *(int*)((nint)a + 12) - *(int*)((nint)a + 4);

    /// <summary>
    /// Right (offset 8) minus left (offset 0). Left 10 and right 110 give 100.
    /// </summary>
    internal static unsafe int RectWidth(CRect* a) => *(int*)((nint)a + 8) - *(int*)a;

    internal static unsafe void WndGetClientRect(CWnd* a, tagRECT* lpRect) => GetClientRect(*(int*)((nint)a + 32), lpRect);

    /// <summary>
    /// Zeroes left, top, right and bottom in that offset order.
    /// </summary>
    internal static unsafe CRect* RectConstruct(CRect* a) {
        *(int*)a = 0;

        *(int*)((nint)a + 4) = 0;

        *(int*)((nint)a + 8) = 0;

        *(int*)((nint)a + 12) = 0;

        return a;
    }

    /// <summary>
    /// Follows the same null pattern as GdiGetSafeHandle, reading the device-context handle at
    /// offset 4.
    /// </summary>
    internal static unsafe HDC__* DcGetSafeHdc(CDC* a) {
        int hDC;

        if (a == null) {
            hDC = 0;
        } else {
            hDC = *(int*)((nint)a + 4);
        }

        return (HDC__*)hDC;
    }

    internal static unsafe int WndSendMessage(CWnd* a, uint message, uint wParam, int lParam) => SendMessageW(*(int*)((nint)a + 32), message, wParam, lParam);

    /// <summary>
    /// Has the same body as WndSendMessage; both send synchronously through SendMessageW.
    /// </summary>
    internal static unsafe int WndSendMessageDirect(CWnd* a, uint message, uint wParam, int lParam) => SendMessageW(*(int*)((nint)a + 32), message, wParam, lParam);

    internal static unsafe int WndIsIconic(CWnd* a) => IsIconic(*(int*)((nint)a + 32));

    internal static unsafe void WndOnSysCommand(CWnd* a, uint nID, int lParam) => WndDefault(a);

    internal static unsafe int SendMessage(HWND__* hWnd, uint Msg, uint wParam, int lParam) => SendMessageW(hWnd, Msg, wParam, lParam);

    /// <summary>
    /// bBigIcon goes out unchanged as wParam, and the reply is reinterpreted as an icon handle.
    /// </summary>
    internal static unsafe HICON__* WndSetIcon(CWnd* a, HICON__* hIcon, int bBigIcon) => (HICON__*)SendMessageW(*(int*)((nint)a + 32), 128u, (uint)bBigIcon, hIcon);
    internal static unsafe int MenuAppendMenu(CMenu* a, uint nFlags, uint nIDNewItem, char* lpszNewItem) => AppendMenuW(*(int*)((nint)a + 4), nFlags, nIDNewItem, lpszNewItem);

    internal static unsafe CMenu* WndGetSystemMenu(CWnd* a, int bRevert) => MenuFromHandle(GetSystemMenu(*(int*)((nint)a + 32), bRevert));

    internal static unsafe CWinApp* AfxGetApp() {
        return (CWinApp*)*(int*)((nint)AfxGetModuleState() + 4);
    }

    internal static unsafe HICON__* AppLoadIcon(CWinApp* a, uint nIDResource) {
        // The ID is narrowed to 16 bits and looked up under resource type 14 before LoadIconW is
        // called. The a parameter is never read.
        ushort resourceId = (ushort)nIDResource;

        return LoadIconW(AfxFindResourceHandle(resourceId, 14), resourceId);
    }

    /// <summary>
    /// EnableWindow receives 0 here and 1 in WndEnable.
    /// </summary>
    internal static unsafe void WndDisable(CWnd* a) => EnableWindow(*(int*)((nint)a + 32), 0);

    internal static unsafe void WndEnable(CWnd* a) => EnableWindow(*(int*)((nint)a + 32), 1);

    /// <summary>
    /// Empty body: no data exchange takes place for pDX.
    /// </summary>
    internal static unsafe void WndDoDataExchange(CWnd* a, CDataExchange* pDX) { }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ErrorCategoryEquals(std.error_category* a, std.error_category* _Right) => (nint)a == (nint)_Right;

    /// <summary>
    /// An error_code holds its value at offset 0 and its category pointer at offset 4;
    /// ErrorConditionValue and ErrorConditionCategory read an error_condition the same way.
    /// </summary>
    internal static unsafe int ErrorCodeValue(std.error_code* a) => *(int*)a;

    internal static unsafe std.error_category* ErrorCodeCategory(std.error_code* a) => (std.error_category*)*(int*)((nint)a + 4);

    internal static unsafe std.error_condition* ErrorConditionConstruct(std.error_condition* a, int _Val, std.error_category* _Cat) {
        *(int*)a = _Val;

        *(int*)((nint)a + 4) = (int)_Cat;

        return a;
    }

    internal static unsafe int ErrorConditionValue(std.error_condition* a) => *(int*)a;

    internal static unsafe std.error_category* ErrorConditionCategory(std.error_condition* a) => (std.error_category*)*(int*)((nint)a + 4);

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ErrorConditionEquals(std.error_condition* a, std.error_condition* _Right) {
        int result;

        // Both category pointers and then both values must match. Value 5 under two different
        // categories compares unequal.
        if (*(int*)((nint)a + 4) == *(int*)((nint)_Right + 4) && *(int*)a == *(int*)_Right) {
            result = 1;
        } else {
            result = 0;
        }

        return result != 0;
    }

    /// <summary>
    /// Fills b with _Errval and this category, then returns b; a is only used as the category
    /// pointer.
    /// </summary>
    internal static unsafe std.error_condition* ErrorCategoryDefaultErrorCondition(std.error_category* a, std.error_condition* b, int _Errval) {
        *(int*)b = _Errval;

        *(int*)((nint)b + 4) = (int)a;

        return b;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ErrorCategoryEquivalent(std.error_category* a, std.error_code* _Code, int _Errval) {
        int result;

        // True only when the code's category is a itself and its value equals _Errval. A code of
        // (5, a) checked against 5 gives true, while (5, another category) gives false.
        if ((nint)a == *(int*)((nint)_Code + 4) && *(int*)_Code == _Errval) {
            result = 1;
        } else {
            result = 0;
        }

        return result != 0;
    }


    /// <summary>
    /// These destructors cast straight to the exception base and leave all teardown to
    /// ExceptionDestroy.
    /// </summary>
    internal static unsafe void SystemErrorBaseDestroy(std._System_error* a) => ExceptionDestroy((std.exception*)a);

    internal static unsafe void SystemErrorDestroy(std.system_error* a) => ExceptionDestroy((std.exception*)a);

    internal static unsafe void IosFailureDestroy(std.ios_base.failure* a) => ExceptionDestroy((std.exception*)a);

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsBase64(byte c) {
        int result;

        int isAlphaNumeric;
        // isalnum's answer can depend on the C locale for bytes above the ASCII range.
        isAlphaNumeric = isalnum(c);

        // Accepts alphanumerics plus bytes 43 and 47 ('+' and '/' in ASCII). The '=' padding byte
        // is rejected.
        if (isAlphaNumeric == 0 && c != 43 && c != 47) {
            result = 0;
        } else {
            result = 1;
        }

        return result != 0;
    }

    /// <summary>
    /// Appends exactly one copy of _Ch through the count-and-char append.
    /// </summary>
    internal static unsafe std.co* StringPushBack(std.co* a, sbyte _Ch) => StringAppendChars(a, 1u, _Ch);

    [SpecialName]
    internal static unsafe std.jt* AssignTrivial(std.jt* a, std.jt* other) { return a; }

    internal static unsafe void RuntimeErrorDestroy(std.runtime_error* a) => ExceptionDestroy((std.exception*)a);

    internal static unsafe CRuntimeClass* GetBaseRuntimeClass() => GetThisRuntimeClass();

    internal static unsafe AFX_MSGMAP* ButtonExGetMessageMap(CButtonEx* a) => ButtonExGetThisMessageMap();

    /// <summary>
    /// Takes the target window handle from offset 1920, wParam from 1896 and lParam from 1900, then
    /// sends message 1124.
    /// </summary>
    internal static unsafe void ButtonExSendNotify(CButtonEx* a) => SendMessageW(*(int*)((nint)a + 1920), 1124u, (uint)(*(int*)((nint)a + 1896)), *(int*)((nint)a + 1900));

    internal static unsafe ECSmtp* SmtpErrorConstruct(ECSmtp* a, ECSmtp.CSmtpError err_) {
        *(int*)a = (int)err_;

        return a;
    }

    /// <summary>
    /// The security type lives at offset 360; SmtpSetSecurityType writes the same int.
    /// </summary>
    internal static unsafe SMTP_SECURITY_TYPE SmtpGetSecurityType(CSmtp* a) => (SMTP_SECURITY_TYPE)(*(int*)((nint)a + 360));

    internal static unsafe void SmtpSetSecurityType(CSmtp* a, SMTP_SECURITY_TYPE type) => *(int*)((nint)a + 360) = (int)type;

    /// <summary>
    /// Returns a new buffer from @new that the caller owns, or null if allocation fails. An empty
    /// input still yields a one-byte buffer holding only the terminator. strIn must not be null.
    /// </summary>
    internal static unsafe byte* CharToUnsignedChar(sbyte* strIn) {
        sbyte* end;
        uint length;
        byte* result;
        byte* target;

        // Scans to the terminator; an empty string leaves end at strIn and length at 0.
        end = strIn;

        if (*strIn != 0) {
            do {
                end = (sbyte*)((nint)end + 1);
            } while (*end != 0);
        }

        length = (uint)(int)((nint)end - (nint)strIn);
        // One extra byte is allocated for the terminator, so "abc" gets a 4-byte buffer.
        result = (byte*)@new(length + 1u);

        if (result == null) {
            return null;
        }

        if (0u < length) {
            target = result;
            int distance;
            // Because target + distance addresses the matching source byte, a single advancing
            // pointer walks both buffers. At target = result + 2 the source read is strIn + 2.
            distance = (int)((nint)strIn - (nint)result);
            {
                uint remaining;
                remaining = length;

                do {
                    *target = (byte)(*(sbyte*)(distance + (nint)target));

                    target = (byte*)((nint)target + 1);
                    remaining = remaining - 1u;
                } while (remaining > 0u);
            }
        }

        *(sbyte*)((nint)result + (int)length) = 0;

        return result;
    }

    /// <summary>
    /// The recipient vectors sit at 296 for To, 308 for CC and 320 for BCC. The method names must
    /// match these offsets.
    /// </summary>
    internal static unsafe void SmtpDelRecipients(CSmtp* a) => RecipientVectorClear((std.ml*)((nint)a + 296));

    internal static unsafe void SmtpDelBCCRecipients(CSmtp* a) => RecipientVectorClear((std.ml*)((nint)a + 320));

    internal static unsafe void SmtpDelCCRecipients(CSmtp* a) => RecipientVectorClear((std.ml*)((nint)a + 308));

    /// <summary>
    /// Detaches iterators, destroys each line string, then sets last back to first. The storage
    /// stays allocated, so capacity is kept.
    /// </summary>
    internal static unsafe void SmtpDelMsgLines(CSmtp* a) {
        std.mn* lines;

        lines = (std.mn*)((nint)a + 344);
        ContainerOrphanAll((std._Container_base0*)lines);

        StringVectorDestroyRange(lines, (std.co*)*(int*)lines, (std.co*)*(int*)((nint)lines + 4));

        *(int*)((nint)lines + 4) = *(int*)lines;
    }

    /// <summary>
    /// Same steps as SmtpDelMsgLines, applied to the attachment path vector at offset 332.
    /// </summary>
    internal static unsafe void SmtpDelAttachments(CSmtp* a) {
        std.mn* attachments;

        attachments = (std.mn*)((nint)a + 332);
        ContainerOrphanAll((std._Container_base0*)attachments);

        StringVectorDestroyRange(attachments, (std.co*)*(int*)attachments, (std.co*)*(int*)((nint)attachments + 4));

        *(int*)((nint)attachments + 4) = *(int*)attachments;
    }

    /// <summary>
    /// Clears recipients, attachments and body lines. Sender, subject, server and login fields are
    /// left untouched, so the client can be reused for another message.
    /// </summary>
    internal static unsafe void SmtpClearMessage(CSmtp* a) {
        RecipientVectorClear((std.ml*)((nint)a + 296));
        RecipientVectorClear((std.ml*)((nint)a + 320));
        RecipientVectorClear((std.ml*)((nint)a + 308));
        SmtpDelAttachments(a);
        SmtpDelMsgLines(a);
    }

    internal static unsafe void SmtpDisconnectRemoteServer(CSmtp* a) {
        uint socket;

        // The quit command is sent only while the flag byte at 292 is set, and it happens before
        // the socket is closed because it needs the open connection.
        if (*(byte*)((nint)a + 292) != 0) {
            SmtpSayQuit(a);
        }

        socket = (uint)(*(int*)((nint)a + 288));

        if (socket != 0u) {
            closesocket(socket);
        }

        *(int*)((nint)a + 288) = -1;
    }

    /// <summary>
    /// Byte span divided by the 48-byte recipient size: a 96-byte span means 2 recipients.
    /// </summary>
    internal static unsafe uint SmtpGetRecipientCount(CSmtp* a) => (uint)((*(int*)((nint)a + 296 + 4) - *(int*)((nint)a + 296)) / 48);
    internal static unsafe uint SmtpGetBCCRecipientCount(CSmtp* a) => (uint)((*(int*)((nint)a + 320 + 4) - *(int*)((nint)a + 320)) / 48);
    internal static unsafe uint SmtpGetCCRecipientCount(CSmtp* a) => (uint)((*(int*)((nint)a + 308 + 4) - *(int*)((nint)a + 308)) / 48);
    internal static unsafe CSmptXPriority SmtpGetXPriority(CSmtp* a) => (CSmptXPriority)(*(int*)((nint)a + 276));
    /// <summary>
    /// The line count uses the 24-byte string stride, so a 72-byte span means 3 lines.
    /// </summary>
    internal static unsafe uint SmtpGetMsgLines(CSmtp* a) => (uint)((*(int*)((nint)a + 344 + 4) - *(int*)((nint)a + 344)) / 24);
    /// <summary>
    /// Measures the C string by scanning to its terminator, so an empty string assigns an empty
    /// field; the argument must be non-null and terminated. The setters below repeat this scan and
    /// differ only in the target offset.
    /// </summary>
    internal static unsafe void SmtpSetCharSet(CSmtp* a, sbyte* sCharSet) {
        sbyte* cursor;
        uint length;

        if (*sCharSet == 0) {
            length = 0u;
        } else {
            cursor = sCharSet;

            do {
                cursor = (sbyte*)((nint)cursor + 1);
            } while (*cursor != 0);

            length = (uint)(int)((nint)cursor - (nint)sCharSet);
        }

        // The charset string is stored at offset 100.
        StringAssign((std.co*)((nint)a + 100), sCharSet, length);
    }

    internal static unsafe void SmtpSetLocalHostName(CSmtp* a, sbyte* sLocalHostName) {
        sbyte* cursor;
        uint length;

        if (*sLocalHostName == 0) {
            length = 0u;
        } else {
            cursor = sLocalHostName;

            do {
                cursor = (sbyte*)((nint)cursor + 1);
            } while (*cursor != 0);

            length = (uint)(int)((nint)cursor - (nint)sLocalHostName);
        }

        // The local host name is stored at offset 4.
        StringAssign((std.co*)((nint)a + 4), sLocalHostName, length);
    }

    internal static unsafe void SmtpSetXPriority(CSmtp* a, CSmptXPriority priority) => *(int*)((nint)a + 276) = (int)priority;


    internal static unsafe void SmtpSetReplyTo(CSmtp* a, sbyte* value) {
        sbyte* cursor;
        uint length;

        if (*value == 0) {
            length = 0u;
        } else {
            cursor = value;

            do {
                cursor = (sbyte*)((nint)cursor + 1);
            } while (*cursor != 0);

            length = (uint)(int)((nint)cursor - (nint)value);
        }

        // The reply-to address is stored at offset 148.
        StringAssign((std.co*)((nint)a + 148), value, length);
    }

    /// <summary>
    /// The flag is stored as a single byte at offset 172.
    /// </summary>
    internal static unsafe void SmtpSetReadReceipt(CSmtp* a, [MarshalAs(UnmanagedType.U1)] bool requestReceipt) => *(bool*)((nint)a + 172) = requestReceipt;

    internal static unsafe void SmtpSetSenderMail(CSmtp* a, sbyte* value) {
        sbyte* cursor;
        uint length;

        if (*value == 0) {
            length = 0u;
        } else {
            cursor = value;

            do {
                cursor = (sbyte*)((nint)cursor + 1);
            } while (*cursor != 0);

            length = (uint)(int)((nint)cursor - (nint)value);
        }

        // The sender address is stored at offset 28.
        StringAssign((std.co*)((nint)a + 28), value, length);
    }

    internal static unsafe void SmtpSetSenderName(CSmtp* a, sbyte* value) {
        sbyte* cursor;
        uint length;

        if (*value == 0) {
            length = 0u;
        } else {
            cursor = value;

            do {
                cursor = (sbyte*)((nint)cursor + 1);
            } while (*cursor != 0);

            length = (uint)(int)((nint)cursor - (nint)value);
        }

        // The sender display name is stored at offset 52.
        StringAssign((std.co*)((nint)a + 52), value, length);
    }

    internal static unsafe void SmtpSetSubject(CSmtp* a, sbyte* value) {
        sbyte* cursor;
        uint length;

        if (*value == 0) {
            length = 0u;
        } else {
            cursor = value;

            do {
                cursor = (sbyte*)((nint)cursor + 1);
            } while (*cursor != 0);

            length = (uint)(int)((nint)cursor - (nint)value);
        }

        // The subject is stored at offset 76.
        StringAssign((std.co*)((nint)a + 76), value, length);
    }

    internal static unsafe void SmtpSetXMailer(CSmtp* a, sbyte* value) {
        sbyte* cursor;
        uint length;

        if (*value == 0) {
            length = 0u;
        } else {
            cursor = value;

            do {
                cursor = (sbyte*)((nint)cursor + 1);
            } while (*cursor != 0);

            length = (uint)(int)((nint)cursor - (nint)value);
        }

        // The mailer name is stored at offset 124.
        StringAssign((std.co*)((nint)a + 124), value, length);
    }

    internal static unsafe void SmtpSetLogin(CSmtp* a, sbyte* value) {
        sbyte* cursor;
        uint length;

        if (*value == 0) {
            length = 0u;
        } else {
            cursor = value;

            do {
                cursor = (sbyte*)((nint)cursor + 1);
            } while (*cursor != 0);

            length = (uint)(int)((nint)cursor - (nint)value);
        }

        // The login is stored at offset 200 and is later read through the same string field.
        StringAssign((std.co*)((nint)a + 200), value, length);
    }

    internal static unsafe void SmtpSetPassword(CSmtp* a, sbyte* value) {
        sbyte* cursor;
        uint length;

        if (*value == 0) {
            length = 0u;
        } else {
            cursor = value;

            do {
                cursor = (sbyte*)((nint)cursor + 1);
            } while (*cursor != 0);

            length = (uint)(int)((nint)cursor - (nint)value);
        }

        // The password is stored at offset 224.
        StringAssign((std.co*)((nint)a + 224), value, length);
    }

    /// <summary>
    /// The port goes to offset 272, the server name to 248 and the authenticate flag to 274. These
    /// three fields are set together and no other fields are touched.
    /// </summary>
    internal static unsafe void SmtpSetSMTPServer(CSmtp* a, sbyte* server, ushort port, [MarshalAs(UnmanagedType.U1)] bool authenticate) {
        sbyte* cursor;
        uint length;

        *(ushort*)((nint)a + 272) = port;

        if (*server == 0) {
            length = 0u;
        } else {
            cursor = server;

            do {
                cursor = (sbyte*)((nint)cursor + 1);
            } while (*cursor != 0);

            length = (uint)(int)((nint)cursor - (nint)server);
        }

        StringAssign((std.co*)((nint)a + 248), server, length);

        *(bool*)((nint)a + 274) = authenticate;
    }

    internal static unsafe void SmtpCleanupOpenSSL(CSmtp* a) {
        uint ssl;
        uint context;

        ssl = (uint)(*(int*)((nint)a + 368));

        // The SSL object at 368 is shut down before it is freed, then zeroed, so a second call
        // skips this block.
        if (ssl != 0u) {
            SSL_shutdown(ssl);

            SSL_free(*(int*)((nint)a + 368));

            *(int*)((nint)a + 368) = 0;
        }

        context = (uint)(*(int*)((nint)a + 364));

        // The library-wide cleanup calls run only when a context at 364 existed. Zeroing the field
        // first makes repeated calls skip both the free and the cleanup.
        if (context != 0u) {
            SSL_CTX_free(context);

            *(int*)((nint)a + 364) = 0;

            ERR_remove_state(0u);

            ERR_free_strings();

            EVP_cleanup();

            CRYPTO_cleanup_all_ex_data();
        }
    }

    internal static unsafe std.co* StringAssignMove(std.co* a, std.co* _Right) {
        // Without the self-assignment guard, StringTidy would release the buffer that
        // StringAssignRvalue then reads.
        if ((nint)a != (nint)_Right) {
            StringTidy(a, true, 0u);

            StringAssignRvalue(a, _Right);
        }

        return a;
    }

    /// <summary>
    /// The length is held at offset 16 and the capacity at offset 20.
    /// </summary>
    internal static unsafe uint StringSize(std.co* a) => (uint)(*(int*)((nint)a + 16));

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool StringEmpty(std.co* a) => *(int*)((nint)a + 16) == 0;

    internal static unsafe uint StringFind(std.co* a, sbyte* _Ptr, uint _Off) {
        sbyte* cursor;
        uint length;

        // An empty needle is passed on with length 0 to the four-argument overload.
        if (*_Ptr == 0) {
            length = 0u;
        } else {
            cursor = _Ptr;

            do {
                cursor = (sbyte*)((nint)cursor + 1);
            } while (*cursor != 0);

            length = (uint)(int)((nint)cursor - (nint)_Ptr);
        }

        return StringFind(a, _Ptr, _Off, length);
    }

    internal static unsafe uint StringRFind(std.co* a, sbyte* _Ptr, uint _Off) {
        sbyte* cursor;
        uint length;

        if (*_Ptr == 0) {
            length = 0u;
        } else {
            cursor = _Ptr;

            do {
                cursor = (sbyte*)((nint)cursor + 1);
            } while (*cursor != 0);

            length = (uint)(int)((nint)cursor - (nint)_Ptr);
        }

        return StringRFind(a, _Ptr, _Off, length);
    }

    /// <summary>
    /// All three pointers start at zero, which gives size and capacity 0.
    /// </summary>
    internal static unsafe std.ml* RecipientVectorConstruct(std.ml* a) {
        *(int*)a = 0;

        *(int*)((nint)a + 4) = 0;

        *(int*)((nint)a + 8) = 0;

        return a;
    }

    internal static unsafe void RecipientVectorDestroy(std.ml* a) => RecipientVectorTidy(a);

    /// <summary>
    /// Writes the last pointer into b, so b becomes the end iterator.
    /// </summary>
    internal static unsafe std.mm* RecipientVectorEnd(std.ml* a, std.mm* b) {
        *(int*)b = *(int*)((nint)a + 4);

        return b;
    }

    internal static unsafe uint RecipientVectorSize(std.ml* a) => (uint)((*(int*)((nint)a + 4) - *(int*)a) / 48);

    /// <summary>
    /// _Pos must be below RecipientVectorSize. Position 2 resolves to first + 96.
    /// </summary>
    internal static unsafe CSmtp.Recipient* RecipientVectorAt(std.ml* a, uint _Pos) => (CSmtp.Recipient*)((int)(_Pos * 48u) + *(int*)a);

    internal static unsafe std.mm* RecipientVectorInsert(std.ml* a, std.mm* b, std.ly _Where, CSmtp.Recipient* _Val) {
        // Inserts a single copy through InsertN, which also fills b with the resulting position.
        RecipientVectorInsertN(a, b, _Where, 1u, _Val);

        return b;
    }

    internal static unsafe void RecipientVectorClear(std.ml* a) {
        CSmtp.Recipient* last;
        CSmtp.Recipient* current;

        ContainerOrphanAll((std._Container_base0*)a);

        last = (CSmtp.Recipient*)*(int*)((nint)a + 4);

        current = (CSmtp.Recipient*)*(int*)a;

        // An empty vector has first equal to last, so the destroy loop is skipped.
        if ((nint)current != (nint)last) {
            do {
                RecipientDestroy(current, 0u);

                current = (CSmtp.Recipient*)((nint)current + 48);
            } while ((nint)current != (nint)last);
        }

        *(int*)((nint)a + 4) = *(int*)a;
    }

    internal static unsafe std.mn* StringVectorConstruct(std.mn* a) {
        *(int*)a = 0;

        *(int*)((nint)a + 4) = 0;

        *(int*)((nint)a + 8) = 0;

        return a;
    }

    /// <summary>
    /// StringVectorInsertValue fills b, which is then returned.
    /// </summary>
    internal static unsafe std.mk* StringVectorInsert(std.mn* a, std.mk* b, std.lx _Where, std.co* _Val) {
        StringVectorInsertValue(a, b, _Where, _Val);

        return b;
    }

    internal static unsafe void StringVectorDestroy(std.mn* a) => StringVectorTidy(a);

    internal static unsafe std.mk* StringVectorBegin(std.mn* a, std.mk* b) {
        *(int*)b = *(int*)a;

        return b;
    }

    internal static unsafe std.mk* StringVectorEnd(std.mn* a, std.mk* b) {
        *(int*)b = *(int*)((nint)a + 4);

        return b;
    }

    internal static unsafe uint StringVectorSize(std.mn* a) => (uint)((*(int*)((nint)a + 4) - *(int*)a) / 24);

    /// <summary>
    /// _Pos must be below StringVectorSize. Position 3 resolves to first + 72.
    /// </summary>
    internal static unsafe std.co* StringVectorAt(std.mn* a, uint _Pos) => (std.co*)((int)(_Pos * 24u) + *(int*)a);

    internal static unsafe void StringVectorClear(std.mn* a) {
        ContainerOrphanAll((std._Container_base0*)a);

        StringVectorDestroyRange(a, (std.co*)*(int*)a, (std.co*)*(int*)((nint)a + 4));

        *(int*)((nint)a + 4) = *(int*)a;
    }

    internal static unsafe std.co* StringConstructSubstring(std.co* a, std.co* _Right, uint _Roff, uint _Count, std.ct* _Al) {
        *(int*)((nint)a + 16) = 0;

        *(int*)((nint)a + 20) = 0;

        StringTidy(a, false, 0u);

        StringAssign(a, _Right, _Roff, _Count);

        return a;
    }

    internal static unsafe std.ka* StringBegin(std.co* a, std.ka* b) {
        sbyte* data;

        // A capacity of 16 or more means the data lives in a separate buffer whose pointer is at
        // offset 0. Otherwise the characters sit inside the object itself, so capacity 15 yields
        // the object's own address.
        if (16u <= (uint)(*(int*)((nint)a + 20))) {
            data = (sbyte*)*(int*)a;
        } else {
            data = (sbyte*)a;
        }

        *(int*)b = (int)data;

        return b;
    }

    internal static unsafe std.ka* StringEnd(std.co* a, std.ka* b) {
        sbyte* data;

        if (16u <= (uint)(*(int*)((nint)a + 20))) {
            data = (sbyte*)*(int*)a;
        } else {
            data = (sbyte*)a;
        }

        *(int*)b = (int)(*(int*)((nint)a + 16) + (nint)data);

        return b;
    }

    /// <summary>
    /// Returns b unchanged without reading a.
    /// </summary>
    internal static unsafe std.ct* StringGetAllocator(std.co* a, std.ct* b) => b;

    internal static unsafe std.mo* AllocatorConstruct(std.mo* a) { return a; }

    /// <summary>
    /// Destroys the elements but neither moves last nor frees storage; the caller must update the
    /// pointers.
    /// </summary>
    internal static unsafe void RecipientVectorDestroyRange(std.ml* a, CSmtp.Recipient* _First, CSmtp.Recipient* _Last) {
        CSmtp.Recipient* current;

        current = _First;

        if ((nint)_First != (nint)_Last) {
            do {
                RecipientDestroy(current, 0u);

                current = (CSmtp.Recipient*)((nint)current + 48);
            } while ((nint)current != (nint)_Last);
        }
    }

    internal static unsafe void RecipientVectorTidy(std.ml* a) {
        CSmtp.Recipient* last;
        CSmtp.Recipient* current;

        // Runs only when storage exists, so a second call on a tidied vector does nothing.
        if (*(int*)a != 0) {
            ContainerOrphanAll((std._Container_base0*)a);

            last = (CSmtp.Recipient*)*(int*)((nint)a + 4);

            current = (CSmtp.Recipient*)*(int*)a;

            if ((nint)current != (nint)last) {
                do {
                    RecipientDestroy(current, 0u);

                    current = (CSmtp.Recipient*)((nint)current + 48);
                } while ((nint)current != (nint)last);
            }

            // After the storage is deleted, all three pointers are zeroed to mark the vector empty
            // and unallocated.
            delete((void*)*(int*)a);

            *(int*)a = 0;

            *(int*)((nint)a + 4) = 0;

            *(int*)((nint)a + 8) = 0;
        }
    }

    internal static unsafe std.mp* AllocatorConstruct(std.mp* a) { return a; }

    internal static unsafe std.mq* VectorValConstruct(std.mq* a, std.mp* allocator) {
        *(int*)a = 0;

        *(int*)((nint)a + 4) = 0;

        *(int*)((nint)a + 8) = 0;

        return a;
    }

    internal static unsafe void StringVectorDestroyRange(std.mn* a, std.co* _First, std.co* _Last) {
        std.co* current;

        current = _First;

        if ((nint)_First != (nint)_Last) {
            do {
                // Each element is tidied with the 24-byte string stride.
                StringTidy(current, true, 0u);

                current = (std.co*)((nint)current + 24);
            } while ((nint)current != (nint)_Last);
        }
    }

    internal static unsafe void StringVectorTidy(std.mn* a) {
        // Same pattern as RecipientVectorTidy, with 24-byte string elements.
        if (*(int*)a != 0) {
            ContainerOrphanAll((std._Container_base0*)a);

            StringVectorDestroyRange(a, (std.co*)*(int*)a, (std.co*)*(int*)((nint)a + 4));

            delete((void*)*(int*)a);

            *(int*)a = 0;

            *(int*)((nint)a + 4) = 0;

            *(int*)((nint)a + 8) = 0;
        }
    }

    internal static unsafe std.mr* VectorValConstruct(std.mr* a, std.mo* allocator) {
        *(int*)a = 0;

        *(int*)((nint)a + 4) = 0;

        *(int*)((nint)a + 8) = 0;

        return a;
    }

    /// <summary>
    /// Only the element pointer is stored; the container argument is ignored.
    /// </summary>
    internal static unsafe std.mk* StringIteratorConstruct(std.mk* a, std.co* _Parg, std._Container_base0* _Pvector) {
        *(int*)a = (int)_Parg;

        return a;
    }

    internal static unsafe std.mk* StringIteratorAdvance(std.mk* a, int _Off) {
        *(int*)a = *(int*)a + _Off * 24;

        return a;
    }

    internal static unsafe std.mm* RecipientIteratorConstruct(std.mm* a, CSmtp.Recipient* _Parg, std._Container_base0* _Pvector) {
        *(int*)a = (int)_Parg;

        return a;
    }

    /// <summary>
    /// _Count is ignored, and the whole block is released through delete.
    /// </summary>
    internal static unsafe void StringAllocatorDeallocate(std.ms* a, std.co* _Ptr, uint _Count) => delete((void*)_Ptr);

    /// <summary>
    /// Free slots are counted from end of storage (offset 8) back to last (offset 4). A 144-byte
    /// gap leaves room for 3 recipients.
    /// </summary>
    internal static unsafe uint RecipientVectorUnusedCapacity(std.ml* a) => (uint)((*(int*)((nint)a + 8) - *(int*)((nint)a + 4)) / 48);
}

/*
 * Builds the main dialog over a three-line history file and drives it through the window messages
 * and WinForms controls it creates. Each test that opens a modal dialog first schedules a callback
 * with Next, then triggers the action; the callback runs inside that dialog's message loop and
 * must close it, or the triggering call never returns. Controls are found by their numeric id,
 * used as the control name. Fields of the native dialog object are read at fixed byte offsets from
 * its pointer. Tests share the global g_pDlgMain and the open forms, so they run one at a time.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using ZedGraph;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The main dialog on a small history file, each action run as its button's message 1124 runs it.</summary>
public unsafe class DialogTests : IDisposable {
    readonly CDlgMain* main;
    readonly Form form;

    public DialogTests() {
        string history = Path.GetTempFileName();
        // Each line holds a device index, a timestamp, then H, T, P and power, as the graph and
        // latest-reading assertions show. Device 0 has two readings and device 1 has one.
        File.WriteAllLines(history, new[] { "0,2026-12-10 00:00,50,20,1000,90", "1,2026-12-10 06:00,60,25,1010,80", "0,2026-12-11 00:00,52,21,1001,85" });
        // The object is constructed in a 748-byte block from @new before DialogCreate makes its
        // window. The constructor reads the history file passed to it.
        main = Module1.g_pDlgMain = Module1.DlgMainConstruct((CDlgMain*)Module1.@new(748u), null, history);
        Module1.DialogCreate((CDialog*)main, 102u, null);
        // The int at offset 32 is the window handle: Window maps it to its Form, and Action sends
        // messages to it.
        form = (Form)Module1.Window(*(int*)((nint)main + 32));
    }

    /// <summary>
    /// The window is destroyed before the object, because the object is still in use while its
    /// window is torn down.
    /// </summary>
    public void Dispose() {
        Module1.WndDestroyWindow((CWnd*)main);
        Module1.DlgMainDestroy(main);
    }

    /// <summary>
    /// Find searches nested controls too, and indexing [0] throws when no control has that id.
    /// </summary>
    static T Item<T>(Form f, int id) where T : Control => (T)f.Controls.Find(id.ToString(), true)[0];

    /// <summary>Acts on the newest modal dialog once it shows.</summary>
    static void Next(Action<Form> act, int ms = 100) {
        // A WinForms timer ticks on the UI thread. While ShowDialog blocks, the modal loop still
        // dispatches the tick, so the callback reaches the dialog that has just opened.
        Timer timer = new Timer { Interval = ms };
        timer.Tick += (s, e) => {
            timer.Stop();
            // Last picks the most recently opened modal form; nested dialogs are not expected
            // here.
            act(Application.OpenForms.Cast<Form>().Last(f => f.Modal));
        };
        timer.Start();
    }

    static void Click(Form f, int id) => Item<Button>(f, id).PerformClick();

    /// <summary>
    /// FilterMessage runs the application's message filters and returns true when one of them
    /// consumed the message. So a true result means the dialog swallowed that key rather than
    /// passing it on.
    /// </summary>
    static bool Key(Control c, int message, int key) {
        Message m = Message.Create(c.Handle, message, (IntPtr)key, IntPtr.Zero);
        return Application.FilterMessage(ref m);
    }

    /// <summary>
    /// SendMessageW is synchronous, so this returns only after the action's handler, and any modal
    /// dialog it opened, has finished.
    /// </summary>
    void Action(int action) => Module1.SendMessageW(*(int*)((nint)main + 32), 1124u, (uint)action, 0);

    string Status(int part) => Item<StatusBar>(form, 1004).Panels[part].Text;

    [Fact]
    public void MainShowsDevicesAndTheFirstDevicesReadings() {
        ListView list = Item<ListView>(form, 1002);

        // Device 0's readings are shown first, so the list holds its two rows and row 1 is the
        // reading from the 11th with H 52.
        Assert.Equal(new[] { "Device 1", "Device 2" }, Item<TreeView>(form, 1001).Nodes.Cast<TreeNode>().Select(n => n.Text));
        Assert.Equal(2, list.Items.Count);
        Assert.Equal("52.0", list.Items[1].SubItems[1].Text);
        Assert.EndsWith("power 85 %", Item<TextBox>(form, 1003).Text);
        Assert.Equal("Device 1: 2 readings", Status(0));
        Assert.Equal(20, list.SmallImageList.ImageSize.Height);
    }

    [Fact]
    public void MainOnAMissingHistoryFileShowsItsStatusBar() {
        Exception thrown = null;
        // Any exception that WinForms routes to ThreadException while the dialog is built would be
        // kept here and fail the Null check.
        void Record(object s, System.Threading.ThreadExceptionEventArgs e) => thrown = e.Exception;

        Application.ThreadException += Record;
        CDlgMain* empty = Module1.DlgMainConstruct((CDlgMain*)Module1.@new(748u), null, "missing.csv");
        Module1.DialogCreate((CDialog*)empty, 102u, null);
        Application.ThreadException -= Record;
        Assert.Null(thrown);
        StatusBar bar = Item<StatusBar>((Form)Module1.Window(*(int*)((nint)empty + 32)), 1004);
        // With no file there is no current device name, so panel 0 shows an empty name and panel 4
        // shows an empty net name.
        Assert.Equal(new[] { ": 0 readings", "Net: " }, new[] { bar.Panels[0].Text, bar.Panels[4].Text });
        Module1.WndDestroyWindow((CWnd*)empty);
        Module1.DlgMainDestroy(empty);
    }

    [Fact]
    public void ListBringsTheLastReadingOfALongHistoryIntoView() {
        ListView list = Item<ListView>(form, 1002);

        // Index 31 means 32 rows: the 30 added readings plus device 0's original two.
        Module1.DlgMainReadings(main).AddRange(Enumerable.Range(1, 30).Select(n => new Reading { Time = new DateTime(2026, 12, 12).AddHours(n) }));
        Module1.DlgMainShowDevice(main);
        list.Items[31].EnsureVisible();
        Assert.True(list.ClientRectangle.Contains(list.Items[31].Bounds));
    }

    [Fact]
    public void PointListsTakeTheDevicesReadingsFromTheDate() {
        PointPairList h = new PointPairList(), t = new PointPairList(), p = new PointPairList();

        // With the last argument 1, only the reading after 2026-12-10 12:00 is taken, so the lists
        // get the single point from the 11th.
        Module1.DlgMainFillPointLists(main, 0, h, t, p, 2026, 12, 10, 12, 0, 1);
        Assert.Equal(new[] { (double)new XDate(2026, 12, 11) }, h.Select(q => q.X));
        Assert.Equal(new[] { 52.0, 21.0, 1001.0 }, new[] { h[0].Y, t[0].Y, p[0].Y });
        // The same lists are passed again without clearing, and their total is checked.
        Module1.DlgMainFillPointLists(main, 0, h, t, p, 2026, 12, 10, 12, 0, 0);
        Assert.Equal(3, h.Count);
    }

    [Fact]
    public void ButtonSendsItsActionAndSelectDeviceMakesTheChoiceCurrent() {
        Next(d => {
            Item<ComboBox>(d, 1104).SelectedIndex = 1;
            Click(d, 1);
        });
        // Button 1200 sends an action, and the device-choice dialog opened by it is answered by
        // the callback above.
        Click(form, 1200);
        Assert.Equal(1, Module1.DlgMainCurrentDevice(main));
        // Device index 1 has one reading in the file, hence "1 readings".
        Assert.Equal("Device 2: 1 readings", Status(0));
    }

    [Fact]
    public void CloseIsRefusedUntilTheBackupDialogSaysOK() {
        // Button 2 refuses the backup dialog, so Close is cancelled and the form stays visible;
        // button 1 accepts it on the second try.
        Next(d => Click(d, 2));
        form.Close();
        Assert.True(form.Visible);
        Next(d => Click(d, 1));
        form.Close();
        Assert.False(form.Visible);
        // After two close attempts the int at offset 72 reads 2.
        Assert.Equal(2, *(int*)((nint)main + 72));
    }

    [Fact]
    public void ClosingAModalDialogOnceEndsItsDoModal() {
        bool ended = false;

        Next(d => {
            d.Close();
            // After one Close the modal loop must have set a DialogResult. If it did not, a second
            // Close ends the dialog so the test still returns.
            ended = d.DialogResult != DialogResult.None;
            if (!ended) {
                d.Close();
            }
        });
        Click(form, 1200);
        Assert.True(ended);
    }

    [Fact]
    public void DeleteDeviceAsksThenDropsItsReadingsAndItem() {
        // The first two prompts are answered by keys the dialog consumes, and neither deletes;
        // only the third prompt, clicked with button 1, removes device 0.
        Next(d => Assert.True(Key(Item<Button>(d, 1), 256, 27)));
        Action(12);
        Next(d => Assert.True(Key(Item<Button>(d, 2), 256, 13)));
        Action(12);
        Assert.Equal(2, Item<TreeView>(form, 1001).Nodes.Count);
        Next(d => Click(d, 1));
        Action(12);
        Assert.Equal("Device 2", Item<TreeView>(form, 1001).Nodes.Cast<TreeNode>().Single().Text);
        // The remaining device keeps index 1; indices are not renumbered after a delete.
        Assert.Equal(1, Module1.DlgMainCurrentDevice(main));
        Assert.DoesNotContain(Module1.DlgMainReadings(main), r => r.Device == 0);
    }

    [Fact]
    public void ShowModeHandsBackHistoryModeAndDate() {
        // History mode starts unchecked in favour of radio 1019. Choosing 1020 shows combo 1021,
        // and the date and time pickers supply the start.
        Next(d => {
            Assert.True(Item<RadioButton>(d, 1019).Checked);
            Assert.False(Item<ComboBox>(d, 1021).Visible);
            Item<RadioButton>(d, 1020).PerformClick();
            Assert.True(Item<ComboBox>(d, 1021).Visible);
            Item<DateTimePicker>(d, 1022).Value = new DateTime(2026, 12, 11);
            Item<DateTimePicker>(d, 1023).Value = new DateTime(2000, 1, 1, 6, 30, 0);
            Click(d, 1);
        });
        Action(1);
        // The start is stored as ushorts from offset 708 in the order year, month, day, hour,
        // minute. The time picker contributes only its 6:30.
        ushort* date = (ushort*)((nint)main + 708);
        Assert.Equal(1, *(int*)((nint)main + 704));
        Assert.Equal(new[] { 2026, 12, 11, 6, 30 }, new[] { date[0], date[1], date[2], date[3], (int)date[4] });
        Assert.Equal("History from 2026-12-11 06:30", Status(1));
    }

    [Fact]
    public void GraphShowsHTAndPOfTheDeviceInItsColour() {
        Next(d => {
            // Charts 1055, 1056 and 1057 hold H, T and P. Their first points 50, 20 and 1000 come
            // from device 0's first reading, and each chart has two points, one per reading.
            ZedGraphControl[] charts = new[] { 1055, 1056, 1057 }.Select(id => Item<ZedGraphControl>(d, id)).ToArray();
            Assert.Equal(new[] { 50.0, 20.0, 1000.0 }, charts.Select(c => c.GraphPane.CurveList[0].Points[0].Y));
            Assert.All(charts, c => Assert.Equal(2, c.GraphPane.CurveList[0].Points.Count));
            Assert.Equal(Color.Red.ToArgb(), charts[0].GraphPane.CurveList[0].Color.ToArgb());
            Assert.Equal("Device 1", d.Text);
            Click(d, 1);
        });
        Action(2);
    }

    [Fact]
    public void SensorLimitsShowAndHandBackSixValues() {
        // The ids are in the order DeviceLimits returns the six limits, so text box i ends as
        // (i+1).5.
        int[] ids = { 1051, 1052, 1045, 1046, 1047, 1048 };

        Next(d => {
            Assert.All(ids, id => Assert.Equal("0", Item<TextBox>(d, id).Text));
            for (int i = 0; i < 6; i++) {
                Item<TextBox>(d, ids[i]).Text = (i + 1) + ".5";
            }
            Click(d, 1);
        });
        Action(3);
        Assert.Equal(new[] { 1.5, 2.5, 3.5, 4.5, 5.5, 6.5 }, Module1.DeviceLimits(main, 0));
    }

    [Fact]
    public void SensorNameRenamesTheChosenDevice() {
        Next(d => {
            Assert.Equal("Device 1", Item<TextBox>(d, 1010).Text);
            // Choosing index 1 moves the dialog to device 2 before editing. The sixth limit, box
            // 1048, ends as DeviceLimits(main, 1)[5].
            Item<ComboBox>(d, 1104).SelectedIndex = 1;
            Item<TextBox>(d, 1010).Text = "Lab";
            Item<TextBox>(d, 1048).Text = "950";
            Click(d, 1);
        });
        Action(4);
        Assert.Equal("Lab", Item<TreeView>(form, 1001).Nodes[1].Text);
        Assert.Equal(950, Module1.DeviceLimits(main, 1)[5]);
    }

    [Fact]
    public void NetInfoShowsTheChosenDevice() {
        Next(d => {
            // Enter on the combo is consumed, so the dialog stays open for the choice and the OK
            // click.
            Assert.True(Key(Item<ComboBox>(d, 1104), 256, 13));
            Item<ComboBox>(d, 1104).SelectedIndex = 1;
            Click(d, 1);
        });
        Action(5);
        Assert.Equal("Net: Device 2", Status(4));
    }

    [Fact]
    public void PicturePathIsTakenOnEnterAndJpgPathOnOK() {
        Next(d => {
            Item<TextBox>(d, 1006).Text = "/tmp/pictures";
            // Enter in the path box ends this dialog and keeps the typed path, with no OK click.
            Assert.True(Key(Item<TextBox>(d, 1006), 256, 13));
        });
        Action(6);
        Next(d => {
            Item<TextBox>(d, 1006).Text = "/tmp/jpg";
            Click(d, 1);
        });
        Action(7);
        Assert.Equal(new[] { "Picture: /tmp/pictures", "JPG: /tmp/jpg" }, new[] { Status(2), Status(3) });
    }

    [Fact]
    public void RemainingPowerFillsTheChargedShare() {
        Next(d => {
            Bitmap shot = new Bitmap(d.ClientSize.Width, d.ClientSize.Height);
            d.DrawToBitmap(shot, d.ClientRectangle);
            // Device 0's latest power is 85 %. The pixel at x 190 must be the charged green, and
            // the one at x 215 the uncharged white.
            Assert.Equal(Color.FromArgb(0, 192, 0).ToArgb(), shot.GetPixel(190, 50).ToArgb());
            Assert.Equal(Color.White.ToArgb(), shot.GetPixel(215, 50).ToArgb());
            Click(d, 1);
        });
        Action(8);
    }

    [Fact]
    public void ProgressMovesOneStepASecond() {
        Next(d => {
            // After 2.5 s about two steps have passed; the range 1 to 3 leaves room for timer
            // jitter.
            Assert.InRange(Item<ProgressBar>(d, 1109).Value, 1, 3);
            Click(d, 1);
        }, 2500);
        Action(9);
    }

    [Fact]
    public void ProgramSleepClosesOnlyByItsButton() {
        Next(d => {
            // Enter, Escape and message 260 with key 115 are all consumed, and with no control box
            // the form can close only through button 1.
            Assert.True(Key(d, 256, 13) && Key(d, 256, 27) && Key(d, 260, 115));
            Assert.True(d.Visible && !d.ControlBox);
            Click(d, 1);
        });
        Action(10);
    }

    [Fact]
    public void ShowSdzIsModelessAndLetGoWhenClosed() {
        Action(11);
        // The int at offset 728 points to the modeless dialog object, whose own window handle is
        // again at offset 32.
        Form sdz = (Form)Module1.Window(*(int*)(*(int*)((nint)main + 728) + 32));
        Assert.False(sdz.Modal);
        sdz.Close();
        // Closing the modeless window resets the pointer field to 0.
        Assert.Equal(0, *(int*)((nint)main + 728));
    }

    [Fact]
    public void LatestReadingRefusesTyping() {
        KeyPressEventArgs e = new KeyPressEventArgs('x');

        // OnKeyPress is protected, so it is called through reflection. Handled being true means
        // the text box discards the character.
        typeof(Control).GetMethod("OnKeyPress", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(Item<TextBox>(form, 1003), new object[] { e });
        Assert.True(e.Handled);
    }
}

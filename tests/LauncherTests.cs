/*
 * Tests the launcher form end to end with xUnit. Each test sets the two realm variables, opens a
 * real Form1 and pumps the message loop until the status or click work shows on the buttons.
 * Loopback TcpListeners act as realm servers: an open listener lets a realm answer, and a stopped
 * one leaves its port silent. The click test clears earlier output first, then checks the
 * realmlist files and log that both launches leave behind.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using WinFormsApp1;
using Xunit;

// One class, so the tests run one after another: they share the realm variables and the output folder.
public class LauncherTests
{
    static readonly string Here = AppDomain.CurrentDomain.BaseDirectory;

    static Form1 Open(int azerothPort, int cmangosPort)
    {
        // The variables are set before the form is built, so each new form sees this test's ports.
        Environment.SetEnvironmentVariable("AZEROTH_REALM", "127.0.0.1:" + azerothPort);
        Environment.SetEnvironmentVariable("CMANGOS_REALM", "127.0.0.1:" + cmangosPort);
        var form = new Form1();
        form.Show();
        return form;
    }

    static void Until(Func<bool> done)
    {
        var clock = Stopwatch.StartNew();
        // Polls for at most 10 seconds. DoEvents lets queued UI updates reach the buttons between
        // checks.
        while (!done() && clock.ElapsedMilliseconds < 10000)
        {
            Application.DoEvents();
            Thread.Sleep(20);
        }
        // The test fails here if the condition never came true in time.
        Assert.True(done());
    }

    static Button[] Buttons(Form form) => form.Controls.OfType<Button>().ToArray();

    static TcpListener Listen(int port)
    {
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        return listener;
    }

    static int Port(TcpListener listener) => ((IPEndPoint)listener.LocalEndpoint).Port;

    [Fact]
    public void StartOpensTheWindowWithBothRealmButtons()
    {
        using var form = Open(1, 2);
        Assert.Equal("星河WOW双服登陆器", form.Text);
        Assert.Equal(new[] { "AzerothCore", "CMaNGOS" }, Buttons(form).Select(b => b.Text));
        // Lets the status check end before the form is gone.
        Until(() => Buttons(form).All(b => b.Text.Contains("\n")));
    }

    [Fact]
    public void StatusMarksTheAnsweringRealmOnlineAndTheOtherOffline()
    {
        // Port 0 lets the OS pick a free port. Stopping the second listener leaves a known port
        // where nothing answers.
        var online = Listen(0);
        var closed = Listen(0);
        closed.Stop();
        try
        {
            using var form = Open(Port(online), Port(closed));
            var buttons = Buttons(form);
            Until(() => buttons[1].Text.EndsWith("离线"));
            Assert.Equal("AzerothCore\n在线", buttons[0].Text);
            Assert.True(buttons[0].Enabled);
            Assert.False(buttons[1].Enabled);
            Assert.Equal(Color.Gray, buttons[1].BackColor);
        }
        finally
        {
            online.Stop();
        }
    }

    [Fact]
    public void ClickWritesTheRealmlistAndStartsTheClient()
    {
        string zhCN = Path.Combine(Here, "Data", "zhCN"), log = Path.Combine(Here, "Wow.log");
        if (Directory.Exists(zhCN)) Directory.Delete(zhCN, true);
        File.Delete(Path.Combine(Here, "realmlist.wtf"));
        File.Delete(log);
        // Fixed ports are used because the expected realmlist text contains them.
        var azeroth = Listen(3724);
        var cmangos = Listen(3726);
        try
        {
            // i selects the button: 0 is AzerothCore and 1 is CMaNGOS. Each click needs a fresh
            // form, which must close before the next one opens.
            for (int i = 0; i < 2; i++)
            {
                var form = Open(3724, 3726);
                var button = Buttons(form)[i];
                Until(() => button.Text.EndsWith("在线"));
                button.PerformClick();
                Until(() => form.IsDisposed);
            }
            Assert.Equal($"set realmlist 127.0.0.1:3724{Environment.NewLine}set patchlist 127.0.0.1",
                File.ReadAllText(Path.Combine(zhCN, "realmlist.wtf")));
            Assert.Equal($"set realmlist 127.0.0.1:3726{Environment.NewLine}set patchlist 127.0.0.1",
                File.ReadAllText(Path.Combine(Here, "realmlist.wtf")));
            // The test waits for two log lines, matching the two clicks.
            Until(() => File.Exists(log) && File.ReadAllLines(log).Length == 2);
        }
        finally
        {
            azeroth.Stop();
            cmangos.Stop();
        }
    }
}

/*
 * Builds a fixed-size launcher window with two buttons, each tagged with a "host:port" realm
 * address taken from an environment variable or a default. Once the window is first shown, each
 * address is probed over TCP off the UI thread. Each button is then relabelled online or offline,
 * and offline ones are disabled. Clicking a button writes a realmlist file for its address, starts
 * the game executable in the launcher's folder and closes the launcher.
 */
using System.Diagnostics;
using System.Net.Sockets;
using System.Text;

namespace WinFormsApp1
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Each value must be "host:port" with a numeric port, because the status check splits on
        /// ':' and parses the second part as an integer.
        /// </summary>
        private readonly string azerothRealm = Environment.GetEnvironmentVariable("AZEROTH_REALM") ?? "203.0.113.10:3724";
        private readonly string cmangosRealm = Environment.GetEnvironmentVariable("CMANGOS_REALM") ?? "203.0.113.11:3726";

        public Form1()
        {
            InitializeComponent();
            this.Text = "星河WOW双服登陆器";
            this.Width = 820;
            this.Height = 420;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;

            // 背景图
            string bgPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "wow.bg.jpg");
            // Optional files beside the executable replace the designer's background resource and
            // the default icon; if they are absent, the designer settings stay.
            if (File.Exists(bgPath))
            {
                this.BackgroundImage = Image.FromFile(bgPath);
                this.BackgroundImageLayout = ImageLayout.Stretch;
            }

            // 左上角图标
            string iconPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "world of warcraft.ico");
            if (File.Exists(iconPath))
            {
                this.Icon = new Icon(iconPath);
            }

            CreateButtons();

            // 登录器打开后自动检测服务器状态
            this.Shown += async (s, e) =>
            {
                // Shown fires after the window first appears, so the probes (up to 1.5 seconds
                // each, run one after another) don't delay it; Task.Run keeps the loop off the UI
                // thread.
                await Task.Run(UpdateServerStatus);
            };
        }

        private void Form1_Load(object sender, EventArgs e)
        {
        }

        private void CreateButtons()
        {
            int btnWidth = 220;
            int btnHeight = 60;
            int bottomMargin = 40; // 贴近底部
            // The leftover width is split into three equal gaps to centre the pair. With an
            // 800-pixel client width, the gap is (800 - 440) / 3 = 120, putting the buttons at
            // Left 120 and 460.
            int margin = (this.ClientSize.Width - btnWidth * 2) / 3; // 水平居中
            int y = this.ClientSize.Height - btnHeight - bottomMargin;

            // AzerothCore 按钮
            Button azerothBtn = new()
            {
                Text = "AzerothCore",
                Tag = azerothRealm,
                Width = btnWidth,
                Height = btnHeight,
                Left = margin,
                Top = y,
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(180, 30, 30),
                ForeColor = Color.Gold,
                Font = new Font("微软雅黑", 14, FontStyle.Bold)
            };
            azerothBtn.FlatAppearance.BorderSize = 0;
            azerothBtn.Click += LaunchGame;
            this.Controls.Add(azerothBtn);

            // CMaNGOS 按钮
            Button cmangosBtn = new()
            {
                Text = "CMaNGOS",
                Tag = cmangosRealm,
                Width = btnWidth,
                Height = btnHeight,
                Left = margin * 2 + btnWidth,
                Top = y,
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(120, 40, 160),
                ForeColor = Color.Gold,
                Font = new Font("微软雅黑", 14, FontStyle.Bold)
            };
            cmangosBtn.FlatAppearance.BorderSize = 0;
            cmangosBtn.Click += LaunchGame;
            this.Controls.Add(cmangosBtn);
        }

        /// <summary>
        /// Races the connect against a 1.5-second delay. A timeout, a failed connection or any
        /// thrown error gives false, and the using disposes the client in every case.
        /// </summary>
        private async Task<bool> CheckServer(string ip, int port)
        {
            try
            {
                using TcpClient client = new();
                var connectTask = client.ConnectAsync(ip, port);
                var timeoutTask = Task.Delay(1500);
                if (await Task.WhenAny(connectTask, timeoutTask) == timeoutTask)
                    return false;
                return client.Connected;
            }
            catch
            {
                return false;
            }
        }

        private async Task UpdateServerStatus()
        {
            foreach (Control ctrl in Controls)
            {
                if (ctrl is Button btn && btn.Tag is string server)
                {
                    var parts = server.Split(':');
                    string ip = parts[0];
                    int port = int.Parse(parts[1]);
                    bool online = await CheckServer(ip, port);

                    // 必须在 UI 线程修改界面
                    this.Invoke(new Action(() =>
                    {
                        if (online)
                        {
                            // Keeping only the text before the first newline preserves the
                            // original label, so a later update replaces the status line instead
                            // of adding another.
                            btn.Text = btn.Text.Split('\n')[0] + "\n在线";
                            btn.Enabled = true;
                        }
                        else
                        {
                            btn.Text = btn.Text.Split('\n')[0] + "\n离线";
                            btn.Enabled = false;
                            btn.BackColor = Color.Gray;
                        }
                    }));
                }
            }
        }

        private void LaunchGame(object sender, EventArgs e)
        {
            try
            {
                // Both buttons share this handler, and the clicked button's Tag supplies the realm
                // address.
                if (sender is not Button btn || btn.Tag is not string realm) return;

                // Only the host part, without the port, becomes the patchlist value.
                string patchIP = realm.Split(':')[0];

                string basePath = AppDomain.CurrentDomain.BaseDirectory;
                string wowPath = Path.Combine(basePath, "Wow.exe");
                if (!File.Exists(wowPath))
                {
                    MessageBox.Show("未找到 Wow.exe，请将登陆器放在 WoW 根目录！");
                    return;
                }

                // The address picks the file location. One containing "3726" writes to the
                // launcher folder; any other writes under Data/zhCN, which is created if missing.
                string realmlistPath;

                // realm 直接使用：3726 = CMaNGOS根目录，3724 = zhCN
                if (realm.Contains("3726"))
                {
                    realmlistPath = Path.Combine(basePath, "realmlist.wtf");
                }
                else
                {
                    string zhCNPath = Path.Combine(basePath, "Data", "zhCN");
                    if (!Directory.Exists(zhCNPath))
                        Directory.CreateDirectory(zhCNPath);
                    realmlistPath = Path.Combine(zhCNPath, "realmlist.wtf");
                }

                // For example, "host:3724" yields the lines "set realmlist host:3724" and "set
                // patchlist host", written as ASCII over any existing file.
                string realmlistContent = $"set realmlist {realm}{Environment.NewLine}set patchlist {patchIP}";
                File.WriteAllText(realmlistPath, realmlistContent, Encoding.ASCII);

                // The launcher exits right after starting the game. An earlier error, such as a
                // failed write, lands in the catch and is shown instead.
                Process.Start(wowPath);
                Application.Exit();
            }
            catch (Exception ex)
            {
                MessageBox.Show("启动失败: " + ex.Message);
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using ProjectP;
using Xunit;

public class MainTests : IDisposable
{
    const int Block = patch.BlockSize;
    static readonly string dir = Path.Combine(Path.GetTempPath(), "projectp-tests-" + Guid.NewGuid().ToString("N"));

    static MainTests()
    {
        Directory.CreateDirectory(dir);
        Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(dir, "registry"));
    }

    public void Dispose()
    {
        foreach (string file in Directory.GetFiles(dir, "*.lvl"))
            File.Delete(file);
    }

    static string Write(string name, int version, int count, int size)
    {
        byte[] data = new byte[size];
        BitConverter.GetBytes(version).CopyTo(data, 0);
        BitConverter.GetBytes(count).CopyTo(data, 4);
        string path = Path.Combine(dir, name);
        File.WriteAllBytes(path, data);
        return path;
    }

    static IEnumerable<Control> All(Control parent)
    {
        foreach (Control c in parent.Controls)
        {
            yield return c;
            foreach (Control d in All(c))
                yield return d;
        }
    }

    // Runs act while a timer answers, in turn, each modal dialog that opens: a rooted path is typed
    // into a file dialog, which is then accepted; any other answer names the button to click.
    // Returns what each dialog said.
    static List<string> Answering(Action act, params string[] answers)
    {
        List<string> said = new List<string>();
        HashSet<Form> seen = new HashSet<Form>();
        Timer timer = new Timer();
        timer.Interval = 50;
        timer.Tick += delegate
        {
            Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible && !seen.Contains(f));
            if (dialog == null || said.Count == answers.Length)
                return;
            seen.Add(dialog);
            FieldInfo text = dialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            said.Add(text != null ? (string)text.GetValue(dialog) : dialog.Text);
            string answer = answers[said.Count - 1];
            if (Path.IsPathRooted(answer))
            {
                All(dialog).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = answer;
                ((Button)dialog.AcceptButton).PerformClick();
            }
            else
                All(dialog).OfType<Button>().First(b => b.Text.Replace("&", "") == answer).PerformClick();
        };
        timer.Start();
        try
        {
            act();
        }
        finally
        {
            timer.Dispose();
        }
        Assert.Equal(answers.Length, said.Count);
        return said;
    }

    // Under the test host, main takes the host's first argument for a patch file and says it can't load it.
    static main Start()
    {
        main m = null;
        Assert.Equal(new[] { "Error loading patch" }, Answering(() => m = new main(), "OK"));
        m.Show();
        return m;
    }

    static ToolStripMenuItem Menu(main m, string menu, string item = null)
    {
        ToolStripMenuItem bar = m.MainMenuStrip.Items.OfType<ToolStripMenuItem>().First(i => i.Text.Replace("&", "") == menu);
        return item == null ? bar : bar.DropDownItems.OfType<ToolStripMenuItem>().First(i => i.Text.Replace("&", "") == item);
    }

    static List<string> Click(main m, string menu, string item, params string[] answers)
    {
        return Answering(() => Menu(m, menu, item).PerformClick(), answers);
    }

    static DataGridView Grid(Form patch)
    {
        return All(patch).OfType<DataGridView>().Single();
    }

    // Window, Save and Save As, which are enabled only while a patch is open.
    static bool[] PatchMenus(main m)
    {
        return new[] { Menu(m, "Window").Enabled, Menu(m, "File", "Save").Enabled, Menu(m, "File", "Save As").Enabled };
    }

    static Form VersionChoice(main m)
    {
        return Application.OpenForms.Cast<Form>().Single(f => f is versionchoice && f.Owner == m);
    }

    [Fact]
    public void StartShowsTheMenusWithPatchItemsDisabled()
    {
        using (main m = Start())
        {
            Assert.Equal(new[] { "File", "Tools", "Window", "Help" }, m.MainMenuStrip.Items.Cast<ToolStripItem>().Select(i => i.Text.Replace("&", "")));
            Assert.True(m.IsMdiContainer);
            Assert.Equal(new[] { false, false, false }, PatchMenus(m));
            Assert.Equal(0, m.patchesopened);
            Assert.Empty(m.MdiChildren);
        }
    }

    [Fact]
    public void CommandLineOpensThePatchItNames()
    {
        string file = Write("cmdline.lvl", 3, 1, 8 + Block);
        Process p = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ProjectP.exe") + "\" \"" + file + "\"") { UseShellExecute = false });
        try
        {
            string windows = "";
            for (int i = 0; i < 120 && !windows.Contains("\"cmdline.lvl\""); i++)
            {
                System.Threading.Thread.Sleep(250);
                Process x = Process.Start(new ProcessStartInfo("xwininfo", "-root -tree") { UseShellExecute = false, RedirectStandardOutput = true });
                windows = x.StandardOutput.ReadToEnd();
                x.WaitForExit();
            }
            Assert.Contains("\"Patch Tools\"", windows);
            Assert.Contains("\"cmdline.lvl\"", windows);
        }
        finally
        {
            p.Kill();
        }
    }

    [Fact]
    public void OpenShowsVersion2AndVersion3PatchesBlockByBlock()
    {
        string v2 = Write("open2.lvl", 2, 0, Block);
        string v3 = Write("open3.lvl", 3, 2, 8 + 2 * Block);
        byte[] data = File.ReadAllBytes(v3);
        data[8 + Block + 17] = 0xCD;
        File.WriteAllBytes(v3, data);
        using (main m = Start())
        {
            Click(m, "File", "Open", v2);
            Click(m, "File", "Open", v3);
            Assert.Equal(new[] { "open2.lvl", "open3.lvl" }, m.MdiChildren.Select(f => f.Text));
            Assert.Equal(2, m.patchesopened);
            Assert.Equal(new[] { true, true, true }, PatchMenus(m));
            Assert.Equal("02", Grid(m.MdiChildren[0])[1, 0].Value);
            Assert.Equal(Block / 16, Grid(m.MdiChildren[0]).RowCount);
            ComboBox blocks = All(m.MdiChildren[1]).OfType<ComboBox>().Single();
            Assert.Equal(2, blocks.Items.Count);
            Assert.True(blocks.Enabled);
            blocks.SelectedIndex = 1;
            Assert.Equal((8 + Block + 16).ToString("X8"), Grid(m.MdiChildren[1])[0, 1].Value);
            Assert.Equal("CD", Grid(m.MdiChildren[1])[2, 1].Value);

            Assert.Equal("Error loading patch", Click(m, "File", "Open", Write("damaged.lvl", 3, 2, 8 + Block), "OK")[1]);
            Assert.Equal(2, m.MdiChildren.Length);
            Assert.Equal(2, m.patchesopened);
        }
    }

    [Fact]
    public void PatchRejectsOtherVersionsAndFilesShorterThanTheirBlocks()
    {
        Assert.Throws<InvalidDataException>(() => new patch(Write("v5.lvl", 5, 1, 8 + Block)));
        Assert.Throws<InvalidDataException>(() => new patch(Write("short3.lvl", 3, 2, 8 + Block)));
    }

    [Fact]
    public void NewCreatesEmptyPatchesThroughOneVersionWindow()
    {
        string v2 = Path.Combine(dir, "new2.lvl"), v3 = Path.Combine(dir, "new3.lvl");
        using (main m = Start())
        {
            Click(m, "File", "New");
            Form choice = VersionChoice(m);
            All(choice).OfType<Button>().Single().PerformClick();
            Assert.False(choice.Visible);
            Click(m, "File", "Save", v2);

            choice.Close();
            Click(m, "File", "New");
            Assert.Same(choice, VersionChoice(m));
            Assert.True(choice.Visible);
            All(choice).OfType<RadioButton>().Single(r => r.Text == "Version 3").Checked = true;
            All(choice).OfType<Button>().Single().PerformClick();
            Click(m, "File", "Save", v3);

            Assert.Equal(new[] { "new2.lvl", "new3.lvl" }, m.MdiChildren.Select(f => f.Text));
            Assert.Equal(2, m.patchesopened);
            Assert.Equal(new[] { true, true, true }, PatchMenus(m));
        }
        byte[] expected2 = new byte[Block];
        expected2[0] = 2;
        Assert.Equal(expected2, File.ReadAllBytes(v2));
        byte[] expected3 = new byte[8 + Block];
        expected3[0] = 3;
        expected3[4] = 1;
        Assert.Equal(expected3, File.ReadAllBytes(v3));
    }

    [Fact]
    public void EditedBytesAreWrittenBySaveAndSaveAs()
    {
        string file = Write("edit.lvl", 2, 0, Block), copy = Path.Combine(dir, "edit-copy.lvl");
        using (main m = Start())
        {
            Click(m, "File", "Open", file);
            DataGridView grid = Grid(m.MdiChildren[0]);
            grid[1, 1].Value = "7f";
            grid[2, 1].Value = "zz";
            Click(m, "File", "Save");
            Assert.Equal(0x7F, File.ReadAllBytes(file)[16]);
            Assert.Equal(0, File.ReadAllBytes(file)[17]);

            grid[3, 1].Value = "A5";
            Click(m, "File", "Save As", copy);
            Assert.Equal("edit-copy.lvl", m.MdiChildren[0].Text);
            Assert.Equal(0xA5, File.ReadAllBytes(copy)[18]);
            Assert.Equal(0, File.ReadAllBytes(file)[18]);

            grid[4, 1].Value = "11";
            Click(m, "File", "Save As", "Cancel");
            Assert.Equal("edit-copy.lvl", m.MdiChildren[0].Text);
            Assert.Equal(0, File.ReadAllBytes(copy)[19]);
        }
    }

    [Fact]
    public void ResignerWritesEachBlocksChecksumAndRefusesOtherVersions()
    {
        string v2 = Write("sign2.lvl", 2, 0, Block), v3 = Write("sign3.lvl", 3, 2, 8 + 2 * Block), v5 = Write("sign5.lvl", 5, 1, 8 + Block);
        using (main m = Start())
        {
            Assert.Equal("Done!", Click(m, "Tools", "Patch Resigner", v2, "OK")[1]);
            byte[] data = File.ReadAllBytes(v2);
            byte[] hashed = data.Skip(4).ToArray();
            Array.Clear(hashed, 0, 4);
            Assert.Equal(new CRC32().Compute(hashed), BitConverter.ToUInt32(data, 4));
            Click(m, "Tools", "Patch Resigner", v2, "OK");
            Assert.Equal(data, File.ReadAllBytes(v2));

            data[8] = 1;
            File.WriteAllBytes(v2, data);
            Click(m, "Tools", "Patch Resigner", v2, "OK");
            Assert.NotEqual(BitConverter.ToUInt32(data, 4), BitConverter.ToUInt32(File.ReadAllBytes(v2), 4));

            data = File.ReadAllBytes(v3);
            data[8 + Block + 100] = 7;
            File.WriteAllBytes(v3, data);
            Click(m, "Tools", "Patch Resigner", v3, "OK");
            byte[] signed = File.ReadAllBytes(v3);
            for (int i = 0; i < 2; i++)
            {
                byte[] block = data.Skip(8 + i * Block).Take(Block).ToArray();
                Assert.Equal(new CRC32().Compute(block), BitConverter.ToUInt32(signed, 12 + i * Block));
            }
            Assert.NotEqual(BitConverter.ToUInt32(signed, 12), BitConverter.ToUInt32(signed, 12 + Block));

            data = File.ReadAllBytes(v5);
            Assert.Equal("This patch type is not supported.", Click(m, "Tools", "Patch Resigner", v5, "OK")[1]);
            Assert.Equal(data, File.ReadAllBytes(v5));
            Assert.Equal("Error resigning patch", Click(m, "Tools", "Patch Resigner", Write("sign3short.lvl", 3, 2, 8 + Block), "OK")[1]);
        }
        Assert.Equal(0xCBF43926u, new CRC32().Compute(System.Text.Encoding.ASCII.GetBytes("123456789")));
    }

    [Fact]
    public void SetAsDefaultEditorRegistersTheOpenCommandOnYesOnly()
    {
        string product = typeof(main).Assembly.GetCustomAttribute<AssemblyProductAttribute>().Product;
        string key = @"HKEY_CLASSES_ROOT\" + product + @"\shell\Open\Command";
        using (main m = Start())
        {
            ToolStripMenuItem item = Menu(m, "Tools", "Set as Default .lvl Editor");
            Assert.True(item.Enabled);
            Click(m, "Tools", item.Text, "No");
            Assert.Null(Registry.GetValue(key, "", null));
            Assert.True(item.Enabled);

            Click(m, "Tools", item.Text, "Yes", "OK");
            Assert.Equal("\"" + Application.ExecutablePath + "\" \"%1\"", Registry.GetValue(key, "", null));
            Assert.Equal(product, Registry.GetValue(@"HKEY_CLASSES_ROOT\.lvl", "", null));
            Assert.False(item.Enabled);
        }
        using (main m = Start())
            Assert.False(Menu(m, "Tools", "Set as Default .lvl Editor").Enabled);
    }

    [Fact]
    public void WindowMenuArrangesListsAndClosesPatches()
    {
        string file = Write("window.lvl", 2, 0, Block);
        using (main m = Start())
        {
            Click(m, "File", "Open", file);
            Click(m, "File", "New");
            Form choice = VersionChoice(m);
            All(choice).OfType<Button>().Single().PerformClick();
            Form[] children = m.MdiChildren;

            Click(m, "Window", "Tile Horizontal");
            Assert.Equal(children[0].Left, children[1].Left);
            Assert.NotEqual(children[0].Top, children[1].Top);
            Click(m, "Window", "Tyle Vertical");
            Assert.Equal(children[0].Top, children[1].Top);
            Assert.NotEqual(children[0].Left, children[1].Left);
            Click(m, "Window", "Cascade");
            Assert.NotEqual(children[0].Top, children[1].Top);
            Assert.NotEqual(children[0].Left, children[1].Left);
            Click(m, "Window", "Minimize All");
            Assert.All(children, f => Assert.Equal(FormWindowState.Minimized, f.WindowState));
            Click(m, "Window", "Restore All");
            Assert.All(children, f => Assert.Equal(FormWindowState.Normal, f.WindowState));

            Assert.Contains(Menu(m, "Window").DropDownItems.Cast<ToolStripItem>(), i => i.Text.EndsWith("window.lvl"));
            Assert.Contains(Menu(m, "Window").DropDownItems.Cast<ToolStripItem>(), i => i.Text.EndsWith("Untitled"));

            children[0].Close();
            Assert.Equal(1, m.patchesopened);
            Assert.Equal(new[] { true, true, true }, PatchMenus(m));
            Click(m, "Window", "Close All");
            Assert.Empty(m.MdiChildren);
            Assert.Equal(0, m.patchesopened);
            Assert.Equal(new[] { false, false, false }, PatchMenus(m));
        }
    }

    [Fact]
    public void HelpAboutSaysWhoMadeItAndExitClosesTheProgram()
    {
        main m = Start();
        Assert.Equal(new[] { "Created by Obvevia" }, Click(m, "Help", "About", "OK"));
        Click(m, "File", "Exit");
        Assert.True(m.IsDisposed);
        // Exit also posts a quit message: take it here, or it ends the next test's first dialog.
        Application.DoEvents();
    }
}


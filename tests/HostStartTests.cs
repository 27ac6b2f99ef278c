using System;
using System.Diagnostics;
using System.IO;
using Xunit;

// Each test starts the host stand-in in a fresh folder, since the type initializer runs once per process.
public class HostStartTests : IDisposable {
    private const string Filled = " DroppedKerb_K2D ac2d1464392446e98ce54a71f14de4c5 13.4.1358.0";
    private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
    private string Proxy => Path.Combine(_folder, "ac2d1464392446e98ce54a71f14de4c5_Proxy.dll");
    private string Template => Path.Combine(_folder, "ProxyDllTemplate.tpl");

    public HostStartTests() {
        Directory.CreateDirectory(_folder);
        foreach (string file in new[] { "CadHost.exe", "DroppedKerb_K2D.dll", "ProxyDllTemplate.tpl" }) {
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(_folder, file));
        }
    }

    public void Dispose() {
        Directory.Delete(_folder, true);
    }

    private (int ExitCode, string Output) Start() {
        ProcessStartInfo info = new ProcessStartInfo("mono", "CadHost.exe") {
            WorkingDirectory = _folder, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
        };
        using (Process host = Process.Start(info)) {
            string output = host.StandardOutput.ReadToEnd() + host.StandardError.ReadToEnd();
            host.WaitForExit();
            return (host.ExitCode, output);
        }
    }

    [Fact]
    public void FirstStartBuildsProxyAndForwardsEachCall() {
        (int exitCode, string output) = Start();
        Assert.Equal(0, exitCode);
        Assert.Equal("GetLogicalNames" + Filled + "\nGetInputParameters" + Filled + "\nGetOutputParameters" + Filled + "\nDraw" + Filled + "\n", output);
        Assert.True(File.Exists(Proxy));
    }

    [Fact]
    public void ProxyIsRebuiltOnlyWhenOlderThanTemplateAndKeptWithoutTemplate() {
        Start();
        File.WriteAllText(Template, File.ReadAllText(Template).Replace("%Version_Proxy%", "changed"));
        DateTime templateTime = new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        File.SetLastWriteTimeUtc(Template, templateTime);
        File.SetLastWriteTimeUtc(Proxy, templateTime);
        Assert.Contains("Draw" + Filled, Start().Output);
        File.SetLastWriteTimeUtc(Proxy, templateTime.AddMinutes(-1));
        Assert.Contains("Draw DroppedKerb_K2D ac2d1464392446e98ce54a71f14de4c5 changed", Start().Output);
        File.Delete(Template);
        Assert.Contains("Draw DroppedKerb_K2D ac2d1464392446e98ce54a71f14de4c5 changed", Start().Output);
    }

    [Fact]
    public void TemplateThatDoesNotCompileFailsWithEveryErrorAndLeavesNoProxy() {
        Start();
        File.WriteAllText(Template, "class Broken { void M() { int a = \"text\"; undefined(); } }");
        File.SetLastWriteTimeUtc(Proxy, File.GetLastWriteTimeUtc(Template).AddMinutes(-1));
        (int exitCode, string output) = Start();
        Assert.NotEqual(0, exitCode);
        Assert.Contains("Failed to compile assembly from source!", output);
        Assert.Contains("error CS0029", output);
        Assert.Contains("error CS0103", output);
        Assert.False(File.Exists(Proxy));
    }
}

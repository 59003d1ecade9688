/*
 * Checks how AutorunInfo judges an entry from its name, command, registry key and value name. Each
 * row gives these inputs and the reason expected, and an empty reason means the entry must pass.
 * Rows cover suspicious command lines and changed default values under Winlogon, the Windows key,
 * SYSTEM\Setup and Session Manager.
 */
using ReUnlocker.UI;
using Xunit;

namespace ReUnlocker.Tests
{
    public class AutorunInfoTests
    {
        /// <summary>
        /// Winlogon key shared by the Shell and Userinit rows, whose values are judged against
        /// their defaults.
        /// </summary>
        private const string Winlogon = @"HKLM\SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon";

        /// <summary>
        /// The Userinit row expects quotes, forward slashes and a trailing comma still to match the
        /// default. The BootExecute rows treat the value as NUL-separated, so trailing empty parts
        /// pass but an added program is flagged.
        /// </summary>
        [Theory]
        // PowerShell is checked first, so base64 decoding in the same line is reported as PowerShell.
        [InlineData("Updater", "powershell.exe -w hidden -c iex ([Convert]::FromBase64String('SQBFAFgA'))", null, null, "Подозрительный PowerShell")]
        [InlineData("Helper", @"rundll32.exe C:\Users\Public\helper.dll,Start", null, null, "LOLBins/скриптовый запуск")]
        [InlineData("Loader", "pwsh -c IEX (New-Object Net.WebClient).DownloadString('http://localhost/a')", null, null, "Обфускация/загрузка кода")]
        [InlineData("Notes", @"C:\Program Files\Notes\notes.exe", @"HKCU\Software\Microsoft\Windows\CurrentVersion\Run", null, "")]
        // Without a value name the entry name stands in for it.
        [InlineData("Shell", "explorer.exe", Winlogon, null, "")]
        [InlineData("Shell", @"C:\Users\Public\shell.exe", Winlogon, "Shell", "Изменён дефолтный Winlogon")]
        [InlineData("Userinit", "\"C:/Windows/system32/userinit.exe\",", Winlogon, "Userinit", "")]
        [InlineData("AppInit", @"C:\ProgramData\hook.dll", @"HKLM\SOFTWARE\Microsoft\Windows NT\CurrentVersion\Windows", "AppInit_DLLs", "Изменён дефолтный AppInit_DLLs")]
        [InlineData("Setup", @"cmd.exe /c C:\setup.bat", @"HKLM\SYSTEM\Setup", "CmdLine", "Изменена дефолтная SYSTEM\\Setup автозагрузка")]
        [InlineData("BootExecute", "autocheck autochk *\0\0", @"HKLM\SYSTEM\CurrentControlSet\Control\Session Manager", "BootExecute", "")]
        [InlineData("BootExecute", "autocheck autochk *\0bootrun.exe", @"HKLM\SYSTEM\CurrentControlSet\Control\Session Manager", "BootExecute", "Изменён дефолтный BootExecute")]
        [InlineData("", null, null, null, "")]
        public void JudgesEntryByItsRules(string name, string? path, string? regPath, string? regKeyName, string expected)
        {
            var entry = new AutorunInfo { Name = name, Path = path, RegPath = regPath, RegKeyName = regKeyName };

            Assert.Equal(expected, entry.SuspiciousReason);
            // In every row, IsSuspicious must agree with whether the reason is non-empty.
            Assert.Equal(expected.Length > 0, entry.IsSuspicious);
        }
    }
}

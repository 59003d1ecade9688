/*
 * Holds the data objects that the WPF window binds to for process, registry, autorun and
 * scheduled-task views, plus a heuristic that marks autorun entries as suspicious. ProcessInfo
 * raises change events only for RAM and IsFrozen, so changing its other properties after binding
 * will not refresh the view. AutorunInfo works out SuspiciousReason on every read. It first
 * matches command-line keywords and then compares known registry locations against default Windows
 * values. Tree data lives in the Children collections of ProcessInfo, RegistryNode and TaskNode.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Text.Json;
using System.Security.Principal;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using ReUnlocker.Models;

namespace ReUnlocker.UI
{
    public class ProcessInfo : INotifyPropertyChanged
    {
        public int Id { get; set; }
        public string Name { get; set; } = string.Empty;
        private string _ram = string.Empty;
        public string RAM 
        {
            get => _ram;
            set
            {
                // Comparing before assigning means that setting the same text again raises no
                // change event and causes no redundant UI refresh.
                if (_ram != value)
                {
                    _ram = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(RAM)));
                }
            }
        }
        public string Criticality { get; set; } = string.Empty;
        public int CriticalityPercentage { get; set; }
        public ImageSource? Icon { get; set; }
        public int ParentId { get; set; }
        private bool _isFrozen;
        public bool IsFrozen
        {
            get => _isFrozen;
            set
            {
                if (_isFrozen != value)
                {
                    _isFrozen = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsFrozen)));
                }
            }
        }
        public string ParentName { get; set; } = string.Empty;
        public string FullPath { get; set; } = string.Empty;
        public bool IsExpanded { get; set; } = true;
        public bool IsVisible { get; set; } = true;
        public int Level { get; set; } = 0;
        /// <summary>
        /// Indents each tree row by 20 units per nesting level, so Level 2 gives a left margin of
        /// 40.
        /// </summary>
        public Thickness TreeMargin => new Thickness(Level * 20, 0, 0, 0);
        public bool HasChildren { get; set; } = false;
        /// <summary>
        /// Hidden rather than Collapsed keeps the expander's space, so leaf rows stay aligned with
        /// rows that have children.
        /// </summary>
        public Visibility ExpanderVisibility => HasChildren ? Visibility.Visible : Visibility.Hidden;
        public List<ProcessInfo> Children { get; set; } = new List<ProcessInfo>();
        public event PropertyChangedEventHandler? PropertyChanged;
    }

    public class RegistryNode
    {
        public string Name { get; set; } = string.Empty;
        public RegistryHive Hive { get; set; }
        public string Path { get; set; } = string.Empty;
        public ObservableCollection<RegistryNode> Children { get; set; } = new ObservableCollection<RegistryNode>();

        public RegistryNode(string name, RegistryHive hive, string path)
        {
            Name = name;
            Hive = hive;
            Path = path;
        }
    }

    public class AutorunInfo
    {
        public string Name { get; set; } = string.Empty;
        /// <summary>
        /// Read when the object is constructed, so an entry created in offline mode records the
        /// offline system drive, and the value is null otherwise.
        /// </summary>
        public string? OfflineTarget { get; set; } = WinPEHelper.IsOfflineMode ? WinPEHelper.OfflineSystemDrive : null;
        public string Source { get; set; } = string.Empty;
        public string Status { get; set; } = string.Empty;
        public ImageSource? Icon { get; set; }
        
        public string? TaskPath { get; set; }
        public string? TaskId { get; set; }
        
        public string? ServiceName { get; set; }
        public string? Path { get; set; }
        public string? RegPath { get; set; }
        public string? RegKeyName { get; set; }
        public bool IsFile { get; set; }
        public bool IsSubKey { get; set; }

        /// <summary>
        /// Recomputed on each read, and IsSuspicious reads it again, so every binding evaluation
        /// reruns all the checks.
        /// </summary>
        public string SuspiciousReason => GetSuspiciousReason();
        public bool IsSuspicious => !string.IsNullOrEmpty(SuspiciousReason);

        private string GetSuspiciousReason()
        {
            // Joining with spaces means all-empty fields give whitespace only, which returns no
            // reason; lowercasing makes every later match case-insensitive.
            var text = $"{Name} {Path} {Source}".ToLowerInvariant();
            if (string.IsNullOrWhiteSpace(text))
            {
                return string.Empty;
            }

            // The first matching rule wins, so a PowerShell line with " -enc" that also contains
            // FromBase64String gets the PowerShell label.
            if (text.Contains("powershell") && 
                (text.Contains(" -enc") || text.Contains(" -encodedcommand") || text.Contains("hidden") || text.Contains("bypass")))
            {
                return "Подозрительный PowerShell";
            }

            // Plain substring matching, so any name, path or source containing e.g. "rundll32"
            // anywhere is flagged.
            if (text.Contains("wscript") || text.Contains("cscript") || text.Contains("mshta") || text.Contains("rundll32") || text.Contains("regsvr32"))
            {
                return "LOLBins/скриптовый запуск";
            }

            if (text.Contains("frombase64string") || text.Contains("downloadstring") || 
                text.Contains("iex ") || text.Contains("invoke-expression"))
            {
                return "Обфускация/загрузка кода";
            }

            // Reached only when no keyword rule matched; the result is then decided by where the
            // registry value lives and what it holds.
            return GetBaselineMismatchReason();
        }

        private string GetBaselineMismatchReason()
        {
            var regPath = NormalizeAutorunText(RegPath ?? string.Empty);
            // Falls back to Name when RegKeyName is null, so value-based entries can still be
            // compared by value name.
            var regName = NormalizeAutorunText(RegKeyName ?? Name);
            var data = NormalizeAutorunText(Path ?? string.Empty);

            // Run and RunOnce have no baseline here, so entries there can be flagged only by the
            // keyword rules above.
            if (regPath.EndsWith(@"\microsoft\windows\currentversion\run") || regPath.EndsWith(@"\microsoft\windows\currentversion\runonce"))
            {
                return string.Empty;
            }

            // Under Winlogon, anything other than a default Shell or Userinit value is reported,
            // including any other value name.
            if (regPath.EndsWith(@"\microsoft\windows nt\currentversion\winlogon"))
            {
                if (regName == "shell" && IsDefaultShellValue(data))
                {
                    return string.Empty;
                }

                if (regName == "userinit" && IsDefaultUserinitValue(data))
                {
                    return string.Empty;
                }

                return "Изменён дефолтный Winlogon";
            }

            if (regPath.EndsWith(@"\microsoft\windows nt\currentversion\windows"))
            {
                if (regName == "appinit_dlls" && string.IsNullOrWhiteSpace(data))
                {
                    return string.Empty;
                }

                if (regName == "loadappinit_dlls" && (data == "0" || string.IsNullOrWhiteSpace(data)))
                {
                    return string.Empty;
                }

                return "Изменён дефолтный AppInit_DLLs";
            }

            // Matches both a bare "system\setup" path and one with a hive prefix in front.
            if (regPath == @"system\setup" || regPath.EndsWith(@"\system\setup"))
            {
                if (regName == "cmdline" && string.IsNullOrWhiteSpace(data))
                {
                    return string.Empty;
                }

                if (regName == "setuptype" && (data == "0" || string.IsNullOrWhiteSpace(data)))
                {
                    return string.Empty;
                }

                if (regName == "enablecursorsuppression" && (data == "1" || string.IsNullOrWhiteSpace(data)))
                {
                    return string.Empty;
                }

                return "Изменена дефолтная SYSTEM\\Setup автозагрузка";
            }

            // Only the BootExecute value is checked; other Session Manager values fall through to
            // no reason.
            if (regPath.EndsWith(@"\control\session manager") && regName == "bootexecute")
            {
                return IsDefaultBootExecuteValue(data)
                    ? string.Empty
                    : "Изменён дефолтный BootExecute";
            }

            return string.Empty;
        }

        private static bool IsDefaultRunValue(string name, string data)
        {
            return name == "securityhealth" && data.Contains("securityhealthsystray.exe");
        }

        private static bool IsDefaultShellValue(string data)
        {
            return data == "explorer.exe" || data.EndsWith(@"\explorer.exe");
        }

        private static bool IsDefaultUserinitValue(string data)
        {
            var normalized = data.TrimEnd(',').Trim();
            return normalized.EndsWith(@"\system32\userinit.exe") || normalized == "userinit.exe";
        }

        private static bool IsDefaultBootExecuteValue(string data)
        {
            // Null separators become spaces and repeated spaces collapse, so "autocheck autochk
            // *\0" and "autocheck  autochk *" both equal the default string.
            var normalized = data.Replace("\0", " ").Trim();
            while (normalized.Contains("  "))
            {
                normalized = normalized.Replace("  ", " ");
            }

            return normalized == "autocheck autochk *";
        }

        private static string NormalizeAutorunText(string text)
        {
            // Quotes become spaces, which Trim then removes at the ends, so
            // "\"C:/Windows/explorer.exe\"" becomes "c:\windows\explorer.exe".
            return text.Replace('"', ' ').Replace('/', '\\').Trim().ToLowerInvariant();
        }
    }

    /// <summary>
    /// A folder in the scheduled-task tree: Children holds its subfolders and Tasks holds the task
    /// entries directly inside it.
    /// </summary>
    public class TaskNode
    {
        public string Name { get; set; } = string.Empty;
        public string FullPath { get; set; } = string.Empty;
        public ObservableCollection<TaskNode> Children { get; set; } = new ObservableCollection<TaskNode>();
        public List<AutorunInfo> Tasks { get; set; } = new List<AutorunInfo>();
    }

    /// <summary>
    /// Adds the raw value name, registry value kind and untyped data to RegistryItem for a single
    /// registry value.
    /// </summary>
    internal sealed class RegistryEntry : RegistryItem
    {
        public string RawName { get; set; } = string.Empty;
        public RegistryValueKind Kind { get; set; }
        public object? Data { get; set; }
    }
}

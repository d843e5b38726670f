// Stand-in for UnityEngine.SystemInfo (Unity engine): reads this machine; there is no graphics device.
using System;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public static class SystemInfo
    {
        // Megabytes of memory, from /proc/meminfo where the machine has it.
        public static int systemMemorySize
        {
            get
            {
                foreach (string lLine in File.Exists("/proc/meminfo") ? File.ReadAllLines("/proc/meminfo") : new string[0])
                {
                    if (lLine.StartsWith("MemTotal:"))
                    {
                        return (int)(long.Parse(lLine.Split(' ', StringSplitOptions.RemoveEmptyEntries)[1]) / 1024);
                    }
                }
                return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
            }
        }

        public static int graphicsMemorySize
        {
            get { return 0; }
        }

        public static string graphicsDeviceVersion
        {
            get { return "NULL 1.0 [1.0]"; }
        }

        public static int graphicsShaderLevel
        {
            get { return 0; }
        }

        public static NPOTSupport npotSupport
        {
            get { return NPOTSupport.None; }
        }

        public static GraphicsDeviceType graphicsDeviceType
        {
            get { return GraphicsDeviceType.Null; }
        }

        public static string graphicsDeviceName
        {
            get { return "Null Device"; }
        }

        public static string graphicsDeviceVendor
        {
            get { return ""; }
        }

        public static string operatingSystem
        {
            get { return RuntimeInformation.OSDescription; }
        }

        public static int processorCount
        {
            get { return Environment.ProcessorCount; }
        }

        public static string processorType
        {
            get
            {
                foreach (string lLine in File.Exists("/proc/cpuinfo") ? File.ReadAllLines("/proc/cpuinfo") : new string[0])
                {
                    if (lLine.StartsWith("model name"))
                    {
                        return lLine.Substring(lLine.IndexOf(':') + 1).Trim();
                    }
                }
                return RuntimeInformation.ProcessArchitecture.ToString();
            }
        }
    }
}

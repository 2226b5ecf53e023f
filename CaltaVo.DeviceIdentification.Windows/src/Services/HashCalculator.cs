/*
 * Builds a device identifier by reading the processor ID, baseboard serial and BIOS serial through
 * WMI queries, then returning the MD5 of their concatenation as lowercase hex. GetHardwareHash
 * caches the result in a field, so WMI is queried only on the first call per instance. When values
 * look like placeholders, the code falls back to the BIOS serial and finally to a random GUID.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.Text;

namespace CaltaVo.DeviceIdentification.Windows.Services;

internal class HashCalculator : IHashCalculator
{
    private readonly ILogger<HashCalculator> _logger;
    private string _calculatedHash;

    public HashCalculator(ILogger<HashCalculator> logger)
    {
        _logger = logger;
    }

    public string GetHardwareHash()
    {
        return _calculatedHash ?? (_calculatedHash = CalculateHwHash());
    }

    private string CalculateHwHash()
    {
        var cpuId = GetProcessorId();
        var motherboardId = GetMotherboardId();
        var hash = cpuId + motherboardId;
        // The BIOS serial is read only when both the processor ID and the baseboard serial look
        // like placeholders. Otherwise the hash input stays cpuId + motherboardId, where a null
        // part adds nothing.
        if (cpuId == null || cpuId.ToLower().Equals("none") || cpuId.ToLower().Equals("default string") ||
            cpuId.All(p => p.Equals('0')))
        {
            if (motherboardId == null || motherboardId.ToLower().Equals("none") || motherboardId.ToLower().Equals("default string"))
            {
                var biosSerial = GetBiosSerial();

                // A usable BIOS serial is appended to the two placeholder values. Otherwise a new
                // GUID makes the result unique but different on each run.
                hash = (biosSerial == null) || biosSerial.ToLower().Equals("none") ||
                       biosSerial.ToLower().Equals("default string")
                    ? Guid.NewGuid().ToString()
                    : cpuId + motherboardId + biosSerial;
            }
        }

        return GetMd5Hash(hash);
    }

    private string GetProcessorId()
    {
        return GetHardwareInfo("SELECT * FROM Win32_processor", "ProcessorID");
    }

    private string GetMotherboardId()
    {
        return GetHardwareInfo("SELECT * FROM Win32_BaseBoard", "SerialNumber");
    }

    private string GetBiosSerial()
    {
        return GetHardwareInfo("SELECT SerialNumber FROM Win32_BIOS", "SerialNumber");
    }

    private string GetHardwareInfo(string query, string key)
    {
        try
        {
            using var searcher = new ManagementObjectSearcher(query);
            using var managementObjectCollection = searcher.Get();
            string value = null;
            foreach (var managementBaseObject in managementObjectCollection)
            {
                if(managementBaseObject[key] != null)
                {
                    // Values from several matching objects, such as two processors, are
                    // concatenated. The value stays null if no object has the key.
                    value += managementBaseObject[key]?.ToString();
                }
                managementBaseObject.Dispose();
            }
            return value;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Can't get hardware info for {query} and {key}", query, key);
            return null;
        }
    }

    private static string GetMd5Hash(string input)
    {
        var data = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(input));
        var sb = new StringBuilder();
        foreach (var t in data)
        {
            // Each of the 16 digest bytes becomes two lowercase hex digits, giving 32 characters.
            sb.Append(t.ToString("x2"));
        }
        return sb.ToString();
    }
}

// The start: does the programmer host's part for the AlgoTc3 plug-in, against the device stand-in.
//   dotnet run --project example -- [Name=value ...] [HEXADDRESS=FILE ...] JOB ...
//   JOB: program | verify | blankcheck[:REGION,...] | read:REGION:FILE
// The jobs run in order on the same device; data files are raw binaries placed at HEXADDRESS.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using AlgoInfTc3;
using Stubs;
using ViperExceptions;

var settings = new Dictionary<string, string>();
var data = new Dictionary<long, byte[]>();
var jobs = new List<string>();
foreach (var arg in args)
{
    int equals = arg.IndexOf('=');
    if (equals < 0)
        jobs.Add(arg);
    else if (long.TryParse(arg[..equals].Replace("0x", ""), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var address))
        data[address] = File.ReadAllBytes(arg[(equals + 1)..]);
    else
        settings[arg[..equals]] = arg[(equals + 1)..];
}
if (jobs.Count == 0)
{
    Console.WriteLine("usage: [Name=value ...] [HEXADDRESS=FILE ...] program|verify|blankcheck[:REGION,...]|read:REGION:FILE ...");
    return 2;
}

var host = new ProgrammerHost(() => new AlgoTc3(), new Tc3DeviceStandIn(), settings);
foreach (var job in jobs)
{
    var parts = job.Split(':');
    try
    {
        switch (parts[0])
        {
            case "program": host.Program(data); break;
            case "verify": host.Verify(data); break;
            case "blankcheck": host.BlankCheck(parts.Length > 1 ? parts[1].Split(',') : null); break;
            case "read" when parts.Length == 3: File.WriteAllBytes(parts[2], host.Read(new[] { parts[1] })[parts[1]]); break;
            default: Console.WriteLine($"unknown job '{job}'"); return 2;
        }
    }
    catch (ViperException e)
    {
        Console.WriteLine($"{job}: FAILED, {e.ErrorCode} (0x{(int)e.ErrorCode:X}): {e.Message}");
        return 1;
    }
    Console.WriteLine($"{job}: PASSED");
}
return 0;

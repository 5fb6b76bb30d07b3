// Stand-in, not the real thing: the part of the programmer's host software that loads an algo and runs a
// job with it on one DUT: the operation queue the algo constructs, its regions' Program, Verify and Read
// operations fed per contiguous data range, and the data pushed by DMA. The real host can't be had.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO.Hashing;
using System.Linq;
using AlgoBase;
using AlgoFoundation;
using AlgoPhy;
using DataIO.Logger;
using DataIO.Viper.DriverBase.Driver;
using DataIO.Viper.DriverInterface;
using DataIO.Viper.DriverInterface.Driver;
using ViperExceptions;

namespace Stubs
{
    public class ProgrammerHost
    {
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        private readonly Func<BaseAlgo> _createAlgo;
        private readonly IAlgoFpgaApi _fpgaApi;
        private readonly IDictionary<string, string> _settings;
        private readonly int _dutId;

        /// <param name="createAlgo">Loads a new instance of the algo for each job.</param>
        /// <param name="settings">The user's parameter values, Name=value, for the algo and its operations.</param>
        public ProgrammerHost(Func<BaseAlgo> createAlgo, IAlgoFpgaApi fpgaApi, IDictionary<string, string> settings, int dutId = 1)
        {
            _createAlgo = createAlgo;
            _fpgaApi = fpgaApi;
            _settings = settings;
            _dutId = dutId;
        }

        /// <summary>The device info JSON the algo gave in the last job.</summary>
        public string DeviceInfo { get; private set; }

        /// <summary>Erase, program and verify the data (address -> bytes).</summary>
        public void Program(IDictionary<long, byte[]> data)
        {
            RunQueue(ExecutionFlowType.DriverExecuteFlow, JobProgVerifyProcess.DeviceProgrammingVerify, data, null);
        }

        public void Verify(IDictionary<long, byte[]> data)
        {
            RunQueue(ExecutionFlowType.DriverExecuteFlow, JobProgVerifyProcess.DeviceVerify, data, null);
        }

        /// <summary>Blank check of the regions named (null: all regions).</summary>
        public void BlankCheck(IEnumerable<string> regionNames)
        {
            RunQueue(ExecutionFlowType.EraseFlow, JobProgVerifyProcess.DeviceProgrammingVerify, null, regionNames);
        }

        /// <summary>Read from Master: the whole content of each region named.</summary>
        public Dictionary<string, byte[]> Read(IEnumerable<string> regionNames)
        {
            var algo = Load(JobProgVerifyProcess.DeviceProgrammingVerify);
            if (algo.Put("algo_read") != "ok")
            {
                throw new ViperException(ErrorCodes.GenericError, $"DUT {_dutId}: The algo does not support Read from Master.");
            }
            var result = new Dictionary<string, byte[]>();
            Session(algo, () =>
            {
                RunPreRegionOperations(algo);
                foreach (var region in Regions(algo, regionNames).Select(index => algo.MemoryRegions[index]))
                {
                    result[region.Name] = ReadRegion(region);
                }
            });
            return result;
        }

        private void RunQueue(ExecutionFlowType flow, JobProgVerifyProcess process, IDictionary<long, byte[]> data, IEnumerable<string> regionNames)
        {
            var algo = Load(process);
            var regions = data != null
                ? Enumerable.Range(0, algo.MemoryRegions.Count).Where(index => Ranges(algo.MemoryRegions[index], data).Any()).ToArray()
                : Regions(algo, regionNames);
            var queue = ((IDriverOperationQueue)algo).ConstructOperationQueue(flow, regions);

            Session(algo, () =>
            {
                bool deviceInfoCollected = false;
                foreach (var operation in queue)
                {
                    if (operation.OperationType != DriverOperationType.PreRegion && !deviceInfoCollected)
                    {
                        CollectDeviceInfo(algo);
                        deviceInfoCollected = true;
                    }
                    switch (operation.OperationType)
                    {
                        case DriverOperationType.PreRegion:
                        case DriverOperationType.Erase:
                            Run((IRun)operation.Operation);
                            break;
                        case DriverOperationType.RegionSelection:
                            FeedRegions(algo, operation.Regions, "Program", data);
                            break;
                        case DriverOperationType.Verify:
                            FeedRegions(algo, operation.Regions, "Verify", data);
                            break;
                        case DriverOperationType.BlankCheck:
                            foreach (var index in operation.Regions)
                            {
                                CheckBlank(algo.MemoryRegions[index]);
                            }
                            break;
                    }
                }
                if (!deviceInfoCollected)
                {
                    CollectDeviceInfo(algo);
                }
            });
        }

        /// <summary>Loads the algo as the programmer does: host values and user settings, Init, Validate.</summary>
        private BaseAlgo Load(JobProgVerifyProcess process)
        {
            var algo = _createAlgo();
            algo.DutId = _dutId;
            algo.FpgaApi = _fpgaApi;
            algo.JobProcessEnum = process;
            var applied = new HashSet<string>(Apply(algo));
            algo.Init();
            var operations = new[] { algo.PowerUp, algo.PowerDown, algo.EraseOperation }
                .Concat(algo.PreRegionOperations).Concat(algo.PreRegionOperationsSet2)
                .Concat(algo.PostRegionOperations).Concat(algo.PostRegionOperationsSet2);
            applied.UnionWith(operations.Where(operation => operation != null).SelectMany(Apply));
            var unknown = _settings.Keys.FirstOrDefault(name => !applied.Contains(name));
            if (unknown != null)
            {
                throw new ViperException(ErrorCodes.GenericError, $"DUT {_dutId}: Unknown parameter '{unknown}'.");
            }

            var errors = new Collection<DriverValidationError>();
            if (!algo.Validate(ref errors))
            {
                throw new ViperException(ErrorCodes.GenericError, $"DUT {_dutId}: The algo's parameters are not valid.");
            }
            return algo;
        }

        /// <summary>Sets each setting that names a public property of the target; returns their names.</summary>
        private IEnumerable<string> Apply(object target)
        {
            var applied = new List<string>();
            foreach (var setting in _settings)
            {
                var property = target.GetType().GetProperty(setting.Key);
                if (property == null || !property.CanWrite)
                {
                    continue;
                }
                var type = property.PropertyType;
                var text = setting.Value.Trim();
                object value = type.IsEnum ? Enum.Parse(type, text, true)
                    : text.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? Convert.ChangeType(Convert.ToUInt64(text.Substring(2), 16), type)
                    : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
                property.SetValue(target, value);
                applied.Add(setting.Key);
            }
            return applied;
        }

        private void Session(BaseAlgo algo, Action job)
        {
            Run(algo.PowerUp);
            try
            {
                job();
            }
            finally
            {
                Run(algo.PowerDown);
            }
        }

        private void Run(IRun operation)
        {
            Logger.Info($"DUT {_dutId}: {operation.Name}");
            operation.Run();
        }

        private void RunPreRegionOperations(BaseAlgo algo)
        {
            foreach (var operation in algo.PreRegionOperations.Where(operation => operation.Enabled))
            {
                Run(operation);
            }
            CollectDeviceInfo(algo);
        }

        private void CollectDeviceInfo(BaseAlgo algo)
        {
            DeviceInfo = algo.CollectDeviceInfo();
            Logger.Info($"DUT {_dutId}: Device info {DeviceInfo}");
        }

        private int[] Regions(BaseAlgo algo, IEnumerable<string> regionNames)
        {
            var names = regionNames?.ToList();
            var unknown = names?.FirstOrDefault(name => !algo.MemoryRegions.Any(region => region.Name == name));
            if (unknown != null)
            {
                throw new ViperException(ErrorCodes.GenericError, $"DUT {_dutId}: Unknown region '{unknown}'.");
            }
            return Enumerable.Range(0, algo.MemoryRegions.Count)
                .Where(index => names == null || names.Contains(algo.MemoryRegions[index].Name)).ToArray();
        }

        private void FeedRegions(BaseAlgo algo, int[] regions, string operationName, IDictionary<long, byte[]> data)
        {
            foreach (var region in regions.Select(index => algo.MemoryRegions[index]))
            {
                Logger.Info($"DUT {_dutId}: {operationName} {region.Name}");
                var operation = (IConsumeDataV3)region.Operations.First(o => o.Name == operationName);
                foreach (var (start, bytes) in Ranges(region, data))
                {
                    var slice = new MultiSlice(bytes.Length / region.SliceSizeBytes, bytes);
                    operation.BeginRange(region, start / region.SliceSizeBytes);
                    operation.BeginWrite(slice);
                    _fpgaApi.StartWriteDmaTransfer(bytes, bytes.Length);
                    operation.EndWrite(slice);
                    operation.EndRange(new[] { (int)Crc32.HashToUInt32(bytes) });
                }
            }
        }

        private byte[] ReadRegion(IMemoryRegion region)
        {
            Logger.Info($"DUT {_dutId}: Read {region.Name}");
            var operation = (IProduceDataV3)region.Operations.First(o => o.Name == "Read");
            var slice = new MultiSlice(region.ByteLength / region.SliceSizeBytes, new byte[region.ByteLength]);
            operation.BeginRange(region, region.MemoryMapOffset / region.SliceSizeBytes);
            operation.Read(slice);
            operation.EndRange(new[] { (int)Crc32.HashToUInt32(slice.Data) });
            return slice.Data;
        }

        private void CheckBlank(IMemoryRegion region)
        {
            var data = ReadRegion(region);
            int index = Array.FindIndex(data, b => b != region.BlankState);
            if (index >= 0)
            {
                throw new ViperException(ErrorCodes.BlankCheckFail,
                    $"DUT {_dutId}: Blank check failed in {region.Name} at 0x{region.MemoryMapOffset + index:X8}.");
            }
            Logger.Info($"DUT {_dutId}: {region.Name} is blank.");
        }

        /// <summary>
        /// The contiguous ranges of the data within the region, padded to whole slices with the blank state.
        /// </summary>
        private static List<(long Start, byte[] Bytes)> Ranges(IMemoryRegion region, IDictionary<long, byte[]> data)
        {
            long first = region.MemoryMapOffset, end = first + region.ByteLength, sliceSize = region.SliceSizeBytes;
            var spans = data
                .Where(d => d.Key < end && d.Key + d.Value.Length > first)
                .Select(d => (Start: Math.Max(d.Key, first) / sliceSize * sliceSize,
                              End: (Math.Min(d.Key + d.Value.Length, end) + sliceSize - 1) / sliceSize * sliceSize))
                .OrderBy(span => span.Start)
                .ToList();

            var ranges = new List<(long Start, byte[] Bytes)>();
            for (int i = 0; i < spans.Count; i++)
            {
                long start = spans[i].Start, stop = spans[i].End;
                while (i + 1 < spans.Count && spans[i + 1].Start <= stop)
                {
                    stop = Math.Max(stop, spans[++i].End);
                }
                var bytes = Enumerable.Repeat(region.BlankState, (int)(stop - start)).ToArray();
                foreach (var d in data.Where(d => d.Key < stop && d.Key + d.Value.Length > start))
                {
                    long from = Math.Max(d.Key, start), to = Math.Min(d.Key + d.Value.Length, stop);
                    Array.Copy(d.Value, from - d.Key, bytes, from - start, to - from);
                }
                ranges.Add((start, bytes));
            }
            return ranges;
        }

        private class MultiSlice : IMultiSlice
        {
            public MultiSlice(long numberOfSlices, byte[] data)
            {
                NumberOfSlices = numberOfSlices;
                Data = data;
            }

            public long NumberOfSlices { get; }
            public byte[] Data { get; }
        }
    }
}

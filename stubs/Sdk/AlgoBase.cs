// Stand-in for the programmer SDK's AlgoBase, which can't be had: the base class of an algo that the host
// loads, with the descriptive data, operations and memory regions the host reads from it.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using AlgoPhy;
using DataIO.Logger;
using DataIO.Viper.DriverInterface;
using DataIO.Viper.DriverInterface.Driver;

namespace AlgoBase
{
    public interface IMicroBlaze
    {
        byte[] GetByteCode();
    }

    public enum JobProgVerifyProcess
    {
        DeviceProgrammingVerify = 0,
        DeviceVerify = 1,
    }

    public class AlgoVersioning
    {
        public AlgoVersioning(string version)
        {
        }
    }

    public class AlgoPerformance
    {
    }

    public static class FpgaDesign
    {
        public static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();
    }

    public abstract class BaseAlgo
    {
        // --- Descriptive data ---
        public DriverFamilyFlag FamilyFlag { get; set; }
        public DriverReleaseStatus ReleaseStatus { get; set; }
        public ManufacturerList Manufacturer { get; set; }
        public string Name { get; set; }
        public string DriverFeature { get; set; }
        public string Keywords { get; set; }
        public int AlgoTypeVersion { get; set; }
        public int Version { get; set; }
        public int AlgoFlavor { get; set; }
        public int DeviceId { get; set; }
        public string MemorySize { get; set; }
        public string DevicePackage { get; set; }
        public string AdapterListString { get; set; }
        public string DeviceMenuName { get; set; }
        public string PartNamesString { get; set; }
        public VoltageLevels IoVoltageLevels { get; set; }
        public string DriverId { get; set; }
        public string[] PinResourceFilter { get; set; }
        public AlgoVersioning AlgoVersioning { get; set; }
        public AlgoPerformance AlgoPerformance { get; set; }
        public string FootNotes { get; set; }
        public List<string> AdapterIds { get; set; }
        public List<string> PartNames { get; set; }

        // --- Set by the host before Init ---
        public int DutId { get; set; }
        public IAlgoFpgaApi FpgaApi { get; set; }
        public Enum JobProcessEnum { get; set; }

        // --- Operations and memory regions ---
        public IRun PowerUp { get; set; }
        public IRun PowerDown { get; set; }
        public IRun EraseOperation { get; set; }
        public List<IRun> PreRegionOperations { get; } = new List<IRun>();
        public List<IRun> PreRegionOperationsSet2 { get; } = new List<IRun>();
        public List<IRun> PostRegionOperations { get; } = new List<IRun>();
        public List<IRun> PostRegionOperationsSet2 { get; } = new List<IRun>();
        public List<IMemoryRegion> MemoryRegions { get; } = new List<IMemoryRegion>();

        public abstract void Init();

        public virtual bool Validate(ref Collection<DriverValidationError> errors)
        {
            return true;
        }

        public virtual string Put(string cmd)
        {
            return null;
        }

        public virtual string CollectDeviceInfo()
        {
            return null;
        }

        protected static string CalculateDriverId(int deviceId, int version, int algoTypeVersion, int algoFlavor)
        {
            return $"{deviceId}.{version}.{algoTypeVersion}.{algoFlavor}";
        }

        protected static List<string> CreateAdapterListFromAdapterString(string adapters)
        {
            return SplitList(adapters);
        }

        protected static List<string> CreatePartNamesListFromPartNamesString(string partNames)
        {
            return SplitList(partNames);
        }

        /// <summary>
        /// Validates every operation of the lists; true when none of them reported an error.
        /// </summary>
        protected static bool ValidateOperations(ref Collection<DriverValidationError> errors, params List<IRun>[] operationLists)
        {
            errors ??= new Collection<DriverValidationError>();
            int errorCount = errors.Count;
            foreach (var operation in operationLists.SelectMany(list => list))
            {
                operation.Validate(errors);
            }
            return errors.Count == errorCount;
        }

        private static List<string> SplitList(string list)
        {
            return list.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
        }
    }
}

// Stand-in for the programmer SDK's driver interface (DataIO.Viper.*), which can't be had: the contracts
// between the host and an algo's operations and memory regions.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using AlgoBase;
using AlgoPhy;
using DataIO.Viper.DriverInterface;
using DataIO.Viper.DriverInterface.Driver;

namespace DataIO.Viper.DriverInterface
{
    public interface IMemoryRegion
    {
        string Name { get; }
        long MemoryMapOffset { get; }
        long ByteLength { get; }
        long SliceSizeBytes { get; }
        byte BlankState { get; }
        IList<IOperation> Operations { get; }
    }

    public interface IMultiSlice
    {
        long NumberOfSlices { get; }
        byte[] Data { get; }
    }
}

namespace DataIO.Viper.DriverInterface.Driver
{
    public class DriverValidationError
    {
    }

    public interface IOperation
    {
        string Name { get; }
        bool Enabled { get; set; }
        bool Validate(Collection<DriverValidationError> errors);
    }

    public interface IRun : IOperation
    {
        void Run();
    }

    public interface IConsumeDataV3 : IOperation
    {
        void BeginRange(IMemoryRegion region, long startSliceIndex);
        void BeginWrite(IMultiSlice slice);
        void EndWrite(IMultiSlice slice);
        void EndRange(int[] rangeCrc);
    }

    public interface IProduceDataV3 : IOperation
    {
        void BeginRange(IMemoryRegion region, long startSliceIndex);
        void Read(IMultiSlice dataSlice);
        void EndRange(int[] rangeCrc);
    }

    public interface IDriverOperationQueue
    {
        Queue<DataIO.Viper.DriverBase.Driver.DriverOperation> ConstructOperationQueue(ExecutionFlowType type, int[] enabledRegions);
    }

    public interface IParameterGroup
    {
    }

    public enum ExecutionFlowType
    {
        DriverExecuteFlow,
        EraseFlow,
    }

    public enum DriverFamilyFlag
    {
        TC3,
    }

    public enum DriverReleaseStatus
    {
        Production,
    }

    public enum ManufacturerList
    {
        Infineon,
    }

    public enum VoltageLevels
    {
        IO_3_3V,
    }
}

namespace DataIO.Viper.DriverInterface.MemoryLayout
{
    [AttributeUsage(AttributeTargets.Property)]
    public class MemoryRegionAttribute : Attribute
    {
        public MemoryRegionAttribute(string group)
        {
        }
    }
}

namespace DataIO.Viper.DriverBase
{
    public static class MicroBlazeHandler
    {
        public static void LoadByteCode(IMicroBlaze microBlaze, IAlgoFpgaApi fpgaApi)
        {
            fpgaApi.MBLoadByteCode(microBlaze.GetByteCode());
        }
    }
}

namespace DataIO.Viper.DriverBase.Driver
{
    public enum DriverOperationType
    {
        PreRegion,
        Erase,
        RegionSelection,
        Verify,
        BlankCheck,
    }

    public class DriverOperation
    {
        public DriverOperation(DriverOperationType operationType, IOperation operation, int[] regions = null)
        {
            OperationType = operationType;
            Operation = operation;
            Regions = regions;
        }

        public DriverOperationType OperationType { get; }
        public IOperation Operation { get; }
        public int[] Regions { get; }
    }
}

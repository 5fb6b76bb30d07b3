// Stand-in for the programmer SDK's AlgoFoundation, which can't be had: the error codes, the attributes
// that describe an algo's parameters to the host, and the memory region base class.
using System;
using System.Collections.Generic;
using DataIO.Viper.DriverInterface;
using DataIO.Viper.DriverInterface.Driver;

namespace AlgoFoundation
{
    public enum ErrorCodes
    {
        ProgOk = 0,
        GenericError = 1,
        ERR_GENERALERROR = 2,
        EraseFail = 0x10,
        BlankCheckFail = 0x11,
        ProgFail = 0x12,
        VerifyFail = 0x13,
        BadCrc = 0x14,
        BadDut = 0x20,
        ChipIdFail = 0x21,
        PhyUnknownFailure = 0x30,
        Algo_FactoryOverflow = 0x40,
        ALGO_FLASH_ERASE_COMMAND_FAILED = 0x50,
        ALGO_WRITE_FLASH_COMMAND_FAILED = 0x51,
        ALGO_READ_FLASH_COMMAND_FAILED = 0x52,
        ALGO_VERIFY_FLASH_COMMAND_FAILED = 0x53,
        Tc3xx_DeviceErrorCode = -0x100,
        Tc3xx_StatusTimeout = -0x101,
        Tc3xx_StatusBufferSizeError = -0x102,
        Tc3xx_StatusProtectionError = -0x103,
        Tc3xx_StatusPasswordTransmissionError = -0x104,
        Tc3xx_InvalidErrorCode = -0x105,
    }

    public enum ConfigurationAccess
    {
        ReadWrite,
        ReadOnly,
        Advanced,
        Public,
    }

    public enum ConfigurationPresentation
    {
        Default,
        Hexadecimal,
        Hex = Hexadecimal,
        CheckBox,
        Checkbox = CheckBox,
    }

    public enum Condition
    {
        Equal,
        Equals = Equal,
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ConfigurableAttribute : Attribute
    {
        public ConfigurableAttribute(string displayName, ConfigurationAccess access, string description = null,
            ConfigurationPresentation presentation = ConfigurationPresentation.Default)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class DependentConfigurableAttribute : Attribute
    {
        public DependentConfigurableAttribute(string displayName, Condition condition, object value)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ProcessAttributes : Attribute
    {
        public ProcessAttributes(string displayName, string description, Type valueType)
        {
        }
    }

    /// <summary>
    /// A memory region of the device: numSlices slices of SliceSizeBytes from MemoryMapOffset on.
    /// </summary>
    public class MemoryRegionV4 : IMemoryRegion
    {
        public MemoryRegionV4(string name, long numSlices, long sliceSizeBytes, long startSlice, byte blankState,
            long pageSizeBytes, bool isReadOnly, long memoryMapOffset, IDictionary<string, string> regionFeature)
        {
            Name = name;
            ByteLength = numSlices * sliceSizeBytes;
            SliceSizeBytes = sliceSizeBytes;
            BlankState = blankState;
            MemoryMapOffset = memoryMapOffset;
        }

        public string Name { get; }
        public long ByteLength { get; }
        public long SliceSizeBytes { get; }
        public byte BlankState { get; }
        public long MemoryMapOffset { get; }
        public IList<IOperation> Operations { get; } = new List<IOperation>();
    }
}

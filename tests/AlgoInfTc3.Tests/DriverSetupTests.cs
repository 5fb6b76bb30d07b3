/*
 * Checks how AlgoTc3 sets itself up with no device attached. InitAlgo creates the algo with a job
 * process, lets a test set parameters, and only then calls Init, because Init builds the regions
 * and operations from those parameters. The tests cover the region list and sizes that follow the
 * sector counts, the operation names, Put's answers, the operation queue built for each flow, job
 * and set of enabled regions, and the byte code chosen for each Aurix generation.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using AlgoBase;
using AlgoDapDesignInfAurix;
using AlgoFoundation;
using AlgoInfTc3;
using DataIO.Viper.DriverBase.Driver;
using DataIO.Viper.DriverInterface.Driver;
using ViperExceptions;
using Xunit;

namespace AlgoInfTc3.Tests
{
    public class DriverSetupTests
    {
        /// <summary>
        /// No FpgaApi is set here, so none of these tests run an operation against a device.
        /// </summary>
        private static AlgoTc3 InitAlgo(Enum jobProcess, Action<AlgoTc3> setParameters = null)
        {
            var algo = new AlgoTc3 { DutId = 1, JobProcessEnum = jobProcess };
            setParameters?.Invoke(algo);
            algo.Init();
            return algo;
        }

        [Fact]
        public void Init_BuildsOperationsAndRegionsFollowingTheSectorCounts()
        {
            var algo = InitAlgo(JobProgVerifyProcess.DeviceProgrammingVerify);
            var names = algo.MemoryRegions.Select(r => r.Name).ToList();

            // Cached PFLASH regions come first, then uncached PFLASH, then DFLASH; the default
            // sector counts give 46 regions in all.
            Assert.Equal(new[] { "PFLASH0 cached", "PFLASH1 cached", "PFLASH0", "PFLASH1", "DFLASH0", "DFLASH1" }, names.Take(6));
            Assert.Equal(46, names.Count);
            // 128 sectors of 16384 bytes make PFLASH1 2 MiB (2097152 bytes).
            Assert.Equal(128 * 16384, algo.Pflash1.ByteLength);
            // Every region offers exactly Program, Read and Verify, in that order.
            Assert.All(algo.MemoryRegions, r => Assert.Equal(new[] { "Program", "Read", "Verify" }, r.Operations.Select(o => o.Name)));
            Assert.Equal(new[] { "Setup MicroBlaze support", "Unlock Device", "ID Check" }, algo.PreRegionOperations.Select(o => o.Name));
            var errors = new Collection<DriverValidationError>();
            // Validate takes the error collection by ref and returns true for the default setup.
            Assert.True(algo.Validate(ref errors));

            // Zero PFLASH1 sectors drop PFLASH1, and 64 PFLASH2 sectors add PFLASH2 and its cached
            // twin, sized 64 × 16384 = 1 MiB.
            var withPflash2 = InitAlgo(JobProgVerifyProcess.DeviceProgrammingVerify, a => { a.Pflash1NumOfSectors = 0; a.Pflash2NumOfSectors = 64; });
            names = withPflash2.MemoryRegions.Select(r => r.Name).ToList();
            Assert.Contains("PFLASH2", names);
            Assert.Contains("PFLASH2 cached", names);
            Assert.DoesNotContain("PFLASH1", names);
            Assert.Equal(64 * 16384, withPflash2.Pflash2.ByteLength);
        }

        [Fact]
        public void Put_AnswersOkOnlyForReadAndLfm()
        {
            var algo = InitAlgo(JobProgVerifyProcess.DeviceProgrammingVerify);

            // Any command other than algo_read and algo_lfm gets the answer "unknown command"
            // rather than an exception.
            Assert.Equal("ok", algo.Put("algo_read"));
            Assert.Equal("ok", algo.Put("algo_lfm"));
            Assert.Equal("unknown command", algo.Put("algo_write"));
        }

        [Fact]
        public void ConstructOperationQueue_FollowsTheFlowAndTheJob()
        {
            var regions = new[] { 2 };
            // Builds a fresh algo for each call and keeps only the operation types of the queue,
            // in order.
            DriverOperationType[] Types(Enum process, ExecutionFlowType flow, int[] enabled) =>
                InitAlgo(process).ConstructOperationQueue(flow, enabled).Select(o => o.OperationType).ToArray();
            // Every queue starts with the three pre-region operations.
            var pre = Enumerable.Repeat(DriverOperationType.PreRegion, 3);

            // Programming with enabled regions adds erase, region selection and verify. With null
            // regions, only erase is added. A verify-only job adds just verify, and the erase flow
            // adds a blank check.
            Assert.Equal(pre.Concat(new[] { DriverOperationType.Erase, DriverOperationType.RegionSelection, DriverOperationType.Verify }),
                Types(JobProgVerifyProcessTc3.ProgrammingVerify, ExecutionFlowType.DriverExecuteFlow, regions));
            Assert.Equal(pre.Append(DriverOperationType.Erase),
                Types(JobProgVerifyProcessTc3.ProgrammingVerify, ExecutionFlowType.DriverExecuteFlow, null));
            Assert.Equal(pre.Append(DriverOperationType.Verify),
                Types(JobProgVerifyProcessTc3.VerifyOnly, ExecutionFlowType.DriverExecuteFlow, regions));
            Assert.Equal(pre.Append(DriverOperationType.BlankCheck),
                Types(JobProgVerifyProcessTc3.ProgrammingVerify, ExecutionFlowType.EraseFlow, regions));

            var algo = InitAlgo(JobProgVerifyProcessTc3.ProgrammingVerify);
            // The erase step carries the algo's own EraseOperation instance, and the region
            // selection step carries the enabled region indexes passed in.
            Assert.Same(algo.EraseOperation, algo.ConstructOperationQueue(ExecutionFlowType.DriverExecuteFlow, regions).ElementAt(3).Operation);
            Assert.Equal(regions, algo.ConstructOperationQueue(ExecutionFlowType.DriverExecuteFlow, regions).ElementAt(4).Regions);
            // In the erase flow, an empty array of enabled regions throws GenericError.
            var error = Assert.Throws<ViperException>(() => algo.ConstructOperationQueue(ExecutionFlowType.EraseFlow, new int[0]));
            Assert.Equal(ErrorCodes.GenericError, error.ErrorCode);
        }

        [Fact]
        public void GetByteCode_GivesTheByteCodeOfTheAurixGeneration()
        {
            // Null for the first constructor argument is enough for GetByteCode; each generation
            // gives its own non-empty code.
            var aurix2 = new AlgoDapDesignAurix(null, AlgoDapDesignAurix.AurixGen.Aurix2G).GetByteCode();
            var aurix3 = new AlgoDapDesignAurix(null, AlgoDapDesignAurix.AurixGen.Aurix3G).GetByteCode();

            Assert.NotEmpty(aurix2);
            Assert.NotEmpty(aurix3);
            Assert.NotEqual(aurix2, aurix3);
            // Generation value 4 has no byte code, and GetByteCode throws ERR_GENERALERROR.
            var error = Assert.Throws<ViperException>(() => new AlgoDapDesignAurix(null, (AlgoDapDesignAurix.AurixGen)4).GetByteCode());
            Assert.Equal(ErrorCodes.ERR_GENERALERROR, error.ErrorCode);
        }
    }
}

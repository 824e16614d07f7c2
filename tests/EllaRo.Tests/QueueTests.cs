/*
 * Checks, for each of the three driver types, the memory regions Init builds and the steps
 * ConstructOperationQueue returns for each job and flow. Both are rendered as comma-separated
 * strings so each case is one string comparison. Driver maps a test name to a type and creates it
 * with its parameterless constructor. A step with no regions prints as its operation name, and any
 * other step prints as its step type plus the region indexes it keeps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataIO.Viper.DriverInterface.Driver;
using Xunit;

namespace EllaRo.Tests
{
    /// <summary> Each driver's regions after Init, and the steps it queues for each job and flow. </summary>
    public class QueueTests
    {
        /// <summary>
        /// In each queue checked here, Setup comes before the job's own steps. Job 4 adds Files
        /// before it and Post at the end.
        /// </summary>
        private const string Setup = "Micro Blaze Setup, JTAG to SWD initialization, Read Silicon ID";
        private const string Files = "PSOC 6 SentriX Setup, Read CY_AUTH file, Read ROT_AUTH file, Read PROV_REQ file, Read IMAGE_CERT file, Read ENTRANCE_EXAM file, Read OEM private Group Key file";
        private const string Post = "Create rot_cmd, Receive and Process dev_rsp.jwt, Generate Certificate for DEV_PUB_KEY, Create prov_cmd";

        /// <summary>
        /// This is indexed by step.Type cast to int, so the order must follow the enum's underlying
        /// values.
        /// </summary>
        private static readonly string[] StepTypes = { "Run", "Erase", "Program", "Verify", "ReProgram", "Special" };

        internal static EllaRo Driver(string name)
        {
            // An unknown name throws KeyNotFoundException. The cast requires each listed type to
            // derive from EllaRo.
            var driver = (EllaRo)Activator.CreateInstance(new Dictionary<string, Type>
            {
                { "EllaRo", typeof(EllaRo) }, { "EllaRoX5", typeof(CY8C6xx5.EllaRoX5) }, { "EllaRoX6X7", typeof(CY8C6xx6_CY8C6007.EllaRoX6X7) },
            }[name]);
            return driver;
        }

        [Theory]
        [InlineData("EllaRo", "MAIN FLASH@10000000x4096, WFLASH@14000000x64, CHECKSUM@90300000x2, METADATA@90500000x12")]
        [InlineData("EllaRoX5", "MAIN FLASH@10000000x1024, CHECKSUM@90300000x2, METADATA@90500000x12")]
        [InlineData("EllaRoX6X7", "MAIN FLASH@10000000x2048, WFLASH@14000000x64, CHECKSUM@90300000x2, METADATA@90500000x12")]
        public void InitBuildsTheRegionsOfThePart(string driverName, string regions)
        {
            EllaRo driver = Driver(driverName);
            driver.Init();
            // Each region prints as name@start address in 8 uppercase hex digits, followed by x
            // and the slice count.
            Assert.Equal(regions, string.Join(", ", driver.MemoryRegions.Select(r => $"{r.Name}@{r.StartAddress:X8}x{r.NumberOfSlices}")));
        }

        [Theory]
        [InlineData("EllaRo", 0, 0, Setup + ", Erase Flash, Program[0 1 2 3], Verify[0 1 2 3]")]
        [InlineData("EllaRo", 1, 0, Setup + ", Verify[0 1 2 3]")]
        [InlineData("EllaRo", 10, 0, Setup + ", Erase Flash")]
        [InlineData("EllaRo", 4, 0, Files + ", " + Setup + ", Erase Flash, Processing Entrance Exam file, Program[0 1 2 3], Verify[0 1 2 3], " + Post)]
        [InlineData("EllaRo", 0, 1, Setup + ", ReProgram[0 1 2 3]")]
        [InlineData("EllaRoX5", 0, 0, Setup + ", Erase Flash, Program[0], Verify[0]")]
        [InlineData("EllaRoX5", 1, 0, Setup + ", Verify[0]")]
        [InlineData("EllaRoX5", 10, 0, Setup + ", Erase Flash")]
        [InlineData("EllaRoX5", 4, 0, Files + ", " + Setup + ", Erase Flash, Processing Entrance Exam file, Program[0], Verify[0], " + Post)]
        [InlineData("EllaRoX5", 0, 1, Setup + ", Special[0 1 2 3]")]
        [InlineData("EllaRoX6X7", 0, 0, Setup + ", Erase Flash, Program[0], Verify[0]")]
        [InlineData("EllaRoX6X7", 1, 0, Setup + ", Verify[0]")]
        [InlineData("EllaRoX6X7", 10, 0, Setup + ", Erase Flash")]
        [InlineData("EllaRoX6X7", 4, 0, Files + ", " + Setup + ", Erase Flash, Processing Entrance Exam file, Program[0], Verify[0], " + Post)]
        [InlineData("EllaRoX6X7", 0, 1, Setup + ", Verify[0 1 2 3]")]
        public void QueueFollowsTheJobAndFlow(string driverName, int job, int flow, string steps)
        {
            EllaRo driver = Driver(driverName);
            // The job number is cast straight to the enum, so the rows for 0, 1, 4 and 10 depend
            // on those underlying values.
            driver.JobProcessEnum = (EllaRo.JobProgVerifyProcessBriteroPsoc6)job;
            driver.Init();
            // All four region indexes are offered, and each step shows which ones it keeps. For
            // example, EllaRoX5 programs only region 0, but its flow-1 Special step lists all
            // four.
            var queue = driver.ConstructOperationQueue((ExecutionFlowType)flow, new[] { 0, 1, 2, 3 });
            Assert.Equal(steps, string.Join(", ", queue.Select(step => step.Regions == null ? step.Operation.Name : $"{StepTypes[(int)step.Type]}[{string.Join(" ", step.Regions)}]")));
        }
    }
}

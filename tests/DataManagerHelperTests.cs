/*
 * Drives DataManagerHelper the way Edge.js does: each input is a string-keyed dictionary, a JS
 * integer arrives as a boxed Int32 and a JS array as object[]. The tables are static, so every
 * test uses its own indexes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RENRIVAN.DataManager.DataSheet;
using RENRIVAN.DataManager.IFOFile;
using Xunit;

namespace RENRIVAN.Framework.Edge.Tests
{
    public class DataManagerHelperTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so this helper is new per test, yet the
        /// tests still avoid shared indexes.
        /// </summary>
        private DataManagerHelper mHelper = new DataManagerHelper();

        /// <summary>
        /// resource_name starts null so the plain sheet proxy is expected unless a test sets it,
        /// and method_args is empty, so called methods take no arguments.
        /// </summary>
        private static Dictionary<string, object> Assoc(string className, int index, string methodName = null)
        {
            return new Dictionary<string, object>
            {
                { "class_name", className }, { "index", index }, { "resource_name", null },
                { "data_root_dir_name", "data" }, { "method_name", methodName }, { "method_args", new object[] { } },
            };
        }

        [Fact]
        public async Task InitInstanceCompletesWithNull()
        {
            Assert.Null(await mHelper.InitInstance(Assoc("DataSheetProxy", 0)));
        }

        [Fact]
        public async Task CreatePicksTheProxyByClassAndResourceName()
        {
            // "sheet.EVDT" ends in .evdt ignoring case, so the enhanced proxy is expected;
            // creation answers with the index it was stored under.
            Dictionary<string, object> enhanced = Assoc("DataSheetProxy", 101, "GetType");
            enhanced["resource_name"] = "sheet.EVDT";
            Assert.Equal(101, await mHelper.CreateCLRInstance(enhanced));
            Assert.Equal(typeof(ExtVDTDataSheetProxy), await mHelper.CallCLRMethod(enhanced));

            Assert.Equal(102, await mHelper.CreateCLRInstance(Assoc("DataSheetProxy", 102)));
            Assert.Equal(typeof(VDTDataSheetProxy), await mHelper.CallCLRMethod(Assoc("DataSheetProxy", 102, "GetType")));

            // Index 101 is reused under another class and still succeeds, so indexes are kept
            // apart per class.
            Assert.Equal(101, await mHelper.CreateCLRInstance(Assoc("IFOFileProxy", 101)));
            Assert.Equal(typeof(IFOFileProxy), await mHelper.CallCLRMethod(Assoc("IFOFileProxy", 101, "GetType")));

            // An unknown class makes creation return -1, whereas calling or disposing one throws.
            Assert.Equal(-1, await mHelper.CreateCLRInstance(Assoc("OtherProxy", 103)));
        }

        [Fact]
        public async Task CallAndDisposeReturnTheProxysResults()
        {
            await mHelper.CreateCLRInstance(Assoc("DataSheetProxy", 201));
            // The method has already released the resource, so the helper's own dispose gets
            // false, showing it reaches the same object and passes back its result.
            Assert.Equal(true, await mHelper.CallCLRMethod(Assoc("DataSheetProxy", 201, "DisposeResource")));
            Assert.Equal(false, await mHelper.DisposeCLRInstance(Assoc("DataSheetProxy", 201)));

            await mHelper.CreateCLRInstance(Assoc("IFOFileProxy", 201));
            // The settings-file proxy has nothing to release, so its dispose result is null.
            Assert.Null(await mHelper.DisposeCLRInstance(Assoc("IFOFileProxy", 201)));

            // Disposing removes the entry, so later use of that index fails with "index:201".
            Exception e = await Assert.ThrowsAsync<Exception>(() => mHelper.DisposeCLRInstance(Assoc("DataSheetProxy", 201)));
            Assert.Equal("index:201", e.Message);
            e = await Assert.ThrowsAsync<Exception>(() => mHelper.CallCLRMethod(Assoc("IFOFileProxy", 201, "GetType")));
            Assert.Equal("index:201", e.Message);
        }

        [Fact]
        public async Task UnsupportedClassFails()
        {
            await Assert.ThrowsAsync<ArgumentException>(() => mHelper.CallCLRMethod(Assoc("OtherProxy", 301, "GetType")));
            await Assert.ThrowsAsync<ArgumentException>(() => mHelper.DisposeCLRInstance(Assoc("OtherProxy", 301)));
        }
    }
}

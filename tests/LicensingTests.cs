/*
 * Checks the licensing client in four cases: with no stored licence, with a licence whose
 * signature does not verify, with the action throttler, and when starting the updater. The class
 * is in the "root" collection, so all its tests share one TestRoot and its temporary folder. The
 * licence tests write to the static UserLicenseSetting.My and set it back to null in a finally
 * block, because the no-licence test expects nothing to be stored.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using Brisania.Licensing.Common.Client;
using Brisania.Licensing.Common.Client.Infrastructure;
using Brisania.Licensing.Common.Utils;
using Brisania.Licensing.Common.Utils.Exceptions;
using Microsoft.CSharp;
using Xunit;
using Contracts = Brisania.Licensing.LicenseServerClient.LicenseServer;

namespace Tests
{
    [Collection("root")]
    public class LicensingTests
    {
        /// <summary>
        /// The shared fixture, used here only to place the updater and its output file under the
        /// temporary root.
        /// </summary>
        private readonly TestRoot _root;

        public LicensingTests(TestRoot root)
        {
            _root = root;
        }

        /// <summary>
        /// A licence as the server sends it, with a public key and a signature that does not belong to it
        /// </summary>
        internal static Contracts.License UnsignedLicense(string serial, DateTime validUntil)
        {
            // A fresh 1024-bit key gives a well-formed public key, and 128 zero bytes is the
            // length of a 1024-bit signature, so the licence is well-shaped but cannot verify.
            using (var rsa = new RSACryptoServiceProvider(1024))
            {
                return new Contracts.License
                {
                    Result = new Contracts.ClientLicense
                    {
                        Serial = serial,
                        Products = new[] { new Contracts.LicenseProduct { ProductCode = "Prod", Product = "Product", ValidUntil = validUntil } },
                        Modules = new[] { new Contracts.LicenseModule { ProductCode = "Prod", ModuleCode = "Mod", Module = "Module", ValidUntil = validUntil } }
                    },
                    PublicParameters = rsa.ExportParameters(false),
                    Signature = new byte[128]
                };
            }
        }

        [Fact]
        public void NoLicenseIsMissingAndAuthorizesNothing()
        {
            // Passes only while no test has left a licence behind.
            Assert.Throws<MissingLicenseException>(() => Licensing.GetLicensedModules("Prod"));
            Assert.False(Licensing.GetModuleIsAuthorized(Licensing.GeneralAccessCode));
            Assert.False(LicenseSetting.HasActiveLicense);
            Assert.Null(LicenseSetting.GetLicenseProducts());
        }

        [Fact]
        public void LicenseWhoseSignatureDoesNotVerifyIsInvalid()
        {
            // The serial uses the licence code~username form, and the licence runs 30 more days,
            // so its dates are current.
            UserLicenseSetting.My.License = UnsignedLicense("LICENSECODE~domain\\user", DateTime.Today.AddDays(30));
            try
            {
                Assert.Throws<InvalidLicenseException>(() => Licensing.GetLicensedModules("Prod"));
            }
            finally
            {
                // Cleared even when the assertion fails, so later tests in the collection see no
                // licence.
                UserLicenseSetting.My.License = null;
            }
        }

        [Fact]
        public void ThrottlerRunsAtMostItsCountAtOnceAndQueuesTheRest()
        {
            // Two slots for three actions, so exactly one action has to wait.
            var throttler = new ConcurrentActionThrottler(2);
            var release = new ManualResetEventSlim();
            int running = 0, mostRunning = 0;
            // Every action blocks on release, so the first two hold both slots until the test sets
            // it.
            ThrottledAction[] actions = Enumerable.Range(0, 3).Select(x => throttler.Execute(() =>
            {
                int now = Interlocked.Increment(ref running);
                // The lock makes the read, compare and write of mostRunning one step, so two
                // threads cannot both read the old maximum and lose a value.
                lock (throttler)
                {
                    mostRunning = Math.Max(mostRunning, now);
                }
                release.Wait();
                Interlocked.Decrement(ref running);
            })).ToArray();

            // Checked before release is set, while both slots are still held.
            Assert.Equal(ThrottledActionState.Queued, actions[2].State);
            release.Set();
            // Waits at most 5000 ms for the two running actions to finish and the queued one to
            // run.
            SpinWait.SpinUntil(() => actions.All(x => x.IsExecuted), 5000);
            Assert.All(actions, x => Assert.True(x.IsExecuted));
            // A value of 2 shows the cap held and both slots were used at once.
            Assert.Equal(2, mostRunning);
        }

        [Fact]
        public void StartUpdaterProcessStartsTheUpdaterWithTheCommandLineOfItsFlags()
        {
            string updater = Path.Combine(_root.Root, "Updater");
            Directory.CreateDirectory(updater);
            string recorded = Path.Combine(_root.Root, "args.txt");
            // Compiles a small program that writes its arguments, joined by "|", to args.txt, so
            // the updater's command line can be read back.
            var parameters = new CompilerParameters { GenerateExecutable = true, OutputAssembly = Path.Combine(updater, "Recorder.exe") };
            CompilerResults compiled = new CSharpCodeProvider().CompileAssemblyFromSource(parameters,
                "class P { static void Main(string[] a) { System.IO.File.WriteAllText(@\"" + recorded + "\", string.Join(\"|\", a)); } }");
            Assert.Empty(compiled.Errors);

            // With no flags set, no process is started.
            Assert.Null(Licensing.StartUpdaterProcess());
            using (var process = Licensing.StartUpdaterProcess(updateSoftware: true, updateProductCode: "Prod", forceUpdate: true, restartAfterUpdateSelf: false))
            {
                process.WaitForExit();
            }
            // updateSoftware gives /update followed by the product code, forceUpdate gives
            // /forceupdate, and restartAfterUpdateSelf false gives /norestartselfafterupdate.
            Assert.Equal("/update|Prod|/forceupdate|/norestartselfafterupdate", File.ReadAllText(recorded));
            using (var process = Licensing.StartUpdaterProcess(updateLicenseOnly: true))
            {
                process.WaitForExit();
            }
            // WriteAllText replaces the earlier arguments, so the file holds only this run's
            // single flag.
            Assert.Equal("/updatelicense", File.ReadAllText(recorded));
            File.Delete(parameters.OutputAssembly);
        }
    }
}

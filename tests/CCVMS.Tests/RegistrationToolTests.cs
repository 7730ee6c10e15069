/*
 * Runs the built registration tool under mono against an isolated registry folder and checks what
 * it prints and what it writes; one test instead loads the tool in-process and calls its private
 * static SetPath by reflection. ToolFolder works out the tool's bin folder from the test
 * assembly's own configuration folder and the solution root. RunTool points the child's registry
 * at the caller's folder through MONO_REGISTRY_PATH. The test then reads the values back through
 * Registry.LocalMachine, so it relies on IsolatedRegistry.Ensure returning the folder this process
 * uses as well.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using Xunit;

namespace CCVMS.Tests
{
    /// <summary>Runs the built registration tool (004) as a process, as a user does.</summary>
    public class RegistrationToolTests
    {
        /// <summary>
        /// Key the tool looks for. The tests create it, or leave it absent, and expect the tool's
        /// messages to quote it word for word.
        /// </summary>
        private const string BaseKey = @"SOFTWARE\Wow6432Node\Cardax\Command Centre FT";
        private const string ValueName = "VxSDK CCVMS Integration";
        /// <summary>
        /// Data the tool must write under ValueName in both the DVRLive and DVRStored subkeys.
        /// </summary>
        private const string Guid001 = "{ED93C8E1-6456-424F-9A67-632075FB894B}";

        /// <summary>
        /// The test assembly sits in bin/&lt;Configuration&gt;/net48, so the parent folder's name
        /// is the configuration. For example, bin/Debug/net48 gives Debug, and the tool is then
        /// looked for in 004_RegisterVxIntegration/bin/Debug under the solution root.
        /// </summary>
        private static string ToolFolder()
        {
            // The tests' own build configuration (…/bin/<Configuration>/net48/) names the tool's.
            string testDir = Path.GetDirectoryName(typeof(RegistrationToolTests).Assembly.Location);
            string configuration = new DirectoryInfo(testDir).Parent.Name;
            string dir = testDir;
            // Walks up from the test folder until it reaches the folder holding CCVMS.slnx. Past
            // the root, GetDirectoryName returns null and Path.Combine throws.
            while (!File.Exists(Path.Combine(dir, "CCVMS.slnx")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            return Path.Combine(dir, "004_RegisterVxIntegration", "bin", configuration);
        }

        private static string RunTool(string registryPath, params string[] args)
        {
            string folder = ToolFolder();
            // Arguments are joined with single spaces and not quoted. The working directory is the
            // tool's own folder, so its relative paths resolve there.
            var start = new ProcessStartInfo("mono", "RegisterVxIntegration.exe " + string.Join(" ", args))
            {
                WorkingDirectory = folder,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            // The child gets its registry from the folder passed in, so the test can choose a
            // prepared or an empty registry.
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = registryPath;
            // Lets Mono resolve the tool's backslash paths and any case differences in file names.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var process = Process.Start(start))
            {
                // Closing input means any read of standard input by the tool gets end of stream
                // instead of blocking the test.
                process.StandardInput.Close();
                // Output is read to the end before the wait, so the child cannot stall on a full
                // pipe. A run longer than 60 seconds fails the test.
                string output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(60000));
                return output;
            }
        }

        [Fact]
        public void WritesBothValuesAndGoesOnToRegisterTheIntegration()
        {
            // Creating the base key is what lets the tool write the two lists. The /Debug run that
            // follows reuses the same registry.
            string registry = IsolatedRegistry.Ensure();
            Registry.LocalMachine.CreateSubKey(BaseKey).Close();

            string output = RunTool(registry);
            string debugOutput = RunTool(registry, "/Debug");

            Assert.Contains(ValueName + " added in registry path:" + BaseKey + @"\DVRLive", output);
            Assert.Contains(ValueName + " added in registry path:" + BaseKey + @"\DVRStored", output);
            // Both subkeys must hold Guid001 under ValueName.
            foreach (string list in new[] { "DVRLive", "DVRStored" })
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(BaseKey + @"\" + list))
                {
                    Assert.Equal(Guid001, key.GetValue(ValueName));
                }
            }
            // Registration is attempted from the Release folder, or the Debug one with /Debug.
            Assert.Contains(@"CCVMSVxSDKIntegration\bin\x86\Release\CCVMSVxSDKIntegration.dll", output);
            Assert.Contains(@"CCVMSVxSDKIntegration\bin\x86\Debug\CCVMSVxSDKIntegration.dll", debugOutput);
            // Rules out the path where the base key was missing.
            Assert.DoesNotContain("Skipped registering", output);
            // 001's build is found and loaded there; Mono's RegistrationServices then reports itself
            // as not implemented, which the tool's own catch prints.
            Assert.Matches("registered succesfully!|The method or operation is not implemented.", output);
        }

        [Fact]
        public void TheIntegrationFolderOnPathIsTheOneBesideTheTool()
        {
            // The tool's assembly is loaded into the test process, so SetPath changes this
            // process's PATH.
            Type program = Assembly.LoadFrom(Path.Combine(ToolFolder(), "RegisterVxIntegration.exe")).GetType("RegisterVxIntegration.Program");
            string previousPath = Environment.GetEnvironmentVariable("PATH");
            string previousDirectory = Directory.GetCurrentDirectory();
            try
            {
                // Started from another working directory.
                Directory.SetCurrentDirectory(Path.GetTempPath());
                // A relative folder, with the working directory moved to temp. A result rooted at
                // the tool's folder therefore cannot come from resolving against the current
                // directory.
                program.GetMethod("SetPath", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { @".\CCVMSVxSDKIntegration\bin\x86\Release\" });

                // The folder SetPath adds must start with the tool's own directory and be placed
                // first on PATH.
                Assert.StartsWith(Path.GetDirectoryName(program.Assembly.Location), Environment.GetEnvironmentVariable("PATH"));
            }
            finally
            {
                // PATH and the current directory are process-wide, so both are put back for the
                // other tests.
                Directory.SetCurrentDirectory(previousDirectory);
                Environment.SetEnvironmentVariable("PATH", previousPath);
            }
        }

        [Fact]
        public void WithoutTheHostsKeyItSaysSoAndWritesNothing()
        {
            // A fresh folder with no keys at all, so the base key is missing.
            string registry = IsolatedRegistry.NewFolder();

            string output = RunTool(registry);

            Assert.Contains("Specified key:" + BaseKey + " not found in registry", output);
            Assert.Contains("Skipped registering dll because of missing registry entry.", output);
            // Mono keeps a key's values in a values.xml file. Finding none anywhere under the
            // folder means the tool stored no value.
            Assert.Empty(Directory.GetFiles(registry, "values.xml", SearchOption.AllDirectories));
        }
    }
}

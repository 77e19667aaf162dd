/*
 * Tests how TitanProcess finds Titan through ShellManager.Programs and runs it: the exit code is
 * kept, a missing program is not started, and key injection needs a connection.
 */
using System;
using Weltezo.Shell;
using Xunit;

namespace Weltezo.Tests
{
    /// <summary>
    /// 019: Titan is found through the shell's program list and run as a process (a shell
    /// stands in for Titan.exe).
    /// </summary>
    public class ShellTests
    {
        [Fact]
        public void TitanStartsFromTheProgramListAndKeepsItsExitCode()
        {
            // Setting Programs to null makes the getter give a default list, which includes an
            // entry with the value BaseDir.
            ShellManager.Programs = null;
            Assert.Contains(ShellManager.Programs, p => p.Name == "Obvolin USB" && p.Value == "BaseDir");

            // %SHELL_TEST_BIN% in the second Filename expands to /bin/sh. The first entry's file
            // does not exist, and the exit code of 3 shows that sh is what ran.
            Environment.SetEnvironmentVariable("SHELL_TEST_BIN", "/bin");
            ShellManager.Programs = new ProgramDefinitionList
            {
                new ProgramDefinition { Name = "Titan", Filename = "/nonexistent/Titan.exe" },
                new ProgramDefinition { Name = "Titan", Filename = "%SHELL_TEST_BIN%/sh" },
            };
            var titan = new TitanProcess();
            Assert.Equal(3, titan.StartAndWait("-c \"exit 3\"", 10000));
            Assert.True(titan.HasExited());
            Assert.Equal(3, titan.WaitForExit());
        }

        [Fact]
        public void MissingProgramIsNotStartedAndKeysNeedAConnection()
        {
            ShellManager.Programs = new ProgramDefinitionList { new ProgramDefinition { Name = "Titan", Key = @"SOFTWARE\Weltezo\NotInstalled" } };
            // A definition naming only a registry key that is not there gives -1 without starting
            // a process.
            Assert.Equal(-1, new TitanProcess().StartAndWait(""));
            Assert.Throws<InvalidOperationException>(() => new VirtualKeyInjector().InjectKeyswitch(VirtualKeyInjector.KeyswitchPosition.System));
        }
    }
}

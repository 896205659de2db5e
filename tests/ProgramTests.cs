/*
 * These tests run the built program as a separate dotnet process in a fresh temporary folder and
 * check its console output and log file. Each test creates a folder holding a small input file,
 * then calls Run with the program's arguments. Putting the stub folder on PATH, or leaving it off,
 * decides between a printed launch line and a logged process error.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace scp2_upl.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void UploadStartsDlookupWithItsCodes()
        {
            string output = Run(NewFolder(), true, "/b19200", "/p5", "plik.txt");
            // Port 5 comes from /p5, and speed code 4 is what the rate table below expects for
            // 19200.
            Assert.Contains("Dlookup: file=plik.txt port=5 speed=4 interface=2 show=1 size=4", output);
        }

        [Theory]
        [InlineData("115200", 1)]
        [InlineData("57600", 2)]
        [InlineData("38400", 3)]
        [InlineData("19200", 4)]
        [InlineData("9600", 5)]
        [InlineData("4800", 1)]
        public void RateGivesItsSpeedCode(string rate, int code)
        {
            // The spaces around the match stop, for example, speed=1 from matching inside a longer
            // number. The 4800 row expects code 1, the same as 115200.
            Assert.Contains(" speed=" + code + " ", Run(NewFolder(), true, "/b" + rate, "/p5", "plik.txt"));
        }

        [Fact]
        public void BadParametersStopBeforeUpload()
        {
            // Only two of the three required parameters are given, so the usage message is
            // expected.
            string usage = Run(NewFolder(), true, "/b19200", "plik.txt");
            Assert.Contains("Program wymaga 3 parametrów.", usage);
            string refused = Run(NewFolder(), true, "/bxx", "/pyy", "plik.txt");
            Assert.Contains("Wartość parametru /b musi być liczbą !", refused);
            Assert.Contains("Błędne parametry, przerywam pracę !", refused);
            // Joining both outputs checks that neither run reached the launch.
            Assert.DoesNotContain("Dlookup:", usage + refused);
        }

        [Fact]
        public void MissingDlookupIsLogged()
        {
            string output = Run(NewFolder(), false, "/b19200", "/p5", "plik.txt");
            Assert.Contains("Błąd procesu=", output);
            // Without the stub the launch fails, and the log lists the arguments in order: file,
            // port, speed, interface and show.
            Assert.Contains("Argumenty=plik.txt,5,4,2,1", output);
        }

        [Fact]
        public void LogKeepsEachRunUnderItsOwnTimestamp()
        {
            string dir = NewFolder();
            Run(dir, true, "/b19200", "/p5", "plik.txt");
            Run(dir, true, "/b9600", "/p3", "plik.txt");
            string log = File.ReadAllText(Path.Combine(dir, "scp2_upl_log.txt"));
            // Both runs share one folder, so the log builds up, and exactly two timestamps must
            // appear.
            Assert.Equal(2, Regex.Matches(log, @"\d\d-\d\d-\d{4} \d\d:\d\d:\d\d").Count);
            // The header lines end in CRLF, but the line after the second '>' ends in LF alone.
            // The port 5 entry must come before the port 3 entry.
            Assert.Matches(@"^>\r\n[\d-]+ [\d:]+\r\n>\n(?s).*Port='5'.*\n>\r\n[\d-]+ [\d:]+\r\n>\n.*Port='3'", log);
        }

        private static string NewFolder()
        {
            // A unique folder for each test keeps logs and inputs from mixing between tests.
            string dir = Directory.CreateTempSubdirectory("scp2_upl").FullName;
            File.WriteAllText(Path.Combine(dir, "plik.txt"), "dane");
            return dir;
        }

        // Runs the built program as users do, in dir, with stubs/Dlookup.exe on PATH when stub is set.
        private static string Run(string dir, bool stub, params string[] args)
        {
            ProcessStartInfo pi = new ProcessStartInfo("dotnet") { WorkingDirectory = dir, RedirectStandardOutput = true };
            pi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "scp2_upl.dll"));
            foreach (string arg in args)
                pi.ArgumentList.Add(arg);
            if (stub)
                pi.Environment["PATH"] = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../stubs")) + ":" + pi.Environment["PATH"];
            using (Process p = Process.Start(pi))
            {
                // Reading all output before WaitForExit stops the child from blocking on a full
                // pipe.
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }
    }
}

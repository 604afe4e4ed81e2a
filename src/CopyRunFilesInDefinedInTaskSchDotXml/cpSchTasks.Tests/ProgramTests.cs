/*
 * Tests run the copy program's own entry point in-process and check its exit code, the copied
 * files and the text it writes to standard output and standard error. Each test builds its inputs
 * in a fresh temporary directory: a listing file of "Task To Run:" lines, source files with known
 * contents and, where wanted, a destination directory. xUnit creates a new instance for each test,
 * so the temp directory and both captured writers are never shared between tests. Dispose removes
 * the directory afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace CopySchTasksRunFiles.Tests
{
    public class ProgramTests : IDisposable
    {
        string temp_dir = Directory.CreateTempSubdirectory("cpSchTasks").FullName;
        StringWriter out_writer = new StringWriter();
        StringWriter err_writer = new StringWriter();

        //run the program's own Main with the console swapped, returning its exit code
        int Run(params string[] args)
        {
            TextWriter old_out = Console.Out;
            TextWriter old_err = Console.Error;
            Console.SetOut(out_writer);
            Console.SetError(err_writer);
            try
            {
                // The arguments array is wrapped in an object array so it reaches Main as its one
                // string[] parameter; the cast expects Main to return int.
                return (int)Assembly.Load("cpSchTasks").EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                // Restoring in finally keeps later output out of this test's writers even when
                // Main throws.
                Console.SetOut(old_out);
                Console.SetError(old_err);
            }
        }

        //write a listing naming the given files on "Task To Run:" lines, as schtasks /query /fo LIST /v does
        string Listing(params string[] run_files)
        {
            string listing_file = Path.Combine(temp_dir, "tasks.txt");
            // The padding follows the column layout of the real listing, so the program's parsing
            // sees realistic spacing.
            File.WriteAllLines(listing_file, run_files.Select(run_file => "Task To Run:                          " + run_file));
            return listing_file;
        }

        string Source(string name)
        {
            string source_file = Path.Combine(temp_dir, name);
            File.WriteAllText(source_file, "contents of " + name);
            return source_file;
        }

        string Dest()
        {
            // Uses the same "dest" path that MissingDestPrintsErrorAndCopiesNothing leaves
            // uncreated.
            return Directory.CreateDirectory(Path.Combine(temp_dir, "dest")).FullName;
        }

        public void Dispose()
        {
            Directory.Delete(temp_dir, true);
        }

        [Fact]
        public void CopiesListedFilesAndWarnsAboutMissingOne()
        {
            string missing_file = Path.Combine(temp_dir, "missing.bat");
            // This covers a plain path, a missing file, a quoted path with a space and an
            // argument, and an unquoted path followed by an argument.
            string listing_file = Listing(Source("a.bat"), missing_file, Source("b.cmd"), "\"" + Source("c d.exe") + "\" /quiet", Source("e.bat") + " /now");
            string dest_dir = Dest();

            Assert.Equal(1, Run(listing_file, dest_dir));
            Assert.Equal("contents of a.bat", File.ReadAllText(Path.Combine(dest_dir, "a.bat")));
            Assert.Equal("contents of b.cmd", File.ReadAllText(Path.Combine(dest_dir, "b.cmd")));
            Assert.True(File.Exists(Path.Combine(dest_dir, "c d.exe")));
            Assert.True(File.Exists(Path.Combine(dest_dir, "e.bat")));
            Assert.Contains("WARNING:  File '" + missing_file + "' does not exist", out_writer.ToString());
        }

        [Fact]
        public void WrongArgumentCountPrintsUsage()
        {
            Assert.Equal(0, Run("tasks.txt"));
            Assert.StartsWith("USAGE:", out_writer.ToString());
        }

        [Fact]
        public void MissingDestPrintsErrorAndCopiesNothing()
        {
            string listing_file = Listing(Source("a.bat"));
            string dest_dir = Path.Combine(temp_dir, "dest");

            Assert.Equal(0, Run(listing_file, dest_dir));
            Assert.StartsWith("ERROR:", out_writer.ToString());
            Assert.False(Directory.Exists(dest_dir));
        }

        [Fact]
        public void FailedCopyWritesStandardError()
        {
            string listing_file = Listing(Source("a.bat"));
            string dest_dir = Dest();
            // A directory with the source file's name in the way makes the copy throw.
            Directory.CreateDirectory(Path.Combine(dest_dir, "a.bat"));

            Assert.Equal(0, Run(listing_file, dest_dir));
            Assert.Contains("EXCECPTION:", err_writer.ToString());
        }
    }
}

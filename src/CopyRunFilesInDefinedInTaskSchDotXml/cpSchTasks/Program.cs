/*
 * Scans a scheduled-task text listing line by line for "Task To Run:" entries. It pulls a file
 * path out of each entry and copies that file into a destination folder, overwriting any file
 * already there. Task files that are missing only produce a warning. Any exception stops the scan.
 */
using System;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;

namespace CopySchTasksRunFiles
{
    class Program
    {
        static int Main(string[] args)
        {
            int exit_code = 0;  //return a code of 1 if it worked, 0 if something was wrong


            // Exactly two arguments are required; any other count prints usage and returns 0.
            if (args.Count() == 2)
            {
                string sch_tasks_source_file = args[0];
                string dest_dir = args[1];

                //parse source file - looking for "Task To Run:" lines
                if (File.Exists(sch_tasks_source_file) && Directory.Exists(dest_dir))
                {
                    try
                    {
                        using (StreamReader reader = new StreamReader(sch_tasks_source_file))
                        {
                            string sTextLine = "";
                            // Case-sensitive match on "Task To Run:" with whitespace between the
                            // words, capturing the rest of the line after the separating
                            // whitespace.
                            string re_pattern = @"Task\sTo\sRun:\s+([^\r\n]+)";
                            Console.WriteLine("Copying run task files defined in scheduled task file '" + sch_tasks_source_file + "' to directory '" + dest_dir + "'");
                            while ((sTextLine = reader.ReadLine()) != null)
                            {
                                //look for the pattern - $(Task to Run:) path \r\n
                                Match re_matches = Regex.Match(sTextLine, re_pattern);
                                if (re_matches.Success)
                                {
                                    //parse out the path to the file
                                    string source_file = re_matches.Groups[1].Value.Trim();
                                    if (source_file.StartsWith("\""))
                                    {
                                        // For a quoted path, the text between the first pair of
                                        // quotes is kept, so "C:\a b\x.exe" /q yields C:\a
                                        // b\x.exe.
                                        source_file = source_file.Split('"')[1];
                                    }
                                    else if (!File.Exists(source_file))
                                    {
                                        // An unquoted value that is not itself an existing file is
                                        // cut at its first whitespace, dropping arguments:
                                        // C:\x.exe /q becomes C:\x.exe; an unquoted path
                                        // containing spaces is truncated the same way.
                                        source_file = source_file.Split()[0];
                                    }
                                    // Only the file name is kept, so tasks running same-named
                                    // files from different folders copy onto one destination file,
                                    // the last one winning.
                                    string dest_file = Path.Combine(dest_dir, Path.GetFileName(source_file));
                                    if (File.Exists(source_file))
                                    {
                                        File.Copy(source_file, dest_file, true);
                                        Console.WriteLine("Copied file '" + source_file + "'");
                                    }
                                    else
                                    {
                                        Console.WriteLine("WARNING:  File '" + source_file + "' does not exist");
                                    }
                                }
                            }
                            // Reached only after the whole listing is read, even if some task
                            // files were missing.
                            exit_code = 1;
                        }

                    }
                    catch (IOException ioe)
                    {
                        // A failed copy or read ends the loop; files already copied stay in place.
                        Console.Error.WriteLine("EXCECPTION:  " + ioe.GetType() + " MESSAGE:  " + ioe.Message);
                        exit_code = 0;
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine("UNHANDLED EXCECPTION:  " + e.GetType() + " MESSAGE:  " + e.Message);
                        exit_code = 0;
                    }
                }
                else
                {
                    Console.WriteLine("ERROR: The scheduled tasks source file or the destination does not exist");
                }

            }
            else
            {
                Console.WriteLine("USAGE:  " + AppDomain.CurrentDomain.FriendlyName + "   source_file_path   destination_path_of_task_files");
            }
            return exit_code;

        }
    }

}

/*
 * Starts windowless child processes without the shell, in three ways. The first runs a process to
 * completion and returns its standard output. The second feeds each output line to a callback that
 * can answer on standard input. The third hands the live process to the caller.
 */
using System;
using System.Diagnostics;

namespace DriverInstallLib
{
    internal class Runner
    {
        public static string Exec(string filename, string args)
        {
            var p = Process.Start(new ProcessStartInfo(filename)
            {
                Arguments = args,
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            // Reading to the end before waiting keeps a full output pipe from blocking the child
            // while the parent waits.
            var output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            p.Dispose();
            return output;
        }

        public static void Exec(string filename, string args, Func<string, string> outputAction)
        {
            var psi = new ProcessStartInfo(filename);
            psi.Arguments = args;
            psi.CreateNoWindow = true;
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
            psi.RedirectStandardInput = true;
            var process = new Process();
            process.StartInfo = psi;
            process.OutputDataReceived += (s, e) =>
            {
                if (e.Data != null)
                {
                    var ret = outputAction.Invoke(e.Data);
                    if (!string.IsNullOrEmpty(ret))
                    {
                        // A non-empty reply is written without a newline, so a child that reads
                        // whole lines needs the callback to supply one.
                        process.StandardInput.Write(ret);
                    }
                }
            };
            process.Start();
            process.BeginOutputReadLine();
            // Standard error is read and dropped, so heavy error output cannot fill its pipe and
            // stall the child.
            process.BeginErrorReadLine();
            // After asynchronous reads have begun, this wait also waits for both streams to end,
            // so no callback runs after Dispose.
            process.WaitForExit();
            process.Dispose();
        }

        /// <summary>
        /// The caller owns the returned process, must drain its output and error, and must dispose
        /// it.
        /// </summary>
        public static Process OpenProcess(string filename, string args)
        {
            var psi = new ProcessStartInfo(filename);
            psi.Arguments = args;
            psi.CreateNoWindow = true;
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
            psi.RedirectStandardInput = true;
            var process = new Process { StartInfo = psi };
            process.Start();
            return process;
        }
    }
}

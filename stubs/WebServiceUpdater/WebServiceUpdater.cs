// Stand-in for WebServiceUpdater.exe, the outside program the host (006) starts to install a
// downloaded setup of itself, with one argument "<service>|<setup file>|<timeout>|<retries>".
// It installs nothing: it records what it was asked to install, one line per call
// (time, service, setup file, whether the file exists and its size, timeout, retries), in
// WebServiceUpdater.log beside itself.
using System;
using System.IO;

namespace WebServiceUpdater
{
    static class Program
    {
        static int Main(string[] args)
        {
            string[] f = string.Join(" ", args).Split('|');
            if (f.Length < 4) { Console.Error.WriteLine("usage: WebServiceUpdater.exe <service>|<setup>|<timeout>|<retries>"); return 1; }
            FileInfo setup = new FileInfo(f[1]);
            string line = string.Join("\t", DateTime.Now.ToString("s"), f[0], f[1], setup.Exists ? setup.Length.ToString() : "missing", f[2], f[3]);
            File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WebServiceUpdater.log"), line + Environment.NewLine);
            return 0;
        }
    }
}

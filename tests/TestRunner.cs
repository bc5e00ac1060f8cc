using System;
using System.Reflection;

namespace DraveRel.Tests
{
    /// <summary>
    /// Runs NUnit's console runner in this process, so that the tests see this folder as
    /// Application.StartupPath and an entry assembly, as Finder needs.
    /// </summary>
    public static class TestRunner
    {
        [STAThread]
        public static int Main(string[] args)
        {
            string[] runnerArgs = new string[args.Length + 3];
            runnerArgs[0] = Assembly.GetExecutingAssembly().Location;
            runnerArgs[1] = "-domain=None";
            runnerArgs[2] = "-noshadow";
            args.CopyTo(runnerArgs, 3);
            return NUnit.ConsoleRunner.Runner.Main(runnerArgs);
        }
    }
}

using System;
using System.IO;
using System.Reflection;
using System.Xml;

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
            File.Delete("TestResult.xml");
            int result = NUnit.ConsoleRunner.Runner.Main(runnerArgs);
            if (File.Exists("TestResult.xml"))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load("TestResult.xml");
                XmlElement summary = doc.DocumentElement;
                int failed = Count(summary, "errors") + Count(summary, "failures");
                int passed = Count(summary, "total") - failed - Count(summary, "inconclusive");
                Console.WriteLine("Tests: {0} passed, {1} failed", passed, failed);
                if (passed == 0 && result == 0)
                {
                    result = 1;
                }
            }
            // Camera and stream threads of the last tests must not keep the process alive.
            Environment.Exit(result);
            return result;
        }

        static int Count(XmlElement summary, string attribute)
        {
            return int.Parse(summary.GetAttribute(attribute));
        }
    }
}

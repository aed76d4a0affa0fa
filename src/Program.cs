using System;
using System.IO;

namespace ObdaRel
{
    public class Program
    {
        /// <summary>
        /// ObdaRel /s /log=logfolder baseosbuildnumber [/appxonly]
        /// </summary>
        /// <returns>0 on success, 1 on a bad command line or a failed install, 2 when the log folder is not found</returns>
        public static int Main(string[] args)
        {
            string logPath = string.Empty;
            long selectedBuildNumber = 0;
            bool appxOnly = false;
            if (args.Length < 3 || !new CLParserValidator().ParseValidateCLParas(args, ref logPath, ref selectedBuildNumber, ref appxOnly))
            {
                Console.WriteLine(CommonUtilities.getHelpMessage());
                return 1;
            }
            if (!Directory.Exists(logPath))
            {
                Console.WriteLine("FAIL: Log folder not found: " + logPath);
                return 2;
            }
            new FileLogger(Path.Combine(logPath, "ObdaRel.log"));
            FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] ObdaRel started: " + string.Join(" ", args));
            return 0;
        }
    }
}

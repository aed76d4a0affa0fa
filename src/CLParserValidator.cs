/*
 * Validates the tool's positional command-line arguments and hands the results back through ref
 * parameters, printing a reason to the console on the install path. The install parse checks /s,
 * then /log=, then either a /drivers= switch or a base OS build number, which is checked against
 * mup.xml and the running system's build. A /appxonly anywhere sets a flag. The extract parse
 * reads up to five positions with no console output. Both rely on getPath to strip a switch
 * prefix.
 */
using System;

namespace ObdaRel
{
    public class CLParserValidator
    {
        public bool ParseValidateCLParas(string[] cmdArgs, ref string logPath, ref long selectedBuildNumber, ref bool appxOnly)
        {
            // Expects at least three arguments, and fewer throw IndexOutOfRangeException. The
            // match is exact and case-sensitive, so "/S" fails.
            if (!cmdArgs[0].Equals("/s")) 
            {
                Console.WriteLine("Invalid command line parameter. The first switch must be /s");
                return false;
            }
            string logPathMatch = "/log=";
            string logPaths = cmdArgs[1];
            // For example "/log=C:\Logs" yields "C:\Logs", while an argument without "/log="
            // yields empty and fails.
            logPath = getPath(logPaths, logPathMatch);
            if (string.IsNullOrEmpty(logPath))
            {
                Console.WriteLine("Invalid command line parameter. Log file path cannot be empty.");
                return false;
            }
            
            // With a /drivers switch the build number keeps the value passed in and mup.xml is not
            // consulted.
            if (cmdArgs[2].Contains("/drivers"))
            {
                string extractPathMatch = "/drivers=";
                string extractPath = getPath(cmdArgs[2], extractPathMatch);
                if (string.IsNullOrEmpty(extractPath))
                {
                    Console.WriteLine("Invalid command line parameter. The drivers extraction path cannot be empty.");
                    return false;
                }
            }
            else
            {
                if (!long.TryParse(cmdArgs[2], out selectedBuildNumber))
                {
                    Console.WriteLine("Invalid command line parameter. The base OS build number provided is invalid.");
                    return false;
                }
                if (!IsBaseOSBuildNumberValid(selectedBuildNumber))
                {
                    return false;
                }
            }
            foreach (string cmdParam in cmdArgs)
            {
                // This is a substring match, so any argument containing /appxonly sets the flag,
                // and it is never cleared here.
                if(cmdParam.Contains("/appxonly"))
                {
                   appxOnly = true;
                   break;
                }
            }

            return true;
        }

        private bool IsBaseOSBuildNumberValid(long selectedBuildNumber)
        {
            MUPXMLSerializer mupXmlObj = new MUPXMLSerializer();

            // The path is relative, so mup.xml is looked up in the process's current directory.
            MUPDefinition mupDef = mupXmlObj.MupXmlDeSerializer("mup.xml");

            if (mupDef == null)
            {
                Console.WriteLine("Unable to access mup.xml for validation.");
                return false;
            }

            if (mupDef.packageinformation.content == null)
            {
                Console.WriteLine("Failed to get the baseOSBuildNumber from mup.xml for parameter validation. Please verify that the mup.xml contains baseOSBuildNumber");
                return false;
            }

            ulong systemBuildNumber = CommonUtilities.getOSBuildNumber();
            if (systemBuildNumber == 0)
            {
                Console.WriteLine("Fetching OS Build number failed for parameter validation.");
                return false;
            }

            bool bNumberValid = false;

            foreach (T_Content content in mupDef.packageinformation.content)
            {
                // A number is accepted only when some DCH entry declares it and the running build
                // is not older. For example, selecting 16299 passes on build 17134 but fails on
                // 15063. A non-numeric baseOSBuildNumber makes long.Parse throw.
                if (content.dchSupport == true && content.baseOSBuildNumber != null && long.Parse(content.baseOSBuildNumber) == selectedBuildNumber && systemBuildNumber >= (ulong)selectedBuildNumber)
                {
                    bNumberValid = true;
                    break;
                }
            }

            if (!bNumberValid)
            {
                Console.WriteLine("Invalid command line parameter. The base OS build number provided is invalid.");
                return false;
            }

            return true;
        }
        // Method to parse extract command line parameters
        public bool ParseValidateExtractDriversCLParas(string[] cmdArgs, ref string logPath, ref string payloadPath, ref string driversPath, ref string extractionType)
        {
            // Needs at least five arguments. A missing /payload or /drivers at its position leaves
            // that ref value unchanged rather than failing.
            if (!cmdArgs[0].Equals("/s"))
            {
                return false;
            }
            string logPathMatch = "/log=";
            string logPaths = cmdArgs[1];
            logPath = getPath(logPaths, logPathMatch);
            if (string.IsNullOrEmpty(logPath))
            {
                return false;
            }
            if (cmdArgs[2].Contains("/payload"))
            {
                string payloadPathMatch = "/payload=";
                string payloadPaths = cmdArgs[2];
                payloadPath = getPath(payloadPaths, payloadPathMatch);
                if (string.IsNullOrEmpty(payloadPath))
                {
                    return false;
                }

            }
            if (cmdArgs[3].Contains("/drivers"))
            {
                string driversPathMatch = "/drivers=";
                string driversPaths = cmdArgs[3];
                driversPath = getPath(driversPaths, driversPathMatch);
                if (string.IsNullOrEmpty(driversPath))
                {
                    return false;
                }
            }
            // The fifth argument is taken as is and lower-cased, without validation.
            extractionType = cmdArgs[4].ToLower();
            return true;
        }

        #region ValidationMethods

        /// <summary>
        /// Removes the String after -Path in the particular switch for eg (-Path C:\sample will become C:\\sample)
        /// </summary>
        /// <param name="cmdArg">Command Line String Passed on Runtime</param>
        /// <param name="pathMatch">The String Which has to be matched Eg: (-Path) </param>
        /// <returns>Returns the String After -Path in the passed String </returns>
        public static String getPath(String cmdArg, String pathMatch)
        {
            if (cmdArg == null || pathMatch == null)
            {
                return string.Empty;
            }

            if (cmdArg.Contains(pathMatch))
            {
                if (cmdArg.IndexOf(pathMatch) >= 0)
                {
                    // Removes every occurrence of the match, not only a leading one, so the rest
                    // of the argument becomes the path.
                    return cmdArg.Replace(pathMatch, "");
                }
            }

            return string.Empty;
        }
        #endregion ValidationMethods
    }
}

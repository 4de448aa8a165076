/*
 * Base class for converting an old data file stored under ApplicationData\ConfigTool. A subclass
 * implements Rebuild, while the base checks whether the old file exists and afterwards renames it
 * by adding a leading underscore, replacing any earlier backup.
 */
using System.IO;
using System.Linq;
using System;
using System.Text;

namespace ConfigToolGUI
{
    public abstract class RebuildStrategy
    {
        public Type dataType;
        protected bool GeneratePredefined;

        protected readonly string OldFileName;
        protected readonly string NewProfilePrefixName;

        public abstract void Rebuild();

        public void CleanOldSolution()
        {
            try
            {
                if (File.Exists(GetPathToDataFile("_" + OldFileName)))
                {
                    File.Delete(GetPathToDataFile("_" + OldFileName));
                }

                // For example, a.xml becomes _a.xml. An IOException is swallowed, so a failed move
                // leaves the file in place and IsOldSolutionUsed stays true.
                File.Move(GetPathToDataFile(OldFileName), GetPathToDataFile("_" + OldFileName));
            }
            catch (IOException)
			{
			}
        }

        /// <summary>
        /// Each invalid character is swapped for an underscore, one for one, so the length is kept;
        /// for example, a/b becomes a_b.
        /// </summary>
        protected string MakeValidFileName(string name)
        {
			char[] invalidFileNameChars = Path.GetInvalidFileNameChars();
            StringBuilder sb = new StringBuilder();
		    foreach (char c in name)
		    {
				sb.Append(invalidFileNameChars.Contains(c) ? '_' : c);
		    }
		    return sb.ToString();
        }

        protected RebuildStrategy(string oldFileName, string newProfilePrefixName, Type type)
        {
            OldFileName = oldFileName;
            NewProfilePrefixName = newProfilePrefixName;
            dataType = type;
        }

        /// <summary>
        /// The path is joined with backslashes, and no folder is created here.
        /// </summary>
        protected string GetPathToDataFile(string fileName)
        {
            string location = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            location = location + "\\ConfigTool\\" + fileName;
            return location;
        }

        public bool IsOldSolutionUsed()
        {
            return File.Exists(GetPathToDataFile(OldFileName));
        }
    }
}

// Stand-in for the host's IxmelorUtils library: its names for the AffxUtils types, the folder
// picker interface and the checks of genome region files (.bed and .aed text files).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using AffxUtils;

namespace IxmelorUtils
{
    public class IxmelorValidCharCheck : AffxValidCharCheck
    {
    }

    public interface IIxmelorTransmiss : IAffxTransmiss
    {
    }

    public interface IIxmelorAnalysisOpenFileServiceAddSourceDialog : IAffxAnalysisOpenFileServiceAddSourceDialog
    {
        /// <summary>For each chosen file, the .ARR file beside it, or null where there is none.</summary>
        string[] ArrFileNames { get; }

        string WindowTitle { get; set; }

        new IIxmelorAnalysisOpenFileServiceAddSourceDialog New();
    }

    public interface IIxmelorAnalysisSelectLocationService
    {
        bool ShowEnableOtherLocations { set; }

        bool EnableInputBox { set; }

        string InitialDirectory { set; }

        List<string> SpecialFolders { set; }

        string FileName { get; }

        IIxmelorAnalysisSelectLocationService New();

        bool? ShowModalDialog(List<string> specialFolders);
    }

    /// <summary>
    /// Reads the genome version of a region file: the first "hgNN" in its header lines, the lines
    /// before the data. A file without one has an empty version and is still valid.
    /// </summary>
    public class GenomeFileUtilities
    {
        private static readonly Regex GenomeVersion = new Regex(@"\bhg\d+\b");

        public bool ValidateGenomeFile(string file, ref string hgVersion, ref string message)
        {
            switch (Path.GetExtension(file).ToLower())
            {
                case ".aed":
                    return CheckAEDFile(file, ref hgVersion, ref message);
                case ".bed":
                    return CheckBedFile(file, ref hgVersion, ref message);
            }
            message = "The file " + file + " is neither a .bed nor an .aed file.";
            return false;
        }

        /// <summary>An AED file's header is its column line and the property lines after it, which start with a tab.</summary>
        public bool CheckAEDFile(string file, ref string hgVersion, ref string message)
        {
            return ReadGenomeVersion(file, (line, index) => index == 0 || line.StartsWith("\t"), ref hgVersion, ref message);
        }

        /// <summary>A BED file's header is its comment, browser and track lines.</summary>
        public bool CheckBedFile(string file, ref string hgVersion, ref string message)
        {
            return ReadGenomeVersion(file, (line, index) => line.StartsWith("#") || line.StartsWith("browser") || line.StartsWith("track"), ref hgVersion, ref message);
        }

        private static bool ReadGenomeVersion(string file, Func<string, int, bool> isHeader, ref string hgVersion, ref string message)
        {
            hgVersion = string.Empty;
            if (!File.Exists(file))
            {
                message = "The file " + file + " could not be found.";
                return false;
            }
            try
            {
                Match found = File.ReadLines(file).TakeWhile(isHeader).Select(line => GenomeVersion.Match(line)).FirstOrDefault(match => match.Success);
                if (found != null)
                {
                    hgVersion = found.Value;
                }
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                message = "The header of the file " + file + " could not be read: " + e.Message;
                return false;
            }
        }
    }
}

// Helper of the stand-ins that read the host's binary formats (reference model, result headers,
// gender-check parameters): here each is a text file of key=value lines.
using System.Collections.Generic;
using System.IO;

internal static class KeyValueFile
{
    internal static Dictionary<string, string> Read(string path)
    {
        var values = new Dictionary<string, string>();
        foreach (string line in File.ReadAllLines(path))
        {
            int split = line.IndexOf('=');
            if (split > 0)
            {
                values[line.Substring(0, split).Trim()] = line.Substring(split + 1).Trim();
            }
        }
        return values;
    }
}

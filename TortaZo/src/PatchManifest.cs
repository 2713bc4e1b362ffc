/*
 * JavaScriptSerializer fills these classes from the manifest JSON, so the lower-case property
 * names must match its keys.
 */
using System.Collections.Generic;

namespace TortaZo
{
    internal sealed class PatchManifest
    {
        public string version { get; set; }
        public string base_url { get; set; }
        public string login_server { get; set; }
        public List<PatchFile> files { get; set; }
    }

    internal sealed class PatchFile
    {
        public string path { get; set; }
        public long size { get; set; }
        public string sha256 { get; set; }
    }
}

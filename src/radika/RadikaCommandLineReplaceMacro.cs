/*
 * Holds the details of a finished recording and rewrites a command-line template that uses '@'
 * tokens. The constructor derives FileName and Directory from the full path and shows a retry
 * count of zero as an empty string. DoReplace copies the text between matches unchanged and, for
 * each match, appends the captured token without its '@', so "@T -x" becomes "T -x".
 */
using System;
using System.Linq;
using System.Text;
using DorteRa.Sound;
using System.Text.RegularExpressions;
using DorteRa.Core.Radio;

namespace radika
{
    public class RadikaCommandLineReplaceMacro
    {
        public string StationName { get; set; }
        public string Title { get; set; }
        public AudioTag Tag { get; set; }
        public RadioProgram Program { get; set; }
        public string FullPath { get; set; }
        public string FileName { get; set; }
        public string Directory { get; set; }
        public string Retry { get; set; }
        public string ImagePath { get; set; }

        public RadikaCommandLineReplaceMacro()
        {
        }

        public RadikaCommandLineReplaceMacro(
            string stationName,
            string title,
            AudioTag tag,
            RadioProgram program,
            string fullPath,
            int retry,
            string imagePath)
        {
            this.StationName = stationName;
            this.Title = title;
            this.Tag = tag;
            this.Program = program;
            this.FullPath = fullPath;
            this.Retry = ((retry == 0) ? "" : retry.ToString());
            this.FileName = System.IO.Path.GetFileNameWithoutExtension(fullPath);
            this.Directory = System.IO.Path.GetDirectoryName(fullPath);
            this.ImagePath = imagePath;
        }

        public string DoReplace(string cmd)
        {
            // A token is '@' followed by a letter A–Z or a–o, or by "Program", any single
            // character, and then ID or NetUse, with up to two digits after it. A further
            // alternative covers P, Q or R with optional digits and .NetUse.
            Regex rex = new Regex("@(([A-Za-o]|Program.ID|Program.NetUse)\\d{0,2}|([PQR]\\d{0,2}(.NetUse)?))");
            Match m = rex.Match(cmd);
            int num = 0;
            StringBuilder sb = new StringBuilder();
            while (m.Success)
            {
                sb.Append(cmd.Substring(num, m.Index - num));
                try
                {
                    if (!string.IsNullOrEmpty(m.Result("$1"))) sb.Append(m.Result("$1"));
                }
                catch (ArgumentException) { }
                num = m.Index + m.Length;
                m = m.NextMatch();
            }
            sb.Append(cmd.Substring(num, cmd.Length - num));
            return sb.ToString();
        }
    }
}

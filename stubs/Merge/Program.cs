// Stand-in for the external file-comparison tool that EndingCompare starts as D:/merge/Merge.exe.
// The real tool is a host program that can't be had here, and Mono's SendKeys reaches no other
// process, so this one takes no keystrokes: it compares the two files that EndingCompare types into
// the tool's dialog, line by line, writes the XML report to the desktop, and waits to be killed.
using System;
using System.IO;
using System.Threading;
using System.Xml;

namespace Merge
{
    class Program
    {
        const string Ns = "urn:merge-stand-in";

        public static void Main(string[] args)
        {
            string[] lines1 = File.ReadAllLines("D:/glee-auto-test/auto_capture/compare1.txt");
            string[] lines2 = File.ReadAllLines("D:/glee-auto-test/auto_capture/compare2.txt");

            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("mg", "report", Ns);
            doc.AppendChild(root);
            XmlElement rowData = doc.CreateElement("mg", "rowData", Ns);
            root.AppendChild(rowData);
            for (int n = 0; n < Math.Max(lines1.Length, lines2.Length); n++)
            {
                XmlElement row = doc.CreateElement("mg", "row", Ns);
                rowData.AppendChild(row);
                XmlElement pair = doc.CreateElement("mg", "pair", Ns);
                row.AppendChild(pair);
                AddLine(pair, "1", n, lines1, lines2);
                AddLine(pair, "2", n, lines2, lines1);
            }
            doc.Save(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + "\\FileComparisonReport.xml");

            // EndingCompare kills the tool when it has read enough; this bound only keeps a stray
            // process from staying.
            Thread.Sleep(600000);
        }

        // Adds line n of one file, cut into 10-character segments, each of class "U" where the
        // other file's line has the same segment at the same place and "C" where not.
        static void AddLine(XmlElement pair, string file, int n, string[] lines, string[] other)
        {
            if (n >= lines.Length)
            {
                return;
            }
            string text = lines[n];
            string otherText = n < other.Length ? other[n] : null;
            XmlElement line = pair.OwnerDocument.CreateElement("mg", "line", Ns);
            line.SetAttribute("file", file);
            line.SetAttribute("number", (n + 1).ToString());
            line.SetAttribute("class", text == otherText ? "U" : "C");
            for (int i = 0; i < text.Length; i = i + 10)
            {
                string segment = text.Substring(i, Math.Min(10, text.Length - i));
                bool same = otherText != null && i < otherText.Length &&
                    otherText.Substring(i, Math.Min(10, otherText.Length - i)) == segment;
                XmlElement seg = pair.OwnerDocument.CreateElement("mg", "segment", Ns);
                seg.SetAttribute("class", same ? "U" : "C");
                seg.InnerText = segment;
                line.AppendChild(seg);
            }
            pair.AppendChild(line);
        }
    }
}

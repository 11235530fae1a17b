using System;
using System.Drawing;
using System.IO;
using Xunit;

// Program.Main and the comparisons write to Console and read the working folder.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EndingCompare
{
    public class ProgramTests : IDisposable
    {
        string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) + Path.DirectorySeparatorChar;

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        // Writes a PNG of the given size, white but for runs of color given as triples: row y,
        // first x, last x.
        static void Png(string path, int width, int height, Color color, params int[] runs)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (Bitmap b = new Bitmap(width, height))
            {
                using (Graphics g = Graphics.FromImage(b))
                {
                    g.Clear(Color.White);
                }
                for (int i = 0; i < runs.Length; i = i + 3)
                {
                    for (int x = runs[i + 1]; x <= runs[i + 2]; x++)
                    {
                        b.SetPixel(x, runs[i], color);
                    }
                }
                b.Save(path);
            }
        }

        static string Output(Action run)
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                run();
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        static string Lines(params object[] lines)
        {
            return string.Join(Environment.NewLine, lines) + Environment.NewLine;
        }

        [Fact]
        public void ByteComparisonReportsDifferingRowsAndSkipsUnmatchedImages()
        {
            string newShot = root + "new/menu/page1/shot.png";
            string oldShot = root + "old/menu/page1/shot.png";
            Png(newShot, 8, 4, Color.Red, 1, 1, 6);
            Png(root + "new/menu/page1/near.png", 8, 4, Color.Red, 3, 0, 6);
            Png(root + "new/menu/page1/onlynew.png", 8, 4, Color.Red, 0, 0, 7);
            Png(root + "new/menu/page1/near_diff.png", 8, 4, Color.Red);
            Png(oldShot, 8, 4, Color.Red, 2, 2, 7);
            Png(root + "old/menu/page1/near.png", 8, 4, Color.Red);
            Png(root + "old/menu/page1/onlyold.png", 8, 4, Color.Red);
            Png(root + "old/menu/page1/shot_diff.png", 8, 4, Color.Red);

            string output = Output(() => Program.Main(new[] { "new", "old", "false", root }));

            string rows = Lines("#2", "#3", "#18", "#3", "#6", "#21", "splitEnd");
            Assert.Contains(Lines("splitStart", newShot, "#4", "#24") + rows +
                Lines("splitStart", oldShot, "#4", "#24") + rows + "shot.png,NG", output);
            Assert.Contains(Lines("near.png,OK"), output);
            Assert.DoesNotContain("only", output);
            Assert.Empty(Directory.GetFiles(root, "*_diff*", SearchOption.AllDirectories));
            Assert.Equal("", Output(() => Program.Main(new[] { "missing", "old", "false", root })));
        }

        [Fact]
        public void EmptyOldRunNameComparesAgainstThePreviousRunByName()
        {
            Png(root + "run1/menu/page1/shot.png", 8, 4, Color.Red, 0, 0, 7, 1, 0, 7);
            Png(root + "run2/menu/page1/shot.png", 8, 4, Color.Red, 2, 0, 7, 3, 0, 7);
            Png(root + "run3/menu/page1/shot.png", 8, 4, Color.Red);

            string output = Output(() => Program.Main(new[] { "run3", "", "false", root }));

            Assert.Contains(Lines("splitStart", root + "run2/menu/page1/shot.png", "#4", "#24", "#3", "#0", "#21", "#4", "#0", "#21"), output);
            Assert.EndsWith(Lines("splitEnd", "shot.png,NG"), output);
            // The first run has no run before it.
            Assert.Equal("", Output(() => Program.Main(new[] { "run1", "", "false", root })));
        }

        [Fact]
        public void MergeToolModeReportsTheRowsOfTheToolsReport()
        {
            // The program starts D:/merge/Merge.exe in the working folder; the README installs the
            // stand-in as /merge/Merge.exe, which Mono also needs.
            Directory.CreateDirectory(root + "D:/glee-auto-test/auto_capture");
            Directory.CreateDirectory(root + "D:/merge");
            File.Copy("/merge/Merge.exe", root + "D:/merge/Merge.exe");
            string newShot = root + "new/menu/page1/shot.png";
            string oldShot = root + "old/menu/page1/shot.png";
            // 254 is as long as 255 in the tool's text, so only the segments of changed pixels differ.
            Color gray = Color.FromArgb(254, 254, 254);
            Png(newShot, 8, 4, gray, 1, 0, 5, 3, 2, 7);
            Png(root + "new/menu/page1/near.png", 8, 4, gray, 1, 1, 1, 2, 5, 5);
            Png(oldShot, 8, 4, gray);
            Png(root + "old/menu/page1/near.png", 8, 4, gray);

            string cwd = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(root);
            string output;
            try
            {
                output = Output(() => Program.Main(new[] { "new", "old", "true", root }));
            }
            finally
            {
                Directory.SetCurrentDirectory(cwd);
            }

            // Row 2 differs in the report's segments 0 to 5 of 8, row 4 in 2 to 7; a first differing
            // segment at 0 is taken as the next one, 10.
            string rows = Lines("#2", "#10", "#52", "#4", "#20", "#72", "splitEnd");
            Assert.Contains(Lines("splitStart", newShot, "#4", "#72") + rows +
                Lines("splitStart", oldShot, "#4", "#72") + rows + "shot.png,NG", output);
            Assert.Contains(Lines("near.png,OK"), output);
        }

        [Fact]
        public void CompareImageDropsSinglePointsAndWritesTheDiffOnlyWhenNG()
        {
            string img1 = root + "a.png";
            string img2 = root + "b.png";
            string imgDiff = root + "a_diff.png";
            Png(img1, 20, 20, Color.Blue);
            // Eleven points far apart from each other: all dropped, so the images count as equal.
            Png(img2, 20, 20, Color.Blue, 0, 0, 0, 0, 3, 3, 0, 6, 6, 0, 9, 9, 0, 12, 12, 0, 15, 15, 0, 18, 18,
                2, 19, 19, 5, 19, 19, 8, 19, 19, 11, 19, 19);

            Assert.True(Program.CompareImage(img1, img2, imgDiff));
            Assert.False(File.Exists(imgDiff));

            // A run of eleven neighbours stays; the single point at (19, 19) is dropped.
            Png(img2, 20, 20, Color.Blue, 19, 19, 19, 5, 0, 10);

            Assert.False(Program.CompareImage(img1, img2, imgDiff));
            using (Bitmap diff = new Bitmap(imgDiff))
            {
                Assert.Equal(Color.Red.ToArgb(), diff.GetPixel(10, 5).ToArgb());
                Assert.Equal(Color.White.ToArgb(), diff.GetPixel(19, 19).ToArgb());
                Assert.Equal(Color.White.ToArgb(), diff.GetPixel(11, 5).ToArgb());
            }
        }

        [Fact]
        public void ByteComparisonToleranceAndSmallerOldImage()
        {
            string img1 = root + "new.png";
            string img2 = root + "old.png";
            Png(img2, 8, 4, Color.Red);
            Png(img1, 8, 4, Color.Red, 0, 0, 4, 2, 3, 7);
            Assert.Equal("", Output(() => Assert.True(Program.CompareImageFast1(img1, img2, null))));

            Png(img1, 8, 4, Color.Red, 0, 0, 4, 2, 2, 7);
            Assert.Contains(Lines("#1", "#0", "#12", "#3", "#6", "#21", "splitEnd"),
                Output(() => Assert.False(Program.CompareImageFast1(img1, img2, null))));

            // The old image has 3 rows: rows 3 to 6 of the new one are added with the range of row 2.
            Png(img2, 8, 3, Color.Red);
            Png(img1, 8, 6, Color.Red, 0, 0, 7, 1, 2, 7);
            Assert.Equal(Lines("Image size are different.",
                "splitStart", img1, "#6", "#24", "#1", "#0", "#21", "#2", "#6", "#21", "#3", "#6", "#21",
                "#4", "#6", "#21", "#5", "#6", "#21", "#6", "#6", "#21", "splitEnd",
                "splitStart", img2, "#3", "#24", "#1", "#0", "#21", "#2", "#6", "#21", "splitEnd"),
                Output(() => Assert.False(Program.CompareImageFast1(img1, img2, null))));

            // The old image is 2 pixels wide, an 8-byte stride: only pixels 0 and 1 of each row are
            // compared, each row at its own stride.
            Png(img2, 2, 3, Color.Red);
            Png(img1, 8, 3, Color.Red, 1, 1, 7);
            Assert.Equal(Lines("Image size are different.",
                "splitStart", img1, "#3", "#24", "#2", "#3", "#3", "splitEnd",
                "splitStart", img2, "#3", "#8", "#2", "#3", "#3", "splitEnd"),
                Output(() => Assert.False(Program.CompareImageFast1(img1, img2, null, 0))));
        }
    }
}

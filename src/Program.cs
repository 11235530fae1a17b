/*
 * Compares screenshots from two capture runs stored as sibling folders under one data root,
 * pairing images that share the same folder, subfolder and file name in both runs. PageFiles picks
 * the older run and indexes its image names in a dictionary. It deletes files whose names contain
 * "_diff" in the folders it walks, then for each matched image calls one of two byte-level
 * comparers and prints "name,OK" or "name,NG". When differences exceed the tolerance, a comparer
 * first prints, for each image, a marker-delimited block of row numbers and ranges.
 * CompareImageFast2 gets those ranges by dumping both images as text, driving an external diff
 * program with simulated keystrokes and reading the XML report it writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Xml;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;

namespace EndingCompare
{
    class Program
    {
        /// <summary>
        /// Takes four positional arguments: the new run's folder name, the old run's folder name
        /// (or an empty string to use the run listed just before the new one), "true" to use the
        /// external tool, and the data root. Fewer than four arguments throw
        /// IndexOutOfRangeException.
        /// </summary>
        public static void Main(string[] args)
        {
            string newDataPath = args[0];
            string oldDataPath = args[1];
            string useMergeTool = args[2];
            // dataPath is joined to run names by plain string concatenation, so it needs a
            // trailing directory separator for the result to name a folder inside it.
            string dataPath = args[3];

            PageFiles(newDataPath, oldDataPath, useMergeTool, dataPath);
        }

        /// <summary>
        /// Expects the layout run/folder/subfolder/image. It returns without printing anything when
        /// the new run folder is missing or no old run can be determined.
        /// </summary>
        public static void PageFiles(string newDataPath, string oldDataPath, string useMergeTool, string dataPath)
        {
            string[] dirs;
            int dirlen;
            string folderName;
            string subfolderName;
            string filenameDiffNew;
            string oldDirPath = "";

            DirectoryInfo childDirCheck = new DirectoryInfo(dataPath);
            // Run folders are ordered by name with the default string comparer, so "the run
            // before" means the name that sorts just before newDataPath.
            DirectoryInfo[] internalDirs = childDirCheck.GetDirectories().OrderBy(d => d.Name).ToArray();

            //基礎版のデータパスが未設定の場合
            if (oldDataPath == "")
            {
                // With no old run given, the old run is the directory listed just before the one
                // named newDataPath. Its last path segment becomes oldDataPath. The first run has
                // none, and nothing is compared.
                for (int i = 0; i < internalDirs.Length; i++)
                {
                    // The i > 0 test keeps the first folder from reading index -1, so a
                    // newDataPath that sorts first leaves oldDirPath empty.
                    if (i > 0 && internalDirs[i].Name == newDataPath)
                    {
                        oldDirPath = internalDirs[i - 1].FullName;
                        // Splitting the full path on the separator and taking the last segment
                        // gives the folder's own name. The same pattern recurs below for
                        // subfolders and files.
                        dirs = oldDirPath.Split(new char[] { Path.DirectorySeparatorChar });

                        dirlen = dirs.Length;
                        oldDataPath = dirs[dirlen - 1];
                    }
                }
            }
            else
            {
                // An explicit old run name is joined directly to dataPath, unlike the search
                // branch, which uses FullName.
                oldDirPath = dataPath + oldDataPath;
            }

            DirectoryInfo dir2 = new DirectoryInfo(dataPath + newDataPath);
            // oldDirPath is still empty here when the search found no earlier run.
            if (!dir2.Exists || oldDirPath == "")
            {
                return;
            }

            DirectoryInfo[] newFolders = dir2.GetDirectories();

            DirectoryInfo dir1 = new DirectoryInfo(oldDirPath);
            DirectoryInfo[] oldFolders = dir1.GetDirectories();

            // Keys are the folder name, folder+subfolder and folder+subfolder+file, concatenated
            // without separators. For example, folder "A", subfolder "B" and file "x.png" give
            // "A", "AB" and "ABx.png". Only ContainsKey is used later. Add throws
            // ArgumentException if a key is already present, and nothing here catches it.
            Dictionary<string, string> dic1 = new Dictionary<string, string>();
            foreach (DirectoryInfo oldFolder in oldFolders)
            {
                dirs = oldFolder.FullName.Split(new char[] { Path.DirectorySeparatorChar });
                dirlen = dirs.Length;
                folderName = dirs[dirlen - 1];
                dic1.Add(folderName, folderName);

                foreach (DirectoryInfo oldSubfolder in oldFolder.GetDirectories())
                {
                    dirs = oldSubfolder.FullName.Split(new char[] { Path.DirectorySeparatorChar });
                    dirlen = dirs.Length;
                    subfolderName = dirs[dirlen - 1];
                    dic1.Add(folderName + subfolderName, subfolderName);

                    foreach (FileInfo fi in oldSubfolder.GetFiles())
                    {
                        dirs = fi.FullName.Split(new char[] { Path.DirectorySeparatorChar });
                        dirlen = dirs.Length;
                        string imageNameOld = dirs[dirlen - 1];
                        // The extension is lower-cased, so ".PNG" or ".Jpg" also counts as an
                        // image when registered below.
                        string fileExtensionOld = fi.Extension.ToLower();

                        //*_diff.png、*_diff.jpgは削除する
                        if (imageNameOld.Contains("_diff"))
                        {
                            // Any file with "_diff" anywhere in its name is deleted, whatever its
                            // extension.
                            fi.Delete();
                        }

                        if (fileExtensionOld.Equals(".jpg") ||
                            fileExtensionOld.Equals(".png") ||
                            fileExtensionOld.Equals(".bmp"))
                        {
                            dic1.Add(folderName + subfolderName + imageNameOld, imageNameOld);
                        }
                    }
                }
            }

            foreach (DirectoryInfo newFolder in newFolders)
            {
                dirs = newFolder.FullName.Split(new char[] { Path.DirectorySeparatorChar });
                dirlen = dirs.Length;
                folderName = dirs[dirlen - 1];

                // The new run is walked only where the same folder and subfolder exist in the old
                // run.
                if (dic1.ContainsKey(folderName) == true)
                {
                    foreach (DirectoryInfo newSubfolder in newFolder.GetDirectories())
                    {
                        dirs = newSubfolder.FullName.Split(new char[] { Path.DirectorySeparatorChar });
                        dirlen = dirs.Length;
                        subfolderName = dirs[dirlen - 1];

                        if (dic1.ContainsKey(folderName + subfolderName) == true)
                        {
                            foreach (FileInfo fi in newSubfolder.GetFiles())
                            {
                                dirs = fi.FullName.Split(new char[] { Path.DirectorySeparatorChar });
                                dirlen = dirs.Length;
                                string imageNameNew = dirs[dirlen - 1];

                                //*_diff.png、*_diff.jpgは削除する
                                if (imageNameNew.Contains("_diff"))
                                {
                                    fi.Delete();
                                }
                            }

                            // The listing is taken again after the deletion pass, so files just
                            // removed are not compared. New files are matched by name alone, so
                            // only names registered on the old side as .jpg, .png or .bmp reach a
                            // comparer.
                            foreach (FileInfo fi in newSubfolder.GetFiles())
                            {
                                dirs = fi.FullName.Split(new char[] { Path.DirectorySeparatorChar });
                                dirlen = dirs.Length;
                                string imageNameNew = dirs[dirlen - 1];

                                if (dic1.ContainsKey(folderName + subfolderName + imageNameNew) == true)
                                {
                                    //比較対象のファイルパスの設定を行う
                                    //比較の対象は下記４つとなる
                                    //strNewFilePath
                                    //strOldFilePath
                                    //filenameDiffNew
                                    //strDiffOldFilePath

                                    string strNewFilePath = fi.FullName;
                                    // The old path is the new one with the new run's folder
                                    // swapped for the old run's.
                                    string strOldFilePath = dir1.FullName + fi.FullName.Substring(dir2.FullName.Length);
                                    // For "x.png" this builds "x_diff.png" in the same folder.
                                    // strDiffOldFilePath is the same name placed under the old run
                                    // folder.
                                    filenameDiffNew = fi.FullName.Remove(fi.FullName.Length - fi.Extension.Length) + "_diff" + fi.Extension;
                                    string strDiffOldFilePath = dir1.FullName + filenameDiffNew.Substring(dir2.FullName.Length);

                                    bool bResult;
                                    // Only the exact string "true" selects CompareImageFast2. Any
                                    // other value, including "True", uses CompareImageFast1.
                                    if(useMergeTool == "true"){
                                        bResult = CompareImageFast2(strNewFilePath, strOldFilePath, filenameDiffNew, strDiffOldFilePath);
                                    } else {
                                        bResult = CompareImageFast1(strNewFilePath, strOldFilePath, filenameDiffNew);
                                    }

                                    // A comparer prints its range blocks before returning, so a
                                    // file's blocks appear ahead of its NG line. An exception
                                    // inside a comparer also ends here as NG.
                                    if (bResult)
                                    {
                                        Console.WriteLine(imageNameNew + ",OK");
                                    }
                                    else
                                    {
                                        Console.WriteLine(imageNameNew + ",NG");
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Compares pixel by pixel with GetPixel over the first image's size. A size mismatch is
        /// only reported, and a second image smaller in either dimension makes GetPixel throw.
        /// Returns true when at most tolerance differing pixels survive filtering. Otherwise it
        /// saves a copy of the first image with those pixels painted red to imgDiff and returns
        /// false.
        /// </summary>
        public static bool CompareImage(string img1, string img2, string imgDiff, int tolerance = 10)
        {
            Bitmap b1 = (Bitmap)Image.FromFile(img1);
            Bitmap b2 = (Bitmap)Image.FromFile(img2);
            if (b1.Width != b2.Width || b1.Height != b2.Height)
            {
                Console.WriteLine("Image size are different.");
            }

            int width = b1.Width;
            int height = b1.Height;
            // The diff image starts as a copy of the first image, so the red marks sit over its
            // content.
            Bitmap diff = new Bitmap(b1);
            Color markColor = Color.Red;
            List<Point> points = new List<Point>();
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    if (!b1.GetPixel(x, y).Equals(b2.GetPixel(x, y)))
                    {
                        points.Add(new Point(x, y));
                    }
                }
            }

            // Isolated differences are dropped before the count is checked against tolerance.
            points = RemoveSinglePoints(points);

            if (points.Count > tolerance)
            {
                foreach (var point in points)
                {
                    diff.SetPixel(point.X, point.Y, markColor);
                }
                diff.Save(imgDiff);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Keeps a point only if at least one other point has an X+Y sum within 2 of its own.
        /// FindAll also matches the point itself, hence count &gt; 1. For example, (0,5) and (5,0)
        /// both sum to 5 and keep each other despite being far apart, while a point with sum 40
        /// whose nearest neighbour sums to 50 is dropped. Each point scans the whole list, so the
        /// cost grows with the square of the count.
        /// </summary>
        public static List<Point> RemoveSinglePoints(List<Point> points)
        {
            List<Point> filterPoints = new List<Point>();

            foreach (var p in points)
            {
                int count = points.FindAll(x => Math.Abs(x.X + x.Y - p.X - p.Y) <= 2).Count;
                if (count > 1)
                {
                    filterPoints.Add(p);
                }
            }

            return filterPoints;
        }

        /// <summary>
        /// Copies both images into byte arrays in 24bpp layout and compares the rows they share,
        /// pixel by pixel. It counts the differing pixels and records, per differing row, its
        /// 1-based number and the first and last differing byte offsets. Returns true silently when
        /// the count is at most tolerance; otherwise it prints both images' blocks and returns
        /// false.
        /// </summary>
        public static bool CompareImageFast1(string img1, string img2, string imgDiff, int tolerance = 10)
        {
            try
            {
                Bitmap b1 = (Bitmap)Image.FromFile(img1);
                Bitmap b2 = (Bitmap)Image.FromFile(img2);
                int width1 = b1.Width;
                int height1 = b1.Height;
                int width2 = b2.Width;
                int height2 = b2.Height;
                if (width1 != width2 || height1 != height2)
                {
                    Console.WriteLine("Image size are different.");
                }

                // Locking with Format24bppRgb yields 3 bytes per pixel in blue, green, red order,
                // each row Stride bytes long, padded by GDI+ to a multiple of 4.
                BitmapData bmpData1 = b1.LockBits(new Rectangle(0, 0, width1, height1), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
                BitmapData bmpData2 = b2.LockBits(new Rectangle(0, 0, width2, height2), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);

                int diffNum = 0;
                IntPtr ptr1 = bmpData1.Scan0;
                // Only the array length is rounded up below; the copy still moves exactly
                // Stride*height bytes.
                int bytes1 = bmpData1.Stride * height1;
                int bytes2 = bmpData2.Stride * height2;
                // Rounds the byte count up to a multiple of 3, so the buffer always holds a whole
                // number of 3-byte pixels. For example, a stride of 10 and a height of 5 give 50
                // bytes; 50 % 3 is 2, so 51 bytes are allocated and the bitmap's 50 are copied.
                switch (bytes1 % 3)
                {
                    case 1:
                        {
                            bytes1 = bytes1 + 2;
                        }
                        break;
                    case 2:
                        {
                            bytes1 = bytes1 + 1;
                        }
                        break;
                    default:
                        break;
                }
                switch (bytes2 % 3)
                {
                    case 1:
                        {
                            bytes2 = bytes2 + 2;
                        }
                        break;
                    case 2:
                        {
                            bytes2 = bytes2 + 1;
                        }
                        break;
                    default:
                        break;
                }
                byte[] BGRValues1 = new byte[bytes1];
                Marshal.Copy(ptr1, BGRValues1, 0, bmpData1.Stride * height1);
                IntPtr ptr2 = bmpData2.Scan0;
                byte[] BGRValues2 = new byte[bytes2];
                Marshal.Copy(ptr2, BGRValues2, 0, bmpData2.Stride * height2);
                // After this, only the byte arrays and the saved Stride values are used, so the
                // bitmaps can be released.
                b1.UnlockBits(bmpData1);
                b2.UnlockBits(bmpData2);
                b1.Dispose();
                b2.Dispose();
                bool rowDiffers = false;
                // x only takes multiples of 3, so 1 never occurs as a real offset and marks "no
                // difference yet in this row". split_end is not reset; it is overwritten whenever
                // a row records a difference.
                int split_start = 1;
                int split_end = 1;
                List<int> diffList1 = new List<int>();
                List<int> diffList2 = new List<int>();
                int height = 0;
                // Rows are compared only up to the smaller of the two heights.
                if (height1 > height2)
                {
                    height = height2;
                }
                else
                {
                    height = height1;
                }
                for (int y = 0; y < height; y++)
                {
                    // x is a byte offset within the row, not a pixel column. It steps 3 bytes per
                    // 24bpp pixel within the narrower Stride, so the padding at the end of each row
                    // is also compared in whole 3 bytes. For example, a 3-pixel row is 9 bytes of
                    // data in a 12-byte stride.
                    for (int x = 0; x + 2 < Math.Min(bmpData1.Stride, bmpData2.Stride); x = x + 3)
                    {
                        // Each image is indexed with its own Stride. For example, with both
                        // strides 12, pixel x=6 of row 2 sits at bytes 30 to 32 in both arrays.
                        if (BGRValues1[y * bmpData1.Stride + x] != BGRValues2[y * bmpData2.Stride + x] ||
                            BGRValues1[y * bmpData1.Stride + x + 1] != BGRValues2[y * bmpData2.Stride + x + 1] ||
                            BGRValues1[y * bmpData1.Stride + x + 2] != BGRValues2[y * bmpData2.Stride + x + 2])
                        {
                            diffNum++;
                            rowDiffers = true;
                            if (split_start == 1)
                            {
                                split_start = x;
                            }
                            split_end = x;
                        }
                    }

                    if (rowDiffers == true)
                    {
                        // The same triple (row, first offset, last offset) goes into both lists,
                        // since the compared rows are common to both images.
                        diffList1.Add(y + 1);
                        diffList1.Add(split_start);
                        diffList1.Add(split_end);
                        diffList2.Add(y + 1);
                        diffList2.Add(split_start);
                        diffList2.Add(split_end);
                        rowDiffers = false;
                        split_start = 1;
                    }
                }
                // Rows past the shorter image's height are marked as differing, reusing the byte
                // range of the last recorded row. This step reads the last triple in the list, so
                // it is skipped when no row was recorded.
                if (height1 > height2 && diffList1.Count > 0)
                {
                    // For example, with heights 100 and 90 and the last recorded row 85 spanning
                    // offsets 3 to 30, rows 86 through 100 are appended to diffList1 with 3 and
                    // 30.
                    int prev_y = diffList1[diffList1.Count - 3];
                    int prev_split_start = diffList1[diffList1.Count - 2];
                    int prev_split_end = diffList1[diffList1.Count - 1];
                    for (int y = prev_y + 1; y <= height1; y++)
                    {
                        diffList1.Add(y);
                        diffList1.Add(prev_split_start);
                        diffList1.Add(prev_split_end);
                    }
                }
                else if (height1 < height2 && diffList2.Count > 0)
                {
                    int prev_y = diffList2[diffList2.Count - 3];
                    int prev_split_start = diffList2[diffList2.Count - 2];
                    int prev_split_end = diffList2[diffList2.Count - 1];
                    for (int y = prev_y + 1; y <= height2; y++)
                    {
                        diffList2.Add(y);
                        diffList2.Add(prev_split_start);
                        diffList2.Add(prev_split_end);
                    }
                }

                // diffNum counts only pixels in the shared rows and within the narrower stride.
                // Extra rows or width add nothing to it.
                if (diffNum <= tolerance)
                {
                    return true;
                }
                else
                {
                    // The block format is "splitStart", the image path, "#height", "#stride", then
                    // one "#"-prefixed value per list entry in row/start/end triples, then
                    // "splitEnd". It is written once for each image.
                    Console.WriteLine("splitStart");
                    Console.WriteLine(img1);
                    Console.WriteLine("#" + height1);
                    Console.WriteLine("#" + bmpData1.Stride);
                    for (int i = 0; i < diffList1.Count; i++)
                    {
                        Console.WriteLine("#" + diffList1[i]);
                    }
                    Console.WriteLine("splitEnd");
                    Console.WriteLine("splitStart");
                    Console.WriteLine(img2);
                    Console.WriteLine("#" + height2);
                    Console.WriteLine("#" + bmpData2.Stride);
                    for (int i = 0; i < diffList2.Count; i++)
                    {
                        Console.WriteLine("#" + diffList2[i]);
                    }
                    Console.WriteLine("splitEnd");
                    return false;
                }
            }
            catch (Exception err)
            {
                // Only the stack trace is printed, not the message; the caller then prints NG.
                Console.WriteLine(err.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Reads both images the same way. When their sizes match, it compares the whole buffers,
        /// including row padding, and returns true if at most tolerance pixels differ. On a size
        /// mismatch or too many differences, it runs the external tool, prints both images' blocks
        /// and returns false.
        /// </summary>
        public static bool CompareImageFast2(string img1, string img2, string imgDiff1, string imgDiff2, int tolerance = 10)
        {
            try
            {
                Bitmap b1 = (Bitmap)Image.FromFile(img1);
                Bitmap b2 = (Bitmap)Image.FromFile(img2);
                int width1 = b1.Width;
                int height1 = b1.Height;
                int width2 = b2.Width;
                int height2 = b2.Height;
                bool imgSizeDiff = false;

                BitmapData bmpData1 = b1.LockBits(new Rectangle(0, 0, width1, height1), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
                BitmapData bmpData2 = b2.LockBits(new Rectangle(0, 0, width2, height2), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);

                int diffNum = 0;
                IntPtr ptr1 = bmpData1.Scan0;
                int bytes1 = bmpData1.Stride * height1;
                int bytes2 = bmpData2.Stride * height2;
                switch (bytes1 % 3)
                {
                    case 1:
                        {
                            bytes1 = bytes1 + 2;
                        }
                        break;
                    case 2:
                        {
                            bytes1 = bytes1 + 1;
                        }
                        break;
                    default:
                        break;
                }
                switch (bytes2 % 3)
                {
                    case 1:
                        {
                            bytes2 = bytes2 + 2;
                        }
                        break;
                    case 2:
                        {
                            bytes2 = bytes2 + 1;
                        }
                        break;
                    default:
                        break;
                }
                byte[] BGRValues1 = new byte[bytes1];
                Marshal.Copy(ptr1, BGRValues1, 0, bmpData1.Stride * height1);
                IntPtr ptr2 = bmpData2.Scan0;
                byte[] BGRValues2 = new byte[bytes2];
                Marshal.Copy(ptr2, BGRValues2, 0, bmpData2.Stride * height2);

                // Copies the buffers back, unlocks and disposes of both bitmaps once they are read.
                Marshal.Copy(BGRValues1, 0, ptr1, bmpData1.Stride * height1);
                b1.UnlockBits(bmpData1);
                b1.Dispose();

                Marshal.Copy(BGRValues2, 0, ptr2, bmpData2.Stride * height2);
                b2.UnlockBits(bmpData2);
                b2.Dispose();

                // The tool's XML report is expected in the user's desktop folder.
                string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);

                if (width1 != width2 || height1 != height2)
                {
                    Console.WriteLine("Image size are different.");
                    imgSizeDiff = true;
                }
                else
                {
                    // When the sizes match, both arrays have the same length, and that length is a
                    // multiple of 3 after rounding, so i+2 always stays in range. For example, 50
                    // bytes round to 51, and the last step reads indexes 48 to 50.
                    for (int i = 0; i < BGRValues1.Length; i = i + 3)
                    {
                        if (BGRValues1[i] != BGRValues2[i] ||
                            BGRValues1[i + 1] != BGRValues2[i + 1] ||
                            BGRValues1[i + 2] != BGRValues2[i + 2])
                        {
                            diffNum++;
                            // Counting stops at tolerance+1, because later code only checks
                            // whether the count exceeds tolerance.
                            if (diffNum > tolerance)
                            {
                                break;
                            }
                        }
                    }
                }

                List<int> diffList1 = new List<int>();
                List<int> diffList2 = new List<int>();

                if (imgSizeDiff == true || diffNum > tolerance)
                {
                    // Each row is written as the decimal values of all its bytes, padding
                    // included, with no separator, one text line per row. Bytes 5, 200 and 17
                    // print as "520017". Since a byte takes one to three characters, a line is at
                    // most Stride*3 characters long. FileMode.Create overwrites an earlier dump.
                    FileStream fs = new FileStream("D:/glee-auto-test/auto_capture/compare1.txt", FileMode.Create);
                    StreamWriter stream = new StreamWriter(fs);
                    for (int i = 0; i < height1; i++)
                    {
                        for (int j = 0; j < bmpData1.Stride; j++)
                        {
                            stream.Write(BGRValues1[i * bmpData1.Stride + j]);
                        }
                        stream.Write("\r\n");
                    }
                    stream.Flush();
                    stream.Close();
                    fs.Close();

                    FileStream fs2 = new FileStream("D:/glee-auto-test/auto_capture/compare2.txt", FileMode.Create);
                    StreamWriter stream2 = new StreamWriter(fs2);
                    for (int i = 0; i < height2; i++)
                    {
                        for (int j = 0; j < bmpData2.Stride; j++)
                        {
                            stream2.Write(BGRValues2[i * bmpData2.Stride + j]);
                        }
                        stream2.Write("\r\n");
                    }
                    stream2.Flush();
                    stream2.Close();
                    fs2.Close();

                    // The fixed sleeps in this sequence add up to about 168.5 seconds per
                    // differing image. SendKeys types into whichever window has focus, so the
                    // launched tool must be in front throughout.
                    Thread.Sleep(1000);
                    string xmlPath = desktopPath + "\\FileComparisonReport.xml";
                    // Deleting the old report first means any report loaded later was written
                    // during this run. If the tool writes none, Load throws and the catch returns
                    // false.
                    File.Delete(xmlPath);
                    Process p = Process.Start("D:/merge/Merge.exe");
                    Thread.Sleep(3000);
                    // Tabs twice and types the two dump paths into the tool, then presses Enter
                    // and waits 120 seconds before the next keys.
                    SendKeys.SendWait("{TAB}");
                    SendKeys.SendWait("{TAB}");
                    SendKeys.SendWait("D:/glee-auto-test/auto_capture/compare1.txt");
                    SendKeys.SendWait("{TAB}");
                    SendKeys.SendWait("D:/glee-auto-test/auto_capture/compare2.txt");
                    Thread.Sleep(1000);
                    SendKeys.SendWait("{ENTER}");
                    Thread.Sleep(120000);
                    // In SendKeys notation "%" means Alt, so "%F" sends Alt+F. The following keys
                    // select entries purely by position, so a change in the tool's menus or
                    // dialogs changes what they pick.
                    SendKeys.SendWait("%F");
                    Thread.Sleep(1500);
                    SendKeys.SendWait("O");
                    Thread.Sleep(1500);
                    SendKeys.SendWait("{END}");
                    Thread.Sleep(1500);
                    SendKeys.SendWait("{ENTER}");
                    Thread.Sleep(1000);
                    SendKeys.SendWait("{TAB}");
                    Thread.Sleep(1000);
                    SendKeys.SendWait("{DOWN}");
                    Thread.Sleep(1000);
                    SendKeys.SendWait("{HOME}");
                    Thread.Sleep(1000);
                    SendKeys.SendWait("{DOWN}");
                    Thread.Sleep(1000);
                    SendKeys.SendWait("{ENTER}");
                    Thread.Sleep(1000);
                    SendKeys.SendWait("{ENTER}");
                    Thread.Sleep(30000);
                    // The tool is ended after the final 30-second wait; the report is expected to
                    // be on disk by then.
                    p.Kill();
                    Thread.Sleep(3000);
                    XmlDocument doc = new XmlDocument();
                    // With no resolver, no DTDs or external entities are fetched while loading.
                    doc.XmlResolver = null;
                    doc.Load(xmlPath);
                    XmlElement root = doc.DocumentElement;
                    foreach (XmlElement node in root)
                    {
                        // The comparison includes the prefix, so only direct children named
                        // exactly "mg:rowData" are read.
                        if (node.Name == "mg:rowData")
                        {
                            XmlNodeList list1 = node.ChildNodes;
                            for (int i = 0; i < list1.Count; i++)
                            {
                                XmlNodeList list2 = list1[i].ChildNodes;
                                for (int j = 0; j < list2.Count; j++)
                                {
                                    XmlNodeList list3 = list2[j].ChildNodes;
                                    for (int p1 = 0; p1 < list3.Count; p1++)
                                    {
                                        // Third-level nodes carry "file", "class" and "number"
                                        // attributes. "file" picks the list, nodes whose class is
                                        // "U" are skipped, and "number" is parsed as the row
                                        // number.
                                        if (list3[p1].Attributes["file"].Value == "1")
                                        {
                                            if (list3[p1].Attributes["class"].Value != "U")
                                            {
                                                diffList1.Add(int.Parse(list3[p1].Attributes["number"].Value));
                                                XmlNodeList list4 = list3[p1].ChildNodes;
                                                int split_start = 0;
                                                int split_end = 0;
                                                int u_count = 0;
                                                // split_start is 10 times the index of the first
                                                // child not marked "U". u_count ends as the number
                                                // of "U" children after the last non-U one. For
                                                // children marked U, U, X, U, split_start is 20 and
                                                // u_count is 1.
                                                for (int j1 = 0; j1 < list4.Count; j1++)
                                                {
                                                    u_count++;
                                                    if (list4[j1].Attributes["class"].Value != "U")
                                                    {
                                                        u_count = 0;
                                                        if (split_start == 0)
                                                        {
                                                            split_start = j1 * 10;
                                                        }
                                                    }
                                                }
                                                // The end is measured back from the line's maximum
                                                // width, 10 characters per trailing "U" child. With
                                                // Stride 12 and u_count 1, it is 36 - 10 = 26.
                                                split_end = bmpData1.Stride * 3 - u_count * 10;
                                                diffList1.Add(split_start);
                                                diffList1.Add(split_end);
                                            }
                                        }
                                        else if (list3[p1].Attributes["file"].Value == "2")
                                        {
                                            if (list3[p1].Attributes["class"].Value != "U")
                                            {
                                                diffList2.Add(int.Parse(list3[p1].Attributes["number"].Value));
                                                XmlNodeList list4 = list3[p1].ChildNodes;
                                                int split_start = 0;
                                                int split_end = 0;
                                                int u_count = 0;
                                                for (int j1 = 0; j1 < list4.Count; j1++)
                                                {
                                                    u_count++;
                                                    if (list4[j1].Attributes["class"].Value != "U")
                                                    {
                                                        u_count = 0;
                                                        if (split_start == 0)
                                                        {
                                                            split_start = j1 * 10;
                                                        }
                                                    }
                                                }
                                                // Same rule as for file 1, measured against the
                                                // second image's Stride.
                                                split_end = bmpData2.Stride * 3 - u_count * 10;
                                                diffList2.Add(split_start);
                                                diffList2.Add(split_end);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // The report is removed once it has been parsed.
                    File.Delete(xmlPath);
                }
                else
                {
                    return true;
                }

                Console.WriteLine("splitStart");
                Console.WriteLine(img1);
                Console.WriteLine("#" + height1);
                // The width is printed as Stride*3, unlike CompareImageFast1's Stride, matching
                // the character-based offsets taken from the report.
                Console.WriteLine("#" + bmpData1.Stride * 3);
                for (int i = 0; i < diffList1.Count; i++)
                {
                    Console.WriteLine("#" + diffList1[i]);
                }
                Console.WriteLine("splitEnd");
                Console.WriteLine("splitStart");
                Console.WriteLine(img2);
                Console.WriteLine("#" + height2);
                Console.WriteLine("#" + bmpData2.Stride * 3);
                for (int i = 0; i < diffList2.Count; i++)
                {
                    Console.WriteLine("#" + diffList2[i]);
                }
                Console.WriteLine("splitEnd");
                return false;
            }
            catch (Exception err)
            {
                // Failures in file writing, process control or XML parsing all land here and yield
                // NG.
                Console.WriteLine(err.StackTrace);
                return false;
            }
        }
    }
}

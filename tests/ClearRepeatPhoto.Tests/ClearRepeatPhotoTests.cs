/*
 * tests the image helpers directly and the ClearRepeatPhoto program end to end. For the program,
 * run starts the built executable under mono, writes a list of commands to its standard input and
 * returns everything it prints. checkResults reduces that output to its checkResult lines in a
 * fixed order. photoFolder and picture build the folders of test pictures that the commands point
 * at.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using DllImageUtil;
using Xunit;

namespace ClearRepeatPhoto.Tests
{
    public class ClearRepeatPhotoTests
    {

        // an ellipse on a background
        private static Bitmap picture(Color back, Color fore, int width, int height)
        {
            Bitmap bmp = new Bitmap(width, height);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(back);
                // the ellipse fills the middle half of each side, so pictures of the same colours
                // at other sizes scale to nearly the same pixels.
                g.FillEllipse(new SolidBrush(fore), width / 4, height / 4, width / 2, height / 2);
            }
            return bmp;
        }

        // a new folder with capital letters in its name, holding one picture saved in two formats
        private static string photoFolder()
        {
            // the "N" format gives 32 hex digits with no hyphens, so each call makes a new, empty
            // folder.
            string dir = Path.Combine(Path.GetTempPath(), "Photos" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            picture(Color.White, Color.Blue, 400, 300).Save(Path.Combine(dir, "A.jpg"), ImageFormat.Jpeg);
            picture(Color.White, Color.Blue, 400, 300).Save(Path.Combine(dir, "A_Copy.png"), ImageFormat.Png);
            return dir;
        }

        // start the program under mono, type the commands and read all it prints
        private static string run(out int exitCode, params string[] commands)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ClearRepeatPhoto.exe");
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\"");
            info.UseShellExecute = false;
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            using (Process process = Process.Start(info))
            {
                // all commands are sent at once, one per line, and the program reads them in
                // order.
                process.StandardInput.Write(string.Join("\n", commands) + "\n");
                // the output is read to its end before waiting, so the program cannot block on a
                // full output pipe while the test waits for it to exit.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                exitCode = process.ExitCode;
                return output;
            }
        }

        // the groups of each checkResult line, each group and the list sorted, as the order of files in a folder is not fixed
        private static string[] checkResults(string output)
        {
            // Trim removes a trailing carriage return. For example, "checkResult|b{}a,d{}c"
            // becomes "a{}b,c{}d". A line holding only "checkResult|" becomes "".
            return output.Split('\n').Where(line => line.StartsWith("checkResult|"))
                .Select(line => string.Join(",", line.Trim().Substring("checkResult|".Length).Split(',')
                    .Select(group => string.Join("{}", group.Split(new[] { "{}" }, StringSplitOptions.None).OrderBy(name => name)))
                    .OrderBy(group => group)))
                .ToArray();
        }

        [Fact]
        public void getRepeatFileGroupsCopiesOfOnePicture()
        {
            string dir = photoFolder();
            picture(Color.Black, Color.Yellow, 400, 300).Save(Path.Combine(dir, "C.jpg"), ImageFormat.Jpeg);
            picture(Color.Black, Color.Yellow, 200, 150).Save(Path.Combine(dir, "C_Small.bmp"), ImageFormat.Bmp);
            picture(Color.Green, Color.Red, 400, 300).Save(Path.Combine(dir, "D.tif"), ImageFormat.Tiff);
            File.WriteAllText(Path.Combine(dir, "Note.txt"), "not a picture");

            int exitCode;
            // the expected single result has the jpg/png pair and the two black-and-yellow files
            // at different sizes. The green-and-red tif has no match, and the text file forms no
            // group.
            string output = run(out exitCode, "getRepeatFile::" + dir, "close");

            Assert.StartsWith("welcome", output);
            string a = Path.Combine(dir, "A.jpg") + "{}" + Path.Combine(dir, "A_Copy.png");
            string c = Path.Combine(dir, "C.jpg") + "{}" + Path.Combine(dir, "C_Small.bmp");
            Assert.Equal(new[] { a + "," + c }, checkResults(output));
        }

        [Fact]
        public void valveChangesLaterGroupingAndIgnoresWhatDoesNotParse()
        {
            string dir = photoFolder();
            string getRepeatFile = "getRepeatFile::" + dir;

            int exitCode;
            // valve 1.01 sets a bound that no similarity can reach, because scores top out at 1.
            // The following "abc" must leave that bound in place.
            string output = run(out exitCode, getRepeatFile, "valve::1.01", getRepeatFile, "valve::abc", getRepeatFile, "close");

            string a = Path.Combine(dir, "A.jpg") + "{}" + Path.Combine(dir, "A_Copy.png");
            // only the first search, before any valve change, finds the pair. The two later
            // searches each print an empty result.
            Assert.Equal(new[] { a, "", "" }, checkResults(output));
        }

        [Fact]
        public void closeEndsTheProgramWithExitCodeZero()
        {
            int exitCode;
            string output = run(out exitCode, "close");

            Assert.Contains("accept info :close", output);
            Assert.Equal(0, exitCode);
        }

        [Fact]
        public void keepRateChangeImageSizeKeepsTheRatioAndAtLeastOneRow()
        {
            Bitmap scaled = ImageUtil.keepRateChangeImageSize(new Bitmap(400, 100), 200);
            // 1000x2 at width 200 would round to a height of 0, so this checks the floor of one
            // row.
            Bitmap thin = ImageUtil.keepRateChangeImageSize(new Bitmap(1000, 2), 200);

            Assert.Equal(new Size(200, 50), scaled.Size);
            Assert.Equal(new Size(200, 1), thin.Size);
        }

        [Fact]
        public void getSimilarityIsOneForTheSamePixelsKeepsOtherSizesAndIsBelowTheValveForOtherColours()
        {
            Bitmap blue = picture(Color.White, Color.Blue, 200, 150);

            // a clone has the same pixels, so the score is 1 to six decimal places.
            Assert.Equal(1.0, ImageUtil.getSimilarity(blue, (Bitmap)blue.Clone(), false), 6);
            // the 200x150 picture is redrawn down to 100x75 before comparing, so resampling costs
            // only a little similarity.
            Assert.True(ImageUtil.getSimilarity(blue, picture(Color.White, Color.Blue, 100, 75), false) >= 0.97);
            Assert.True(ImageUtil.getSimilarity(blue, picture(Color.White, Color.Red, 200, 150), false) < 0.97);
        }
    }
}

using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;
using DllImageUtil;

namespace ClearRepeatPhoto
{
    class Program
    {

        /// <summary>
        /// Similarity threshold. A pair counts as a repeat when its similarity is at or above this
        /// value.
        /// </summary>
        public static float valve = 0.97f;

        /// <summary>
        /// The listener thread is a foreground thread, so the process keeps running after Main
        /// returns.
        /// </summary>
        static void Main(string[] args)
        {
    // create a thread and run the listener in thread
            new Thread(new ThreadStart(StartStdioListener)).Start() ;
            
        }



        private static void StartStdioListener()
        {

            Console.WriteLine("welcome");


            while (true)
            {
                Console.WriteLine("wait input: getRepeatFile(::)");

      // read a string from console
                string str = Console.ReadLine();

                Console.WriteLine("accept info :" + str);


                // This is checked first, so any input line containing "close" ends the process.
                if (str.IndexOf("close") >= 0)
                {
                    System.Environment.Exit(0);
                    Application.ExitThread();
                    break ;
                }
                else if (str.IndexOf("valve:") >= 0)
                {
                    // Input must look like "valve::0.95". If there is no value after "::" or it
                    // fails to parse, the exception is swallowed and valve keeps its old value.
                    string[] spArr = str.Split(new string[] { "::" }, StringSplitOptions.None);
                    try
                    {
                        valve = Convert.ToSingle(spArr[1]);

                    }
                    catch
                    {
                    }
                }
                else if (str.IndexOf("getRepeatFile::") >= 0)
                {
      // the string should be split here with a specified flag
                    string[] spArr = str.Split(new string[] { "::" }, StringSplitOptions.None);
    
                     // get directory path
                    string dir = spArr[1];


                    String checkResult = getRepeatFiles(dir);

                    // The "checkResult|" prefix lets the reading process pick out the result line.
                    Console.WriteLine("checkResult|" + checkResult);

                }

            }

        }

        private static String getRepeatFiles(String dir)
        {
            //get the directory info
            DirectoryInfo directory = new DirectoryInfo(dir);
            // read all files in directory
            FileInfo[] fileInfoList = directory.GetFiles();

            String result = "";


            List<BmpFileName> rawRoutBitmapList = new List<BmpFileName>();
      // read all file and get all image
            for (int i = 0; i < fileInfoList.Length; i++)
            {
                string fileName = fileInfoList[i].FullName;
                fileName = fileName.ToLower();
                if ((fileName.IndexOf(".jpg") >= 0) | (fileName.IndexOf(".png") >= 0) | (fileName.IndexOf(".tiff") >= 0) | (fileName.IndexOf(".bmp") >= 0) | (fileName.IndexOf(".tif") >= 0))
                {

                    Bitmap bitmap = new Bitmap(fileInfoList[i].FullName);
                    bitmap = ImageUtil.keepRateChangeImageSize(bitmap, 200);


                    BmpFileName tbn = new BmpFileName(fileName, bitmap);

          // make the image and its paths a pair
                    rawRoutBitmapList.Add(tbn);

                }
                else
                {
          // when the file is not an image, the entry in the list is given a placholder variable
                    Bitmap bitmap = new Bitmap(1, 1);
                    // The placeholder keeps this list index-aligned with fileInfoList, because the
                    // comparison loops read both lists with the same i and j.
                    BmpFileName tbn = new BmpFileName("", bitmap);
                    rawRoutBitmapList.Add(tbn);

                }


            }

            Console.WriteLine("finish load all image");


            // the list to show a image has been added to repeatList.
            List<BmpFileName> finishBmpList = new List<BmpFileName>();

      // start post processing each sample
            Console.WriteLine("total files:" + rawRoutBitmapList.Count);


            for (int i = 0; i < rawRoutBitmapList.Count; i++)
            {

                Console.WriteLine("route:" + i);

                string fileName01 = fileInfoList[i].FullName;

                Bitmap bitmap01 = rawRoutBitmapList[i].bmp;

                // A width of 1 marks a non-image placeholder, so that entry is never used as an
                // anchor.
                if (bitmap01.Width == 1)
                {
                    continue;
                }

                if (inFinishBmpList(finishBmpList, fileName01))
                {
                    continue;
                }



                string localResult = "";


                // The bound equals rawRoutBitmapList.Count because of the placeholder rule. Every
                // pair is compared, so the cost grows with the square of the file count.
                for (int j = i + 1; j < fileInfoList.Length; j++)
                {
                    string fileName02 = fileInfoList[j].FullName;
                    Bitmap bitmap02 = rawRoutBitmapList[j].bmp;

                    if (bitmap02.Width == 1)
                    {

                        continue;
                    }

                    if (inFinishBmpList(finishBmpList, fileName02))
                    {
                        continue;
                    }

          // calculate the similarity between two images
                    double similarity = ImageUtil.getSimilarity(bitmap01, bitmap02, false);

                    Console.WriteLine(fileName01);
                    
                    Console.WriteLine(fileName02);

                    Console.WriteLine(similarity + "," + valve);
         // if the similarity is greater than the threshold, two samples are seen as one pair of repeat samples 
                    if (similarity >= valve)
                    {
                        // Only the matched file j is recorded. Anchor i can never reappear, since
                        // j always starts above i. Recorded files are skipped both as later
                        // anchors and as later candidates, so each file lands in at most one
                        // group.
                        finishBmpList.Add(rawRoutBitmapList[j]);
                        if (localResult == "")
                        {
                            // The anchor is written first. For example, if a matches b and c, this
                            // group becomes "a{}b{}c".
                            localResult = fileName01 + "{}" + fileName02;
                        }
                        else
                        {
                            localResult += "{}" + fileName02;
                        }


                    }
                    else
                    {
                        Console.WriteLine("rate is smaller than valve");
                    }

                    Console.WriteLine("------------------");

                }

                // Groups are joined with ",". An anchor with no match adds nothing, so an empty
                // result means no repeats were found.
                if (result == "")
                {
                    result = localResult;

                }
                else
                {
          // generate the final result with the format "$file1{}$file2,$file4{}$file5{}$file6
                    if (localResult != "")
                    {
                    result = result + "," + localResult;   
                    }
                     }





            }



            return result;

        }

      // check whether a file name has been in one of repeat lists
        private static Boolean inFinishBmpList(List<BmpFileName> finishBmpList, string fileName)
        {

            for (int i = 0; i < finishBmpList.Count; i++)
            {

                // Both sides are lowercased, because stored names were lowercased while the names
                // passed in come straight from FullName.
                if (finishBmpList[i].fileName.ToLower().Equals(fileName.ToLower()))
                {
                    return true;
                }


            }

            return false;

        }


    }


    class BmpFileName
    {

        public String fileName;

        public Bitmap bmp;

        public BmpFileName(String fileName, Bitmap bmp)
        {
            this.fileName = fileName;
            this.bmp = bmp;
        }


    }
}

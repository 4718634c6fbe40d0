using System;
using System.Globalization;
using System.IO;
using System.Threading;

using System.Windows.Forms;
using System.Xml.XPath;

using System.Runtime.InteropServices;
using Leadtools;
using Leadtools.Codecs;
using Leadtools.ImageProcessing;
using Leadtools.WinForms;
using Alacrity1;
using Controller;

namespace CRystalViewNetCOM
{
    // <summary>
    // This is a COM object to load CR exams and images and to extract the images.
    // </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("4DCD8A66-5FB0-47f2-AEA0-3F1F7FD68ABB")]
    [ComSourceInterfaces(typeof(CRystalViewNetCOMEvents))]
    public partial class CRystalViewNetCOM : ICRystalViewNetCOM
   {
      #region Attributes exposed to users
      // attributes
      public string AlacrityVersion { get; set; }
      public string SegmentImageVersion { get; set; }
      public int Product { get; set; }
      public bool IsOrgImageLoaded { get; set; }

      public string dataFolder;
      public string examFolder;
      public string DataFolder
      {
          get
          {
              return dataFolder;
          }
          set
          {
              dataFolder = value;
              // Also pushes the folder to the static Main.DataFolder, which is shared by every
              // instance.
              Main.DataFolder = dataFolder;
          }
      }
      public string ExamFolder
      {
         get
         {
            return examFolder;
         }
         set
         {
            examFolder = value;
            // Moves the shared static logger to this folder, so all instances log there.
            lf.AppFolder = examFolder;
         }
      } 
      #endregion

      #region Private Attributes

      /// <summary>
      /// Stays false until Init succeeds; every other COM call checks it in SetupComCall.
      /// </summary>
      private bool _bIntfEnable;    // the interface is enable only if language is correct.
      private string _curCulture;   // current Windows culture

      // used when firing events back to the user
      private OnStatusFnt _onStatus;  
      private OnNewImageFnt _onNewImage;

      // the bulk of the application can be found in this class
      private Main main;

      #endregion
      

      #region Constructors
      // constructors
      public CRystalViewNetCOM()
      {
         // constructor
      } 
      #endregion

      #region Initializations

      // Initialization routine - must be called to validate password, get the library versions, 
      // set the system language and the product
      public int Init(string szPassword, string szLanguage, int product)
      {
          int retVal;
          string szVersion;

          // Main is built once and reused when Init is called again.
          if (main == null)
          {
              main = new Main(this);
          }
          // Cleared first so an error in this call can be shown even if an earlier call already
          // showed one.
          Messager.MsgShown = false;      // reset the message shown flag

          // Checked before any version lookup, so a wrong password never touches the libraries.
          if (szPassword != "PASSWORD_PLACEHOLDER")
          {
              return Messager.DisplayError(ComReturn.FAIL);
          }

          // Get Alacrity Version
          szVersion = null;
          retVal = main.GetAlacrityVersion(ref szVersion);
          if (retVal == (int)ComReturn.SUCCESS)
          {
              AlacrityVersion = szVersion;
          }
          else
          {
              return Messager.DisplayError(ComReturn.ALACRITY_ERROR);
          }

          // Get SegmentImage Version
          szVersion = null;
          retVal = main.GetSegmentImageVersion(ref szVersion);
          if (retVal == (int)ComReturn.SUCCESS)
          {
              SegmentImageVersion = szVersion;
          }
          else
          {
              return Messager.DisplayError((ComReturn)retVal);
          }

          // Only the listed Windows three-letter codes are accepted; any other value, including
          // null, goes to the default branch.
          switch (szLanguage)
          {
              case "ESP":
                  // ESP is taken as another name for ESN and then handled like the other
                  // languages.
                  szLanguage = "ESN";
                  goto case "ENU";
              case "DEU":
              case "ENU":
              case "ESN":
              case "FRA":
              case "ITA":
              case "PLK":
              case "RUS":
                  _curCulture = null;

                  // enumerate all the specific cultures in Windows OS
                  CultureInfo[] cultureInfos = CultureInfo.GetCultures(CultureTypes.SpecificCultures);

                  // look for the target language
                  for (int i = 0; i < cultureInfos.Length; i++)
                  {
                      CultureInfo ci = cultureInfos[i];

                      // just check the Spanish first in case someone passes in "ESP" instead of "ESN".
                      if (ci.ThreeLetterWindowsLanguageName.Contains("ES"))
                      {
                          _bIntfEnable = true;
                      }

                      if (ci.ThreeLetterWindowsLanguageName.Equals(szLanguage, StringComparison.InvariantCultureIgnoreCase))
                      {
                          _curCulture = ci.Name;
                          break;
                      }
                  }

                  // The code passed the switch but no installed specific culture has that Windows
                  // name.
                  if (string.IsNullOrEmpty(_curCulture))
                  {
                      // we didn't find target language - report error
                      _bIntfEnable = false;
                      return Messager.DisplayError(ComReturn.INVALID_LANGUAGE);
                  }
                  break;


              default:
                  // this is not valid use of language parameter.
                  // error out
                  return Messager.DisplayError(ComReturn.LANGUAGE_NOT_SUPPORTED);
          }

          // found the the target language in THE OS - create a 
          // culture info and set the current Windows thread culture to this culture
          CultureInfo culture = new CultureInfo(_curCulture);
          // Only the UI culture of the calling thread changes; other threads and formatting
          // culture are untouched.
          Thread.CurrentThread.CurrentUICulture = culture;

          Product = product;

          _bIntfEnable = true;
          return (int)ComReturn.SUCCESS;
      }

      // used in to ensure that the library is properly setup to run the COM app
      private int SetupComCall()
      {
         // Clears the shown flag on every call so each call can report its own error.
         Messager.MsgShown = false;   // reset the message shown flags

         if (!_bIntfEnable)
         {
             return Messager.DisplayError(ComReturn.INTERFACE_DISABLE);
         }

         return (int)ComReturn.SUCCESS;
      }

      // Load Exam - loading exam file
      public int LoadExam(string szExamFolder)
      {
         int retVal;

         retVal = SetupComCall();
         if (retVal != (int)ComReturn.SUCCESS)
            return retVal;

         // Null or empty keeps the folder set before, through the ExamFolder property or an
         // earlier call.
         if (!String.IsNullOrEmpty(szExamFolder))
         {
            this.examFolder = szExamFolder;
         }

         // Points the shared logger at the exam folder before the first log line.
         lf.AppFolder = this.examFolder;

         lf.WriteLineDT("CRystalViewNetCOM Started.");

         retVal = main.LoadExam(this.examFolder);
         if (retVal != (int)ComReturn.SUCCESS)
         {
             return Messager.DisplayError((ComReturn)retVal);
         }
         return (int)ComReturn.SUCCESS;
      }

      // load image file and file for image extraction - SPOT/VERIFY images only
      public int LoadOrgImage(string file, string examtype, int width, int height)
      {
         int retVal;

         retVal = SetupComCall();
         if (retVal != (int)ComReturn.SUCCESS)
            return retVal;

         retVal = main.LoadOrgImage(file, examtype, width, height);
         if (retVal != (int)ComReturn.SUCCESS)
         {
             return Messager.DisplayError((ComReturn)retVal);
         }
         return (int)ComReturn.SUCCESS;
      }

      // Display the image from the Org File
      public int ShowOrgImage()
      {
         int retVal;

         retVal = SetupComCall();
         if (retVal != (int)ComReturn.SUCCESS)
            return retVal;

         retVal = main.ShowOrgImage();
         if (retVal != (int)ComReturn.SUCCESS)
         {
             return Messager.DisplayError((ComReturn)retVal);
         }
         return (int)ComReturn.SUCCESS;
      }

      // Begin extracting scoliosis images in the image file
      public int BeginExtractImages(bool bExtT220, string szFile, object imgAttb)
      {
         int retVal;

         retVal = SetupComCall();
         if (retVal != (int)ComReturn.SUCCESS)
            return retVal;

         // imgAttb is handed to Main unchanged; this wrapper only adds the enable check and error
         // display.
         retVal = main.BeginExtractImages(bExtT220, szFile, imgAttb);
         if (retVal != (int)ComReturn.SUCCESS)
         {
             return Messager.DisplayError((ComReturn)retVal);
         }
         return (int)ComReturn.SUCCESS;
      }

      // Returns "Extracted Image" resources to the COM caller.
      public int ExtractImage(int imgNum, ref int retStatus)
      {
         int retVal;

         retVal = SetupComCall();
         if (retVal != (int)ComReturn.SUCCESS)
            return retVal;

         retVal = main.ExtractImage(imgNum, ref retStatus);
         if (retVal != (int)ComReturn.SUCCESS)
         {
             return Messager.DisplayError((ComReturn)retVal);
         }
         return (int)ComReturn.SUCCESS;
      }

      // Stop image extraction and destroys all the image resources
      public int EndExtractImages()
      {
         int retVal;

         retVal = SetupComCall();
         if (retVal != (int)ComReturn.SUCCESS)
            return retVal;

         retVal = main.EndExtractImages();
         if (retVal != (int)ComReturn.SUCCESS)
         {
             return Messager.DisplayError((ComReturn)retVal);
         }
         return (int)ComReturn.SUCCESS;
      }

      // This routine accepts the descriptive/option flags; no flag is acted upon
      public int SetFlag(ComFlags flagType, int nFlags)
      {
         int retVal;

         retVal = SetupComCall();
         if (retVal != (int)ComReturn.SUCCESS)
            return retVal;

         // Apart from the enable check, both arguments are ignored.
         return (int)ComReturn.SUCCESS;
      }
      #endregion

      #region Get result from COM
      // Get extracted image
      public int GetExtractedImage(ref object imgAttb, ref object data)
      {
         int retVal;

         retVal = SetupComCall();
         if (retVal != (int)ComReturn.SUCCESS)
            return retVal;

         // The two ref arguments are filled by Main; on failure the error is shown and its code
         // returned.
         retVal = main.GetExtractedData(ref imgAttb, ref data);
         if (retVal != (int)ComReturn.SUCCESS)
         {
            return Messager.DisplayError((ComReturn)retVal);
         }
         return (int)ComReturn.SUCCESS;
      }
      #endregion
   }
}

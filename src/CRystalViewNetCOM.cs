using System;
using System.Text;

using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using System.Configuration;

using Leadtools;
using Leadtools.Codecs;
using Leadtools.ImageProcessing;
using Leadtools.WinForms;
using Alacrity1;
using Controller;
using System.IO;

namespace CRystalViewNetCOM
{
   // NOTE: This is the COM Class library for CrystalView.NET system

   // Main internal Logger class for CRystalViewNetCOM component. 
   public partial class CRystalViewNetCOM : ICRystalViewNetCOM
   {
       // internal variables
      [ComVisible(false)]
      public static Logger lf = new Logger();
      /// <summary>
      /// Static, so every instance in the process shares one status value.
      /// </summary>
      public static ComStatus eStatus = ComStatus.LOADING;

      #region COM Object Definition

      // COM events definition
      [ComVisible(false)]
      public delegate void OnStatusFnt(ComStatus eState, String strMsg);
      [ComVisible(false)]
      public delegate void OnNewImageFnt(Int32 attbSize, Int32 pixelSize);


      // Event when the COM is updating the status of its internal state.
      // COM users should register with this event to get status during loading and image creation.
      public event OnStatusFnt OnStatus
      {
          add
          {
              // Add and remove lock on this instance so subscribers from other threads do not lose
              // each other's handlers.
              lock (this)
              {
                  _onStatus += value;
              }
          }
          remove
          {
              lock (this)
              {
                  _onStatus -= value;
              }
          }
      }

      // Event when the COM has a new image ready, the event will be fired with the 
      // size of the image attributes and the size of the pixel data.
      public event OnNewImageFnt OnNewImage
      {
          add
          {
              lock (this)
              {
                  _onNewImage += value;
              }
          }
          remove
          {
              lock (this)
              {
                  _onNewImage -= value;
              }
          }
      }
      
      // Utility function to fire status event to COM object from within the library using this 
      // definition
      public bool Status(ComStatus eState, string strMsg)
      {
         // Returns false when nobody is subscribed, so callers can tell an event was not
         // delivered; an exception thrown by a handler still counts as delivered.
         if (_onStatus != null)
         {
            try
            {
               _onStatus(eState, strMsg);
            }
            catch (Exception)
            {
               // a failing subscriber does not stop the caller
            }
            return true;
         }

         return false;
      }

      // Utility function to fire NewImage event to COM object from within the library using this 
      // definition
      public bool NewImage(int attbSize, int pixelSize)
      {
         // Same rule as Status: false only when no handler is attached, true even if a handler
         // threw.
         if (_onNewImage != null)
         {
            try
            {
               _onNewImage(attbSize, pixelSize);
            }
            catch (Exception)
            {
               // a failing subscriber does not stop the caller
            }
            return true;
         }
         return false;
      }
      #endregion
   }

   // an internal class for parsing the dll configuration file and loading it into structure.
   internal sealed class DllSetting
   {
       /// <summary>
       /// Relative name; LoadSetting joins it to the folder it is given.
       /// </summary>
       private readonly string szFileName = "CRystalViewNetCOM.config";

       #region Accessor
       public int ImgDetectLevel
       {
           get;
           set;
       }
       public int ExtImgMode
       {
           get;
           set;
       }
       public int BypassAlacrity
       {
           get;
           set;
       }
       #endregion

       /// <summary>
       /// Defaults stay in force when the file is missing or cannot be read.
       /// </summary>
       public DllSetting()
       {
           ImgDetectLevel = 500;
           ExtImgMode = 1;
           BypassAlacrity = 0;
       }

       /// <summary>
       /// On a first run the file is written with the current defaults and not read back.
       /// </summary>
       public void LoadSetting(string folder)
       {
           string szFullname;

           szFullname = Path.Combine (folder, szFileName);

           // check to see if the file exists. if not, create one.
           if (File.Exists(szFullname) == false)
           {
               CreateDllSetting(szFullname);
               return;
           }

           GetDllSetting(szFullname);
       }

       // create a well-formed configuration file
       private void CreateDllSetting(string filename)
       {
           // Create and Instance of XmlDocument
           XmlDocument myXmlDocument = new XmlDocument();

           // Writes with code page 1252 and a standalone declaration; an existing file at this
           // path would be overwritten, but LoadSetting only calls this when none exists.
           XmlTextWriter myWriter = new XmlTextWriter(filename, Encoding.GetEncoding(1252));
           myWriter.Formatting = Formatting.Indented;
           myWriter.WriteStartDocument(true);

           myWriter.WriteStartElement("ApplicationSettings");
           
           myWriter.WriteStartElement("Setting");
           myWriter.WriteAttributeString("ImgDetectLevel", ImgDetectLevel.ToString());
           myWriter.WriteEndElement();

           myWriter.WriteStartElement("Setting");
           myWriter.WriteAttributeString("ExtImgMode", ExtImgMode.ToString());
           myWriter.WriteEndElement();

           myWriter.WriteStartElement("Setting");
           myWriter.WriteAttributeString("BypassAlacrity", BypassAlacrity.ToString());
           myWriter.WriteEndElement();
           
           myWriter.WriteEndDocument();
           myWriter.Close();
       }

       // parse the dll configuration and load them to memory.
       private void GetDllSetting(string filename)
       {
           string      value;

           try
           {
               XmlReaderSettings   settings = new XmlReaderSettings();
               // DTDs are refused and no resolver is set, so the file cannot pull in external
               // content.
               settings.DtdProcessing = DtdProcessing.Prohibit;
               settings.XmlResolver = null;

               using (XmlReader reader = XmlReader.Create(filename, settings))
               {
                   XPathDocument       xpath = new XPathDocument(reader);
                   XPathNavigator      navigator = xpath.CreateNavigator();
                   XPathNavigator      n;

                   // read config values
                   n = navigator.SelectSingleNode("ApplicationSettings/Setting/@ImgDetectLevel");
                   // A missing attribute makes n null and this throws; values already read are
                   // kept and the rest stay at their defaults.
                   value = n.Value;
                   ImgDetectLevel = Convert.ToInt32(value);

                   n = navigator.SelectSingleNode("ApplicationSettings/Setting/@ExtImgMode");
                   value = n.Value;
                   ExtImgMode = Convert.ToInt32(value);

                   n = navigator.SelectSingleNode("ApplicationSettings/Setting/@BypassAlacrity");
                   value = n.Value;
                   BypassAlacrity = Convert.ToInt32(value);
               }
           }
           catch (Exception e)
           {
               // Any parse or read failure is only logged; properties set before the failure keep
               // their new values.
               CRystalViewNetCOM.lf.WriteLineDT(e.Message + " Using default value for ImgDetectLevel and ExtImgMode");
               return;
           }
       }

       // save the configuration file. Saving is not done; the settings are only 
       // written when the file is created.
       private void SaveDllSetting()
       {
           // Does nothing, so changes made at run time are never written to disk.
           return;
       }

   }
}

/*
 * Holds one exam's CR processing parameters, filled either field by field or by parsing an
 * 11-field comma-separated command string. IsValidToken can screen a string by counting its commas
 * before the parsing constructor splits and converts it. The string properties for speed class and
 * LUT translate between display text and the Phoenix enums. The Get...Index methods expose the raw
 * enum numbers, and Clone produces an independent copy.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using Controller;
 
namespace CRystalViewNetCOM
{
   /// <summary>
   /// This class holds exam specific parameters for CR image processing
   /// </summary>
   [ComVisible(false)]
   class ExamType
   {
      /// <summary>
      /// This is both the expected field count and the Split limit. Split with a limit of 11 leaves
      /// any extra commas inside the last field. For example, a trailing ",1,9" makes words[10]
      /// equal "1,9", so Int32.Parse fails and the constructor throws.
      /// </summary>
      public static readonly Int32 MaxToken = 11;
      private readonly int MAX_STRING_LEN = 63;
      private readonly int MAX_PROTOCOL_LEN = 191;

      // attributes
      private string bodyPart;
      private string subBodyPart;
      private string view;
      private Boolean isIncluded;
      private Phoenix.SpeedClass speedClass;

      private float con;
      private float edg;
      private float lat;
      private float lex;
      private float uex;
      private Phoenix.LUT lut;

      /// <summary>
      /// These limits are not applied inside this class. The parsing constructor and the property
      /// setters store whatever value they receive.
      /// </summary>
      public static readonly float CON_MIN = 0.0f;
      public static readonly float CON_MAX = 10.0f;
      public static readonly float EDG_MIN = 0.0f;
      public static readonly float EDG_MAX = 100.0f;
      public static readonly float LAT_MIN = 0.0f;
      public static readonly float LAT_MAX = 10.0f;
      public static readonly float LEX_MIN = -1.0f;
      public static readonly float LEX_MAX = 0.0f;
      public static readonly float UEX_MIN = 0.0f;
      public static readonly float UEX_MAX = 1.0f;
      public static readonly float UEX_OFF = 4.0f;

      /// <summary>
      /// The parsing constructor builds this as body part, sub part and view joined by underscores,
      /// so "Chest,Lung,PA,..." gives "Chest_Lung_PA". Changing BodyPart, SubBodyPart or View later
      /// does not rebuild it.
      /// </summary>
      public String ExamProtocol;


      /// <summary>
      /// default constructor
      /// </summary>
      public ExamType()
      {
         // This gives a known state: empty names, not included, sc_50, Linear, and zero for every
         // float. Clone starts from this state and then overwrites each field.
         bodyPart = "";
         subBodyPart = "";
         view = "";

         isIncluded = false;
         speedClass = Phoenix.SpeedClass.sc_50;

         con = 0.0f;
         edg = 0.0f;
         lat = 0.0f;
         lex = 0.0f;
         uex = 0.0f;
         lut = Phoenix.LUT.Linear;

         ExamProtocol = "";

      }

      /// <summary>
      /// Create from an exam command
      /// </summary>
      /// <param name="szExam"></param>
      public ExamType(string szExam)
      {
         try
         {
            // A well-formed string such as "Chest,Lung,PA,1,2,1.5,0.3,2.0,-0.5,0.5,1" splits into
            // exactly 11 words. A string with fewer than 11 fields fails on an index, and that
            // error is caught below. Any failure during parsing comes out as one generic
            // exception, and the original error is not passed on.
            String[] words = szExam.Split(",".ToCharArray(), MaxToken);

            bodyPart = words[0];
            subBodyPart = words[1];
            view = words[2];
            ExamProtocol = bodyPart + "_" + subBodyPart + "_" + view;

            // Only the exact text "0" means excluded. Any other text, such as "1", " 0" or "no",
            // counts as included.
            if (words[3] == "0")
               isIncluded = false;
            else
               isIncluded = true;

            // The cast is not range-checked, so a number outside the enum is still stored. The
            // SpeedClass getter then reports "xx" for it.
            int num = Int32.Parse(words[4]);
            speedClass = (Phoenix.SpeedClass)num;

            // Invariant culture fixes '.' as the decimal separator whatever the machine's regional
            // settings are. "1.5" parses the same everywhere, while "1,5" could not appear anyway
            // because commas separate fields.
            con = Single.Parse(words[5], CultureInfo.InvariantCulture);
            edg = Single.Parse(words[6], CultureInfo.InvariantCulture);
            lat = Single.Parse(words[7], CultureInfo.InvariantCulture);
            lex = Single.Parse(words[8], CultureInfo.InvariantCulture);
            uex = Single.Parse(words[9], CultureInfo.InvariantCulture);

            int lutNum = Int32.Parse(words[10]);
            lut = (Phoenix.LUT)lutNum;
            
         }
         catch
         {
            bodyPart = "";
            view = "";
            throw new Exception("Unable to parse command string.");
         }
      }

      /// <summary>
      /// accessor for bodyPart
      /// </summary>
      public string BodyPart
      {
         get { return bodyPart; }
         set { bodyPart = value; }
      }

      /// <summary>
      /// accessor for subBodyPart
      /// </summary>
      public string SubBodyPart
      {
         get { return subBodyPart; }
         set { subBodyPart = value; }
      }

      /// <summary>
      /// accessor for view
      /// </summary>
      public String View
      {
         get { return view; }
         set { view = value; }
      }

      /// <summary>
      /// access for isIncluded
      /// </summary>
      public Boolean IsInclude
      {
         get { return isIncluded; }
         set { isIncluded = value; }
      }

      /// <summary>
      /// access for speedClass
      /// </summary>
      public String SpeedClass
      {
         get
         {
            // "xx" is returned for any value that is not one of the seven listed speed classes,
            // for example one cast from an unlisted number in the command string.
            string szSpeedClassString = "xx";

            switch (speedClass)
            {
            case Phoenix.SpeedClass.sc_50 :
               szSpeedClassString = "50";
               break;
            case Phoenix.SpeedClass.sc_75 :
               szSpeedClassString = "75";
               break;
            case Phoenix.SpeedClass.sc_100 :
               szSpeedClassString = "100";
               break;
            case Phoenix.SpeedClass.sc_200 :
               szSpeedClassString = "200";
               break;
            case Phoenix.SpeedClass.sc_300 :
               szSpeedClassString = "300";
               break;
            case Phoenix.SpeedClass.sc_400 :
               szSpeedClassString = "400";
               break;
            case Phoenix.SpeedClass.sc_800 :
               szSpeedClassString = "800";
               break;
            }
            return szSpeedClassString;

         }
         set 
         { 
            // Matching is exact and case-sensitive. Unrecognised text such as "150" is ignored,
            // and the previous speed class is kept.
            switch (value)
            {
            case "50" :
               speedClass = Phoenix.SpeedClass.sc_50;
               break;
            case "75" :
               speedClass = Phoenix.SpeedClass.sc_75;
               break;
            case "100" :
               speedClass = Phoenix.SpeedClass.sc_100;
               break;
            case "200" :
               speedClass = Phoenix.SpeedClass.sc_200;
               break;
            case "300" :
               speedClass = Phoenix.SpeedClass.sc_300;
               break;
            case "400" :
               speedClass = Phoenix.SpeedClass.sc_400;
               break;
            case "800" :
               speedClass = Phoenix.SpeedClass.sc_800;
               break;
            default :
               break;
            }
         }
      }

      /// <summary>
      /// access for Contrast
      /// </summary>
      public float Contrast
      {
         get { return con; }
         set { con = value; }
      }

      /// <summary>
      /// access for Edge
      /// </summary>
      public float Edge
      {
         get { return edg; }
         set { edg = value; }
      }

      /// <summary>
      /// access for Latitude
      /// </summary>
      public float Latitude
      {
         get { return lat; }
         set { lat = value; }
      }

      /// <summary>
      /// access for LowerExtension
      /// </summary>
      public float LowerExtension
      {
         get { return lex; }
         set { lex = value; }
      }

      /// <summary>
      /// access for UpperExtension
      /// </summary>
      public float UpperExtension
      {
         get { return uex; }
         set { uex = value; }
      }

      /// <summary>
      /// access for LUT
      /// </summary>
      public String LUT
      {
         get 
         {
            // As with SpeedClass, any LUT value outside the four listed cases reads back as "xx".
            string szlut = "xx";

            switch (lut)
            {
            case Phoenix.LUT.Linear :
               szlut = "Linear";
               break;
            case Phoenix.LUT.HighContrast :
               szlut = "High Contrast";
               break;
            case Phoenix.LUT.Latitude:
               szlut = "Latitude";
               break;
            case Phoenix.LUT.Contrast:
               szlut = "Contrast";
               break;
            }
            return szlut; 
         }
         set 
         { 
            // Only these four spellings are recognised; "High Contrast" needs the space. Any other
            // text leaves the current LUT unchanged.
            switch (value)
            {
            case "Linear" :
               lut = Phoenix.LUT.Linear;
               break;
            case "High Contrast" :
               lut = Phoenix.LUT.HighContrast;
               break;
            case "Latitude" :
               lut = Phoenix.LUT.Latitude;
               break;
            case "Contrast" :
               lut = Phoenix.LUT.Contrast;
               break;
            default :
               break;
            }
         }
      }

      /// <summary>
      /// Returns the enum's underlying number, the same integer read from the fifth field of a
      /// command string. The value round-trips even when the string form is "xx".
      /// </summary>
      public  Int32 GetSpeedClassIndex()
      {
         return (int)speedClass;
      }

      /// <summary>
      /// Returns 1 or 0, the same values the fourth field of a command string uses.
      /// </summary>
      public Int32 GetIsInclude()
      {
         if (isIncluded)
            return (1);
         else
            return (0);
      }

      public Int32 GetLutIndex()
      {
         return (int)lut;
      }

      /// <summary>
      /// Validate exam command string
      /// </summary>
      /// <param name="szExam"></param>
      /// <returns></returns>
      public static Boolean IsValidToken(string szExam)
      {
         int NumOccurance;

         // Counts commas, so 10 commas mean 11 fields and the string passes. Only the count is
         // checked: ",,,,,,,,,," passes here, but the parsing constructor would then fail on its
         // empty numeric fields.
         NumOccurance = Utils.FindNumOfOccuranceOf (szExam, ',');
         if (NumOccurance+1 == MaxToken)
            return true;
         else
            return false;
      }

      
      /// <summary>
      /// Clone an exam command 
      /// </summary>
      /// <returns></returns>
      public ExamType Clone()
      {
         // speedClass and lut are copied directly instead of through the string properties. An
         // unlisted enum value would read back as "xx", and the setter ignores "xx", so the copy
         // would fall back to the default sc_50 or Linear.
         ExamType t = new ExamType();

         t.BodyPart = bodyPart;
         t.SubBodyPart = subBodyPart;
         t.View = view;
         t.IsInclude = isIncluded;
         t.speedClass = speedClass;
         t.Contrast = con;
         t.Edge = edg;
         t.Latitude = lat;
         t.LowerExtension = lex;
         t.UpperExtension = uex;
         t.lut = lut;
         t.ExamProtocol = ExamProtocol;
         
         return t;
      }
   }
}

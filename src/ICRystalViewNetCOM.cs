/*
 * Declares the dispatch interface COM clients bind to. Each method returns a ComReturn code as an
 * int, and the DispId numbers are the dispatch identifiers clients call by.
 */
using System;
using System.Runtime.InteropServices;

namespace CRystalViewNetCOM
{
    // Interface class
    [Guid("3A1D6745-7CDF-4a6d-BD1B-D11B5B28C9C9")]
   public interface ICRystalViewNetCOM
   {
      [DispId(1)]
      int Init(String password, String language, int product);
      [DispId(2)]
      int LoadExam(String szExamFolder);
      [DispId(3)]
      int LoadOrgImage(String file, String examtype, int width, int height);
      [DispId(4)]
      int ShowOrgImage();
      /// <summary>
      /// The getter and setter share DispId 5 because COM treats them as the get and put forms of
      /// one property.
      /// </summary>
      String ExamFolder { [DispId(5)] get; [DispId(5)] set; }
      String DataFolder { [DispId(6)] get; [DispId(6)] set;  }
      /// <summary>
      /// Only a getter is exposed here, so COM clients can read these values but cannot set them.
      /// </summary>
      String AlacrityVersion { [DispId(7)] get; }
      int Product { [DispId(8)] get; }
      bool IsOrgImageLoaded { [DispId(9)] get; }
      [DispId(10)]
      int BeginExtractImages(bool bExtT220, String szFile, object imgAttb);
      [DispId(11)]
      int SetFlag(ComFlags flagType, int nFlags);
      [DispId(12)]
      int GetExtractedImage(ref object imgAttb, ref object data);
      [DispId(13)]
      int ExtractImage(int imgNum, ref int retStatus);
      [DispId(14)]
      int EndExtractImages();
      String SegmentImageVersion { [DispId(15)] get; }
   }
}

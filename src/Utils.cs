using System;
using System.Runtime.InteropServices;
using System.Text;

namespace CRystalViewNetCOM
{
   [ComVisible(false)]
    class Utils
    {
      /// <summary>
      /// Perform simple XOR encryption 
      /// </summary>
       private static readonly byte key = 85;

      public static Byte[] Encrypt(Byte[] inpByte)
      {
         // adds 1 to each element, xors it, and then subtracts 3
         Byte[] outpByte = new Byte[inpByte.Length];
         Byte temp;
         for (int i = 0; i < inpByte.Length; i++)
         {
            temp = (Byte)(inpByte[i] + 1);
            // Each step wraps modulo 256 through the byte cast. Example: 10 gives 11, then 11 XOR
            // 85 = 94, then 91.
            temp = (Byte)(temp^key);
            temp = (Byte)(temp-3); 
            outpByte[i] = temp;
         }
         return outpByte;
      }

      /// <summary>
      /// Perform simple XOR decryption
      /// </summary>
      public static Byte[] Decrypt(Byte[] inpByte)
      {
         // adds 3 to each element, xors it, and then subtracts 1
         Byte[] outpByte = new Byte[inpByte.Length];
         Byte temp;
         for (int i = 0; i < inpByte.Length; i++)
         {
            // Exact inverse of Encrypt. Example: 91 gives 94, then 94 XOR 85 = 11, then 10.
            temp = (Byte)(inpByte[i]+3);
            temp = (Byte)(temp^key); 
            temp = (Byte)(temp-1);
            outpByte[i] = temp;
         }
         return outpByte;
      }
      
      static readonly uint basechksum = 0x30303030;
      /// <summary>
      /// Calc checksum
      /// </summary>
      public static uint Checksum(Byte[] inpByte, int idx, int len)
      {
         // The sum starts at a fixed base, so an empty range returns that base rather than zero.
         uint sum = basechksum;

         // len is used as an end index, not a count: bytes idx through len-1 are summed. The total
         // wraps silently past uint.MaxValue.
         for (int i = idx; i < len; i++)
            sum += (uint)inpByte[i];

         return sum;
      }

      /// <summary>
      /// Convert Ansi string to Byte array
      /// </summary>
      public static Byte[] String2AnsiBytes(String inpStr)
      {
         // ASCII turns every non-ASCII character into '?', so text outside ASCII does not survive
         // a round trip.
         System.Text.ASCIIEncoding encoder = new System.Text.ASCIIEncoding();
         Byte[] bytes = encoder.GetBytes(inpStr);
         
         return bytes;
      }

      /// <summary>
      /// Convert Byte array to Ansi String
      /// </summary>
      public static String AnsiBytes2String(Byte[] abHexStr)
      {
       	  //Returns ASCII string from byte array (string ret)
		   String result;
         System.Text.ASCIIEncoding encoder = new System.Text.ASCIIEncoding();
		 result = encoder.GetString(abHexStr);
         return result;
      }

      /// <summary>
      /// find Xth occurance of characters in a given string. 
      /// return the index of the charater 
      /// </summary>
      /// <param name="mainString"></param>
      /// <param name="howMany"></param>
      /// <param name="findCharacter"></param>
      /// <returns></returns>
      public static int FindXthOccuranceOf(String mainString, int howMany, char findCharacter)
      {
         // howMany is 1-based; zero or fewer, or too few matches, returns -1.
         int nth_position;
         int character_count;

         nth_position = 0;
         character_count = 0;                        //initialize counter for locations

         foreach (char ch in mainString)
         {
            if (ch == findCharacter)
            {
               ++nth_position;

               // Example: "a,b,c" with howMany 2 and ',' returns 3.
               if (nth_position == howMany)
               {
                  return character_count;
               }
            }
            ++character_count;
         }
         return -1;
      }

      #region count how many occurances of a character

      /// <summary>
      /// count how many occurances of a character in a given string
      /// input: target string, character to find
      /// output: number of characters found
      /// </summary>
      /// <param name="mainString"></param>
      /// <param name="findCharacter"></param>
      /// <returns></returns>
      public static int FindNumOfOccuranceOf(String mainString, char findCharacter)
      {
         int nth_position;
         int character_count;

         nth_position = 0;
         character_count = 0;                        //initialize counter for locations

         foreach (char ch in mainString)
         {
            if (ch == findCharacter)
            {
               ++nth_position;
            }
            ++character_count;
         }
         return nth_position;
      }
      #endregion
   }
}

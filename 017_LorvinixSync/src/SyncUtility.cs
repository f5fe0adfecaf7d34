/*
 * Checks and builds item ids: at most 100 characters, all printable ASCII except space, with
 * over-long text shortened and made unique by a hash suffix.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Sytato.Utility;

namespace Lorvinix.Sync
{
  public static class SyncUtility
  {
    public static readonly int MaxIdLength = 100;

    public static bool IsLegalId(string id) => !string.IsNullOrEmpty(id) && id.Length <= MaxIdLength && id.ToCharArray().All(IsLegalIdChar);

    public static string CreateLegalIdFromText(string text)
    {
      text = UrlEncoding.Encode(text, s_urlEncodingSettings);
      if (text.Length <= MaxIdLength)
        return text;

      // The hash is taken over the already encoded text.
      byte[] buffer = Encoding.UTF8.GetBytes(text);
      byte[] hash = new SHA1CryptoServiceProvider().ComputeHash(buffer);
      string hashString = BitConverter.ToString(hash).ToLowerInvariant().Replace("-", "");
      // SHA-1 gives 20 bytes, so 40 hex digits; the result keeps 59 characters of the encoded
      // text, then "~", then the hash, for exactly 100.
      return text.Substring(0, MaxIdLength - hashString.Length - 1) + "~" + hashString;
    }

    static readonly UrlEncodingSettings s_urlEncodingSettings = new UrlEncodingSettings
    {
      EncodedBytePrefixChar = '`',
      EncodedSpaceChar = '+',
      ShouldEncodeChar = ch => !IsLegalIdChar(ch),
    };

    static bool IsLegalIdChar(char ch) => ch >= '!' && ch <= '~';
  }
}

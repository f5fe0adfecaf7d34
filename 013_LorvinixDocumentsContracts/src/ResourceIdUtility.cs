using System;
using System.Linq;
using Sytato.Utility;

namespace Lorvinix.Documents.Contracts
{
   /// <summary>
   /// Methods for checking and converting resource ids.
   /// </summary>
   public static class ResourceIdUtility
   {
      /// <summary>
      /// The maximum length of a resource id.
      /// </summary>
      public static readonly int MaximumIdLength = 50;

      /// <summary>
      /// Determines whether the specified resource id is legal.
      /// </summary>
      /// <param name="id">The resource id.</param>
      /// <returns>True if the id is not empty, not too long and contains only legal characters.</returns>
      public static bool IsLegalId( string id )
      {
         // Null and empty fail first. Otherwise the id must be at most 50 characters, all from the
         // ASCII set in IsLegalIdChar.
         return !string.IsNullOrEmpty( id ) && id.Length <= MaximumIdLength && id.All( IsLegalIdChar );
      }

      /// <summary>
      /// Determines whether the specified character may appear in a resource id.
      /// </summary>
      /// <param name="ch">The character.</param>
      /// <returns>True if the character is legal.</returns>
      public static bool IsLegalIdChar( char ch )
      {
         // '$' is not in this set, which is what lets the URL-safe form use it in place of ':'.
         return ( ch >= 'A' && ch <= 'Z' ) ||
                ( ch >= 'a' && ch <= 'z' ) ||
                ( ch >= '0' && ch <= '9' ) ||
                ch == '_' || ch == ':' || ch == '.' || ch == '-' ||
                ch == '{' || ch == '}' || ch == '@';
      }

      /// <summary>
      /// Converts a resource id to a form that can be used in a URL.
      /// </summary>
      /// <param name="resourceId">The resource id.</param>
      /// <returns>The URL-safe resource id.</returns>
      /// <exception cref="System.ArgumentException">The resource id is empty or invalid.</exception>
      public static string ToUrlSafeResourceId( string resourceId )
      {
         // Checked before IsLegalId only to give a distinct message.
         if( StringUtility.IsNullOrEmpty( resourceId ) )
         {
            throw new ArgumentException( "null or empty resource id" );
         }

         if( !IsLegalId( resourceId ) )
         {
            throw new ArgumentException( "invalid resource id" );
         }

         // Because a legal id never contains '$', the swap is reversible: "ab:cd" becomes "ab$cd",
         // and FromUrlSafeResourceId restores "ab:cd".
         return resourceId.Replace( ':', '$' );
      }

      /// <summary>
      /// Converts a URL-safe resource id back to a resource id.
      /// </summary>
      /// <param name="resourceId">The URL-safe resource id.</param>
      /// <param name="validateId">True to check that the result is a legal resource id.</param>
      /// <returns>The resource id.</returns>
      /// <exception cref="System.ArgumentException">The resource id is empty or invalid.</exception>
      public static string FromUrlSafeResourceId( string resourceId, bool validateId = true )
      {
         if( StringUtility.IsNullOrEmpty( resourceId ) )
         {
            throw new ArgumentException( "null or empty resource id" );
         }

         string result = resourceId.Replace( '$', ':' );
         // With validateId false, any non-empty string is returned unchecked, with each '$' turned
         // into ':'.
         if( validateId && !IsLegalId( result ) )
         {
            throw new ArgumentException( "invalid resource id" );
         }

         return result;
      }
   }
}

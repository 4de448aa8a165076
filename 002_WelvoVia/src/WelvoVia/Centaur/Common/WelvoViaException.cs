/*
 * Defines an exception type with optional message and inner exception, each constructor passing
 * its arguments unchanged to the base Exception constructor.
 */
namespace WelvoVia.Centaur.Common
{
   using System;
   using System.Runtime.Serialization;

   public class WelvoViaException : Exception
   {
      public WelvoViaException()
      { }

      public WelvoViaException(string message)
         : base(message)
      { }

      public WelvoViaException(string message, System.Exception innerException)
         : base(message, innerException)
      { }

      /// <summary>
      /// Lets runtime serialization rebuild the exception; with no fields of its own, the base
      /// restores all state.
      /// </summary>
      protected WelvoViaException(System.Runtime.Serialization.SerializationInfo info, StreamingContext context)
         : base(info, context)
      { }
   }
}

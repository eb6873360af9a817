using System;
using System.Net;
using Torritix.Obviria.Logger;

namespace Torritix.Obviria.UpdateTelemetry.Platinum
{
   /// <summary>
   /// This is the structure for parsing onboarding config
   /// data as passed from upper layers
   /// </summary>
   public class OnboardingConfig
   {
      /// <summary>
      /// Beacon service api key
      /// </summary>
      public string ApiKey { get; set; }

      /// <summary>
      /// Beacon service secret
      /// </summary>
      public string Secret { get; set; }

      /// <summary>
      /// SecurityAPI service url
      /// </summary>
      public string SecurityApiUrl { get; set; }

      /// <summary>
      /// Telemetry file size threshold
      /// </summary>
      public long FileSizeLimitInBytes { get; set; }

      /// <summary>
      /// How many backup files to retain
      /// </summary>
      public int RetainedFileCountLimit { get; set; }

      /// <summary>
      /// Current telemetry file path
      /// </summary>
      public string FolderPath { get; set; }
   }

/// <summary>
   /// This structure contains connection information for Platinum
   /// services - user for more than one call or function
   /// </summary>
   public class PlatinumConfiguration
   {
      /// <summary>
      /// Constructor: Takes the need initialization data, and produces a stateful
      /// object containing parameters the Platinum services will require
      /// </summary>
      public PlatinumConfiguration(OnboardingConfig config)
      {
         // Only the key, secret and service url are copied from config. ApplicationVersion,
         // Timeout and UserProxy keep their defaults (null, 0, null) until set, and the file size,
         // retention and folder settings are not carried over. A null config throws here.
         ApiKey = config.ApiKey;
         SecretKey = config.Secret;
         // ApiKey and WebSvcEndPoint have no setter, so this constructor is the only place they
         // get a value. SecretKey can still be replaced later.
         WebSvcEndPoint = config.SecurityApiUrl;
      }

      /// <summary>
      /// Api key for authentication
      /// </summary>
      public string ApiKey { get; }

      /// <summary>
      /// Secret key for authentication
      /// </summary>
      public string SecretKey { get; set; }

      /// <summary>
      /// Webservice ApiUrl
      /// </summary>
      public string WebSvcEndPoint { get; }

      /// <summary>
      /// Version of Platinum package we're using
      /// </summary>
      public string ApplicationVersion { get; set; }

      /// <summary>
      /// Timeout of inventory operations
      /// </summary>
      public int Timeout { get; set; }

      /// <summary>
      /// Valid User Proxy for this inventory operation; or null if not specified
      /// </summary>
      public IWebProxy UserProxy { get; set; }
   }
}

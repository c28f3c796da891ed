/*
 * Builds Refit API clients for the selected server environment and keeps one bearer token shared
 * by every authenticated client. Configure must run first: it stores the user manager, swaps the
 * default environment for one saved in the local store when present, and sets the serializer
 * settings used by every client. GetFor asks GetAccessToken for a token, which requests a mobile
 * token from the authentication API when none is cached or the cached one is no longer valid, then
 * builds an HttpClient that carries it; GetAnonymousFor builds one without it. A base class
 * assembles device information from Xamarin.Essentials, and a culture helper applies and persists
 * the app language.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Authentication;
using System.Threading.Tasks;
using Refit;
using System.Text.Json;
using System.Collections.Generic;
using LanraVel.Client.Common.Services.Interfaces;
using LanraVel.Client.Common.Tools.Extensions;
using LanraVel.Common;
using LanraVel.Common.Framework.Manager;
using LanraVel.Common.Framework.Model;
using LanraVel.Common.Manager;
using LanraVel.Common.Model;
using LanraVel.Common.Model.Common;
using LanraVel.Common.Model.Enums;
using LanraVel.Common.WebApi;
using Xamarin.Essentials;

namespace LanraVel.Client.Common.Services
{
    public class ApiService
    {
        /// <summary>
        /// Supplies the user id, device identifier and culture for the token request. It is null
        /// until Configure runs, and GetAccessToken throws NotSupportedException on the fetch path
        /// while it is null.
        /// </summary>
        private static IAppUserManager _userManager;
        /// <summary>
        /// Starts as the compiled-in Constants.Environment and may be replaced by Configure. Its
        /// MobileUrl is read each time a client is built, so a change only affects clients created
        /// afterwards.
        /// </summary>
        public static EnvironmentModel Environment = Constants.Environment;

        /// <summary>
        /// Cached token shared by all clients from GetFor; null means the next GetAccessToken call
        /// fetches a new one.
        /// </summary>
        public static TokenResponse CurrentToken { get;  set; }

        private static RefitSettings _refitSettings;

        public static async Task Configure(IAppUserManager userManager)
        {
            _userManager = userManager;
            // A saved environment takes priority; when nothing is stored under this key the
            // current value is kept.
            var serversRef = await LocalStoreHandler.Instance.GetObject<EnvironmentModel>("SelectedEnvironment");

            if (serversRef != null)
            {
                Environment = serversRef;
            }
            
            var refitSettings = new RefitSettings(new SystemTextJsonContentSerializer(new JsonSerializerOptions()
                                                                                          {
                                                                                              PropertyNameCaseInsensitive = true, 
                                                                                              PropertyNamingPolicy = JsonNamingPolicy.CamelCase
                                                                                          }), null, null )
            {
                ContentSerializer = new SystemTextJsonContentSerializer()
            };

            // Every client from GetFor and GetAnonymousFor, and the token request itself, is built
            // with these settings, so Configure should finish before the first client is
            // requested.
            _refitSettings = refitSettings;
        }

        /// <summary>
        /// Drops the cached token so GetAccessToken has to request a new one at once; the new token
        /// lands in CurrentToken and the returned string is ignored. It throws whatever
        /// GetAccessToken throws.
        /// </summary>
        public static void RefreshToken()
        {
             CurrentToken = null; 
             GetAccessToken();
        }

        /// <summary>
        /// Returns the cached token string while it is valid, otherwise fetches a new one first.
        /// The fetch waits on .Result, so the calling thread waits until the authentication call
        /// returns.
        /// </summary>
        public static string GetAccessToken()
        {
            if (CurrentToken == null || !CurrentToken.IsValid())
            {
                
                // The check sits only on the fetch path, so a valid cached token is still returned
                // when Configure never ran.
                if (_userManager == null)
                    throw new NotSupportedException(
                        $"{nameof(IAppUserManager)} has not been set. Please call Configure method before usage.");

                // The token request goes through an anonymous client because no token exists yet.
                // Without a signed-in user the id is sent as Guid.Empty; MyDevice must be set,
                // since its members are read directly.
                CurrentToken = RestService.For<IAuthenticationApi>(GetHttpClient(), _refitSettings).GetMobileToken
                    (new MobileTokenRequest(id        : _userManager.MyUser?.Id ?? Guid.Empty,
                                            deviceUid :_userManager.MyDevice.UniqueDeviceIdentifier,
                                            culture   : _userManager.MyDevice.CultureName, 
                                            appVersion: VersionTracking.CurrentVersion,
                                            firstApp  : VersionTracking.IsFirstLaunchForCurrentVersion)).Result;


            }

            // Checked again after the fetch, so a null or invalid response ends in an
            // AuthenticationException naming the server URL instead of a null return.
            if (CurrentToken == null || !CurrentToken.IsValid())
            {
                throw new AuthenticationException("Failed to get valid Token @" + Environment.MobileUrl);
            }
               
            return CurrentToken.AccessToken;
        }

        /// <summary>
        /// Client with no Authorization header, for endpoints that are called before a token
        /// exists.
        /// </summary>
        public static T GetAnonymousFor<T>()
        {
            return RestService.For<T>(GetHttpClient(), _refitSettings);
            
        }
        
        /// <summary>
        /// The token is fetched before the client is built, so this call may make a network request
        /// and may throw. Each extra header is sent with every request of the returned client.
        /// </summary>
        public static T GetFor<T>(List<KeyValuePair<string,string>> additionalHeaders = null)
        {
            return RestService.For<T>(GetHttpClient(GetAccessToken(), additionalHeaders), _refitSettings);
        }

        /// <summary>
        /// A new HttpClient is created on every call. Its base address is MobileUrl followed by
        /// "/api", it decompresses gzip, follows redirects, and times out after 15 minutes.
        /// </summary>
        private static HttpClient GetHttpClient(string token = null, List<KeyValuePair<string,string>> additionalHeaders = null)
        {
            var newClient = new HttpClient(new HttpClientHandler { AutomaticDecompression = DecompressionMethods.GZip,AllowAutoRedirect = true});
            newClient.BaseAddress = new Uri(Environment.MobileUrl + "/api");
            
            newClient.Timeout= TimeSpan.FromMinutes(15);
            
            var client = newClient ;
            // A null or empty token leaves the client anonymous.
            if (!string.IsNullOrEmpty(token))
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
            }
            
            if(additionalHeaders != null)
            {
                foreach (var keyValuePair in additionalHeaders)
                {
                    client.DefaultRequestHeaders.Add(keyValuePair.Key, keyValuePair.Value);
                }
            }

            return client;
        }
      
    }
    
    /// <summary>
    /// Gathers device details from Xamarin.Essentials and Xamarin.Forms; each platform subclass
    /// supplies the unique device identifier and may set IsSimulator.
    /// </summary>
    public abstract class CrossDeviceService : IDeviceService
    {
        public bool IsSimulator { get; protected set; }

        /// <summary>
        /// Returns the build number (CurrentBuild), not CurrentVersion, which the token request
        /// sends as appVersion.
        /// </summary>
        public string GetApplicationVersion()
        {
            return VersionTracking.CurrentBuild;
        }

        public double GetDeviceDensity()
        {
            return DeviceDisplay.MainDisplayInfo.Density;
        }
        
        /// <summary>
        /// Reads the main display once and fills both numeric fields and readable text. For
        /// example, density 2, height 1920 and width 1080 give Display "Density:2 /
        /// Height:1920-Width:1080".
        /// </summary>
        public LanraVel.Common.Model.User.DeviceInfo GetDeviceInfo()
        {
            var dd = DeviceDisplay.MainDisplayInfo;

            // Any platform other than iOS or Android maps to OsType.Other.
            var os = Xamarin.Forms.Device.RuntimePlatform switch
            {
                Xamarin.Forms.Device.iOS => OsType.iOS,
                Xamarin.Forms.Device.Android => OsType.Android,
                _ => OsType.Other
            };

            
            
            var deviceInfo = new LanraVel.Common.Model.User.DeviceInfo
                             {
                                 DeviceUid       = GetDeviceUniqueIdentifier(), 
                                 UserAppBuild    = GetApplicationVersion(),
                                 Height          = dd.Height,
                                 Width           = dd.Width,
                                 Density         = GetDeviceDensity(),
                                 Display         = $"Density:{dd.Density} / Height:{dd.Height}-Width:{dd.Width}",
                                 Hardware        = "Name: " + DeviceInfo.Name + " / Model: "              + DeviceInfo.Model + " / Manufacturer: " + DeviceInfo.Manufacturer + " / Version: " + DeviceInfo.VersionString,
                                 OperatingSystem = os,
                                 TimeZoneDisplayName = System.TimeZoneInfo.Local.DisplayName,
                             };

            return deviceInfo;
        }

        public abstract string GetDeviceUniqueIdentifier();
    }
    
    /// <summary>
    /// Sets the process-wide default cultures and persists the chosen culture name under the
    /// "Language" key.
    /// </summary>
    public class CultureService
    {
        /// <summary>
        /// Stores the current system culture name before it is applied, so the name is saved even
        /// when CreateSpecificCulture then throws.
        /// </summary>
        public static async Task InitLanguageInApp()
        {
            var cultureName = GetSystemCultureName();

            await LocalStoreHandler.Instance.PutObject("Language", cultureName);
            
            try
            {
                // CreateSpecificCulture turns a neutral name into a specific culture, for example
                // "fr" into "fr-FR". Default thread cultures apply to threads that have no culture
                // set explicitly.
                System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.CreateSpecificCulture(cultureName);
                System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = System.Globalization.CultureInfo.CreateSpecificCulture(cultureName);
            }
            catch (System.Globalization.CultureNotFoundException)
            {
                // The new exception carries a message naming the input; the original exception is
                // not kept as its inner exception.
                throw new System.Globalization.CultureNotFoundException("Invalid full language code : '" + cultureName + "'");
            }
        }


        public static string GetSystemCultureName()
        {
            return System.Globalization.CultureInfo.CurrentCulture.Name;
        }


        /// <summary>
        /// Uses the name as given, neutral or specific, and also sets the resource class culture.
        /// The name is persisted only after the culture was applied without an exception.
        /// </summary>
        public static async Task SetLanguage(string cultureName)
        {
            try
            {
                //https://stackoverflow.com/questions/5488674/reset-datepicker-format
                var cultureInfo = new System.Globalization.CultureInfo(cultureName);
                // Resource strings are looked up in this culture no matter what culture the
                // calling thread has.
                Resources.ResStrings.Culture = cultureInfo;
                System.Globalization.CultureInfo.DefaultThreadCurrentCulture = cultureInfo;
                System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = cultureInfo;
            }
            catch (System.Globalization.CultureNotFoundException)
            {
                throw new System.Globalization.CultureNotFoundException("Invalid full language code : '" + cultureName + "'");
            }

            await LocalStoreHandler.Instance.PutObject("Language", cultureName);
        }
    }
}

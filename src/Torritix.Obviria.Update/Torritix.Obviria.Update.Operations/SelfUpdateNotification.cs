using System;
using System.IO;
using System.Text;

using Microsoft.Win32;

using Torritix.Obviria.Logger;

namespace Torritix.Obviria.Update.Operations
{
    using Storage = Torritix.Obviria.FrameworkCore.Storage;

    internal class SelfUpdateNotification
    {
        private static readonly ILog _Logger = Torritix.Obviria.Logger.LogManager.GetLogger(typeof(SelfUpdateNotification));
       
        /// <summary>
        /// Update Self Update client registration
        /// </summary>
        /// <param name="client"></param>
        /// <returns>True for success case and False or exception on failure scenario</returns>
        public static bool UpdateRegistration(SelfUpdateClient client)
        {
            bool retuenVal;
            try
            {
                //Logging incoming parameters.
                _Logger.Debug("Received Paramater: Appname:" + client.AppName + " UpdateAction:" + client.UpdateAction.ToString() + " Component Id: " + client.ComponentID + " Callback:" + client.Callback);
                string errMsg = GetErrorMsg(client); //Validate incoming paramaters
                if (string.IsNullOrEmpty(errMsg))
                {
                    string appName;
                    bool bCompIdExist = IsComponentIdExists(client.ComponentID, out appName);
                    if (!bCompIdExist)
                    {
                        CreateRegistry(client); // If ComponenId doesn't exit, create a new registry    
                    }
                    else
                    {
                        //If ComponenId exists, remove the existing and add a new one as appName could be different(upgrading existing self-update client). 
                        Storage.Registry.DeleteKey(appName);
                        CreateRegistry(client);
                    }
                    retuenVal = true;
                }
                else
                {
                    throw new Exception(errMsg);
                }
            }
            catch (Exception exception)
            {
                _Logger.Error("Exception " + exception.Message + " is logged at " + exception.Source);
                _Logger.Debug("Registration is failed. Unable to create a registry key.");
                throw exception;
            }
            return retuenVal;
        }

        /// <summary>
        /// Delete self-update client registration
        /// </summary>
        /// <param name="componentId"></param>
        /// <returns>True if deregistration is success and throws exception in case of failure</returns>
        public static bool DeleteRegistration(string componentId)
        {
            bool deregistrationStatus = false;
            if (string.IsNullOrWhiteSpace(componentId))
                return deregistrationStatus;
            try
            {
                _Logger.Debug("Received componentId " + componentId + " to be deleted.");
                string appName;
                if (IsComponentIdExists(componentId, out appName))
                {
                    if (Storage.Registry.KeyExists(appName))
                    {
                        Storage.Registry.DeleteKey(appName);
                        _Logger.Info("Registry value for " + appName + " is deleted.");
                        deregistrationStatus = true;
                    }
                }
                else
                {
                    _Logger.Info("Component ID " + componentId + " not found.");
                    deregistrationStatus = false;
                    throw new Exception("Component ID " + componentId + " not found.");
                }
            }
            catch (Exception exception)
            {  
                _Logger.Error("Exception " + exception.Message + " is logged at " + exception.Source);
                _Logger.Debug("Failed to delete the registry key.");
                throw exception;
            }
            return deregistrationStatus;
        }

        /// <summary>
        /// Collates information on wrong paramaters and constructs appropriate error message
        /// </summary>
        /// <param name="client"></param>
        /// <returns>Error Message</returns>
        private static string GetErrorMsg(SelfUpdateClient client)
        {
            StringBuilder sbError = new StringBuilder();
            if (client == null)
            {
                sbError.Append("Client is null.");
                return sbError.ToString();
            }
            if (string.IsNullOrWhiteSpace(client.AppName))
                sbError.AppendLine("Appname is empty.");

            else if (string.IsNullOrWhiteSpace(client.ComponentID))
                sbError.AppendLine("Component ID is null.");

            else if (!Enum.IsDefined(typeof(UpdateAction), client.UpdateAction))
                sbError.AppendLine("Update Action is not defined.");
  
            if (client.UpdateAction == UpdateAction.StartDUCP)
            {
                if (string.IsNullOrWhiteSpace(client.Callback))
                    sbError.AppendLine("Callback uri is missing.");
                else if(!IsLocalPath(client.Callback))
                    sbError.AppendLine("Invalid URI: The format of the URI could not be determined."); 
            }
            if (string.IsNullOrWhiteSpace(sbError.ToString()))
                return sbError.ToString();
            else
                return sbError.Append("Bradbury client is failed to Register.").ToString();
        }
        
        /// <summary>
        /// Loops through registered self-update clients to check if the component id exist
        /// </summary>
        /// <param name="componentId"></param>
        /// <returns>True if the component id exist in registry else false</returns>
        static bool IsComponentIdExists(string componentId, out string appName)
        {
            bool isCompIdExists = false;
            appName = string.Empty;

            var iterateKeys = Storage.Registry.EnumerateKeys("HKLM\\SOFTWARE\\Torritix\\UpdateService\\Service\\UpdateRegistration");
            foreach (var key in iterateKeys)
            {
                appName = key;
                _Logger.Debug("appName path " + appName + " exists in Registry");
                string compID = Storage.Registry.GetValue(System.IO.Path.Combine(key, "ComponentID"), null) as string;
                if (compID == componentId)
                {
                    isCompIdExists = true;
                    break;
                }
            }

            return isCompIdExists;
        }

        /// <summary>
        /// Checks if it is local path or not
        /// </summary>
        /// <param name="p"></param>
        /// <returns>bool</returns>
        static bool IsLocalPath(string p)
        {
            if (p.StartsWith("http:\\"))
            {
                return false;
            }
            _Logger.Info("Callback Uri: " + p);
            return new Uri(p).IsFile;
        }
        /// <summary>
        /// Create registry for the input Appname
        /// </summary>
        /// <param name="key"></param>
        /// <returns>returns registry path</returns>
        static string CreateKey(string key)
        {
            string regPath = String.Empty;
            if (!String.IsNullOrWhiteSpace(key))
            {
                try
                {
                    regPath = @"HKLM\SOFTWARE\Torritix\UpdateService\Service\UpdateRegistration\" + key;
                    Storage.Registry.CreateKey(regPath);
                }
                catch (Exception exception)
                {
                    _Logger.Debug(exception);
                }
            }
            return regPath;
        }
        /// <summary>
        /// Sets the Registry value for the given key
        /// </summary>
        /// <param name="path"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="registryValueKind"></param>
        static void SetValue(string path, string key, object value, RegistryValueKind registryValueKind)
        {
            Storage.Registry.SetValue(System.IO.Path.Combine(path, key), value, registryValueKind);
        }

        /// <summary>
        /// Creates registry for the input Self Update client
        /// </summary>
        /// <param name="client"></param>
        static void CreateRegistry(SelfUpdateClient client)
        {
            string regPath = CreateKey(client.AppName);
            // create value-Component ID
            SetValue(regPath, "ComponentID", client.ComponentID, RegistryValueKind.String);
            // Delete existing callback value if update action is not specified or any update action apart from DUCP.
            if (Storage.Registry.KeyExists(System.IO.Path.Combine(regPath, "Callback")))
            {
                Storage.Registry.DeleteKey(System.IO.Path.Combine(regPath, "Callback"));
            }
            // create value - Action
            SetValue(regPath, "UpdateAction", client.UpdateAction, RegistryValueKind.DWord);
            // create value - Cb
            if (client.UpdateAction == UpdateAction.StartDUCP)
            {
                SetValue(regPath, "Callback", client.Callback, RegistryValueKind.String);
            }
        } 
    }
}

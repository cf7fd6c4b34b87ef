using System;
using Turbine.Security.Cryptography;
using Turbine;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace GameClient
{
    class ResetProfileCommand : IAdminBoxCommand
    {
        public ResetProfileCommand()
        {
        }

        public string CommandName
        {
            get{
                return "reset";
            }
        }

        public string GetHelpMessage(bool verbose = false)
        {
            return "profile reset <name>: resets the progress for the entered profile.  (warning: does not actually remove the profile from the server. just calculates a new guid for the profile's RSA keychain, and saves that in player prefs)";
        }

        /// <summary>
        /// Without an option the reset does not reload the scene.
        /// </summary>
        public bool Execute(string name, AdminInputBox adminBox)
        {
            return Execute(name, string.Empty, adminBox);
        }

        public bool Execute(string name, string option, AdminInputBox adminBox)
        {
            // default to not restarting.
            bool bReload = false;

            // if its option is equal to reload, then set it to true.
            if(!string.IsNullOrEmpty(option))
            {
                // Reload happens only when the option is exactly "reload", which is
                // case-sensitive.
                bReload = option.Equals("reload");
            }

            // check to see if the command is resetting the default profile or if it is resetting the selected profile
            if(name == "default")
            {
                IRsaKeyProvider keyProvider = ServiceProvider.Current.GetRequiredService<IRsaKeyProvider>();
                keyProvider.DeleteKey("GoTConquest");

                // remove the "profile" key.
                PlayerPrefs.DeleteKey("profile");
            }
            else
            {
                string profileKey = string.Format("fake_profile_{0}", name);

                string profileValue;
                // Only existing fake profiles can be reset; giving them a new GUID makes the
                // server treat the profile as a new player.
                if(PlayerPrefs.HasKey(profileKey))
                {
                    profileValue = Guid.NewGuid().ToString();
                }
                else
                {
                    adminBox.AddOutputText("Profile Not Found");
                    return false;
                }

                PlayerPrefs.SetString(profileKey, profileValue);

            }

            // if we want to reload, load the prebootstrap scene.
            if(bReload)
            {
                // Reloading PreBootstrap restarts the client with the reset identity.
                SceneManager.LoadScene("PreBootstrap");
            }

            return true;
        } 
    }
}

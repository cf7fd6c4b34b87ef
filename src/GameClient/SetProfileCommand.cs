/*
 * Switches the active local profile by storing in PlayerPrefs which "fake_profile_<name>" key is
 * current, and normally reloads the PreBootstrap scene afterwards. Each named profile keeps its
 * own GUID under that key; the GUID is created on first use and reused after that. The name
 * "default" instead deletes the "profile" entry.
 */
using System;
using GameClient;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace GameClient
{
    class SetProfileCommand : IAdminBoxCommand
    {
        public SetProfileCommand()
        {
        }

        public string CommandName
        {
            get{
                return "set";
            }
        }

        public string GetHelpMessage(bool verbose = false)
        {
            return "profile set <name>: Sets the current user profile to the entered value.  If no name is entered \"default\" then the profile will be set back to the original profile";
        }

        /// <summary>
        /// The default "execute" will always reload.
        /// </summary>
        public bool Execute(string name, AdminInputBox adminBox)
        {
            return Execute(name, string.Empty, adminBox);
        }

        public bool Execute(string name, string option, AdminInputBox adminBox)
        {
            // Reload is the default; only the exact option "noreload" turns it off, so any other
            // option still reloads.
            bool bReload = true;

            if(!string.IsNullOrEmpty(option))
            {
                bReload = !option.Equals("noreload");
            }

            // check to see if the command is switching to the default profile or if it is switching to the selected profile
            if(name == "default")
            {
                // remove the "profile" key.
                PlayerPrefs.DeleteKey("profile");
            }
            else
            {
                // For the name "qa" the key is "fake_profile_qa"; the "profile" entry stores this
                // key, not the GUID.
                string profileKey = string.Format("fake_profile_{0}", name);

                bool bNewProfile = true;
                string profileValue;
                // An existing profile keeps its stored GUID; only a missing key gets a fresh
                // Guid.NewGuid value.
                if(PlayerPrefs.HasKey(profileKey))
                {
                    profileValue = PlayerPrefs.GetString(profileKey);
                    bNewProfile = false;
                }
                else
                {
                    profileValue = Guid.NewGuid().ToString();
                }

                // create/update the selected profile
                PlayerPrefs.SetString(profileKey, profileValue);

                // check to see if the user is already using the selected profile
                if(PlayerPrefs.GetString("profile").Equals(profileKey))
                {
                    // Choosing the profile already in use returns false without a reload, but by
                    // this point its key has already been written.
                    adminBox.AddOutputText(string.Format("You are already switched to profile: {0}", name));
                    return false;
                }

                PlayerPrefs.SetString("profile", profileKey);

                if(!bNewProfile)
                {
                    adminBox.AddOutputText(string.Format("Profile: {0}", name));
                }
                else
                {
                    adminBox.AddOutputText(string.Format("New profile created: {0}", name));
                }
            }

            // The "default" branch never reaches the already-in-use check, so it reloads even if
            // no profile was set.
            if(bReload)
            {
                SceneManager.LoadScene("PreBootstrap");
            }

            return true;
        } 
    }
}

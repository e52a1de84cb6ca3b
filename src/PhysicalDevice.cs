/*
 * Caches device details from the DeviceInfo plugin and derives a per-user device identifier from
 * them. Init must run first so that Model and Platform are set. SetUID then combines them with the
 * email, and GenerateUDID hashes that UID into the id sent to the server.
 */
using System;
using Plugin.DeviceInfo;
using Plugin.DeviceInfo.Abstractions;
using System.Security.Cryptography;

namespace readit
{
    public static class PhysicalDevice
    {
        public static string UID {get; set;}
        public static Plugin.DeviceInfo.Abstractions.Platform Platform { get; set; }
        public static string Model { get; set; }
        public static string Version { get; set; }
        public static string DeviceName { get; set; }

        public static void Init()
        {
            Platform = CrossDeviceInfo.Current.Platform;

            Model = CrossDeviceInfo.Current.Model;
            Version = CrossDeviceInfo.Current.Version;
            DeviceName = CrossDeviceInfo.Current.DeviceName;
        }

        public static void SetUID(string email)
        {
            Console.WriteLine("SetUID " + email);
            // The parts are concatenated with no separators: email, model, platform name and the
            // plugin's device id.
            UID = email + Model + Platform.ToString() + CrossDeviceInfo.Current.Id;
        }

        public static string GenerateUDID()
        {
            // The UID is wrapped in fixed strings before hashing, so the same UID always gives the
            // same id, and a null UID counts as empty.
            string input = "SERVICE_SALT_PLACEHOLDER" + UID + "SERVICE_KEY_PLACEHOLDER";
            Console.WriteLine("GenerateUDID from : " + UID);
            MD5 md5 = System.Security.Cryptography.MD5.Create();
            md5.ComputeHash(System.Text.Encoding.ASCII.GetBytes(input));
            byte[] hash = md5.Hash;

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                // Each of the 16 MD5 bytes becomes two lowercase hex digits, so 10 gives "0a", for
                // a 32-character result.
                sb.Append(hash[i].ToString("x2"));
            }

            return sb.ToString();
        }
    }
}

/*
 * Builds the descriptive header of app, device, agent, locale and user data from the Unity
 * runtime, the Manager class and NativeInterface. BuildHeader fills each section in turn and
 * returns a header with all five set, while GetAgentID maps the running platform to the agent's
 * short platform name.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Evsarix
{
    public class JSONHeader
    {
        public JSONAppData app;
        public JSONDeviceData device;
        public JSONAgentData agent;
        public JSONUserData user;
        public JSONLocaleData locale;

        /// <summary>
        /// Checks run top to bottom and the first match wins, so the OSX and Windows editors are
        /// caught by the first test and report "android"; platforms not listed get the fallback
        /// string.
        /// </summary>
        private static string GetAgentID()
        {
            if ((Application.platform == RuntimePlatform.OSXEditor) ||
                (Application.platform == RuntimePlatform.WindowsEditor))
            {
                return ("android");
            }
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                return ("ios");
            }
            if (Application.platform == RuntimePlatform.LinuxPlayer)
            {
                return ("linux");
            }
            if ((Application.platform == RuntimePlatform.OSXPlayer) ||
                (Application.platform == RuntimePlatform.OSXEditor))
            {
                return ("osx");
            }
            if ((Application.platform == RuntimePlatform.WindowsPlayer) ||
                (Application.platform == RuntimePlatform.WindowsEditor))
            {
                return ("windows");
            }
            if (Application.platform == RuntimePlatform.Android)
            {
                return ("android");
            }
            return ("unknwon");
        }


        public static JSONHeader BuildHeader()
        {
            Manager manager = Manager.GetSingleton();

            JSONHeader header = new JSONHeader();
            JSONAppData app;
            JSONDeviceData device;
            JSONAgentData agent;
            JSONUserData user;
            JSONLocaleData locale;

            // App data is always created as the Android variant, with the bundle ID stored as its
            // package name, whatever the platform.
            app = new AndroidAppData {packageName = Manager.GetBundleId()};
            app.ver = Manager.GetApplicationVersion();
            header.app = app;

            device = new JSONDeviceData();
            // Width and height joined with an x, for example 1080x1920.
            device.screenSize = Screen.width + "x" + Screen.height;
            device.model = SystemInfo.deviceModel;
            string operatingSystem = SystemInfo.operatingSystem;
            // The version is the first word that starts with a digit, and the name is all before it:
            // "Android OS 4.4.2 / API-19 (KOT49H)" gives osName "Android OS" and osVer "4.4.2". With no
            // such word, osName is the whole string and osVer is empty.
            Match version = Regex.Match(operatingSystem, @"^(.*?) *(?<!\S)(\d\S*)");
            string[] parts = version.Success ? new[] {version.Groups[1].Value, version.Groups[2].Value} : new[] {operatingSystem, string.Empty};
            device.osName = parts[0];
            device.osVer = parts[1];

            // Android gets a fixed placeholder manufacturer string rather than a queried value;
            // the OSX player, the OSX editor and iPhone give Apple, and everything else, including
            // the Windows editor, gives Unknown.
            if (Application.platform == RuntimePlatform.Android)
            {
                device.manuf = "Android Manufacturer";
            }
            else if ((Application.platform == RuntimePlatform.OSXPlayer) ||
                     (Application.platform == RuntimePlatform.OSXEditor) ||
                     (Application.platform == RuntimePlatform.IPhonePlayer))
            {
                device.manuf = "Apple";
            }
            else
            {
                device.manuf = "Unknown";
            }

            header.device = device;

            agent = new JSONAgentData();
            agent.ver = Manager.GetVersion();
            agent.platform = GetAgentID();
            agent.name = "evsarix";
            // The system block describes the Unity engine hosting the agent, with its version
            // taken from Application.unityVersion.
            JSONSystemData system = new JSONSystemData();
            system.ver = Application.unityVersion;
            system.name = "unity";
            agent.system = system;

            header.agent = agent;

            locale = new JSONLocaleData();
            locale.country = NativeInterface.GetDeviceCountry();
            locale.lang = NativeInterface.GetDeviceLanguage();

            header.locale = locale;

            // installId and deviceId both take the same Manager.GetInstallID value, and mac comes
            // from NativeInterface.
            user = new JSONUserData();
            user.mac = NativeInterface.GetDeviceMACAddress();
            user.installId = Manager.GetInstallID();
            user.deviceId = Manager.GetInstallID();
            header.user = user;

            return header;
        }
    }
}

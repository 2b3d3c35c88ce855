// Stand-in for the phone itself and the person holding it: the brushes in Bluetooth range, the
// picture chosen in the gallery, the location fix, the screen and system settings. The Player's
// commands (`bt near`, `bt rx`, `bt off`, `pick`, `gps`) call in here; Register hands the plugin
// stand-ins to the Java bridge (UnityEngine.AndroidJavaObject).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace Devices
{
    /// <summary>A toothbrush that advertises itself nearby.</summary>
    public class Brush
    {
        public string name;
        public string address;
        public int rssi;
    }

    public static class Phone
    {
        public static int ScreenWidth = 1080;
        public static int ScreenHeight = 1920;
        public static string OSVersion = "9";
        public static string BundleVersion = "1";

        /// <summary>The brushes in range, in the order they came near.</summary>
        public static readonly List<Brush> Brushes = new List<Brush>();

        /// <summary>The picture the Player chose in the gallery, "" when none.</summary>
        public static string PickedImage = "";

        public static bool HasLocation;
        public static double Latitude;
        public static double Longitude;

        internal static readonly List<BluetoothPlugin> bluetooth = new List<BluetoothPlugin>();

        /// <summary>The phone's language as Android gives it ("ko", "en"...), from LANG.</summary>
        public static string LanguageCode
        {
            get
            {
                string lang = Environment.GetEnvironmentVariable("LANG") ?? "";
                int end = lang.IndexOfAny(new[] { '_', '.', '-', '@' });
                lang = (end < 0 ? lang : lang.Substring(0, end)).ToLowerInvariant();
                return lang == "" || lang == "c" || lang == "posix" ? "en" : lang;
            }
        }

        /// <summary>Makes AndroidJavaObject hand each plugin's calls to its stand-in.</summary>
        public static void Register()
        {
            AndroidJavaObject.Devices["com.bdlib.BDAndroidCommon.BDAndroidCommon"] = () => new CommonPlugin();
            AndroidJavaObject.Devices["com.bdlib.bdbluetooth.BDBluetooth"] = () => new BluetoothPlugin();
            AndroidJavaObject.Devices["com.bdlib.bdimagepicker.BDImagePicker"] = () => new ImagePickerPlugin();
            AndroidJavaObject.Devices["com.bdlib.bdsharelink.BDShareLink"] = () => new ShareLinkPlugin();
            AndroidJavaObject.Devices["com.bdlib.bdyoutube.BDYoutube"] = () => new YoutubePlugin();
            AndroidJavaObject.Devices["com.bdlib.bdgps.BDGPS"] = () => new GpsPlugin();
        }

        /// <summary>`bt near`: a brush comes into range (or advertises again with a new strength).</summary>
        public static void BrushNear(string name, string address, int rssi = -60)
        {
            Brush brush = Brushes.Find(b => b.address == address);
            if (brush == null)
            {
                brush = new Brush { address = address };
                Brushes.Add(brush);
            }
            brush.name = name;
            brush.rssi = rssi;
            foreach (BluetoothPlugin bt in bluetooth.ToArray())
            {
                bt.Near(brush);
            }
        }

        /// <summary>`bt rx`: the brush sends a packet to every bridge connected to it.</summary>
        public static void BrushRx(string hex)
        {
            foreach (BluetoothPlugin bt in bluetooth.ToArray())
            {
                bt.Rx(hex);
            }
        }

        /// <summary>`bt off`: the brushes leave range; connected bridges lose them.</summary>
        public static void BrushOff()
        {
            foreach (BluetoothPlugin bt in bluetooth.ToArray())
            {
                bt.Drop();
            }
            Brushes.Clear();
        }

        /// <summary>`pick FILE`: the picture chosen in the gallery ("" for none).</summary>
        public static void Pick(string path)
        {
            PickedImage = path ?? "";
        }

        /// <summary>`gps LAT LNG`: the location fix the phone reports.</summary>
        public static void Gps(double lat, double lng)
        {
            HasLocation = true;
            Latitude = lat;
            Longitude = lng;
        }

        /// <summary>Back to a phone with nothing near, chosen or located (for tests).</summary>
        public static void Reset()
        {
            Brushes.Clear();
            bluetooth.Clear();
            PickedImage = "";
            HasLocation = false;
            Latitude = 0;
            Longitude = 0;
            ScreenWidth = 1080;
            ScreenHeight = 1920;
            OSVersion = "9";
            BundleVersion = "1";
        }

        internal static Brush Find(string address)
        {
            return Brushes.Find(b => b.address == address);
        }

        internal static string Number(double value)
        {
            return value.ToString("R", CultureInfo.InvariantCulture);
        }

        /// <summary>A JSON string literal.</summary>
        internal static string Quote(string text)
        {
            StringBuilder sb = new StringBuilder("\"");
            foreach (char c in text ?? "")
            {
                if (c == '"' || c == '\\')
                {
                    sb.Append('\\').Append(c);
                }
                else if (c < ' ')
                {
                    sb.Append("\\u").Append(((int)c).ToString("x4"));
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.Append('"').ToString();
        }
    }

    /// <summary>What the plugin stand-ins share: reading arguments, noting unknown calls.</summary>
    public abstract class PhonePlugin : AndroidDevice
    {
        protected static string Arg(object[] args, int i)
        {
            return args != null && args.Length > i && args[i] != null ? args[i].ToString() : "";
        }

        /// <summary>Calls the plugins take without answering, and calls no plugin has.</summary>
        protected void Other(string method)
        {
            if (method != "setDebugMode" && method != "setGameObjectName")
            {
                Debug.LogWarning(GetType().Name + ": no method " + method);
            }
        }
    }
}

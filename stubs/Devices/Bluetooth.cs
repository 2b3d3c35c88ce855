// Stand-in for the Bluetooth plugin com.bdlib.bdbluetooth.BDBluetooth: scans for the brushes the
// Player put in range (heard one a frame, while the scan lasts), connects to one by address,
// forwards its packets and reports when it drops.
// Answers go to Default_Callback as JSON ({"result_type":"scan"|"connect"|"disconnect"|"rx",...}),
// and init to Init_Callback("success").
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Devices
{
    public class BluetoothPlugin : PhonePlugin
    {
        bool scanning;
        int scan;           // counts the scans, so a stopped scan's brushes are not reported
        string connected;   // address of the brush connected now
        string wanted;      // address the game connected to and has not disconnected

        public BluetoothPlugin()
        {
            Phone.bluetooth.Add(this);
        }

        public override void Call(string method, object[] args)
        {
            switch (method)
            {
                case "init":
                    Answer("Init_Callback", "success");
                    break;
                case "startScan":
                    scanning = true;
                    Report(Phone.Brushes.ToList(), 0, ++scan);
                    break;
                case "stopScan":
                    scanning = false;
                    break;
                case "connectDevice":
                    Connect(Arg(args, 0));
                    break;
                case "disconnectDevice":
                    wanted = null;
                    Drop();
                    break;
                case "release":
                    scanning = false;
                    wanted = null;
                    connected = null;
                    break;
                default:
                    Other(method);
                    break;
            }
        }

        void Connect(string address)
        {
            Brush brush = Phone.Find(address);
            if (brush == null)
            {
                connected = null;
                Answer("Default_Callback", Json("disconnect", "", address));
                return;
            }
            connected = address;
            wanted = address;
            Answer("Default_Callback", Json("connect", brush.name, address));
        }

        /// <summary>Loses the brush (the game may still want it back, see Near).</summary>
        internal void Drop()
        {
            if (connected != null)
            {
                Brush brush = Phone.Find(connected);
                Answer("Default_Callback", Json("disconnect", brush == null ? "" : brush.name, connected));
                connected = null;
            }
        }

        /// <summary>Reports the brushes already in range, one a frame, while this scan lasts.</summary>
        void Report(List<Brush> brushes, int i, int number)
        {
            Engine.Later(() =>
            {
                if (scanning && scan == number && i < brushes.Count)
                {
                    bridge.Deliver("Default_Callback", Scan(brushes[i]));
                    Report(brushes, i + 1, number);
                }
            });
        }

        internal void Near(Brush brush)
        {
            if (scanning)
            {
                Answer("Default_Callback", Scan(brush));
            }
            if (connected == null && wanted == brush.address)
            {
                Connect(brush.address);
            }
        }

        internal void Rx(string hex)
        {
            if (connected != null)
            {
                Answer("Default_Callback", "{\"result_type\":\"rx\",\"result_data\":" + Phone.Quote(hex) + "}");
            }
        }

        static string Scan(Brush brush)
        {
            return "{\"result_type\":\"scan\",\"name\":" + Phone.Quote(brush.name) + ",\"address\":"
                + Phone.Quote(brush.address) + ",\"rssi\":" + brush.rssi + "}";
        }

        static string Json(string type, string name, string address)
        {
            return "{\"result_type\":\"" + type + "\",\"name\":" + Phone.Quote(name) + ",\"address\":"
                + Phone.Quote(address) + "}";
        }
    }
}

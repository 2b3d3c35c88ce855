// Stand-in for Unity's Java bridge (AndroidJavaObject, AndroidJNIHelper): a call is handed to the
// device stand-in registered for that Java class (stubs/Devices), which answers on the next frame
// with a message to the plugin's GameObject, as UnitySendMessage does.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class AndroidJNIHelper
    {
        public static bool debug;
    }

    /// <summary>The base of the device stand-ins behind the phone's Java plugins.</summary>
    public abstract class AndroidDevice
    {
        internal AndroidJavaObject bridge;

        public abstract void Call(string method, object[] args);

        /// <summary>Sends methodName(arg) to the plugin's GameObject on the next frame.</summary>
        protected void Answer(string methodName, string arg)
        {
            AndroidJavaObject jo = bridge;
            Engine.Later(() => jo.Deliver(methodName, arg));
        }

        protected virtual string DefaultObjectName
        {
            get { return bridge.className.Substring(bridge.className.LastIndexOf('.') + 1); }
        }

        internal string ObjectName
        {
            get { return DefaultObjectName; }
        }
    }

    public class AndroidJavaObject
    {
        /// <summary>The device stand-ins, by Java class name.</summary>
        public static Dictionary<string, Func<AndroidDevice>> Devices = new Dictionary<string, Func<AndroidDevice>>();
        internal static GameObject creatingFor;

        static AndroidJavaObject()
        {
            global::Devices.Phone.Register();
        }

        internal string className;
        GameObject owner;
        string gameObjectName;
        AndroidDevice device;

        public AndroidJavaObject(string className, params object[] args)
        {
            this.className = className;
            owner = creatingFor;
            Func<AndroidDevice> make;
            if (Devices.TryGetValue(className, out make))
            {
                device = make();
                device.bridge = this;
            }
        }

        public void Call(string methodName, params object[] args)
        {
            if (methodName == "setGameObjectName")
            {
                gameObjectName = (string)args[0];
            }
            if (device != null)
            {
                device.Call(methodName, args);
            }
        }

        internal void Deliver(string methodName, string arg)
        {
            GameObject target = gameObjectName == null && owner ? owner : null;
            string name = gameObjectName ?? device.ObjectName;
            if (target == null)
            {
                target = Engine.LiveObjects().FirstOrDefault(g => g.name == name);
            }
            if (target != null)
            {
                target.SendMessage(methodName, arg);
            }
        }
    }
}

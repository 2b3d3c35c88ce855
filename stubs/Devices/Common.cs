// Stand-in for the common plugin com.bdlib.BDAndroidCommon.BDAndroidCommon: answers each
// get* call with its *_Callback and the phone's own values (Phone.ScreenWidth/ScreenHeight as
// "W,H", Phone.OSVersion, Phone.BundleVersion, Phone.LanguageCode), to the GameObject "BDCommon".
namespace Devices
{
    public class CommonPlugin : PhonePlugin
    {
        protected override string DefaultObjectName
        {
            get { return "BDCommon"; }
        }

        public override void Call(string method, object[] args)
        {
            switch (method)
            {
                case "getOSVersion":
                    Answer("GetOSVersion_Callback", Phone.OSVersion);
                    break;
                case "getBundleVersion":
                    Answer("GetBundleVersion_Callback", Phone.BundleVersion);
                    break;
                case "getLanguageCode":
                    Answer("GetLanguageCode_Callback", Phone.LanguageCode);
                    break;
                case "getDeviceScreenSize":
                    Answer("GetDeviceScreenSize_Callback", Phone.ScreenWidth + "," + Phone.ScreenHeight);
                    break;
                default:
                    Other(method);
                    break;
            }
        }
    }
}

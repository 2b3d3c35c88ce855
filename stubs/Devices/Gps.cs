// Stand-in for the location plugin com.bdlib.bdgps.BDGPS: getLocation answers Default_Callback
// with the location the Player set (`gps LAT LNG`) as
// {"result_type":"location","latitude":LAT,"longitude":LNG}, or "" while the phone has no fix.
namespace Devices
{
    public class GpsPlugin : PhonePlugin
    {
        public override void Call(string method, object[] args)
        {
            if (method == "getLocation")
            {
                string result = "";
                if (Phone.HasLocation)
                {
                    result = "{\"result_type\":\"location\",\"latitude\":" + Phone.Number(Phone.Latitude)
                        + ",\"longitude\":" + Phone.Number(Phone.Longitude) + "}";
                }
                Answer("Default_Callback", result);
            }
            else if (method != "init")
            {
                Other(method);
            }
        }
    }
}

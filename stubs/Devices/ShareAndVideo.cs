// Stand-ins for the sharing plugin com.bdlib.bdsharelink.BDShareLink and the video plugin
// com.bdlib.bdyoutube.BDYoutube: they print what they would share or play and answer
// Default_Callback("success").
using UnityEngine;

namespace Devices
{
    public class ShareLinkPlugin : PhonePlugin
    {
        public override void Call(string method, object[] args)
        {
            if (method == "shareLink")
            {
                Debug.Log("[ShareLink] share: " + Arg(args, 0));
                Answer("Default_Callback", "success");
            }
            else if (method != "init")
            {
                Other(method);
            }
        }
    }

    public class YoutubePlugin : PhonePlugin
    {
        public override void Call(string method, object[] args)
        {
            if (method == "playVideo")
            {
                string controls = Arg(args, 1) == "True" ? " (controls hidden)" : "";
                Debug.Log("[Youtube] play: " + Arg(args, 0) + controls);
                Answer("Default_Callback", "success");
            }
            else if (method != "init")
            {
                Other(method);
            }
        }
    }
}

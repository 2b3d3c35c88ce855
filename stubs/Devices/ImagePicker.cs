// Stand-in for the gallery plugin com.bdlib.bdimagepicker.BDImagePicker: pickImage answers
// OnActivityResult_Callback with the path of the picture the Player chose (`pick FILE`), "" when
// none was chosen, as if the person had cancelled.
using UnityEngine;

namespace Devices
{
    public class ImagePickerPlugin : PhonePlugin
    {
        public override void Call(string method, object[] args)
        {
            if (method == "pickImage")
            {
                Debug.Log("[ImagePicker] picked: " + (Phone.PickedImage == "" ? "(none)" : Phone.PickedImage));
                Answer("OnActivityResult_Callback", Phone.PickedImage);
            }
            else
            {
                Other(method);
            }
        }
    }
}

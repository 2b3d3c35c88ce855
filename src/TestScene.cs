/*
 * Creates image-picker, Bluetooth, link-sharing, YouTube and GPS components on GameObjects that
 * survive scene loads, then routes button clicks to them. Start must run before any handler, since
 * every handler uses a field it assigns. Results arrive through callbacks; most of them only
 * print, and the image picker loads the chosen file into tempTexture.
 */
using UnityEngine;

public class TestScene : SceneClass
{
    private BDImagePicker bdImagePicker;
    private BDBluetooth bdBluetooth;
    private BDShareLink bdShareLink;
    private BDYoutube bdYoutube;
    private BDGPS bdGPS;

    public UITexture tempTexture;

    void Start()
    {
        bdImagePicker = new GameObject("BDImagePicker").AddComponent<BDImagePicker>();
        bdImagePicker.SetDebugMode(true);
        // DontDestroyOnLoad keeps each component alive across scene loads.
        DontDestroyOnLoad(bdImagePicker);

        bdBluetooth = new GameObject("BDBluetooth").AddComponent<BDBluetooth>();
        bdBluetooth.SetDebugMode(true);
        bdBluetooth.Init();
        DontDestroyOnLoad(bdBluetooth);

        bdShareLink = new GameObject("BDShareLink").AddComponent<BDShareLink>();
        bdShareLink.SetDebugMode(true);
        DontDestroyOnLoad(bdShareLink);

        bdYoutube = new GameObject("BDYoutube").AddComponent<BDYoutube>();
        bdYoutube.SetDebugMode(true);
        bdYoutube.Init("YOUR_YOUTUBE_API_KEY");
        DontDestroyOnLoad(bdYoutube);

        bdGPS = new GameObject("BDGPS").AddComponent<BDGPS>();
        bdGPS.SetDebugMode(true);
        DontDestroyOnLoad(bdGPS);
    }

    public void btnSearch_Click()
    {
        print("btnSearch_Click");
        bdBluetooth.StartScan(null);
    }

    public void btnConnect_Click()
    {
        print("btnConnect_Click");
        // Connects to a fixed device identifier; the callback only prints the result.
        bdBluetooth.ConnectDevice("CC258448-50D3-146C-F2A6-8B7575042960", (string result) =>
        {
            print("result: " + result);
        });
    }

    public void btnDisconnect_Click()
    {
        print("btnDisconnect_Click");
        bdBluetooth.DisconnectDevice();
    }

    public void btnImagePick_Click()
    {
        print("btnImagePick_Click");
        bdImagePicker.PickImage((string result) => {
            print("result: " + result);
            // An empty path means no image was picked, so nothing is loaded.
            if (result == string.Empty)
                return;

            byte[] bytes = System.IO.File.ReadAllBytes(result);
            // LoadImage replaces the 2x2 size with the decoded image's size.
            Texture2D texture = new Texture2D(2, 2, TextureFormat.RGB24, false);
            texture.LoadImage(bytes);
            tempTexture.mainTexture = texture;
        });
    }

    public void btnShareSNS_Click()
    {
        bdShareLink.ShareLink("테스트입니다.");
    }

    public void btnPlayYoutube_Click()
    {
        // The second argument is false here and true in the next handler, the only difference
        // between the two.
        bdYoutube.PlayVideo("M7lc1UVf-VE", false);
    }

    public void btnPlayYoutubeHideControl_Click()
    {
        bdYoutube.PlayVideo("M7lc1UVf-VE", true);
    }

    public void btnGPS_Click()
    {
        bdGPS.GetLocation((string result) => {
            print("result: " + result);
        });
    }
}
